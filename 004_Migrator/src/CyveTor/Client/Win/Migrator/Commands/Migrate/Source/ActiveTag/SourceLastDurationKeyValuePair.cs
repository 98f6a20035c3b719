/*
 * Mutable pair of a string key and a TimeSpan duration; SourceLastTimerDurations keeps a list of
 * these.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    public class SourceLastDurationKeyValuePair
    {
        private string _key;
        private TimeSpan _value;
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public TimeSpan Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
