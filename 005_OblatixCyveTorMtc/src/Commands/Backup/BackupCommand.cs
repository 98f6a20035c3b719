/*
 * Runs a database backup from command-line arguments. BackupCommandArguments parses and validates
 * them. BackupService.Backup then receives the resolved backup directory, a name, an optional
 * timestamp, the overwrite and retention options, the local password, the database directory and a
 * callback that echoes service messages to Output. Parse errors and backup exceptions are both
 * printed as text, and both paths still return an empty CommandResult, so the result does not show
 * whether the backup succeeded.
 */
using System;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Tracker.Backup;

namespace Oblatix.CyveTor.Mtc.Commands.Backup
{
	public class BackupCommand : ICommand
	{
		private readonly ApplicationSettings _applicationSettings;
		private readonly BackupService _backupService;

		public string Info
		{
			get { return "Creates CyveTor database backup"; }
		}

		/// <summary>
		/// Backup runs synchronously without a cancellation token, so the command reports that it
		/// cannot be cancelled.
		/// </summary>
		public bool CanCancel
		{
			get { return false; }
		}

		/// <summary>
		/// Each backup is named from the /f file name, the /n name, or "CyveTorCore" by default.
		/// </summary>
		public BackupCommand(ApplicationSettings applicationSettings, BackupService backupService)
		{
			_applicationSettings = applicationSettings;
			_backupService = backupService;
		}

		public void Help()
		{
			Output.WriteLine(Info);
			Output.WriteLine();
			Output.WriteLine("Usage: mtc backup <backup directory> [/d:<db directory>]");
			Output.WriteLine("                                     [/f:<file name> | /n:<name>]");
			Output.WriteLine("                                     [/o | /k:<keep backup count>]");
			Output.WriteLine();
			Output.WriteLine("  <backup directory> Backup directory");
			Output.WriteLine("  /d:<db directory>  Database directory");
			Output.WriteLine("                     If not set, default database directory will be used");
			Output.WriteLine("  /f:<name>          Backup file name");
			Output.WriteLine("  /n:<name>          Backup name");
			Output.WriteLine("                     File name will be generated using current date");
			Output.WriteLine("  /o                 Overwrite existing backup");
			Output.WriteLine("  /k:<keep count>    Number of backups to keep - older backups will be deleted");
			Output.WriteLine("");
			Output.WriteLine("Example:  mtc backup c:\\backup");
		}

		public CommandResult Execute(string[] args)
		{
			var arguments = new BackupCommandArguments(args);
			if (!String.IsNullOrEmpty(arguments.Error))
			{
				Output.WriteLine(arguments.Error);
				return new CommandResult();
			}

			try
			{
				// A timestamp from Clock is passed only when no /f file name was given: /n names
				// and the default get the current time, while an explicit file name is passed with
				// a null date. The password is null when LocalSettings is null.
				_backupService.Backup(
					DirectoryVariablesResolver.ResolveDirectoryVariables(arguments.BackupDirectory, _applicationSettings.InstanceName),
					arguments.BackupFileName ?? arguments.BackupName ?? "CyveTorCore",
					arguments.BackupFileName == null ? Clock.DateTimeNow.Invoke() : (DateTime?) null, arguments.OverwriteOld,
					arguments.NoOfBackupsToKeep, _applicationSettings.LocalSettings?.Password, 
					message =>
					{
						Output.WriteLine(message);
					}, arguments.DatabaseDirectory);
			}
			catch (Exception ex)
			{
				// The full exception goes to the application log, while the console gets only the
				// message and the log path.
				ApplicationLog.WriteError(ex);
				Output.WriteLine("Error backing up database: {0}", ex.Message);
				Output.WriteLine("See log for more details: {0}", ApplicationLog.FilePath);
			}
			return new CommandResult();
		}
	}
}
