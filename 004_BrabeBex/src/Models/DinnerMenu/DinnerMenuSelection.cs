/*
 * Holds one dinner menu selection payload: selection weeks, existing registrations, meal items
 * available per day, configuration settings and two dinner balance amounts, all plain settable
 * values with no logic.
 */
using System.Collections.Generic;

namespace BrabeBex.Models.DinnerMenu
{
    public class DinnerMenuSelection
    {
        public List<DinnerMenuSelectionWeek> SelectionWeeks { get; set; }
        public List<DinnerMenuRegister> DinnerMenuRegisters { get; set; }
        
        public List<DinnerMealSelectionAvailableDay> DinnerMealSelectionAvailableDays { get; set; }
        public DinnerMenuConfigSettings DinnerMenuConfigSettings { get; set; }
        public decimal DinnerBalance { get; set;}
        public decimal CurrentDinnerBalance { get; set; }
    }
}
