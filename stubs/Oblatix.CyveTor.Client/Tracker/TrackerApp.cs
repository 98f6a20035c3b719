// Stand-in for the tracker application's log and settings that its plug-ins (006) call: errors go
// to standard error. Not the real tracker.
using System;

namespace CyveTor.Client.Tracker.Win.Tracker
{
    public static class App
    {
        public static void LogException(Exception exception) => Oblatix.CyveTor.Shared.Logging.Log.Error(exception.ToString());
    }
}

namespace Oblatix.CyveTor.Shared.Logging
{
    public static class Log
    {
        public static void Error(string message) => Console.Error.WriteLine(message);
    }
}

namespace Oblatix.CyveTor.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        string DataDirectory { get; }
    }
}
