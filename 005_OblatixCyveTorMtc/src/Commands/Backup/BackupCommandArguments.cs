/*
 * Parses mtc backup arguments: the first argument is always the backup directory, and the rest are
 * /d, /f, /n, /o and /k options. Parsing stops at the first problem and stores it in Error, so
 * callers must check Error before trusting any other property.
 */
using System;
using System.Linq;

namespace Oblatix.CyveTor.Mtc.Commands.Backup
{
	public class BackupCommandArguments
	{
		public string Error { get; private set; }
		public string BackupDirectory { get; private set; }
		public string DatabaseDirectory { get; private set; }
		public string BackupFileName { get; private set; }
		public string BackupName { get; private set; }
		public bool OverwriteOld { get; private set; }
		public int? NoOfBackupsToKeep { get; private set; }

		public BackupCommandArguments(string[] args)
		{
			// With no arguments the loop reads nothing, and the later check reports "Backup
			// directory not set".
			if (args.Length > 0)
			{
				BackupDirectory = args[0];
			}

			// A repeated option overwrites its earlier value, and only "/o" must match exactly.
			foreach (var arg in args.Skip(1))
			{
				if (arg.StartsWith("/d:"))
				{
					DatabaseDirectory = GetArgumentValue(arg);
					if (String.IsNullOrEmpty(DatabaseDirectory))
					{
						Error = "Invalid database directory";
						return;
					}
				}
				else if (arg.StartsWith("/f:"))
				{
					BackupFileName = GetArgumentValue(arg);
					if (String.IsNullOrEmpty(BackupFileName))
					{
						Error = "Invalid backup file name";
						return;
					}
				}
				else if (arg.StartsWith("/n:"))
				{
					BackupName = GetArgumentValue(arg);
					if (String.IsNullOrEmpty(BackupName))
					{
						Error = "Invalid backup name";
						return;
					}
				}
				else if (arg == "/o")
				{
					OverwriteOld = true;
				}
				else if (arg.StartsWith("/k:"))
				{
					int count;
					// Zero, negatives and non-numbers are rejected, e.g. "/k:0" or "/k:x".
					if (!int.TryParse(GetArgumentValue(arg), out count) || count <= 0)
					{
						Error = "Invalid number of backups";
						return;
					}
					NoOfBackupsToKeep = count;
				}
				else
				{
					Error = "Invalid command argument: " + arg;
					return;
				}
			}

			if (BackupDirectory == null)
			{
				Error = "Backup directory not set";
				return;
			}

			if (BackupName != null && BackupFileName != null)
			{
				Error = "Backup name and file name cannot be both set";
				return;
			}

			// NoOfBackupsToKeep is null unless /k was given, and a null comparison is false, so /o
			// alone passes.
			if (OverwriteOld && NoOfBackupsToKeep > 0)
			{
				Error = "Overwrite old and number of backups to keep cannot be both set";
				return;
			}
		}

		/// <summary>
		/// Returns the trimmed text after the first colon, or null when there is no colon or only
		/// whitespace follows it; e.g. "/k: 3 " gives "3" and "/f:" gives null.
		/// </summary>
		private static string GetArgumentValue(string arg)
		{
			var pos = arg.IndexOf(':');
			if (pos != -1)
			{
				var value = arg.Substring(pos + 1);
				if (value.Trim() != "")
					return value.Trim();
			}
			return null;
		}
	}
}
