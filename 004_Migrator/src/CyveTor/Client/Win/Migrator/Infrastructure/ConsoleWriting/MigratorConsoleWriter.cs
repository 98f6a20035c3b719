/*
 * Prints each entry with the current timestamp, serializing calls through a lock so lines from
 * concurrent steps do not interleave.
 */
using System;
using System.Data.Common;

namespace CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    public static class MigratorConsoleWriter
    {
        private static readonly object Lock = new object();

        public static void Write(ConsoleEntry entry)
        {
            lock (Lock)
            {
                Console.WriteLine(ConsoleTextFormatter.FormatText(entry, DateTimeOffset.Now));
            }
        }
    }
}
