using System.Globalization;
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Google's "#rrggbb" colours as opaque ARGB integers, the form groups take and
    /// System.Drawing.Color.FromArgb(int) reads.
    /// </summary>
    public static class GoogleColorExtensions
    {
        public static int ToRgbColor(this string color)
        {
            return unchecked((int)0xFF000000) | int.Parse(color.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        public static int ToRgbColor(this ColorDefinition color)
        {
            return color.Background.ToRgbColor();
        }
    }
}
