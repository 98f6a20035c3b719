/*
 * Turns an activity's XML text data into name/value pairs, one for each element below the root,
 * and replaces related-activity ids through a caller-supplied id map.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public static class SourceEntityTextDataHelper
    {
        /// <summary>
        /// Runs lazily as an iterator, so parsing and any XML error happen on the first
        /// enumeration, not at the call.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, object>> GetMappedValuesFromTextData(string textData, Dictionary<int, int> relatedActivityIdMap)
        {
            // Drops a leading byte-order mark character so the string begins with markup.
            if (!string.IsNullOrWhiteSpace(textData) && textData[0] == '\uFEFF')
                textData = textData.Remove(0, 1);

            var sourceTextData = string.IsNullOrWhiteSpace(textData) ? null : XDocument.Parse(textData).Root;
            if (sourceTextData == null)
                yield break;

            // Descendants is flat, so children of a skipped "tags" element are still yielded, and
            // a parent's Value joins all of its children's text.
            using (var valueEnumerator = sourceTextData.Descendants().GetEnumerator())
            {
                while (valueEnumerator.MoveNext())
                {
                    var element = valueEnumerator.Current;

                    if (element == null || element.Name.LocalName == "tags")
                        continue;

                    object elementValue = element.Value;

                    // For example, <rel_activity>5</rel_activity> with the map {5: 12} yields
                    // ("rel_activity", 12) as an int. Non-numeric or unmapped ids are dropped.
                    if (element.Name.LocalName == "rel_activity")
                    {
                        if (!int.TryParse(element.Value, out var relatedActivityId))
                            continue;

                        if (!relatedActivityIdMap.ContainsKey(relatedActivityId))
                            continue;

                        elementValue = relatedActivityIdMap[relatedActivityId];
                    }
                    yield return new KeyValuePair<string, object>(element.Name.LocalName, elementValue);
                }
            }
        }
    }
}
