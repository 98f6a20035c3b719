/*
 * Mutable holder for a timesheet's saved column view. It records whether comments are included,
 * whether columns with zero results are hidden, and the column types as integers.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceColumnsViewSave
    {
        private bool includeComments;

        private bool hideZeroResultColumns;

        /// <summary>
        /// The array is stored by reference and is null until set.
        /// </summary>
        private int[] columnTypes;

        public bool IncludeComments
        {
            get
            {
                return includeComments;
            }
            set
            {
                includeComments = value;
            }
        }

        public bool HideZeroResultColumns
        {
            get
            {
                return hideZeroResultColumns;
            }
            set
            {
                hideZeroResultColumns = value;
            }
        }

        public int[] ColumnTypes
        {
            get
            {
                return columnTypes;
            }
            set
            {
                columnTypes = value;
            }
        }
    }
}
