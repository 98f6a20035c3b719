/*
 * Runs the custom-title plug-in inside a real plug-in host over a throwaway folder tree and checks
 * how window titles become file documents. Each test writes rule files with Write, calls Load to
 * build a fresh host that runs the plug-in's registration, then queries the returned retriever
 * through Get, which flattens a document to "name|path". Rule lines are tab-separated:
 * application, title pattern, then an optional name template, path pattern and path template.
 * Loaded plug-ins are kept in a list so Dispose can release them before the tree is removed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Threading;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Oblatix.CyveTor.Client;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DocumentTracking;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using Plugins.CustomTitle;
using Xunit;

public class CustomTitleTests : IDisposable
{
    /// <summary>
    /// Marker that Write replaces with the embedded default rules, because InlineData only takes
    /// constants and the resource text is read at run time.
    /// </summary>
    private const string Defaults = "<defaults>";
    /// <summary>
    /// A new folder for each test instance, so no test sees another test's rule files.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "customtitle-" + Guid.NewGuid().ToString("N"));
    private readonly List<IDisposable> plugins = new List<IDisposable>();
    private readonly string defaults = new ResourceManager("Plugins.CustomTitle.Resource", typeof(PluginRegistrator).Assembly).GetString("CustomTitleRules");

    private string PluginDir => Path.Combine(root, "plugin");
    private string DataDir => Path.Combine(root, "data");
    /// <summary>
    /// Given to the plug-in as the global data directory; the rules file under it is the old
    /// location that registration carries over.
    /// </summary>
    private string AppDataDir => Path.Combine(root, "appdata");
    private string LocalFile => Path.Combine(DataDir, "CustomTitleRules.txt");
    private string OldFile => Path.Combine(AppDataDir, "CustomTitleRules.txt");

    private class Settings : IGlobalAppSettingsSnapshot
    {
        public string DataDirectory { get; set; }
    }

    public void Dispose()
    {
        // The plug-ins are released first, because the reload test shows a loaded plug-in still
        // picks up later changes in its folder; the tree is deleted only after that.
        plugins.ForEach(p => p.Dispose());
        Directory.Delete(root, true);
    }

    private IDocumentRetreiver Load()
    {
        var host = new PluginHost();
        host.RegisterInstance<IGlobalAppSettingsSnapshot>(new Settings { DataDirectory = AppDataDir });
        host.RegisterInstance(new PluginContext { PluginDirectory = PluginDir, DataDirectory = DataDir });
        // Every call builds a new host, so registration, including the rules-file carry-over, runs
        // again on each Load.
        plugins.Add(host.LoadPlugin<PluginRegistrator>());
        return host.GetInstance<IDocumentRetreiver>();
    }

    private void Write(string path, params string[] lines)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // No trailing newline is added, and a lone marker line writes the resource text verbatim,
        // so file contents can be compared exactly.
        File.WriteAllText(path, lines.Length == 1 && lines[0] == Defaults ? defaults : string.Join(Environment.NewLine, lines));
    }

    private static string Get(IDocumentRetreiver retreiver, string application, string title)
    {
        var document = retreiver.GetDocument(new ApplicationInfo { Name = application, WindowTitle = title });
        // Any document returned must be a file document; joining name and path with a pipe lets
        // one equality check cover both.
        Assert.True(document == null || document.Type == DocumentTypes.File);
        return document == null ? null : document.Name + "|" + document.Path;
    }

    [Fact]
    public void RegistrationWritesTheDefaultRulesAndRegistersTheRetreiver()
    {
        var retreiver = Load();

        Assert.Equal(defaults, File.ReadAllText(LocalFile));
        Assert.Equal("todo.txt|todo.txt", Get(retreiver, "Notepad", "todo.txt - Notepad"));
        // A title that no default rule matches gives no document.
        Assert.Null(Get(retreiver, "notepad", "Untitled"));
    }

    /// <summary>
    /// Taken together, the cases show three outcomes. An old file equal to the defaults is copied
    /// to the local file and then removed. An old file with its own rules is copied and kept. An
    /// existing local file is left as it is, and the old file is kept.
    /// </summary>
    [Theory]
    [InlineData(null, Defaults, Defaults, false)]
    [InlineData(null, "old\t(.+)", "old\t(.+)", true)]
    [InlineData("mine\t(.+)", "old\t(.+)", "mine\t(.+)", true)]
    public void RegistrationCarriesOverAnOldRulesFile(string local, string old, string expectedLocal, bool oldKept)
    {
        if (local != null)
            Write(LocalFile, local);
        Write(OldFile, old);

        Load();

        Assert.Equal(expectedLocal == Defaults ? defaults : expectedLocal, File.ReadAllText(LocalFile));
        Assert.Equal(oldKept, File.Exists(OldFile));
    }

    /// <summary>
    /// The cases show these rules. The application name matches regardless of case. Without a name
    /// template the first non-blank capture is used, so "  [] b.txt - Grp" gives b.txt and "d (e) -
    /// From" gives d. A pattern with no capture gives nothing, and so do an empty application and
    /// the ';' and pattern-less lines. A path pattern without a template yields its capture (e).
    /// When the path pattern does not match, the next rule is tried, as the "skip" case shows.
    /// </summary>
    [Theory]
    [InlineData("SEL", "a - Sel", "[a]|[a]")]
    [InlineData("sel", "nothing", null)]
    [InlineData("grp", "  [] b.txt - Grp", "b.txt|b.txt")]
    [InlineData("nogroup", "x", null)]
    [InlineData("path", "c - Path", "c|C:\\docs\\c")]
    [InlineData("from", "d (e) - From", "d|e")]
    [InlineData("skip", "f - Skip", "other f|other f")]
    [InlineData("both", "t", "common|common")]
    [InlineData(";sel", "x", null)]
    [InlineData("", "x", null)]
    public void DocumentComesFromTheFirstMatchingRule(string application, string title, string expected)
    {
        // The common rules in the plug-in folder win over the local rule for the same application:
        // the "both" case expects "common".
        Write(Path.Combine(PluginDir, "CustomTitleRules.txt"), "both\t^(.+)$\tcommon");
        Write(LocalFile,
            ";sel\t^(.*)$",
            "\t^(.*)$",
            "sel",
            "sel\t^(.+) - Sel$\t[$1]",
            "grp\t^(\\s*)\\[(.*)\\] (.*) - Grp$",
            "nogroup\t^x$",
            "path\t^(.+) - Path$\t$1\t^(.+) - Path$\tC:\\docs\\$1",
            "from\t^(.+) \\((.+)\\) - From$\t\t\\((.+)\\)",
            "skip\t^(.+) - Skip$\t$1\t^nomatch$\tx",
            "skip\t^(.+) - Skip$\tother $1",
            "both\t^(.+)$\tlocal");

        Assert.Equal(expected, Get(Load(), application, title));
    }

    [Fact]
    public void ChangedCommonRulesFileIsReadAgain()
    {
        // Only the folder exists when the plug-in loads, so the first lookup has no rule to match.
        Directory.CreateDirectory(PluginDir);
        var retreiver = Load();
        Assert.Null(Get(retreiver, "reload", "x - Reload"));

        Write(Path.Combine(PluginDir, "CustomTitleRules.txt"), "reload\t^(.+) - Reload$");

        var watch = Stopwatch.StartNew();
        string document;
        // Polls every 100 ms for up to 20 seconds, because the change is picked up some time after
        // the write; on timeout document stays null and the assert fails.
        while ((document = Get(retreiver, "reload", "x - Reload")) == null && watch.Elapsed < TimeSpan.FromSeconds(20))
            Thread.Sleep(100);
        Assert.Equal("x|x", document);
    }
}
