/*
 * Mutable holder for one saved timesheet. It holds the date range, total-by choice, column,
 * timeline selection and rounding settings, plus a filter string, a time-format flag, a name and a
 * name translation key. The nested settings objects are held by reference, not copied, and each
 * stays null until assigned, so a sheet built without one returns null for that section. TotalType
 * comes from the shared timesheet library.
 */
using Oblatix.CyveTor.Shared.TimeSheet;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceTimeSheet
    {
        private SourceDateRangeViewSave dateRangeViewSave;

        /// <summary>
        /// An enum, so it holds the member whose value is 0 until set.
        /// </summary>
        private TotalType totalByViewSave;

        private SourceColumnsViewSave columnsViewSave;

        private SourceTimelineSelectViewSave timelineSelectViewSave;

        private SourceRoundViewSave roundViewSave;

        /// <summary>
        /// Held as a plain string; nothing here parses or checks it.
        /// </summary>
        private string filter;

        private bool useTimeFormat;

        private string name;

        /// <summary>
        /// Stored alongside Name, not derived from it; setting one leaves the other unchanged.
        /// </summary>
        private string nameTranslationKey;

        public SourceDateRangeViewSave DateRangeViewSave
        {
            get
            {
                return dateRangeViewSave;
            }
            set
            {
                dateRangeViewSave = value;
            }
        }

        public TotalType TotalByViewSave
        {
            get
            {
                return totalByViewSave;
            }
            set
            {
                totalByViewSave = value;
            }
        }

        public SourceColumnsViewSave ColumnsViewSave
        {
            get
            {
                return columnsViewSave;
            }
            set
            {
                columnsViewSave = value;
            }
        }

        public SourceTimelineSelectViewSave TimelineSelectViewSave
        {
            get
            {
                return timelineSelectViewSave;
            }
            set
            {
                timelineSelectViewSave = value;
            }
        }

        public SourceRoundViewSave RoundViewSave
        {
            get
            {
                return roundViewSave;
            }
            set
            {
                roundViewSave = value;
            }
        }

        public string Filter
        {
            get
            {
                return filter;
            }
            set
            {
                filter = value;
            }
        }

        public bool UseTimeFormat
        {
            get
            {
                return useTimeFormat;
            }
            set
            {
                useTimeFormat = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string NameTranslationKey
        {
            get
            {
                return nameTranslationKey;
            }
            set
            {
                nameTranslationKey = value;
            }
        }
    }
}
