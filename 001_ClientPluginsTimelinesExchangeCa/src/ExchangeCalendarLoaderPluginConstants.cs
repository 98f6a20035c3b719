/*
 * Holds the source and timeline type keys, which both equal the key the loader plugin registers
 * under.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarLoaderPluginConstants
    {
        public const string SourceTypeName = "CyveTor/ExchangeCalendar";   
        public const string TimelineTypeName = "CyveTor/ExchangeCalendar";     
    }
}
