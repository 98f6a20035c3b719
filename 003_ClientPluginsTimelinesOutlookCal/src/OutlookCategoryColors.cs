using Oblatix.CyveTor.Shared;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Maps Outlook's OlCategoryColor (Red = 1 to DarkMaroon = 25, None = -1) to a colour value.
    /// </summary>
    public static class OutlookCategoryColors
    {
        private static readonly int[] Rgb =
        {
            0xD6252E, 0xF06C15, 0xFFCA4C, 0xFFFE3D, 0x4AB63F, 0x40BD95, 0x859A52, 0x3267B8, 0x613DB4,
            0xA34E78, 0xC4CCDD, 0x8C9CBD, 0xC4C4C4, 0xA5A5A5, 0x1C1C1C, 0xAF1E25, 0xB14F0D, 0xAB7B05,
            0x999400, 0x35792B, 0x2E7D64, 0x5F6C3A, 0x2A5191, 0x50328F, 0x82375F
        };

        // Categories without a colour, or with one unknown here, get the default calendar colour.
        private const int DefaultColor = 0x5B9BD5;

        public static int GetColor(int olCategoryColor)
        {
            var rgb = olCategoryColor >= 1 && olCategoryColor <= Rgb.Length ? Rgb[olCategoryColor - 1] : DefaultColor;
            return ColorFactory.FromRgb(rgb >> 16, (rgb >> 8) & 0xFF, rgb & 0xFF);
        }
    }
}
