using System;

namespace BrabeBex.Models.DinnerMenu
{
    /// <summary>
    /// A week for which menus are scheduled, Monday to Sunday.
    /// </summary>
    public class DinnerMenuSelectionWeek
    {
        public DateTime StartDateDate { get; set; }
        public DateTime EndDateDate { get; set; }
    }

    /// <summary>
    /// A meal already chosen for the pupil: one row per chosen choice item.
    /// </summary>
    public class DinnerMenuRegister
    {
        public int DinnerRegisterID { get; set; }
        public int DinnerMealChoiceItemID { get; set; }
        public string DinnerDate { get; set; }
        public string FoodOptionName { get; set; }
    }

    /// <summary>
    /// The school's cut-off for changing meal choices: a number of days ahead, or a weekday of the
    /// week before.
    /// </summary>
    public class DinnerMenuConfigSettings
    {
        public bool CutOffEnabled { get; set; }
        public bool CutOffDaysCountEnabled { get; set; }
        public int CutOffDaysCount { get; set; }
        public bool CutOffWeekDayNumberEnabled { get; set; }
        public int CutOffWeekDayNumber { get; set; }
    }

    public static class DateTimeExtensions
    {
        /// <summary>
        /// The date on or before dt that falls on startOfWeek, e.g. Monday for any day of that week.
        /// </summary>
        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
        {
            int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            return dt.AddDays(-diff).Date;
        }
    }
}
