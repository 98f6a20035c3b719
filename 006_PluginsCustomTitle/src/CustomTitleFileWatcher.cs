/*
 * Watches one file path and raises Changed when that file is created, changed, deleted or renamed
 * away, or when its folder is renamed in a way that moves the file. Start builds two
 * FileSystemWatcher instances rooted two directory levels above the path, both including
 * subdirectories. The first is filtered on the file name and reports content events and renames.
 * The second is unfiltered and reports only renames, so that folder renames are seen. Start, Stop
 * and the change handler share one lock, and Start calls Stop first, so calling Start again
 * replaces both watchers.
 */
using System;
using System.IO;
using Oblatix.CyveTor.Shared.Logging;

namespace Plugins.CustomTitle
{
	public class CustomTitleFileWatcher
	{
		readonly object @lock = new object();

		FileSystemWatcher folderWatcher;
		FileSystemWatcher customTitleFileWatcher;
		readonly string customTitleFilePath;
		private readonly string customTitleFileDirectory;
		private readonly string customTitleFileParentDirectory;
		private readonly string customTitleFileName;

		/// <summary>
		/// Splits the path once: C:\a\b\title.txt gives the name title.txt, the directory C:\a\b
		/// and the parent C:\a, where both watchers are rooted.
		/// </summary>
		public CustomTitleFileWatcher(string path)
		{
			this.customTitleFilePath = path;
			this.customTitleFileName = Path.GetFileName(path);
			this.customTitleFileDirectory = Path.GetDirectoryName(path);
			this.customTitleFileParentDirectory = Path.GetDirectoryName(this.customTitleFileDirectory);
		}

		public static CustomTitleFileWatcher Create(string path)
		{
			return new CustomTitleFileWatcher(path);
		}

		/// <summary>
		/// Write-only switch: true restarts watching through Start, and false tears it down through
		/// Stop.
		/// </summary>
		public bool EnableRaisingEvents
		{
			set { if (value) Start(); else Stop(); }
		}

		public void Start()
		{
			lock (@lock)
			{
				try
				{
					Stop();

					// Rooting at the parent lets renames of the file's own directory be observed.
					// Because the name filter also matches in any subfolder, the handlers still
					// compare full paths.
					customTitleFileWatcher = new FileSystemWatcher(this.customTitleFileParentDirectory, this.customTitleFileName);
					customTitleFileWatcher.IncludeSubdirectories = true;

					customTitleFileWatcher.Created += FileWatcher_OnFileChanged;
					customTitleFileWatcher.Changed += FileWatcher_OnFileChanged;
					customTitleFileWatcher.Deleted += FileWatcher_OnFileChanged;
					customTitleFileWatcher.Renamed += FileWatcher_OnFileRenamed;

					customTitleFileWatcher.EnableRaisingEvents = true;

					folderWatcher = new FileSystemWatcher(this.customTitleFileParentDirectory);
					folderWatcher.IncludeSubdirectories = true;

					folderWatcher.Renamed += FileWatcher_OnFileRenamed;

					folderWatcher.EnableRaisingEvents = true;
				}
				catch (Exception e)
				{
					// Failures, such as a missing parent directory, are logged rather than thrown,
					// and the caller then gets no notifications.
					Log.Error("Failed to start watching custom title file for changes: " + e);
				}
			}
		}

		public void Stop()
		{
			lock (@lock)
			{
				if (customTitleFileWatcher != null)
				{
					// Events are disabled before the handlers are detached and the watcher
					// disposed. Nulling the fields afterwards makes repeated Stop calls do
					// nothing.
					customTitleFileWatcher.EnableRaisingEvents = false;

					customTitleFileWatcher.Created -= FileWatcher_OnFileChanged;
					customTitleFileWatcher.Changed -= FileWatcher_OnFileChanged;
					customTitleFileWatcher.Deleted -= FileWatcher_OnFileChanged;
					customTitleFileWatcher.Renamed -= FileWatcher_OnFileRenamed;

					customTitleFileWatcher.Dispose();

					customTitleFileWatcher = null;
				}

				if (folderWatcher != null)
				{
					folderWatcher.EnableRaisingEvents = false;

					folderWatcher.Renamed -= FileWatcher_OnFileRenamed;

					folderWatcher.Dispose();

					folderWatcher = null;
				}

			}
		}

		private void FileWatcher_OnFileChanged(object sender, FileSystemEventArgs e)
		{
			lock (@lock)
			{
				// A null watcher means Stop has run, so events still queued from a disposed
				// watcher are dropped.
				if (customTitleFileWatcher != null)
				{
					// special case for differently capitalized drive letters (like Q: and q:)
					if (e.FullPath.Equals(customTitleFilePath, StringComparison.CurrentCultureIgnoreCase))
					{
						OnChanged();
					}
				}
			}
		}

		private void FileWatcher_OnFileRenamed(object sender, RenamedEventArgs e)
		{
			// the folder containing the watched file was renamed (or another folder was renamed to it) and the
			// file is found in the renamed folder, or the watched file itself has been renamed
			if ((e.OldFullPath.Equals(customTitleFileDirectory, StringComparison.CurrentCultureIgnoreCase)
				 && File.Exists(Path.Combine(e.FullPath, customTitleFileName)))
				 || (e.FullPath.Equals(customTitleFileDirectory, StringComparison.CurrentCultureIgnoreCase)
					 && File.Exists(Path.Combine(e.FullPath, customTitleFileName)))
				 || e.OldFullPath.Equals(customTitleFilePath, StringComparison.CurrentCultureIgnoreCase))
			{
				OnChanged();
			}
		}

		private void OnChanged()
		{
			EventHandler handler = Changed;
			if (handler != null) handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Initialised with an empty delegate so the event field starts out non-null.
		/// </summary>
		public event EventHandler Changed = delegate {};
	}
}
