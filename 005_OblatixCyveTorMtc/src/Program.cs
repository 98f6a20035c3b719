/*
 * Entry point of mtc. It loads settings from the environment, builds a command table keyed without
 * regard to case, and dispatches on the first argument. A missing or unknown command prints usage
 * and returns 1, help or success returns 0, and a cancelled command returns 2. Ctrl+C is hooked
 * only for commands that can cancel, and it cancels the token source shared with the export
 * command. Other exceptions leave Main unhandled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Oblatix.CyveTor.Common.Messaging;
using Oblatix.CyveTor.Mtc.Commands;
using Oblatix.CyveTor.Mtc.Commands.Backup;
using Oblatix.CyveTor.Mtc.Commands.Export;
using Oblatix.CyveTor.Mtc.Helpers;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Tracker.Backup;

namespace Oblatix.CyveTor.Mtc
{
	/// <summary>
	/// mtc &lt;command&gt; [arguments]: runs a command, "mtc &lt;command&gt; /?" shows its help, and
	/// no command or an unknown one lists the commands.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			var settings = ApplicationSettings.Load();
			using (var cancellationTokenSource = new CancellationTokenSource())
			{
				var commands = new Dictionary<string, ICommand>(StringComparer.OrdinalIgnoreCase)
				{
					{ "backup", new BackupCommand(settings, new BackupService(settings)) },
					{ "export", new ExportCommand(new MessageClient(settings.TrackerAddress), new CommandExecutionContext(cancellationTokenSource.Token)) }
				};

				if (args.Length == 0 || !commands.TryGetValue(args[0], out var command))
				{
					if (args.Length > 0)
						Output.WriteLine("Unknown command: {0}", args[0]);
					Output.WriteLine("Usage: mtc <command> [arguments]");
					Output.WriteLine("       mtc <command> /?   shows the help of a command");
					Output.WriteLine();
					foreach (var pair in commands)
						Output.WriteLine("  {0,-8} {1}", pair.Key, pair.Value.Info);
					return 1;
				}

				// Help runs only when "/?" is the sole argument after the command name. "mtc
				// backup /? x" runs the command with those arguments instead.
				if (args.Length == 2 && args[1] == "/?")
				{
					command.Help();
					return 0;
				}

				ConsoleCancelEventHandler onCancelKeyPress = (sender, eventArgs) =>
				{
					// Setting Cancel keeps the process alive, so the command can unwind and the
					// "Command cancelled" path runs.
					eventArgs.Cancel = true;
					cancellationTokenSource.Cancel();
				};
				if (command.CanCancel)
					Console.CancelKeyPress += onCancelKeyPress;
				try
				{
					// The command receives every argument except its own name.
					command.Execute(args.Skip(1).ToArray());
					return 0;
				}
				catch (OperationCanceledException)
				{
					Output.WriteLine("Command cancelled");
					return 2;
				}
				finally
				{
					// Unhooks the handler before the token source is disposed. Removing a handler
					// that was never added does nothing.
					Console.CancelKeyPress -= onCancelKeyPress;
				}
			}
		}
	}
}
