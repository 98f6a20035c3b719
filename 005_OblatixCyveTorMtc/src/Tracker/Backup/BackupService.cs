using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Tracker.Backup
{
	/// <summary>
	/// Backs up the core database by copying its file into a backup directory.
	/// </summary>
	public class BackupService
	{
		public const string DatabaseFileName = "CyveTorCore.db";
		private const string DateFormat = "yyyy-MM-dd_HH-mm-ss-fff";
		private readonly ApplicationSettings _applicationSettings;

		public BackupService(ApplicationSettings applicationSettings)
		{
			_applicationSettings = applicationSettings;
		}

		/// <summary>
		/// Copies the database file to <paramref name="backupDirectory"/>. The file is named
		/// <paramref name="name"/> as given when <paramref name="date"/> is null, otherwise
		/// name_date.db; with <paramref name="keepCount"/> only the newest dated backups of that
		/// name stay. The copy keeps the database's own encryption, so the password is not needed.
		/// </summary>
		public void Backup(string backupDirectory, string name, DateTime? date, bool overwrite, int? keepCount,
			string password, Action<string> output, string databaseDirectory = null)
		{
			var databasePath = Path.Combine(databaseDirectory ?? _applicationSettings.DatabaseDirectory, DatabaseFileName);
			if (!File.Exists(databasePath))
				throw new FileNotFoundException("Database file not found: " + databasePath, databasePath);

			var extension = Path.GetExtension(DatabaseFileName);
			var fileName = date == null ? name : name + "_" + date.Value.ToString(DateFormat, CultureInfo.InvariantCulture) + extension;
			var backupPath = Path.Combine(backupDirectory, fileName);
			if (File.Exists(backupPath) && !overwrite)
				throw new IOException("Backup file already exists: " + backupPath);

			output("Backing up database " + databasePath + " to " + backupPath);
			Directory.CreateDirectory(backupDirectory);
			var tempPath = backupPath + ".tmp";
			File.Copy(databasePath, tempPath, true);
			if (File.Exists(backupPath))
				File.Delete(backupPath);
			File.Move(tempPath, backupPath);

			if (date != null && keepCount != null)
			{
				var oldBackups = Directory.GetFiles(backupDirectory, name + "_*" + extension)
					.Where(f => IsDatedBackup(Path.GetFileNameWithoutExtension(f), name))
					.OrderByDescending(f => f, StringComparer.Ordinal)
					.Skip(keepCount.Value);
				foreach (var oldBackup in oldBackups)
				{
					output("Deleting old backup " + oldBackup);
					File.Delete(oldBackup);
				}
			}
			output("Backup completed");
		}

		private static bool IsDatedBackup(string fileName, string name)
		{
			return fileName.Length == name.Length + 1 + DateFormat.Length && DateTime.TryParseExact(
				fileName.Substring(name.Length + 1), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
		}
	}
}
