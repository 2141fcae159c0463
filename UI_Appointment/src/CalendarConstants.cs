using System.Windows.Media;

namespace UI_Appointment
{
    /// <summary>
    /// Pixel layout of the calendar's 125-pixel-high canvas: a weekday row on top and a grid of 6
    /// weeks by 7 days below it, weeks starting on Sunday. The horizontal fields are static and
    /// shared; they stay zero until ChangeWidth runs, so it must be called before Paint.
    /// </summary>
    public class CalendarConstants
    {
        /// <summary>
        /// The width the title label positions in the XAML are laid out for.
        /// </summary>
        public const int CALENDAR_WIDTH = 210;

        public static readonly string[] LONG_MONTHS_OF_YEAR = { "January", "February", "March", "April", "May", "June",
            "July", "August", "September", "October", "November", "December" };
        public static readonly string[] SHORT_MONTHS_OF_YEAR = { "Jan", "Feb", "Mar", "Apr", "May", "Jun",
            "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
        public static readonly string[] SHORT_DAYS_OF_WEEK = { "Su", "Mo", "Tu", "We", "Th", "Fr", "Sa" };

        /// <summary>
        /// Fixed-width fonts, so the space that pads a single-digit day is as wide as a digit.
        /// </summary>
        public static readonly FontFamily WEEKDAY_TEXT_FONT_FAMILY = new FontFamily("Consolas");
        public static readonly FontFamily DATE_TEXT_FONT_FAMILY = new FontFamily("Consolas");

        public const int WeekdaysBackgroundRectLeftX = 3;
        public const int WeekdaysBackgroundRectTopY = 3;
        public const int WeekdaysBackgroundRectHeight = 15;
        public const int WeekdaysBackgroundRectRounding = 3;

        public const int WeekdayTextTopY = 4;
        public const int WeekdayTextFontSize = 10;

        /// <summary>
        /// Six rows of 17 below the first row's top at 23 end at 23 + 6 * 17 = 125, the canvas
        /// bottom, so every y on the grid maps to a row from 0 to 5.
        /// </summary>
        public const int DateTextTopY = 23;
        public const int DateTextHeight = 17;
        public const int DateTextFontSize = 11;

        /// <summary>
        /// The highlights are placed at a day's text top minus the font size plus the top offset,
        /// which puts them 1 above the text: 23 - 11 + 10 = 22 for the first row.
        /// </summary>
        public const int DateSelectionRectWidth = 20;
        public const int DateSelectionRectHeight = 16;
        public const int DateSelectionRectRounding = 3;
        public const int SelectionRectLeftXOffset = -4;
        public const int SelectionRectTopYOffset = 10;
        public const int PreSelectionRectLeftXOffset = -4;
        public const int PreSelectionRectTopYOffset = 10;

        public static int WeekdaysBackgroundRectWidth;
        public static int WeekdayTextLeftX;
        public static int WeekdayTextWidth;
        public static int DateTextLeftX;
        public static int DateTextWidth;

        /// <summary>
        /// The 7 columns fill the width right of a left margin of at least 14, and the remainder
        /// of the division goes to that margin, so the last column ends at the right edge and
        /// every x on the grid maps to a column from 0 to 6. Width 210 gives columns 28 wide from
        /// 14; width 260 gives 35 from 15.
        /// </summary>
        public static void ChangeWidth(int width)
        {
            DateTextWidth = (width - 14) / 7;
            DateTextLeftX = width - 7 * DateTextWidth;

            WeekdayTextWidth = DateTextWidth;
            WeekdayTextLeftX = DateTextLeftX;

            WeekdaysBackgroundRectWidth = width - 2 * WeekdaysBackgroundRectLeftX;
        }
    }
}
