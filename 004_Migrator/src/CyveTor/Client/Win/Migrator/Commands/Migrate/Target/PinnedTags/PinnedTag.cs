/*
 * A pinned tag for the target: its tag groups, notes, billable and approved flags, and its pin
 * position. None of these can change after construction.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags
{
    public class PinnedTag
    {
        public string[] Groups { get; }
        public bool IsBillable { get; }
        public string Notes { get; }
        public bool IsApproved { get; }
        public int PinIndex { get; }

        public PinnedTag(string[] groups, bool isBillable, string notes, bool isApproved, int pinIndex)
        {
            Groups = groups;
            IsBillable = isBillable;
            Notes = notes;
            IsApproved = isApproved;
            PinIndex = pinIndex;
        }
    }
}
