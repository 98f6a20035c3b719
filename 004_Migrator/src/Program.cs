/*
 * Console entry point for the migrator. Main hooks an assembly-resolve handler that loads one
 * named assembly from a fixed location, preparing the file first when required. It also maps
 * Ctrl+C to a cancellation token and blocks on RunAsync. The static TotalTime stopwatch starts
 * when the class initialises and is reported on exit when PauseOnExit is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

internal partial class Program
{
	private static readonly Stopwatch TotalTime;

	private static bool PauseOnExit;

	static Program()
	{
		Program.TotalTime = Stopwatch.StartNew();
	}

	public Program()
	{
	}

	private static Assembly TryLoadDevMigratorAssembly(object sender, ResolveEventArgs args)
	{
		Assembly assembly;
		try
		{
			if (args.Name == ResourceLoader.LookupString(19933))
			{
				assembly = Program.LoadMigratorAssemblyFromStandardLocation();
			}
			else
			{
				// Returning null for any other name leaves resolution to the runtime's normal
				// handling.
				assembly = null;
			}
		}
		catch (Exception exception)
		{
			// Failures are written to stderr with the requesting assembly's location, and null is
			// returned so nothing escapes the handler.
			Console.Error.WriteLine(string.Format(ResourceLoader.LookupString(19511), args.Name, (args.RequestingAssembly == null ? null : args.RequestingAssembly.Location), exception));
			assembly = null;
		}
		return assembly;
	}

	private static Assembly LoadMigratorAssemblyFromStandardLocation()
	{
		String path = Path.Combine(ResourceLoader.LookupString(19481), ResourceLoader.LookupString(19457));
		String fileNameSuffix = ResourceLoader.LookupString(19574);
		FileInfo fileInfo = new FileInfo(Path.Combine(path, ResourceLoader.LookupString(19564) + fileNameSuffix));
		if (!fileInfo.Exists)
		{
			// The exception is caught in TryLoadDevMigratorAssembly, which logs the missing path.
			throw new Exception(fileInfo.FullName);
		}
		if (Program.ShouldPrepareAssemblyFile(fileInfo.FullName))
		{
			Program.PrepareAssemblyFile(fileInfo.FullName);
		}
		return Assembly.LoadFile(fileInfo.FullName);
	}

	private static int Main(string[] args)
	{
		int result = default(int);
		AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(Program.TryLoadDevMigratorAssembly);
		CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
		Console.CancelKeyPress += (object sender, ConsoleCancelEventArgs eventArgs) => {
			// Setting Cancel keeps the process alive so RunAsync can observe the cancelled token.
			eventArgs.Cancel = true;
			cancellationTokenSource.Cancel();
		};
		// Blocking on Result rethrows any failure of RunAsync as an AggregateException.
		result = Program.RunAsync(args, cancellationTokenSource.Token).Result;
		if (Program.PauseOnExit)
		{
			Program.LogElapsedTime(() => Program.TotalTime.Elapsed);
			Program.Log(string.Format(ResourceLoader.LookupString(19942), result));
			Console.ReadKey();
		}
		return result;
	}
}
