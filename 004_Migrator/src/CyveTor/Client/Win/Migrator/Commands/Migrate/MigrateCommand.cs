/*
 * Maps the parsed command line of the migrate command onto app settings. Each option pairs a
 * command-line parameter with the settings key it fills and its help text. CreateAppSettings
 * stores matching parameter values under those keys, fills in default folders and configures
 * logging before building the settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CyveTor.Client.Win.Migrator.CommandLineParsing;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// The migrate command: its options become the app settings of this run.
    /// </summary>
    public static class MigrateCommand
    {
        public const string Name = "migrate";

        public const string ProfilerSetting = "Profiler";

        /// <summary>
        /// Item1 is the parameter, Item2 the settings key it fills, Item3 the text ShowHelp prints.
        /// </summary>
        public static readonly IReadOnlyList<Tuple<CommandLineParameter, string, string>> Options = new[]
        {
            Tuple.Create(CommandLineParameters.DataDir, GlobalAppSettings.DatabaseDirectoryKey, "folder of the databases and the settings file (holds CyveTor.sdf, receives CyveTorCore.db)"),
            Tuple.Create(CommandLineParameters.LogsDir, GlobalAppSettings.LogsDirectoryKey, "folder of Migrator.log (default: <DataDir>/Logs)"),
            Tuple.Create(CommandLineParameters.TempDir, GlobalAppSettings.TempDirectoryKey, "folder of the backup and the new database while it is built"),
            Tuple.Create(CommandLineParameters.Profiler, ProfilerSetting, "log the time each step takes"),
            Tuple.Create(CommandLineParameters.Password, "CyveTorSourceDbPassword", "password of the source database"),
            Tuple.Create(CommandLineParameters.SourceDatabaseFile, "CyveTorSourceDbPath", "source database file, absolute or in DataDir (default: CyveTor.sdf, which is removed after a migration)"),
        };

        public static GlobalAppSettings CreateAppSettings(CommandLineParserResult commandLine)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var parameter in commandLine.Parameters)
            {
                // Each parameter is offered to every option; a non-null value that TryParse
                // accepts for the option's name is stored under its key, and a later match
                // replaces an earlier one.
                foreach (var option in Options)
                    CommandArgumentHelper.TryParse(parameter.Key, parameter.Value, option.Item1.Name, value => value != null, value => values[option.Item2] = value);
            }
            string dataDirectory;
            if (!values.TryGetValue(GlobalAppSettings.DatabaseDirectoryKey, out dataDirectory))
                values[GlobalAppSettings.DatabaseDirectoryKey] = dataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CyveTor");
            if (!values.ContainsKey(GlobalAppSettings.TempDirectoryKey))
                values[GlobalAppSettings.TempDirectoryKey] = Path.Combine(Path.GetTempPath(), "CyveTor");
            // The logs default is set after the data folder is settled, so DataDir X with no
            // LogsDir gives X\Logs.
            if (!values.ContainsKey(GlobalAppSettings.LogsDirectoryKey))
                values[GlobalAppSettings.LogsDirectoryKey] = Path.Combine(dataDirectory, "Logs");
            // Logging is configured as a side effect of building the settings; profiling is on
            // whenever a Profiler entry exists, whatever its value.
            Log.Configure(values[GlobalAppSettings.LogsDirectoryKey], values.ContainsKey(ProfilerSetting));
            return new GlobalAppSettings(dataDirectory, values);
        }
    }
}
