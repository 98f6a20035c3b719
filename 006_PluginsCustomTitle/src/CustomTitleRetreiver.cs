/*
 * Supplies a document name and path for the current application by matching its window title
 * against regular-expression rules read from two tab-separated rule files, one in the common
 * directory and one in the local directory. The combined rule list is loaded lazily on first use
 * and cached. The first read of the common path also starts a watcher on that file, and a change
 * event clears the cache so the next lookup rereads both files. Lookups, cache clearing and
 * watcher teardown share one lock. Rules are tried with common rules first, and the first rule
 * that yields a non-empty name wins.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.DocumentTracking;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Path = System.IO.Path;
using CyveTor.Client.Tracker.Win.Tracker;

namespace Plugins.CustomTitle
{
    [DocumentRetreiver( DocumentCacheOption = DocumentCacheOption.Off, CallOrder = 11 )]
    public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
    {
        private string commonRulesFilePath
        {
            get
            {
                // The field is assigned before StartWatcher runs because StartWatcher reads this
                // property again; the already-set field makes that second read return at once
                // instead of starting another watcher.
                if ( _commonRulesFilePath == null )
                {
                    _commonRulesFilePath = GetCommonRulesFilePath();
                    StartWatcher();
                }
                return _commonRulesFilePath;
            }
        }
        private string localRulesFilePath
        {
            get
            {
                if ( _localRulesFilePath == null )
                {
                    _localRulesFilePath = GetLocalRulesFilePath();
                }
                return _localRulesFilePath;
            }
        }
        private RuleEntry[] rules
        {
            get
            {
                if ( _rules == null )
                {
                    // RuleEntry does not override equality, so Union compares by reference and
                    // drops nothing: the result is every common rule followed by every local rule.
                    this._rules = Load( this.commonRulesFilePath ).Union( Load( this.localRulesFilePath ) ).ToArray();
                }
                return this._rules;
            }
        }

        // Common rules directory.
        readonly string commonRulesDir;
        readonly string localRulesDir;

        public string GetCommonRulesFilePath()
        {
            return Path.Combine( commonRulesDir, "CustomTitleRules.txt" );
        }

        public string GetLocalRulesFilePath()
        {
            return Path.Combine( localRulesDir, "CustomTitleRules.txt" );
        }

        public CustomTitleRetreiver( string commonRulesDir, string localRulesDir )
        {
            this.commonRulesDir = commonRulesDir;
            this.localRulesDir = localRulesDir;
        }

        readonly object fileSystemWatcherLocker = new object();

        public DocumentInfo GetDocument( ApplicationInfo application )
        {
            lock( fileSystemWatcherLocker )
            {
                if ( rules == null )
                    return null;

                // Application names are compared ignoring case. A matching rule that ends with an
                // empty name falls through to the next matching rule.
                foreach ( var rule in rules.Where( x => string.Equals( application.Name, x.AppName, StringComparison.InvariantCultureIgnoreCase ) ) )
                {
                    string path = "";
                    string name = "";
                    string replaced;

                    // With a selector, the matched part of the title is rewritten through the
                    // selector's substitution syntax. For example, pattern '^(.*) - Editor$' with
                    // selector '$1' turns 'notes.txt - Editor' into 'notes.txt'. Text outside the
                    // match is kept, and a title with no match skips the rule.
                    if ( rule.TitleSelector != null )
                    {
                        if ( this.TryReplace( application.WindowTitle, rule.TitlePattern, rule.TitleSelector, out replaced ) == false )
                            continue;

                        name = replaced;
                    }
                    else
                    {
                        // Without a selector, the name is the first capture group whose trimmed
                        // value is non-empty. A failed match or a pattern with no groups leaves
                        // the name empty, so the rule is passed over.
                        var nameMatch = Regex.Match( application.WindowTitle, rule.TitlePattern );
                        if ( nameMatch.Success && ( nameMatch.Groups.Count >= 2 ) )
                        {
                            for ( int i = 1; i < nameMatch.Groups.Count; i++ )
                            {
                                name = nameMatch.Groups[ i ].Value.Trim();

                                if ( !string.IsNullOrEmpty( name ) )
                                    break;
                            }
                        }
                    }

                    // The path is built in the same two modes from the replace-from pattern and
                    // the replace-to substitution. When no replace-from pattern is given, the path
                    // simply equals the name.
                    if ( rule.TitleReplaceFrom != null )
                    {
                        if ( rule.TitleReplaceTo != null )
                        {
                            // A title that does not match here also skips the rule, even though a
                            // name was already found.
                            if ( this.TryReplace( application.WindowTitle, rule.TitleReplaceFrom, rule.TitleReplaceTo, out replaced ) == false )
                                continue;

                            path = replaced;
                        }
                        else
                        {
                            var pathMatch = Regex.Match( application.WindowTitle, rule.TitleReplaceFrom );
                            if ( pathMatch.Success && ( pathMatch.Groups.Count >= 2 ) )
                            {
                                for ( int i = 1; i < pathMatch.Groups.Count; i++ )
                                {
                                    path = pathMatch.Groups[ i ].Value.Trim();

                                    if ( !string.IsNullOrEmpty( path ) )
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        path = name;
                    }

                    if ( !string.IsNullOrEmpty( name ) )
                        return new DocumentInfo { Name = name, Path = path, Type = DocumentTypes.File };

                }

                // No rule for this application produced a name.
                return null;
            }
        }

        /// <summary>
        /// Matches are counted inside the evaluator because Regex.Replace returns the input
        /// unchanged both when nothing matches and when a match is replaced by identical text; the
        /// count tells these cases apart. match.Result expands $1-style references in the
        /// replacement.
        /// </summary>
        private bool TryReplace( string input, string pattern, string replacement, out string result )
        {
            int matchCount = 0;

            result = Regex.Replace( input, pattern, match =>
            {
                matchCount++;
                return match.Result( replacement );
            } );

            return matchCount > 0;
        }

        public void Dispose()
        {
            // Teardown takes the lookup lock so it cannot interleave with a change callback or
            // with a lookup that is starting the watcher.
            lock( fileSystemWatcherLocker )
            {
                DisposeWatcher();
            }
        }

        /// <summary>
        /// Any earlier watcher is detached first, so only one subscription exists. Failures are
        /// only logged. Because the path stays cached, this instance never attempts another
        /// watcher.
        /// </summary>
        void StartWatcher()
        {
            try
            {
                DisposeWatcher();

                fileSystemWatcher = CustomTitleFileWatcher.Create( commonRulesFilePath );
                fileSystemWatcher.Changed += OnCustomTitleRulesFileChanged;

                fileSystemWatcher.EnableRaisingEvents = true;

            }
            catch( Exception exc )
            {
                App.LogException( exc );
            }
        }

        void DisposeWatcher()
        {
            if ( fileSystemWatcher == null )
                return;

            // Raising is switched off and the handler removed before the reference is dropped, so
            // this watcher stops delivering change events to this instance.
            fileSystemWatcher.EnableRaisingEvents = false;
            fileSystemWatcher.Changed -= OnCustomTitleRulesFileChanged;

            fileSystemWatcher = null;
        }

        /// <summary>
        /// Only the cache is cleared here; the next GetDocument call rereads the files.
        /// </summary>
        private void OnCustomTitleRulesFileChanged( object sender, EventArgs e )
        {
            lock( fileSystemWatcherLocker )
            {
                this._rules = null;
            }
        }

        private string _commonRulesFilePath;
        private CustomTitleFileWatcher fileSystemWatcher;

        private string _localRulesFilePath;
        private RuleEntry[] _rules;

        /// <summary>
        /// Reads one rule per line. Lines starting with ';' are comments. A line must have a tab
        /// after its first character, so lines with no tab or with an empty first field are
        /// dropped. The columns are app name, title pattern, selector, replace-from and replace-to;
        /// for example, 'editor\t^(.*) - Editor$' sets only the first two. A missing file yields no
        /// rules, and a read error is logged and also yields none.
        /// </summary>
        private static RuleEntry[] Load( string rulesFilePath )
        {
            try
            {
                string content = "";
                if ( File.Exists( rulesFilePath ) )
                    content = File.ReadAllText( rulesFilePath, Encoding.UTF8 );

                string[] lines = content.Split( new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries );

                return lines
                    .Where( line =>
                    {
                        if ( !line.StartsWith( ";" ) )
                            return line.IndexOfAny( new char[] { '\t' } ) > 0;

                        return false;
                    } )
                    .Select( line =>
                    {
                        string[] parts = line.Split( new char[] { '\t' } );
                        return new RuleEntry
                        {
                            AppName = parts[ 0 ].Trim(),
                            TitlePattern = parts[ 1 ].Trim(),
                            TitleSelector = GetTrimmedItem( parts, 2 ),
                            TitleReplaceFrom = GetTrimmedItem( parts, 3 ),
                            TitleReplaceTo = GetTrimmedItem( parts, 4 )
                        };
                    } )
                    .ToArray();
            }
            catch ( Exception exc )
            {
                App.LogException( exc );
                return new RuleEntry[ 0 ];
            }
        }

        /// <summary>
        /// A missing, empty or whitespace-only column becomes null, which GetDocument treats as an
        /// option that is not set.
        /// </summary>
        internal static string GetTrimmedItem( string[] parts, int index )
        {
            if ( parts.Length <= index )
                return null;

            string itemPart = parts[ index ];
            string item;
            if ( itemPart == null )
                item = null;
            else
                item = itemPart.Trim();

            if ( string.IsNullOrEmpty( item ) )
                return null;

            return item;
        }

        internal class RuleEntry
        {
            public string AppName { get; set; }

            public string TitlePattern { get; set; }

            public string TitleSelector { get; set; }

            public string TitleReplaceFrom { get; set; }

            public string TitleReplaceTo { get; set; }
        }
    }
}
