using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator;
using CyveTor.Client.Win.Migrator.CommandLineParsing;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Infrastructure;
using Oblatix.CyveTor.Shared.StartupServices;

internal partial class Program
{
	/// <summary>
	/// Parses the command line, builds the container with the options as app settings, adds the
	/// migrate start-up services and runs the controller, whose result is the exit code.
	/// </summary>
	internal static async Task<int> RunAsync(string[] args, CancellationToken cancellationToken)
	{
		var commandLine = CommandLineParser.Parse(args, CommandLineParameters.All)
			?? new CommandLineParserResult(null, new System.Collections.Generic.Dictionary<string, string>());
		var registry = new StartupServiceRegistry();
		var serviceLocator = new ApplicationConfigurator()
			.WithAssembly(typeof(Program).Assembly)
			.WithInstance(commandLine)
			.WithInstance(MigrateCommand.CreateAppSettings(commandLine))
			.WithInstance<IStartupServiceRegistry>(registry)
			.Configure();
		registry.AddMigrateCommandStartupServices();
		return await serviceLocator.Resolve<ApplicationController>().RunAsync(cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// A file that came from another computer carries a zone mark, which stops it from loading.
	/// </summary>
	private static bool ShouldPrepareAssemblyFile(string path) => File.Exists(path + ":Zone.Identifier");

	private static void PrepareAssemblyFile(string path) => File.Delete(path + ":Zone.Identifier");

	private static void LogElapsedTime(Func<TimeSpan> elapsed) => Program.Log("Elapsed time: " + elapsed());

	private static void Log(string message)
	{
		Console.WriteLine(message);
		Oblatix.CyveTor.Shared.Logging.Log.Info(message);
	}
}
