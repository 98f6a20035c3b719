using System;
using System.Diagnostics;
using System.IO;

namespace Oblatix.CyveTor.Shared.Logging
{
    /// <summary>
    /// The program's log: lines go to Migrator.log in the logs folder. Profile blocks log their
    /// elapsed time only when profiling is on (--Profiler).
    /// </summary>
    public static class Log
    {
        private static readonly object sync = new object();

        public static string FilePath { get; private set; }

        public static bool ProfilingEnabled { get; private set; }

        public static void Configure(string logsDirectory, bool profilingEnabled)
        {
            // A null or empty folder turns logging off, because Write then returns at once.
            FilePath = string.IsNullOrEmpty(logsDirectory) ? null : Path.Combine(logsDirectory, "Migrator.log");
            ProfilingEnabled = profilingEnabled;
        }

        public static void Info(string message) => Write("INFO", message);

        public static void Debug(string message) => Write("DEBUG", message);

        public static IDisposable ProfileBlock(string name, object properties)
        {
            // The empty scope does nothing on Dispose, so callers can always use "using".
            if (!ProfilingEnabled)
                return new Scope(null);
            var stopwatch = Stopwatch.StartNew();
            // Properties are written with their ToString. The time is counted from the call to
            // Dispose.
            return new Scope(() => Write("PROFILE", name + (properties == null ? string.Empty : " " + properties) + ": " + stopwatch.ElapsedMilliseconds + " ms"));
        }

        private static void Write(string level, string message)
        {
            if (FilePath == null)
                return;
            // The lock keeps lines appended from several threads of this process from mixing.
            lock (sync)
            {
                // The folder is created on every write, so logging goes on if the folder is
                // removed during the run.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.AppendAllText(FilePath, DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message + Environment.NewLine);
            }
        }

        private sealed class Scope : IDisposable
        {
            private Action onDispose;

            public Scope(Action onDispose)
            {
                this.onDispose = onDispose;
            }

            public void Dispose()
            {
                onDispose?.Invoke();
                // Clearing the action makes a second Dispose log nothing.
                onDispose = null;
            }
        }
    }

    public static class LogExtensions
    {
        public static IDisposable LogActivity(this object source, string name) => Log.ProfileBlock(name, null);

        public static void LogDebug(this object source, string category, string message) => Log.Debug(category + ": " + message);
    }
}

namespace Oblatix.CyveTor.Shared.Logs.Extensions
{
    public static class LogScopeExtensions
    {
        /// <summary>
        /// The name is prefixed with the runtime type name, as in "MigrateCommand.Run".
        /// </summary>
        public static IDisposable Log(this object source, string name) => Oblatix.CyveTor.Shared.Logging.Log.ProfileBlock(source.GetType().Name + "." + name, null);
    }
}

namespace Oblatix.CyveTor.Common.Logging
{
    public sealed class LogHelper
    {
        public static readonly LogHelper Global = new LogHelper();

        public LogScope CreateScope() => new LogScope();
    }

    public sealed class LogScope : IDisposable
    {
        public LogScope WithProperty(string name, object value)
        {
            // The line is written at once; disposing the scope does nothing.
            Oblatix.CyveTor.Shared.Logging.Log.Debug(name + " = " + value);
            return this;
        }

        public void Dispose()
        {
        }
    }
}
