/*
 * Immutable record of one pinned tag: its group names, notes, billable and approved flags, and an
 * integer pin index.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags
{
    public class SourcePinnedTag
    {
        private readonly string[] _groups;
        private readonly string _notes;
        private readonly bool _isBillable;
        private readonly bool _isApproved;
        private readonly int _pinIndex;
        public string[] Groups => _groups;
        public string Notes => _notes;
        public bool IsBillable => _isBillable;
        public bool IsApproved => _isApproved;
        public int PinIndex => _pinIndex;

        /// <summary>
        /// The argument order puts isBillable before notes, unlike the property order, and the
        /// groups array is kept as passed.
        /// </summary>
        public SourcePinnedTag(string[] groups, bool isBillable, string notes, bool isApproved, int pinIndex)
        {
            _groups = groups;
            _isBillable = isBillable;
            _notes = notes;
            _isApproved = isApproved;
            _pinIndex = pinIndex;
        }
    }
}
