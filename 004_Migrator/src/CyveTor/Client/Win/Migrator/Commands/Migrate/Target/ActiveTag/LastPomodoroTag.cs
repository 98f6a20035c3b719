/*
 * Holds two TagNoteCombination values, one for the work phase and one for the break phase.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag.Tag;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastPomodoroTag
    {
        public TagNoteCombination WorkTag { get; set; }

        public TagNoteCombination BreakTag { get; set; }

        /// <summary>
        /// Both arguments are stored as given, with no null check, so either property may be null.
        /// </summary>
        public LastPomodoroTag(TagNoteCombination workTag, TagNoteCombination breakTag)
        {
            WorkTag = workTag;
            BreakTag = breakTag;
        }
    }
}
