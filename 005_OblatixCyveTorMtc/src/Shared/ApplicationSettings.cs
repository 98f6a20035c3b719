using System;
using System.IO;

namespace Oblatix.CyveTor.Shared
{
	/// <summary>
	/// Settings of the current CyveTor instance, read from environment variables with defaults.
	/// </summary>
	public class ApplicationSettings
	{
		public string InstanceName { get; set; }
		public string DatabaseDirectory { get; set; }
		/// <summary>
		/// "host:port" on which the running tracker accepts messages.
		/// </summary>
		public string TrackerAddress { get; set; }
		public LocalSettings LocalSettings { get; set; }

		public static ApplicationSettings Load()
		{
			var instanceName = Get("CYVETOR_INSTANCE_NAME", "CyveTor");
			return new ApplicationSettings
			{
				InstanceName = instanceName,
				DatabaseDirectory = Get("CYVETOR_DATABASE_DIRECTORY",
					Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), instanceName, "Database")),
				TrackerAddress = Get("CYVETOR_TRACKER_ADDRESS", "localhost:47931"),
				LocalSettings = new LocalSettings()
			};
		}

		private static string Get(string name, string defaultValue)
		{
			var value = Environment.GetEnvironmentVariable(name);
			return String.IsNullOrEmpty(value) ? defaultValue : value;
		}
	}

	public class LocalSettings
	{
		public string Password { get; set; }
	}
}
