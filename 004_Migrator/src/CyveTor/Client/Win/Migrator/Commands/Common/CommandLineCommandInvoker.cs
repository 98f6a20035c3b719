/*
 * Prints help to the console. It starts with the message, followed by ": " and the parsed command,
 * or by a period when there is none. Then come the migrate usage and one line per option.
 */
using System;
using CyveTor.Client.Win.Migrator.CommandLineParsing;
using CyveTor.Client.Win.Migrator.Commands.Migrate;

namespace CyveTor.Client.Win.Migrator.Commands.Common
{
    public static class CommandLineCommandInvoker
    {
        public static void ShowHelp(string message, CommandLineParserResult commandLineParserResult)
        {
            Console.WriteLine(message + (string.IsNullOrEmpty(commandLineParserResult?.Command) ? "." : ": " + commandLineParserResult.Command));
            Console.WriteLine();
            Console.WriteLine("Usage: Migrator " + MigrateCommand.Name + " [options]");
            Console.WriteLine("Moves the CyveTor database (SQL Server Compact) into the new storage (SQLite).");
            Console.WriteLine();
            Console.WriteLine("Options:");
            // Each option name, plus " <value>" if it takes one, is padded to 32 characters before
            // its help text.
            foreach (var option in MigrateCommand.Options)
                Console.WriteLine("  " + (option.Item1.Name + (option.Item1.HasValue ? " <value>" : string.Empty)).PadRight(32) + option.Item3);
        }
    }
}
