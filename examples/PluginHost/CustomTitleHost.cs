// Does the tracker's part for the custom-title plug-in (006): loads its PluginRegistrator through
// the stand-in host and asks the document retriever it registers for the document of each window.
using System;
using System.IO;
using System.Linq;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Oblatix.CyveTor.Client;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using Plugins.CustomTitle;

/// <summary>
/// Arguments that start with -- are options and all others are positional. Only zero positional
/// arguments (read lines from standard input) or two (one application and title) are accepted; one,
/// or three or more, print the usage and return 1.
/// </summary>
internal static class CustomTitleHost
{
    private class AppSettingsSnapshot : IGlobalAppSettingsSnapshot
    {
        public string DataDirectory { get; set; }
    }

    public static int Run(string[] args)
    {
        var positional = args.Where(a => !a.StartsWith("--")).ToArray();
        if (positional.Length != 0 && positional.Length != 2)
        {
            Console.WriteLine("usage: PluginHost customtitle [--plugin-dir=DIR] [--data-dir=DIR] [--app-data-dir=DIR] [APPLICATION TITLE]");
            Console.WriteLine("       without APPLICATION TITLE, reads lines APPLICATION<TAB>TITLE from standard input");
            return 1;
        }
        // Option returns the last --name=value given, so a repeated option overrides earlier ones.
        // The value is everything after the '=', which is name.Length + 3 characters in: for
        // --data-dir=D:\x the name data-dir has 8 characters, so the value starts at 11 and gives
        // D:\x. An option with nothing after '=' gives an empty string, not the fallback.
        string Option(string name, string fallback) =>
            args.Where(a => a.StartsWith("--" + name + "=")).Select(a => a.Substring(name.Length + 3)).LastOrDefault() ?? fallback;
        var appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CyveTor");

        var host = new PluginHost();
        host.RegisterInstance<IGlobalAppSettingsSnapshot>(new AppSettingsSnapshot { DataDirectory = Option("app-data-dir", appData) });
        // PluginDirectory defaults to the folder of the plug-in's own assembly. DataDirectory
        // defaults to Plugins\CustomTitle under the local application data root, even when
        // --app-data-dir is given.
        host.RegisterInstance(new PluginContext
        {
            PluginDirectory = Option("plugin-dir", Path.GetDirectoryName(typeof(PluginRegistrator).Assembly.Location)),
            DataDirectory = Option("data-dir", Path.Combine(appData, "Plugins", "CustomTitle"))
        });
        // The using disposes what LoadPlugin returned once all titles are printed, or when an
        // exception leaves the block.
        using (host.LoadPlugin<PluginRegistrator>())
        {
            var retreiver = host.GetInstance<IDocumentRetreiver>();
            // Rule file paths are printed only when the registered retriever is a
            // CustomTitleRetreiver. They go to standard error, so standard output holds only the
            // lookups.
            if (retreiver is CustomTitleRetreiver rules)
                Console.Error.WriteLine("rules: " + rules.GetCommonRulesFilePath() + ", " + rules.GetLocalRulesFilePath());
            // With two positional arguments one lookup runs and the loop below is skipped, because
            // the loop's condition requires zero positional arguments.
            if (positional.Length == 2)
                Print(retreiver, positional[0], positional[1]);
            string line;
            while (positional.Length == 0 && (line = Console.In.ReadLine()) != null)
            {
                // The line is split only at the first tab, so a title that holds tabs stays whole.
                // A line without a tab is reported and skipped, and the exit code stays 0.
                var parts = line.Split(new[] { '\t' }, 2);
                if (parts.Length == 2)
                    Print(retreiver, parts[0], parts[1]);
                else
                    Console.WriteLine("expected APPLICATION<TAB>TITLE: " + line);
            }
            return 0;
        }
    }

    private static void Print(IDocumentRetreiver retreiver, string application, string title)
    {
        // Only the name and the window title are set on the ApplicationInfo. A null result prints
        // as "no document" with the title in quotes.
        var document = retreiver.GetDocument(new ApplicationInfo { Name = application, WindowTitle = title });
        Console.WriteLine(document == null
            ? "no document: " + application + " \"" + title + "\""
            : "document: " + document.Name + "  path: " + document.Path);
    }
}
