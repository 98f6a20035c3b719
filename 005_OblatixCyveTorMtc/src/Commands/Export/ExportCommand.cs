/*
 * Exports a local timeline to a file through the running tracker. After the arguments are parsed,
 * a MessageClient connects with a one-second timeout, and an ExportActivityRequest is streamed
 * with EnumerateAsync while progress messages are printed as percentages. Execute blocks on
 * ExecuteAsync using the execution context's cancellation token. Cancellation of that token
 * surfaces as OperationCanceledException, other failures are logged and printed, and the client is
 * disconnected whenever it is still connected at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Export.Messaging;
using Oblatix.CyveTor.Common.Messaging;
using Oblatix.CyveTor.Mtc.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

namespace Oblatix.CyveTor.Mtc.Commands.Export
{
	public class ExportCommand : ICommand
	{
		public const string InputDateFormat = "yyyy-M-d";
		private readonly MessageClient _messageClient;
		private readonly CommandExecutionContext _executionContext;
		public string Info
		{
			get { return "Exports timeline activities"; }
		}

		/// <summary>
		/// ExecuteAsync observes the execution context's token, so this command reports that it can
		/// be cancelled.
		/// </summary>
		public bool CanCancel
		{
			get { return true; }
		}

		public ExportCommand(MessageClient messageClient, CommandExecutionContext executionContext)
		{
			_messageClient = messageClient;
			_executionContext = executionContext;
		}

		public void Help()
		{
			Output.WriteLine(Info);
			Output.WriteLine();
			Output.WriteLine("Usage: mtc export <timeline schema> <file path> [/fd:<from date>] [/td:<to date>]");
			Output.WriteLine("                                                [/tab] [/q:<query filter>]");
			Output.WriteLine();
			Output.WriteLine("  <timeline schema>        Schema of local timeline to export");
			Output.WriteLine("                           Available schemas:");
			Output.WriteLine("                           CyveTor/Tags");
			Output.WriteLine("                           CyveTor/ComputerUsage");
			Output.WriteLine("                           CyveTor/Applications");
			Output.WriteLine("                           CyveTor/Documents");
			Output.WriteLine("  <file path>              Full path with file name");
			Output.WriteLine("  /fd:<from date>          From date (yyyy-mm-dd)");
			Output.WriteLine("  /td:<to date>            To date (yyyy-mm-dd)");
			Output.WriteLine("  /tab                     Use Tab-separated values(TSV) format ");
			Output.WriteLine("                           (default format is Comma-separated values(CSV))");
			Output.WriteLine("  /q:<query filter>        Filter");
			Output.WriteLine();
			Output.WriteLine("Example: mtc export CyveTor/Tags C:\\path\\filename.csv /fd:2017-1-1 /td:2017-1-31");
		}

		public CommandResult Execute(string[] args)
		{
			try
			{
				return ExecuteAsync(args, _executionContext.CancellationToken).Result;
			}
			catch (AggregateException ex)
			{
				// Blocking on Result wraps failures in AggregateException. When the first inner
				// exception is a cancellation, it is thrown unwrapped so the caller sees
				// OperationCanceledException; anything else rethrows the AggregateException.
				var flattened = ex.Flatten();
				if (flattened.InnerException is OperationCanceledException) 
					throw flattened.InnerException;
				throw;
			}
		}

		public async Task<CommandResult> ExecuteAsync(string[] args, CancellationToken cancellationToken)
		{
			var arguments = new ExportCommandArguments(args);
			if (!String.IsNullOrEmpty(arguments.Error))
			{
				Output.WriteLine(arguments.Error);
				return new CommandResult();
			}

			try
			{
				try
				{
					// A TimeoutException means the tracker could not be reached within one second.
					// It is reported and an empty result is returned, and the finally block still
					// runs.
					await _messageClient.ConnectAsync(TimeSpan.FromSeconds(1), cancellationToken).ConfigureAwait(false);
				}
				catch (TimeoutException)
				{
					Output.WriteLine("Unable to establish connection with CyveTor Tracker. Export command requires CyveTor Tracker to be running.");
					return new CommandResult();
				}

				// Path.GetFullPath makes a relative path absolute against this process's current
				// directory before it goes into the request. The export always orders ascending
				// and excludes overnight inactivity.
				await ExportAsync(arguments.TimelineSchema, Path.GetFullPath(arguments.FilePath), arguments.From, arguments.To,
					arguments.Delimiter, true, arguments.QueryText, false, cancellationToken).ConfigureAwait(false);
			}
			catch (OperationCanceledException ex) when (ex.CancellationToken == cancellationToken)
			{
				// Only cancellation of this command's own token escapes. An
				// OperationCanceledException carrying another token falls to the general handler
				// and is logged as an error.
				throw;
			}
			catch (MessageHandlerException ex)
			{
				ApplicationLog.WriteError(ex);
				Output.WriteLine(
					"Error exporting timeline: " + ex.ExceptionInfo.Message + "\nSee log for more details:\n" +
					ApplicationLog.FilePath);
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
				Output.WriteLine("Error exporting timeline: " + ex.Message + "\nSee log for more details:\n" +
				                 ApplicationLog.FilePath);
			}
			finally
			{
				// Disconnect uses CancellationToken.None so it still runs after the command's
				// token has been cancelled.
				if (_messageClient.IsConnected)
				{
					await _messageClient.DisconnectAsync(CancellationToken.None).ConfigureAwait(false);
				}
			}
			return new CommandResult();
		}

		private async Task ExportAsync(
			string timelineSchema, string fileName, int? fromDate, int? toDate, ExportFileDelimiter fileDelimiter, bool orderAscending,
			string queryText, bool showOvernightInactivity, CancellationToken cancellationToken)
		{
			// Starting at -1 guarantees the first report is printed, even 0%.
			var lastReportedProgress = -1;
			
			await _messageClient.EnumerateAsync(new ExportActivityRequest(timelineSchema, fileName, fromDate, toDate,
					fileDelimiter, orderAscending, queryText, showOvernightInactivity, false), (progress, token) =>
				{
					ReportProgress(progress.CurrentProgress, progress.MaximumProgress);
					return Task.FromResult(true);
				}, cancellationToken).ConfigureAwait(false);

			// Forces a final 100% after enumeration ends, which is printed only if the last report
			// was not already 100.
			ReportProgress(100, 100);

			void ReportProgress(int currentProgress, int maximumProgress)
			{
				// The ratio is rounded to one decimal before scaling, so output moves in 10% steps
				// and repeats are suppressed; e.g. 37 of 100 gives 0.37, which rounds to 0.4 and
				// prints 40%.
				var progress = (int) (Math.Round((double) currentProgress / maximumProgress, 1) * 100);
				if (progress != lastReportedProgress)
				{
					WriteCurrentProgress(lastReportedProgress = progress);
				}
			}
		}

		static void WriteCurrentProgress(int progress)
		{
			Output.WriteLine($"{progress}%");
		}
	}
}
