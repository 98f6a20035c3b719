/*
 * Appends one timestamped error line per call to a log file under local application data, creating
 * the folder first. FilePath can be reassigned to log elsewhere.
 */
using System;
using System.IO;

namespace Oblatix.CyveTor.Shared.Logging
{
	public static class ApplicationLog
	{
		public static string FilePath { get; set; } = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CyveTor", "Logs", "mtc.log");

		public static void WriteError(Exception exception)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} ERROR {exception}{Environment.NewLine}");
		}
	}
}
