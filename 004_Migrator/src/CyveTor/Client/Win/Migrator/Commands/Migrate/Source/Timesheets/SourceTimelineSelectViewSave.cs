/*
 * Mutable holder for the names of selected timelines as a string array, null until set.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceTimelineSelectViewSave
    {
        private string[] selectedTimelines;

        public string[] SelectedTimelines
        {
            get
            {
                return selectedTimelines;
            }
            set
            {
                selectedTimelines = value;
            }
        }
    }
}
