/*
 * Fixed set of options the migrator recognises; each name includes its leading dashes, and the
 * parser matches names ignoring case.
 */
namespace CyveTor.Client.Win.Migrator.CommandLineParsing
{
    public static class CommandLineParameters
    {
        public static readonly CommandLineParameter DataDir = new CommandLineParameter("--DataDir", true);
        public static readonly CommandLineParameter LogsDir = new CommandLineParameter("--LogsDir", true);
        public static readonly CommandLineParameter TempDir = new CommandLineParameter("--TempDir", true);
        /// <summary>
        /// Profiler is the only flag here, so when present it is stored with an empty string as its
        /// value.
        /// </summary>
        public static readonly CommandLineParameter Profiler = new CommandLineParameter("--Profiler", false);
        public static readonly CommandLineParameter Password = new CommandLineParameter("--CyveTorPassword", true);
        public static readonly CommandLineParameter SourceDatabaseFile = new CommandLineParameter("--SourceDatabaseFile", true);
        /// <summary>
        /// All lists every option above and can be passed straight to the parser's params argument.
        /// </summary>
        public static readonly CommandLineParameter[] All = new CommandLineParameter[]
        {
            DataDir,
            LogsDir,
            TempDir,
            Profiler,
            Password,
            SourceDatabaseFile
        };
    }
}
