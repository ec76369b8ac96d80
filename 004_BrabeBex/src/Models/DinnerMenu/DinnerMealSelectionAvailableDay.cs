using System;
using BrabeBex.ViewModels;

namespace BrabeBex.Models.DinnerMenu
{
    /// <summary>
    /// One choice item of a menu on one day (FindStudentDinnerMenuDetails,
    /// DinnerMealSelectionAvailableDays). Optional items with the same SortOrder form one option,
    /// of which one item is chosen; set items come with the menu.
    /// </summary>
    public class DinnerMealSelectionAvailableDay : BaseViewModel
    {
        bool _isSelected;

        public DateTime Date { get; set; }
        /// <summary>
        /// Same text as DinnerMenuRegister.DinnerDate for that day, e.g. "2024-03-04T00:00:00".
        /// </summary>
        public string CalendarDate { get; set; }
        public int DinnerMenuID { get; set; }
        public int DinnerMealChoiceItemID { get; set; }
        public string DinnerMenuStatus { get; set; }
        public bool IsOptional { get; set; }
        public int SortOrder { get; set; }
        public bool IsHidden { get; set; }
        public string DinnerFoodOptionName { get; set; }
        public string DinnerFoodOptionDescription { get; set; }
        public string NutritionalInformation { get; set; }
        /// <summary>
        /// Picture of the dish as base64, empty when there is none.
        /// </summary>
        public string DinnerFoodOptionImage { get; set; }
        public decimal Price { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); OnPropertyChanged(nameof(IsSelectedIcon)); }
        }

        public string IsSelectedIcon => IsSelected ? "Message_selected.png" : "Message_Deselected.png";
    }
}
