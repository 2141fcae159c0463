namespace UI_Appointment
{
    /// <summary>
    /// Sizes of the appointment panel that its parts share.
    /// </summary>
    public class AppointmentConstants
    {
        /// <summary>
        /// Height of the calendar's date grid, which the expanded calendar shows below its
        /// 25-pixel title: 25 + 125 = 150.
        /// </summary>
        public const int FULL_CALENDAR_HEIGHT = 125;
    }
}
