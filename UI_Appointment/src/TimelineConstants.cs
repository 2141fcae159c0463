/*
 * Holds the layout geometry of the day timeline. The vertical ruler uses 36 px per hour and 6 px
 * per ten-minute mark, so one day takes 24 * 36 = 864 px. MARKLINE_TOP_Y works out to 13, the same
 * top margin TimeLineEntry adds to every appointment offset. The static widths stay zero until
 * ChangeWidth derives them from the canvas width. ChangeWidth has to run before any entry divides
 * AppointmentRectWidth by its overlap count.
 */
namespace UI_Appointment
{
    public class TimelineConstants
    {
        public const int DEFAULT_CANVAS_WIDTH = 210;
        public const int DEFAULT_CANVAS_HEIGHT = 200;

        /// <summary>
        /// A mark every ten minutes, counting both ends of the day: 24 * 6 + 1 = 145. Likewise
        /// there are 25 hour labels, from 0 through 24.
        /// </summary>
        public const int MARKLINES_ONE_DAY = 24 * 6 + 1;
        public const int MARKTEXTS_ONE_DAY = 24 + 1;          // number of each entites

        public const int MARKLINE_HEIGHT_ONE_HOUR = 36;
        public const int MARKLINE_HEIGHT_ONE_DAY = 864;
        public const int HoursAday = 24;                      // hours on the ruler

        public const int INNER_OUTER_LEFT_MARGIN = 5;
        public const int INNER_OUTER_RIGHT_MARGIN = 35;
        public const int INNER_OUTER_TOP_MARGIN = 5;
        public const int INNER_OUTER_BOTTOM_MARGIN = 5;

        public const int OUTER_RECT_LEFT_X = 0;
        public const int OUTER_RECT_RIGHT_X = 52;
        public const int OUTER_RECT_WIDTH = 52;              
        public const int OUTER_RECT_TOP_Y = 3;                // width/height of 
        public const int OUTER_RECT_BOTTOM_Y = 885 + 3;       // the background
        public const int OUTER_RECT_HEIGHT = 885;          

        public const int INNER_RECT_LEFT_X = 5;              
        public const int INNER_RECT_RIGHT_X = 5 + 12;
        public const int INNER_RECT_WIDTH = 12;
        public const int INNER_RECT_TOP_Y = 3 + 5;            // width/height of
        public const int INNER_RECT_BOTTOM_Y = 875 + 8;       // the rectangle
        public const int INNER_RECT_HEIGHT = 875;

        public const int MARKLINE_HOUR_WIDTH = 13;
        public const int MARKLINE_HALFHOUR_WIDTH = 8;
        public const int MARKLINE_TENMINUTES_WIDTH = 5;

        public const int BETWEEN_MARKLINE_HEIGHT = 6;
        public const int MARKLINE_LEFT_X = 5 + 12 + 2;

        public const int MARKLINE_TOP_Y = 3 + 5 + 5;

        public const int MARKTEXT_LEFT_X = 36;
        public const int MARKTEXT_TOP_Y = 3 + 5 + 5 - 7;

        public const int SCALELINE_LEFT_X = 52 + 5;

        /// <summary>
        /// This works out to 60; appointment rectangles start 3 px right of the scale line at 57.
        /// </summary>
        public const int APPOINTMENT_RECT_LEFT_X = SCALELINE_LEFT_X + 3;

        public const int APPOINTMENT_TEXT_LEFT_X = SCALELINE_LEFT_X + 3;

        public static int ScaleLineRightX;
        public static int ScaleLineWidth;
        public static int AppointmentRectRightX;
        public static int AppointmentRectWidth;
        public static int AppointmentTextRightX;
        public static int AppointmentTextWidth;

        /// <summary>
        /// The scale line ends 5 px before the canvas edge, and rectangles end 3 px inside it. With
        /// a width of 210, ScaleLineRightX is 205, ScaleLineWidth is 205 - 57 = 148,
        /// AppointmentRectRightX is 202 and AppointmentRectWidth is 202 - 60 = 142. The text uses
        /// the same span as the rectangles.
        /// </summary>
        public static void ChangeWidth(int width)
        {
            ScaleLineRightX = width - 5;
            ScaleLineWidth = ScaleLineRightX - SCALELINE_LEFT_X;

            AppointmentRectRightX = ScaleLineRightX - 3;
            AppointmentRectWidth = AppointmentRectRightX - APPOINTMENT_RECT_LEFT_X;

            AppointmentTextRightX = AppointmentRectRightX;
            AppointmentTextWidth = AppointmentRectWidth;
        }
    }
}
