using System;

namespace Oblatix.CyveTor.Common
{
	public static class DirectoryVariablesResolver
	{
		/// <summary>
		/// Replaces %InstanceName% with the instance name and %NAME% with environment variables.
		/// </summary>
		public static string ResolveDirectoryVariables(string directory, string instanceName)
		{
			return Environment.ExpandEnvironmentVariables(directory.Replace("%InstanceName%", instanceName));
		}
	}
}
