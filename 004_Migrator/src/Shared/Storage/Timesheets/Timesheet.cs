/*
 * A mutable record of one timesheet's settings. Every property is settable, so a document store
 * can read and write it whole. TotalType and RoundingOption come from the imported TimeSheet
 * namespace.
 */
using Oblatix.CyveTor.Shared.TimeSheet;

namespace Shared.Storage.Timesheets
{
    /// <summary>
    /// A saved timesheet view; TimelineKeys name the timelines it shows.
    /// </summary>
    public class Timesheet
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string NameTranslationKey { get; set; }
        public string Filter { get; set; }
        public bool UseTimeFormat { get; set; }
        public TotalType TotalBy { get; set; }
        public int DateRangeType { get; set; }
        public int DateFrom { get; set; }
        public int DateTo { get; set; }
        public bool IncludeComments { get; set; }
        public bool HideZeroResultColumns { get; set; }
        public int[] ColumnTypes { get; set; }
        public bool EnableRounding { get; set; }
        public int RoundingPrecision { get; set; }
        public RoundingOption RoundingOption { get; set; }
        public bool NeverRoundToZero { get; set; }
        /// <summary>
        /// An array of keys rather than timeline objects, so the record only refers to timelines by
        /// value.
        /// </summary>
        public string[] TimelineKeys { get; set; }
    }
}
