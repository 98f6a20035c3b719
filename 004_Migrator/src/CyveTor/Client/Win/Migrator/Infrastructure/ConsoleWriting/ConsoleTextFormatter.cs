using System;

namespace CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    public static class ConsoleTextFormatter
    {
        public static string FormatText(ConsoleEntry entry, DateTimeOffset time)
        {
            // The 24-hour clock of the offset's own time is used, as in "[14:05:09] Progress:
            // 40%".
            var prefix = "[" + time.ToString("HH:mm:ss") + "] ";
            switch (entry)
            {
                case ConsoleEntry.Info info:
                    return prefix + info.Message;
                case ConsoleEntry.Error error:
                    return prefix + "ERROR: " + error.Message;
                case ConsoleEntry.Progress progress:
                    return prefix + "Progress: " + progress.Value + "%";
                default:
                    // Any other ConsoleEntry subtype, and also null, ends up here.
                    throw new ArgumentOutOfRangeException(nameof(entry));
            }
        }
    }
}
