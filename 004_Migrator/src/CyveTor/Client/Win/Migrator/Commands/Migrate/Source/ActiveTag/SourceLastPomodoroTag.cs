/*
 * Mutable record of tags and notes for a work period and for a break period, each period kept as
 * its own tag array and notes string. The properties are plain get/set with no copying, so callers
 * share whatever arrays they assign.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    public class SourceLastPomodoroTag
    {
        private string[] _lastWorkTags;
        private string _lastWorkNotes;
        private string[] _lastBreakTags;
        private string _lastBreakNotes;
        public string[] LastWorkTags
        {
            get { return _lastWorkTags; }
            set { _lastWorkTags = value; }
        }

        public string LastWorkNotes
        {
            get { return _lastWorkNotes; }
            set { _lastWorkNotes = value; }
        }

        public string[] LastBreakTags
        {
            get { return _lastBreakTags; }
            set { _lastBreakTags = value; }
        }

        public string LastBreakNotes
        {
            get { return _lastBreakNotes; }
            set { _lastBreakNotes = value; }
        }
    }
}
