/*
 * Timeline subtype that carries the Exchange account settings, each kept in the base class's named
 * property store instead of a field.
 */
using System;
using Oblatix.CyveTor.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }

        /// <summary>
        /// Each key comes from nameof, so renaming a property changes the key it reads and writes,
        /// and values saved under the old name are no longer found.
        /// </summary>
        public int Color
        {
            get { return GetPropertyValueOrDefault<int>(nameof(Color)); }
            set { SetPropertyValue(nameof(Color), value); }
        }

        public string Username
        {
            get { return GetPropertyValueOrDefault<string>(nameof(Username)); }
            set { SetPropertyValue(nameof(Username), value); }
        }

        /// <summary>
        /// Holds ciphertext; the wizard view model decrypts it with IPasswordEncryptor when an
        /// existing timeline is edited.
        /// </summary>
        public string EncryptedPassword
        {
            get { return GetPropertyValueOrDefault<string>(nameof(EncryptedPassword)); }
            set { SetPropertyValue(nameof(EncryptedPassword), value); }
        }

        public string ExchangeCalendarId
        {
            get { return GetPropertyValueOrDefault<string>(nameof(ExchangeCalendarId)); }
            set { SetPropertyValue(nameof(ExchangeCalendarId), value); }
        }
    }
}
