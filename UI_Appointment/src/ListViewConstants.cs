/*
 * Holds fixed pixel geometry for one list entry on the canvas, plus width-dependent values that
 * are recomputed whenever the view width changes; ListViewEntry reads both when it paints and
 * resizes its elements.
 */
namespace UI_Appointment
{
    public class ListViewConstants
    {
        public const int CANVAS_HEIGHT = 200;
        public const int CANVAS_WIDTH = 210;

        public const int TIME_TEXT_LEFT_X = 8;
        public const int TIME_TEXT_RIGHT_X = 73;
        public const int TIME_TEXT_WIDTH = 65;
        public const int TIME_TEXT_TOP_Y = 10;
        public const int TIME_TEXT_BOTTOM_Y = 25;
        public const int TIME_TEXT_HEIGHT = 15;
        public const int TIME_TEXT_FONT_SIZE = 10;

        public const int TITLE_TEXT_LEFT_X = 70;
        public const int TITLE_TEXT_TOP_Y = 3;
        public const int TITLE_TEXT_BOTTOM_Y = 23;
        public const int TITLE_TEXT_HEIGHT = 20;
        public const int TITLE_TEXT_FONT_SIZE = 13;

        public const int LOCATION_TEXT_LEFT_X = 70;
        public const int LOCATION_TEXT_TOP_Y = 18;
        public const int LOCATION_TEXT_BOTTOM_Y = 33;
        public const int LOCATION_TEXT_HEIGHT = 15;
        public const int LOCATION_TEXT_FONT_SIZE = 10;

        public const int SEPARATE_LINE_TOP_Y = 36;
        public const int SEPARATE_LINE_LEFT_X = 0;
        public const int SEPARATE_LINE_HEIGHT = 1;

        /// <summary>
        /// Vertical distance between consecutive entries; it equals SEPARATE_LINE_TOP_Y.
        /// </summary>
        public const int ENTRY_HEIGHT = 36;

        /// <summary>
        /// These static widths stay zero until ChangeWidth runs, so it must be called before any
        /// entry is painted or the text blocks get zero width.
        /// </summary>
        public static int TitleTextRightX;
        public static int TitleTextWidth;

        public static int LocationTextRightX;
        public static int LocationTextWidth;

        public static int SeparateLineWidth;

        /// <summary>
        /// when the window is adjusted, set new width for the title and location
        /// </summary>
        /// <param name="width">new width</param>
        public static void ChangeWidth(int width)
        {
            // Width 210 gives TitleTextRightX 205 and TitleTextWidth 135; the 70 subtracted equals
            // TITLE_TEXT_LEFT_X, so the title spans from its left edge to 5 pixels short of the
            // right side. Widths under 75 make these values negative.
            ListViewConstants.TitleTextRightX = width - 5;
            ListViewConstants.TitleTextWidth = ListViewConstants.TitleTextRightX - 70;

            ListViewConstants.LocationTextRightX = ListViewConstants.TitleTextRightX;
            ListViewConstants.LocationTextWidth = ListViewConstants.TitleTextWidth;
            ListViewConstants.SeparateLineWidth = width;
        }
    }
}
