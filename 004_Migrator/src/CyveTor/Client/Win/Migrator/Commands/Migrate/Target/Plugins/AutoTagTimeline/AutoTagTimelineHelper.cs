/*
 * Parses the stored text of an auto-tag timeline into a property dictionary for the target. Four
 * keys are always written, and the optional settings are copied only when the source holds a value
 * for them.
 */
using System.Collections.Generic;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline
{
    public static class AutoTagTimelineHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var autoTagTimelineTextData = new AutoTagTimelineTextData(textData);

            {
                // A missing MinimumSectionDuration is stored as -1 rather than null; Clipboard,
                // ClipboardPattern and AllWords are copied as they are, even when null.
                properties = new Dictionary<string, object>
                {
                    { "Clipboard", autoTagTimelineTextData.Clipboard },
                    { "ClipboardPattern", autoTagTimelineTextData.ClipboardPattern },
                    { "AllWords", autoTagTimelineTextData.AllWords },
                    { "MinimumSectionDuration", autoTagTimelineTextData.MinimumSectionDuration ?? -1 }
                };

                // Comparing with default(bool?) is a null test, so a stored false is still added;
                // only absent settings are left out.
                if (autoTagTimelineTextData.AnyWords != default(bool?)) properties.Add("AnyWords", autoTagTimelineTextData.AnyWords);
                if (autoTagTimelineTextData.WordShortcuts != null) properties.Add("WordShortcuts", autoTagTimelineTextData.WordShortcuts);
                if (autoTagTimelineTextData.MaxTagCount != null) properties.Add("MaxTagCount", autoTagTimelineTextData.MaxTagCount);
                if (autoTagTimelineTextData.WholeWords != default(bool?)) properties.Add("WholeWords", autoTagTimelineTextData.WholeWords);
                if (autoTagTimelineTextData.RemoveShortcutsFromNote != default(bool?)) properties.Add("RemoveShortcutsFromNote", autoTagTimelineTextData.RemoveShortcutsFromNote);
            }
            // There is no failure path after parsing, so the result is always true.
            return true;
        }
    }
}
