/*
 * Mutable holder for one list of tags and one notes string; the array is stored and returned
 * exactly as assigned, not copied.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    public class SourceLastStopwatchTag
    {
        private string[] _lastTags;
        private string _lastNotes;
        public string[] LastTags
        {
            get { return _lastTags; }
            set { _lastTags = value; }
        }

        public string LastNotes
        {
            get { return _lastNotes; }
            set { _lastNotes = value; }
        }
    }
}
