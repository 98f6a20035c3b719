/*
 * Wraps a progress percentage in a progress console entry and writes it through the migrator's
 * console writer.
 */
using CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public static class ProgressReportHandler
    {
        public static void OnProgressReport(int percent) => MigratorConsoleWriter.Write(new ConsoleEntry.Progress(percent));
    }
}
