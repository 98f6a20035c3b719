// Does the host's part for the plug-ins and no more: builds the real plug-in classes through the
// stand-in host (stubs/Oblatix.CyveTor.Client) and runs their jobs, printing what comes back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Plugins.Timelines;

internal static class Program
{
    private static int Main(string[] args)
    {
        var rest = args.Skip(1).ToArray();
        switch (args.Length > 0 ? args[0] : "")
        {
            // plug-ins
            case "google": return GoogleHost.Run(rest);
            case "exchange": return ExchangeHost.Run(rest);
            case "customtitle": return CustomTitleHost.Run(rest);
            case "outlook": return OutlookHost.Run(rest);
            default:
                Console.WriteLine("usage: PluginHost <plug-in> [arguments]  (see README)");
                return 1;
        }
    }

    internal static bool TryDate(string text, out DateTime date) =>
        DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);

    /// <summary>Runs a registered day view loader for one timeline and one day and waits for it; on an error
    /// prints "error: ..." and returns false.</summary>
    internal static bool TryLoadDay(IDayViewLoader loader, Timeline timeline, DateTime day, out DayViewLoadResult dayView)
    {
        var loaded = new TaskCompletionSource<KeyValuePair<DayViewLoadResult, Exception>>();
        loader.BeginLoad(new Dictionary<Timeline, object> { { timeline, null } }, day, day.AddDays(1),
            (results, error) => loaded.SetResult(new KeyValuePair<DayViewLoadResult, Exception>(results[timeline], error)));
        var result = loaded.Task.Result;
        dayView = result.Key;
        if (result.Value == null)
            return true;
        Console.WriteLine("error: " + result.Value.Message);
        return false;
    }
}
