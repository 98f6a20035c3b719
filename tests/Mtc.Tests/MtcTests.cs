/*
 * Tests the command-line tool by calling Program.Main with the console captured, then checking the
 * printed text and written files. Each test gets a temp directory holding a fake core database,
 * and points the tool at it through environment variables. A tracker address on a loopback port
 * found free at setup is set the same way. The clock is pinned so backup names are predictable,
 * and Dispose restores the real clock. Export tests start a local tracker server that answers from
 * a text file. Environment variables, clock and console are process-wide, so parallel test runs
 * are turned off.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Oblatix.CyveTor.Common.Messaging;
using Oblatix.CyveTor.Mtc;
using Oblatix.CyveTor.Mtc.Commands.Export;
using Oblatix.CyveTor.Mtc.Helpers;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logging;
using TrackerServer = TrackerStandIn.TrackerServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mtc.Tests
{
	public class MtcTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "mtc-tests-" + Guid.NewGuid().ToString("N"));
		private readonly string _backups;

		public MtcTests()
		{
			_backups = Path.Combine(_dir, "backups");
			Directory.CreateDirectory(_dir);
			File.WriteAllText(Path.Combine(_dir, "CyveTorCore.db"), "core");
			Environment.SetEnvironmentVariable("CYVETOR_DATABASE_DIRECTORY", _dir);
			// Binding to port 0 lets the OS pick a free port, which is then released for the
			// tracker address.
			Environment.SetEnvironmentVariable("CYVETOR_TRACKER_ADDRESS", "localhost:" + FreePort());
			ApplicationLog.FilePath = Path.Combine(_dir, "mtc.log");
			// Backup file names are built from this fixed time.
			Clock.DateTimeNow = () => new DateTime(2017, 1, 31, 14, 5, 0);
		}

		public void Dispose()
		{
			Clock.DateTimeNow = () => DateTime.Now;
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// Runs the tool in process and returns all it printed. Carriage returns are removed and
		/// the text is trimmed, so assertions don't depend on line endings.
		/// </summary>
		private static string Run(params string[] args)
		{
			var writer = new StringWriter();
			var console = Console.Out;
			Console.SetOut(writer);
			try
			{
				Program.Main(args);
			}
			finally
			{
				Console.SetOut(console);
			}
			return writer.ToString().Replace("\r", "").Trim();
		}

		private static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint) listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private string[] Backups()
		{
			// File names only, sorted so the comparison order is stable.
			return Directory.GetFiles(_backups).Select(Path.GetFileName).OrderBy(f => f).ToArray();
		}

		[Fact]
		public void Start_ListsCommandsAndShowsHelp()
		{
			// With no arguments the tool lists its commands; an unknown command and the /? help
			// are checked as well.
			var list = Run();
			Assert.Contains("backup   Creates CyveTor database backup", list);
			Assert.Contains("export   Exports timeline activities", list);
			Assert.StartsWith("Unknown command: nope", Run("nope"));
			Assert.Contains("Usage: mtc export <timeline schema>", Run("export", "/?"));
		}

		[Fact]
		public void Backup_CopiesDatabaseUnderDatedName()
		{
			var output = Run("backup", _backups);

			// Name pattern: database base name, underscore, then the clock time as year-month-day,
			// hour-minute-second and milliseconds with the .db extension. The content is a plain
			// copy.
			Assert.Equal(new[] { "CyveTorCore_2017-01-31_14-05-00-000.db" }, Backups());
			Assert.Equal("core", File.ReadAllText(Path.Combine(_backups, Backups()[0])));
			Assert.EndsWith("Backup completed", output);
		}

		[Theory]
		[InlineData("Backup directory not set")]
		[InlineData("Invalid database directory", "b", "/d:")]
		[InlineData("Invalid backup file name", "b", "/f: ")]
		[InlineData("Invalid backup name", "b", "/n:")]
		[InlineData("Invalid number of backups", "b", "/k:0")]
		[InlineData("Invalid command argument: /x{", "b", "/x{")]
		[InlineData("Backup name and file name cannot be both set", "b", "/f:a", "/n:b")]
		[InlineData("Overwrite old and number of backups to keep cannot be both set", "b", "/o", "/k:2")]
		public void Backup_RejectsBadArguments(string error, params string[] args)
		{
			// Each case prefixes backup to its arguments and expects exactly one error line; the
			// first case passes no backup directory.
			Assert.Equal(error, Run(new[] { "backup" }.Concat(args).ToArray()));
		}

		[Fact]
		public void Backup_FileNameIsKeptAndReplacedOnlyWithOverwrite()
		{
			var other = Path.Combine(_dir, "other");
			Directory.CreateDirectory(other);
			File.WriteAllText(Path.Combine(other, "CyveTorCore.db"), "other");

			Run("backup", _backups, "/f:fixed.bak");
			// A fixed file name that already exists is refused, and the first copy is left
			// unchanged.
			Assert.StartsWith("Error backing up database: Backup file already exists", Run("backup", _backups, "/f:fixed.bak", "/d:" + other));
			Assert.Equal("core", File.ReadAllText(Path.Combine(_backups, "fixed.bak")));
			// With /o the existing file is replaced by the database from the /d directory.
			Run("backup", _backups, "/f:fixed.bak", "/d:" + other, "/o");
			Assert.Equal("other", File.ReadAllText(Path.Combine(_backups, "fixed.bak")));
		}

		[Fact]
		public void Backup_KeepsOnlyNewestOfName()
		{
			Directory.CreateDirectory(_backups);
			// A file named with the x_y prefix must not count as a backup of name x.
			File.WriteAllText(Path.Combine(_backups, "x_y_2000-01-01_00-00-00-000.db"), "");
			for (var day = 1; day <= 3; day++)
			{
				Clock.DateTimeNow = () => new DateTime(2017, 1, day);
				Run("backup", _backups, "/n:x", "/k:2");
			}

			// Three runs on successive days with /k:2 leave the two newest x backups; the oldest
			// is removed and the x_y file stays.
			Assert.Equal(new[] { "x_2017-01-02_00-00-00-000.db", "x_2017-01-03_00-00-00-000.db", "x_y_2000-01-01_00-00-00-000.db" }, Backups());
		}

		[Fact]
		public void Export_WritesRowsInRangeThroughTracker()
		{
			var data = Path.Combine(_dir, "data.txt");
			// Columns are start, end, schema and name; one name contains a comma.
			File.WriteAllLines(data, new[]
			{
				"2016-12-31 09:00,2016-12-31 10:00,CyveTor/Tags,Before",
				"2017-01-31 08:00,2017-01-31 09:00,CyveTor/Tags,Last, day",
				"2017-01-05 09:00,2017-01-05 10:30,CyveTor/Tags,First",
				"2017-01-06 09:00,2017-01-06 10:30,CyveTor/Documents,Other schema",
				"2017-02-01 08:00,2017-02-01 09:00,CyveTor/Tags,After"
			});
			var file = Path.Combine(_dir, "out.csv");
			var tracker = new TrackerServer(data, Environment.GetEnvironmentVariable("CYVETOR_TRACKER_ADDRESS"));
			tracker.Start();
			try
			{
				// The range keeps the two rows of the schema dated inside it, including the one on
				// the to day itself, so that day counts as inclusive. Rows outside the range and
				// rows of the other schema are left out, and progress is printed as 0%, 50% and
				// 100%.
				var output = Run("export", "CyveTor/Tags", file, "/fd:2017-1-1", "/td:2017-01-31");
				Assert.Equal(new[] { "0%", "50%", "100%" }, output.Split('\n'));
				// The rows come out in start order, not file order, and the name with a comma is
				// quoted.
				Assert.Equal(new[] { "Start,End,Name", "2017-01-05 09:00,2017-01-05 10:30,First", "2017-01-31 08:00,2017-01-31 09:00,\"Last, day\"" },
					File.ReadAllLines(file));

				Assert.StartsWith("Error exporting timeline: Unknown timeline schema 'CyveTor/Nope'", Run("export", "CyveTor/Nope", file));
			}
			finally
			{
				// Stopped in finally so a failed assertion doesn't leave the port held for later
				// tests.
				tracker.Stop();
			}
		}

		[Theory]
		[InlineData("File path not set")]
		[InlineData("Invalid 'from date' parameter", "s", "f", "/fd:2017-13-1", "/td:2017-1-1")]
		[InlineData("Invalid 'to date' parameter", "s", "f", "/td:x")]
		[InlineData("When limiting export date, both 'from' and 'to' parameters have to be specified.", "s", "f", "/fd:2017-1-1")]
		[InlineData("Invalid command argument: /zz", "s", "f", "/zz")]
		public void Export_RejectsBadArguments(string error, params string[] args)
		{
			// Each case prefixes export and expects the single error line; the first passes no
			// schema or file.
			Assert.Equal(error, Run(new[] { "export" }.Concat(args).ToArray()));
		}

		[Fact]
		public void Export_WithoutTracker_ReportsNoConnection()
		{
			// Nothing listens on the chosen port in this test, so the connection fails.
			Assert.Equal("Unable to establish connection with CyveTor Tracker. Export command requires CyveTor Tracker to be running.",
				Run("export", "CyveTor/Tags", Path.Combine(_dir, "out.csv")));
		}

		[Fact]
		public void Export_Cancelled_ThrowsToTheStart()
		{
			// The execution context carries an already cancelled token.
			var command = new ExportCommand(new MessageClient(Environment.GetEnvironmentVariable("CYVETOR_TRACKER_ADDRESS")),
				new CommandExecutionContext(new CancellationToken(true)));

			// Cancellation escapes Execute as an OperationCanceledException rather than being
			// turned into printed text.
			Assert.ThrowsAny<OperationCanceledException>(() => command.Execute(new[] { "CyveTor/Tags", "out.csv" }));
		}
	}
}
