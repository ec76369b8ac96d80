using System.Collections.Generic;

namespace BrabeBex.Models.DinnerMenu
{
    /// <summary>
    /// Body of FindStudentDinnerMenuDetails: the pupil and the week ("yyyy-MM-dd", or "" for none).
    /// </summary>
    public class StudentSelections
    {
        public int StudentID { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }

    /// <summary>
    /// Body of SaveStudentMenuSelections: the meal chosen for one day, i.e. one menu and its chosen
    /// choice items (one per option plus the set items). It replaces the day's earlier choice.
    /// </summary>
    public class StudentMenuSelections
    {
        public int StudentID { get; set; }
        public int UserID { get; set; }
        public int DinnerMenuID { get; set; }
        public string DinnerDate { get; set; }
        public List<int> DinnerMealChoiceItemIDs { get; set; } = new List<int>();
    }
}
