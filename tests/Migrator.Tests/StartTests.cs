/*
 * Tests the migrator's command-line entry point and the parts it is built from: the parser, the
 * settings built from options, the file copy used for backups, the service container and the
 * SQLite document store. Run captures console output while it drives Program.RunAsync to
 * completion. Each test works in its own temporary folder. MigrationResult.Completed is static
 * state shared across runs, so it is cleared before each test and again before any second run
 * within one test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.CommandLineParsing;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Infrastructure;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.Sequences;
using Xunit;

namespace Migrator.Tests
{
    public class StartTests : IDisposable
    {
        /// <summary>
        /// One folder per test instance, removed with everything in it by Dispose.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "migrator-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string dataDir;
        private readonly string tempDir;

        public StartTests()
        {
            dataDir = Path.Combine(root, "data");
            // Not created here; the backup test expects the run to place its copy there.
            tempDir = Path.Combine(root, "temp");
            Directory.CreateDirectory(dataDir);
            // The flag is static, so a value left by another test's run would carry over; clearing
            // it makes every test start with it false.
            MigrationResult.Completed = false;
        }

        public void Dispose() => Directory.Delete(root, true);

        private int Run(out string output, params string[] args)
        {
            // Console.Out is process-wide. The original writer is restored in finally even when
            // the run throws, and the output is captured either way.
            var console = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                // .Result blocks and wraps any failure in an AggregateException, which is why the
                // tests of failing starts use ThrowsAny.
                return Program.RunAsync(args, CancellationToken.None).Result;
            }
            finally
            {
                Console.SetOut(console);
                output = writer.ToString();
            }
        }

        [Fact]
        public void NoCommandOrAnotherCommandShowsHelpAndFails()
        {
            Assert.Equal(1, Run(out var output));
            Assert.Contains("Usage: Migrator migrate", output);
            // A capitalised command name counts as another command, so the help is shown again,
            // here listing the options.
            Assert.Equal(1, Run(out output, "Migrate", "--DataDir", dataDir));
            Assert.Contains("--SourceDatabaseFile", output);
        }

        [Fact]
        public void MigrateWithoutSourceDatabaseReportsItAndFails()
        {
            Assert.Equal(1, Run(out var output, "migrate", "--DataDir", dataDir, "--TempDir", tempDir));
            // With no --SourceDatabaseFile, the source defaults to CyveTor.sdf in the data folder.
            // Its absence is reported, and no target database is left behind.
            Assert.Contains("Could not access source database " + Path.Combine(dataDir, "CyveTor.sdf"), output);
            Assert.False(File.Exists(Path.Combine(dataDir, "CyveTorCore.db")));
        }

        [Fact]
        public void MigrateBacksUpSourceAndMovesNewDatabaseIntoPlace()
        {
            var source = SourceDatabase.Create(Path.Combine(dataDir, "CyveTor.sdf"));
            var length = new FileInfo(source).Length;

            Assert.Equal(0, Run(out var output, "migrate", "--DataDir", dataDir, "--TempDir", tempDir));

            // A successful run removes the source from the data folder and keeps a copy of the
            // same length in the temp folder as CyveTor.sdf.tmp. It also writes the SQLite
            // database into the data folder and records the storage type in AppSettings.json.
            Assert.Contains("Database migration completed", output);
            Assert.True(File.Exists(Path.Combine(dataDir, "CyveTorCore.db")));
            Assert.False(File.Exists(source));
            Assert.Equal(length, new FileInfo(Path.Combine(tempDir, "CyveTor.sdf.tmp")).Length);
            Assert.Contains("\"StorageType\": \"Sqlite\"", File.ReadAllText(Path.Combine(dataDir, "AppSettings.json")));
        }

        [Fact]
        public void GivenSourceFileIsKeptAndBrokenSourceStopsTheStart()
        {
            var source = SourceDatabase.Create(Path.Combine(root, "other", "Old.sdf"));
            // A source given by path is read where it is and, unlike the default source, left in
            // place.
            Assert.Equal(0, Run(out _, "migrate", "--DataDir", dataDir, "--TempDir", tempDir, "--SourceDatabaseFile", source));
            Assert.True(File.Exists(source));
            Assert.True(File.Exists(Path.Combine(dataDir, "CyveTorCore.db")));

            // Cleared again so the second run does not see the first run's completion.
            MigrationResult.Completed = false;
            File.WriteAllText(Path.Combine(dataDir, "Broken.sdf"), "not a database");
            // Passing a relative name, while a non-database file of that name sits in the data
            // folder, makes the run throw rather than return an exit code.
            Assert.ThrowsAny<Exception>(() => Run(out _, "migrate", "--DataDir", dataDir, "--TempDir", tempDir, "--SourceDatabaseFile", "Broken.sdf"));
        }

        [Fact]
        public void BackupCopiesASourceThatAnotherReaderHoldsOpen()
        {
            var source = SourceDatabase.Create(Path.Combine(dataDir, "CyveTor.sdf"));
            var reported = 0L;
            // The held stream lets other handles only read, so the copy must open the source
            // read-only to succeed; reported keeps the last total from the progress callback.
            using (new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
                FileHelper.CopyAsync(source, Path.Combine(root, "copy"), true, total => reported = total, CancellationToken.None).Wait();
            Assert.Equal(new FileInfo(source).Length, reported);
        }

        [Fact]
        public void ContainerScansTheProgramOnce()
        {
            // Builds the container from the program assembly alone and expects exactly one
            // SourceMigrationContext to resolve.
            var locator = new ApplicationConfigurator().WithAssembly(typeof(Program).Assembly).Configure();
            Assert.Single(locator.Resolve<IEnumerable<SourceMigrationContext>>());
        }

        [Fact]
        public void ParserTakesCommandThenKnownOptions()
        {
            Assert.Null(CommandLineParser.Parse(new string[0], CommandLineParameters.All));
            // Traced: --DataDir ends up as "a" from --datadir, and neither --unknown nor the later
            // --DataDir b replaces it. --Profiler takes no value and maps to an empty string.
            // --TempDir takes the next token even though it looks like an option.
            // --CyveTorPassword comes last with no value and is not recorded.
            var result = CommandLineParser.Parse(new[] { "migrate", "--datadir", "a", "--unknown", "--DataDir", "b", "--Profiler", "--TempDir", "--LogsDir", "--CyveTorPassword" }, CommandLineParameters.All);
            Assert.Equal("migrate", result.Command);
            Assert.Equal("a", result.Parameters["--DataDir"]);
            // Lookups succeed in either case: "--profiler" finds the value given as --Profiler.
            Assert.Equal(string.Empty, result.Parameters["--profiler"]);
            Assert.Equal("--LogsDir", result.Parameters["--TempDir"]);
            Assert.False(result.Parameters.ContainsKey("--CyveTorPassword"));
        }

        [Fact]
        public void OptionsBecomeAppSettings()
        {
            var settings = MigrateCommand.CreateAppSettings(CommandLineParser.Parse(
                new[] { "migrate", "--DataDir", dataDir, "--CyveTorPassword", "pw", "--SourceDatabaseFile", "x.sdf" }, CommandLineParameters.All)).Get();
            Assert.Equal(dataDir, settings.DatabaseDirectory);
            // Without --LogsDir the logs folder is Logs under the data folder, and a temp folder
            // is set even without --TempDir.
            Assert.Equal(Path.Combine(dataDir, "Logs"), settings["LogsDirectory"]);
            // The password and the source path pass through unchanged under their settings keys.
            Assert.Equal("pw", settings["CyveTorSourceDbPassword"]);
            Assert.Equal("x.sdf", settings["CyveTorSourceDbPath"]);
            Assert.NotNull(settings.TempDirectory);
        }

        public class Doc
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        [Fact]
        public void DocumentStoreNumbersUpsertsAndKeepsUniqueKeys()
        {
            var database = new SqliteDatabaseProvider().GetDatabase(new SqliteConnectionStringFactory().Create(Path.Combine(root, "t.db"), "", true));
            // Initialisation runs to completion before the store is configured or used.
            new DatabaseInitializationService(database).StartAsync(CancellationToken.None).Wait();
            var store = new SqlDocumentDatabase(database, new SqliteSequence());
            // The store assigns Ids on create, 1 and then 2 below. Names must be unique once
            // upper-cased.
            store.Configure(DocumentConfiguration.Create<Doc>().SetPrimaryKey(x => x.Id, true).SetCompositeUniqueKey(x => x.Name, k => k.ToUpperInvariant()));
            var none = CancellationToken.None;

            Assert.Equal(1, store.CreateAsync(new Doc { Name = "a" }, none).Result.Id);
            Assert.Equal(2, store.CreateAsync(new Doc { Name = "b" }, none).Result.Id);
            // Update replaces the stored document with the same id, so b becomes c. Id 7 does not
            // exist, so it is inserted with that id.
            store.UpdateAsync(new Doc { Id = 2, Name = "c" }, none).Wait();
            store.UpdateAsync(new Doc { Id = 7, Name = "d" }, none).Wait();
            // "A" upper-cases to the same key as "a", so this create fails on the unique key.
            Assert.ThrowsAny<Exception>(() => store.CreateAsync(new Doc { Name = "A" }, none).Result);
            using (var transaction = database.BeginTransactionAsync(none).Result)
            {
                // Reading inside a transaction gives a, c and d: b was replaced, the rejected A is
                // absent, and id 7 can be fetched by its id.
                Assert.Equal(new[] { "a", "c", "d" }, store.GetAsync<Doc>(transaction, DocumentQuery.All, none).Result.Select(d => d.Name));
                Assert.Equal(7, store.GetAsync<Doc>(transaction, DocumentQuery.All.WithIds("7"), none).Result.Single().Id);
            }
        }
    }
}
