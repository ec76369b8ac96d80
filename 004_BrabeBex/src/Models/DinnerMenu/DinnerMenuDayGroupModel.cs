/*
 * Day-grouped dinner menu models for display. A DinnerMenuDayGroupModel is itself the collection
 * of one date's DinnerMenuDisplayModel entries, and on each read it turns its IsLocked and
 * IsAlreadySelected flags into icon names, texts and hex colours. Each DinnerMenuDisplayModel
 * holds a menu's registrations, set items and optional item sets, derives its selection state and
 * colour from them, and computes list heights from the item counts. Optional items nest as
 * OptionItemSetModel, a list of OptionItemsSet, each a list of meal items. Only OptionalMenuItems
 * and IsOpened raise change notifications.
 */
using BrabeBex.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace BrabeBex.Models.DinnerMenu
{
    /// <summary>
    /// Deriving from ObservableCollection means adding or removing menus notifies bound lists, but
    /// the flags below raise no change events, so IsLocked and IsAlreadySelected need their values
    /// before a binding reads the derived properties.
    /// </summary>
    public class DinnerMenuDayGroupModel: ObservableCollection<DinnerMenuDisplayModel>
    {
        public DateTime MenuDate { get; set; }
        /// <summary>
        /// Returns the group instance itself, so MenuList and the group are the same collection and
        /// edits through either are seen by both.
        /// </summary>
        public ObservableCollection<DinnerMenuDisplayModel> MenuList { get { return this; } }
        public DinnerMenuDisplayModel SelectedMenu { get; set; }
        public bool IsLocked { get; set; }
        
        public string BreakfastIcon {
            get
            {
                if (IsLocked)
                    return "ic_breakfast_locked.png";
                else
                    return "ic_breakfast.png";
            }
        }
        public string SelectIcon
        {
            get
            {
                if (IsLocked)
                    return "ic_dinner_lock.png";
                else
                    return "ic_dinner_next_blue.png";
            }
        }
        public string SelectMealText
        {
            get
            {
                if (IsLocked)
                    return "You can not select this menu.";
                else
                    return "Please select a meal from menu.";
            }
        }
        public string SelectTextColor
        {
            get
            {
                if (IsLocked)
                    return "#C2C2C2";
                else
                    return "#4293CF";
            }
        }
        public bool IsSelectionAvailable { get; set; }
        public bool IsAlreadySelected { get; set; }
        public string SelectionColor
        {
            get
            {
                if (IsLocked)
                    return "#FFFFFF";
                else
                    return "#D0E9AE";
            }
        }
        /// <summary>
        /// A locked day always gets the grey border; an unlocked one turns green only when
        /// IsAlreadySelected is true, and that flag is set from outside rather than derived here.
        /// </summary>
        public string SelectionBorderColor
        {
            get
            {
                if (IsLocked)
                    return  "#DDDDDD";
                else
                {
                    if (IsAlreadySelected)
                        return "#D0E9AE";
                    else
                        return "#DDDDDD";
                }
            }
        }
        public string LockIcon
        {
            get
            {
                if (IsLocked)
                    return "ic_dinner_lock.png";
                else
                    return "ic_dinner_unlock.png";
            }
        }

        public string SelectionTextColor
        {
            get
            {
                if (IsLocked)
                    return "#C2C2C2";
                else
                    return "#000000";
            }
        }
        public string SelectionText { get; set; } = "";
    }

    public class DinnerMenuDisplayModel:BaseViewModel
    {
        public string MenuName { get; set; }
        public DateTime CalenderDate { get; set; } = DateTime.MinValue;
        OptionItemSetModel _optionalMenuItems = new OptionItemSetModel();
        
        public OptionItemSetModel OptionalMenuItems
        {
            get { return _optionalMenuItems; }
            set { _optionalMenuItems = value; OnPropertyChanged("OptionalMenuItems"); }
        }
        /// <summary>
        /// Starts at 5 and adds 40 per option set and 40 per item in each set, plus 40 on iOS; sets
        /// of 3 and 1 items give 5 + 160 + 80 = 245, or 285 on iOS. No sets give 0 on every
        /// platform.
        /// </summary>
        public long OPtionalMenuItemsListHeight
        {
            get
            {
                if (OptionalMenuItems.Count == 0) return 0;
                long height = 5;
                foreach (var item in OptionalMenuItems)
                {
                    height = height + 40; //for option name
                    foreach (var option in item)
                    {
                        height = height + 40; //for each item
                    }
                }
                if (Device.RuntimePlatform == "iOS")
                    height = height + 40;

                return height;
            }
        }

        /// <summary>
        /// Starts at 45 and adds 40 per set menu item, plus 40 on iOS, so 3 items give 165, or 205
        /// on iOS; no items give 0.
        /// </summary>
        public long SetMenuItemsListHeight
        {
            get
            {
                if (SetMenuItems.Count == 0) return 0;
                long height = 45;
                foreach (var option in SetMenuItems)
                {
                    height = height + 40; //for each item
                }
                if (Device.RuntimePlatform == "iOS")
                    height = height + 40;

                return height;
            }
        }
        public List<DinnerMealSelectionAvailableDay> SetMenuItems { get; set; } = new List<DinnerMealSelectionAvailableDay>();
        
        public List<DinnerMenuRegister> DinnerMenuRegisters { get; set; } = new List<DinnerMenuRegister>();
        
        /// <summary>
        /// True once any registration exists for this menu, so it follows DinnerMenuRegisters on
        /// each read.
        /// </summary>
        public bool IsAlreadySelected
        {
            get
            {
                return DinnerMenuRegisters.Count > 0;
            }
        }
        /// <summary>
        /// IsEmptyMenuDay is checked first, so an empty day stays LightGray even when it has
        /// registrations.
        /// </summary>
        public string SelectionColor
        {
            get
            {
                if(IsEmptyMenuDay)
                    return "LightGray";
                if (IsAlreadySelected)
                    return "LightGreen";
                return "LightBlue";
            }
        }

        public bool IsEmptyMenuDay { get; set; }
        bool _isOpened;
        public bool IsLocked { get; set; }
        public bool IsOpened
        {
            get { return _isOpened; }
            // Also raises IsOpenedIcon, because that icon is derived from IsOpened and has no
            // setter to notify for it.
            set
            {
                _isOpened = value;OnPropertyChanged("IsOpened"); OnPropertyChanged("IsOpenedIcon");
            }
        }

        public string IsOpenedIcon
        {
            get
            {
                if (IsOpened)
                    return "ic_dinner_up.png";
                else
                    return "ic_dinner_down.png";
            }
        }
    }
    /// <summary>
    /// The list holds this group's items; the optional-items height adds 40 for each, and
    /// OptionsList returns the same instance.
    /// </summary>
    public class OptionItemsSet : List<DinnerMealSelectionAvailableDay>
    {
        public int OptionNumber { get; set; }
        public int SelectedItemId { get; set; }
        public List<DinnerMealSelectionAvailableDay> OptionsList { get { return this; } }
        
    }
    public class OptionItemSetModel : List<OptionItemsSet>
    {
        
    }

}
