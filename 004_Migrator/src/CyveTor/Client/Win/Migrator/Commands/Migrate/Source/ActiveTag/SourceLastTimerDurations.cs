/*
 * Wraps a settable list of key and duration pairs; the list is not created here, so it stays null
 * until something assigns it.
 */
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    public class SourceLastTimerDurations
    {
        private List<SourceLastDurationKeyValuePair> _lastTimerDurationList;
        public List<SourceLastDurationKeyValuePair> LastTimerDurationList
        {
            get { return _lastTimerDurationList; }
            set { _lastTimerDurationList = value; }
        }
    }
}
