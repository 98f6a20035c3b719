/*
 * Mutable holder for a saved date range: the range type plus From and To integers.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceDateRangeViewSave
    {
        private SourceDateRangeType dateRangeType;

        /// <summary>
        /// From and To are set independently and never compared, so nothing here keeps From at or
        /// below To.
        /// </summary>
        private int from;

        private int to;

        public SourceDateRangeType DateRangeType
        {
            get
            {
                return dateRangeType;
            }
            set
            {
                dateRangeType = value;
            }
        }

        public int From
        {
            get
            {
                return from;
            }
            set
            {
                from = value;
            }
        }

        public int To
        {
            get
            {
                return to;
            }
            set
            {
                to = value;
            }
        }
    }
}
