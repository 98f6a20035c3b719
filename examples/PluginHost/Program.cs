// Does the host's part for the plug-ins and no more: builds the real plug-in classes through the
// stand-in host (stubs/Oblatix.CyveTor.Client) and runs their jobs, printing what comes back.
using System;
using System.Linq;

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
}
