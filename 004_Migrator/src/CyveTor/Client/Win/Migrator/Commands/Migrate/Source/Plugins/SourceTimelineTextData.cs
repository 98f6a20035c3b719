/*
 * Reads settings out of the XML text stored with each plug-in timeline. The base class parses the
 * text once and looks elements up by local name. Each subclass exposes one property per setting,
 * and nameof makes the element name the property's own name, so renaming a property changes the
 * element it reads. Missing elements and unparsable values come back as null.
 */
using System.Linq;
using System.Xml.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins
{
    /// <summary>
    /// The XML text a plug-in timeline stored in the old database: one element per setting.
    /// </summary>
    public abstract class SourceTimelineTextData
    {
        protected readonly XElement Root;

        protected SourceTimelineTextData(string textData)
        {
            // Blank or whitespace text becomes an empty TextData root, so every lookup returns
            // null; text that is not well-formed XML makes the constructor throw.
            Root = string.IsNullOrWhiteSpace(textData) ? new XElement("TextData") : XDocument.Parse(textData).Root;
        }

        /// <summary>
        /// Searches all descendants, not just children, and compares local names only, so
        /// namespaces are ignored and the first match in document order wins.
        /// </summary>
        protected XElement Element(string name) => Root.Descendants().FirstOrDefault(e => e.Name.LocalName == name);

        /// <summary>
        /// XElement.Value joins all text inside the element, including that of nested elements.
        /// </summary>
        protected string Get(string name) => Element(name)?.Value;

        /// <summary>
        /// bool.TryParse ignores case: "True" and "true" give true, and "yes" gives null.
        /// </summary>
        protected bool? GetBool(string name) => bool.TryParse(Get(name), out var value) ? value : (bool?)null;

        /// <summary>
        /// int.TryParse here follows the current culture; "12" gives 12, while "12.5" or an empty
        /// element gives null.
        /// </summary>
        protected int? GetInt(string name) => int.TryParse(Get(name), out var value) ? value : (int?)null;
    }
}

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    public class AutoTagTimelineTextData : SourceTimelineTextData
    {
        public AutoTagTimelineTextData(string textData) : base(textData) { }

        public bool? Clipboard => GetBool(nameof(Clipboard));
        public string ClipboardPattern => Get(nameof(ClipboardPattern));
        public string AllWords => Get(nameof(AllWords));
        public int? MinimumSectionDuration => GetInt(nameof(MinimumSectionDuration));
        public bool? AnyWords => GetBool(nameof(AnyWords));
        public string WordShortcuts => Get(nameof(WordShortcuts));
        public int? MaxTagCount => GetInt(nameof(MaxTagCount));
        public bool? WholeWords => GetBool(nameof(WholeWords));
        public bool? RemoveShortcutsFromNote => GetBool(nameof(RemoveShortcutsFromNote));
    }
}

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto
{
    public class ExchangeCalendarTextData : SourceTimelineTextData
    {
        public ExchangeCalendarTextData(string textData) : base(textData) { }

        /// <summary>
        /// These wrap the element or null, so a chained read such as ClassCategory.Categories.Value
        /// yields null instead of throwing when elements are missing.
        /// </summary>
        public TextDataElement ClassCategory => new TextDataElement(Element(nameof(ClassCategory)));
        public TextDataElement ClassCallHistoryPhoneList => new TextDataElement(Element(nameof(ClassCallHistoryPhoneList)));
        public TextDataElement ClassUid => new TextDataElement(Element(nameof(ClassUid)));
    }

    public class TextDataElement
    {
        private readonly XElement element;

        public TextDataElement(XElement element)
        {
            this.element = element;
        }

        /// <summary>
        /// Value and TextValue both return the wrapped element's text.
        /// </summary>
        public string Value => element?.Value;
        public string TextValue => element?.Value;
        /// <summary>
        /// Looks among direct children only, unlike the base class's descendant search.
        /// </summary>
        public TextDataElement Categories => new TextDataElement(element?.Elements().FirstOrDefault(e => e.Name.LocalName == nameof(Categories)));
    }
}

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls.Dto
{
    public class ExchangeConversationHistoryCallsTextData : SourceTimelineTextData
    {
        public ExchangeConversationHistoryCallsTextData(string textData) : base(textData) { }

        public string TextValue => Get(nameof(TextValue));
    }
}

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar
{
    public class GoogleCalendarTextData : SourceTimelineTextData
    {
        public GoogleCalendarTextData(string textData) : base(textData) { }

        public string CalendarId => Get(nameof(CalendarId));
        public string CalendarName => Get(nameof(CalendarName));
    }
}

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves
{
    public class MovesTextData : SourceTimelineTextData
    {
        public MovesTextData(string textData) : base(textData) { }

        public string Category => Get(nameof(Category));
        public string Activity => Get(nameof(Activity));
    }
}

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar
{
    public class OutlookCalendarTextData : SourceTimelineTextData
    {
        public OutlookCalendarTextData(string textData) : base(textData) { }

        public string FolderId => Get(nameof(FolderId));
        public string FolderFilter => Get(nameof(FolderFilter));
    }
}
