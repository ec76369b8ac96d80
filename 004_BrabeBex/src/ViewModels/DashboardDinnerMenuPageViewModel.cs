/*
 * Drives a Xamarin.Forms page that shows one week of dinner menus and lets the user step through
 * the weeks the server offers. OnLoad, bound to LoadCommand, first locates today's week through
 * SetCurrentWeek. On later runs it refetches by the StartDate/EndDate that the
 * CurrentDinnerMenuSelectionWeek setter copies in. It filters the fetched days, builds one model
 * per menu per day, pads missing weekdays, applies lock rules and groups the models by date for
 * binding. Previous and next move along SelectionWeeks and reload, guarded by flags that
 * CheckPreviousAndNext recomputes after each successful load.
 */
using BrabeBex.DataAccess;
using BrabeBex.Models.DinnerMenu;
using BrabeBex.Presentation;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace BrabeBex.ViewModels
{
    /// <summary>
    /// Navigation, IsBusy and OnPropertyChanged come from BaseViewModel; IsBusy also serves as the
    /// re-entry guard for loading and for week navigation.
    /// </summary>
    public class DashboardDinnerMenuPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Latest server response, replaced on every load; its SelectionWeeks list is what the
        /// previous/next index arithmetic runs against.
        /// </summary>
        private BrabeBex.Models.DinnerMenu.DinnerMenuSelection _dinnerMenu;
        private DinnerMenuDataAccess _dinnerMenuDataAccess = new DinnerMenuDataAccess();
        private List<DinnerMenuDisplayModel> _dinnerMenuDisplayModel = new List<DinnerMenuDisplayModel>();
        /// <summary>
        /// Both start at today but are overwritten whenever CurrentDinnerMenuSelectionWeek is set;
        /// after the first week is chosen, OnLoad uses them as the fetch range and as the day
        /// filter.
        /// </summary>
        private DateTime _startDate = DateTime.Today;
        private DateTime _endDate = DateTime.Today;
        private bool _noMenuItems;
        private List<DinnerMenuDayGroupModel> _dinnerMenuDayGroupModelList = new List<DinnerMenuDayGroupModel>();
        private DinnerMenuSelectionWeek _currentDinnerMenuSelectionWeek;
        /// <summary>
        /// Selects which fetch path OnLoad takes; it starts true so the first load locates today's
        /// week.
        /// </summary>
        private bool _isFirstTime = true;


        public ICommand LoadCommand { get; set; }
        public ICommand OpenDetailCommand { get; set; }

        public ICommand PreviousCommand { get; set; }

        public ICommand NextCommand { get; set; }

        public DinnerMenuSelection DinnerMenuSelection
        {
            get
            {
                return _dinnerMenu;
            }
            set
            {
                _dinnerMenu = value;
                OnPropertyChanged(nameof(DinnerMenuSelection));
            }
        }

        public List<DinnerMenuDisplayModel> DinnerMenuDisplayModel
        {
            get
            {
                return _dinnerMenuDisplayModel;
            }
            set
            {
                _dinnerMenuDisplayModel = value;
                OnPropertyChanged(nameof(DinnerMenuDisplayModel));
            }
        }

        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                _startDate = value;
                OnPropertyChanged(nameof(StartDate));
            }
        }

        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                _endDate = value;
                OnPropertyChanged(nameof(EndDate));
            }
        }

        public bool NoMenuItems
        {
            get
            {
                return _noMenuItems;
            }
            set
            {
                _noMenuItems = value;
                OnPropertyChanged(nameof(NoMenuItems));
            }
        }

        public DinnerMenuSelectionWeek CurrentDinnerMenuSelectionWeek
        {
            get
            {
                return _currentDinnerMenuSelectionWeek;
            }
            set
            {
                _currentDinnerMenuSelectionWeek = value;
                OnPropertyChanged(nameof(CurrentDinnerMenuSelectionWeek));
                // The setter dereferences the new value, so assigning null throws; setting a week
                // is what moves StartDate and EndDate, which later loads use as their range.
                this.StartDate = this.CurrentDinnerMenuSelectionWeek.StartDateDate;
                this.EndDate = this.CurrentDinnerMenuSelectionWeek.EndDateDate;
            }
        }

        public List<DinnerMenuDayGroupModel> DinnerMenuDayGroupModelList
        {
            get
            {
                return _dinnerMenuDayGroupModelList;
            }
            set
            {
                _dinnerMenuDayGroupModelList = value;
                OnPropertyChanged(nameof(DinnerMenuDayGroupModelList));
            }
        }

        public DashboardDinnerMenuPageViewModel(INavigation navigation)
        {
            Navigation = navigation;
            // Commands map straight onto private handlers; OpenDetailCommand expects the tapped
            // DinnerMenuDayGroupModel as its parameter.
            LoadCommand = new Command(OnLoad);
            OpenDetailCommand = new Command<DinnerMenuDayGroupModel>((m) => OnOpenDetail(m));
            PreviousCommand = new Command(OnPrevious);
            NextCommand = new Command(OnNext);
        }

        private async Task SetCurrentWeek()
        {
            try
            {
                // Finds the Monday of today's week. On a Wednesday this steps back 2 days, on a
                // Sunday 6 days.
                var currentStartDate = DateTimeExtensions.StartOfWeek(DateTime.Today, DayOfWeek.Monday);
                var endDate = currentStartDate.AddDays(6);
                // The first request covers Monday to Sunday of today's week, and its
                // SelectionWeeks list is then searched for a week starting on that Monday.
                DinnerMenuSelection = await _dinnerMenuDataAccess.FindStudentDinnerMenuDetails(currentStartDate, endDate);
                bool isExist = false;
                // Every week is checked, so if several start on the same Monday the last of them
                // becomes current.
                foreach (var item in DinnerMenuSelection.SelectionWeeks)
                {
                    if (currentStartDate.Date == item.StartDateDate)
                    {
                        isExist = true;
                        CurrentDinnerMenuSelectionWeek = item;
                    }
                }

                if (!isExist)
                {
                    // These hold the latest and earliest week start dates. Max and Min throw on an
                    // empty SelectionWeeks, which lands in the catch below and leaves no week
                    // chosen.
                    var maxYear = DinnerMenuSelection.SelectionWeeks.Max(w => w.StartDateDate);
                    var firstYear = DinnerMenuSelection.SelectionWeeks.Min(w => w.StartDateDate);
                    // When today's Monday is later than every offered week the list's last entry
                    // is taken; when it is earlier than every week, the list's first entry.
                    if (currentStartDate.Date > maxYear.Date)
                    {
                        currentStartDate = maxYear;
                        CurrentDinnerMenuSelectionWeek = DinnerMenuSelection.SelectionWeeks.Last();
                    }
                    else if (currentStartDate.Date < firstYear.Date)
                    {
                        currentStartDate = firstYear;
                        CurrentDinnerMenuSelectionWeek = DinnerMenuSelection.SelectionWeeks.First();
                    }
                    else
                    {
                        // Today's Monday lies between the earliest and latest starts but matches
                        // none, so the first week starting on or after it is taken; with weeks
                        // starting two Mondays apart and today in the gap week, the later one is
                        // chosen.
                        var currentWeek = DinnerMenuSelection.SelectionWeeks.FirstOrDefault(w => w.StartDateDate >= currentStartDate.Date);
                        if (currentWeek != null)
                        {
                            currentStartDate = currentWeek.StartDateDate;
                            CurrentDinnerMenuSelectionWeek = currentWeek;
                        }
                        else
                        {
                            currentStartDate = firstYear;
                            CurrentDinnerMenuSelectionWeek = DinnerMenuSelection.SelectionWeeks.First();

                            Exception exception = new Exception("Can't select current week!");
                        }
                    }
                    // The data was fetched for today's Monday–Sunday range, which no longer
                    // matches the chosen week, so it is fetched again for that week's own dates.
                    DinnerMenuSelection = await _dinnerMenuDataAccess.FindStudentDinnerMenuDetails(CurrentDinnerMenuSelectionWeek.StartDateDate, CurrentDinnerMenuSelectionWeek.EndDateDate);
                }
            }
            catch (Exception ex)
            {

                // Any failure, such as a null or empty SelectionWeeks, is reported to App Center
                // and swallowed; OnLoad then carries on with whatever DinnerMenuSelection holds.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            finally
            {
                // Cleared once a week has been chosen, so every later load fetches by StartDate/EndDate
                // instead of locating the week again.
                _isFirstTime = CurrentDinnerMenuSelectionWeek == null;
            }
        }

        private void OnPrevious()
        {
            try
            {
                // IsPreviousEnabled is false at index 0 and when the current week cannot be found,
                // so index - 1 below stays in range while SelectionWeeks is unchanged since
                // CheckPreviousAndNext last ran.
                if (this.IsBusy || !this.IsPreviousEnabled)
                {
                    return;
                }

                // The week is found by start date rather than by reference, because SelectionWeeks
                // is replaced on every load while CurrentDinnerMenuSelectionWeek can hold an entry
                // from an earlier response.
                var currentIndex = this.DinnerMenuSelection.SelectionWeeks.IndexOf(this.DinnerMenuSelection.SelectionWeeks.Where(w => w.StartDateDate.Date == this.CurrentDinnerMenuSelectionWeek.StartDateDate.Date).First());
                // Setting the week also moves StartDate/EndDate, and with _isFirstTime cleared,
                // OnLoad fetches exactly that range.
                this.CurrentDinnerMenuSelectionWeek = this.DinnerMenuSelection.SelectionWeeks[currentIndex - 1];
                OnLoad();
            }
            catch (Exception)
            {


            }

        }

        private void OnNext()
        {
            try
            {
                if (this.IsBusy || !this.IsNextEnabled)
                {
                    return;
                }
                // Mirrors OnPrevious: IsNextEnabled is false on the last week, so index + 1 stays
                // within SelectionWeeks.
                var currentIndex = this.DinnerMenuSelection.SelectionWeeks.IndexOf(this.DinnerMenuSelection.SelectionWeeks.Where(w => w.StartDateDate.Date == this.CurrentDinnerMenuSelectionWeek.StartDateDate.Date).First());
                this.CurrentDinnerMenuSelectionWeek = this.DinnerMenuSelection.SelectionWeeks[currentIndex + 1];
                OnLoad();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Rebuilds the whole week view. It is async void because a Command invokes it; any
        /// exception ends in the outer catch, which only hides the progress indicator and clears
        /// IsBusy so that later loads and navigation are not blocked by the guard.
        /// </summary>
        private async void OnLoad()
        {
            try
            {
                if (this.IsBusy)
                {
                    return;
                }
                this.IsBusy = true;
                // Both bound lists are emptied before the fetch so the page shows nothing stale
                // while loading.
                DinnerMenuDisplayModel = new List<DinnerMenuDisplayModel>();
                DinnerMenuDayGroupModelList = new List<DinnerMenuDayGroupModel>();
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // The first load, and any load after SetCurrentWeek failed to pick a week, goes
                // through week discovery; otherwise the current week's range is fetched directly.
                if (_isFirstTime)
                {
                    await SetCurrentWeek();
                }
                else
                {
                    DinnerMenuSelection = await _dinnerMenuDataAccess.FindStudentDinnerMenuDetails(StartDate, EndDate);
                }
                var mealList = new List<DinnerMealSelectionAvailableDay>();
                if (DinnerMenuSelection.DinnerMealSelectionAvailableDays != null)
                {
                    // Keeps days inside the current range: with StartDate a Monday and EndDate the
                    // Sunday, both at midnight, days dated Monday through Sunday pass, while the
                    // Sunday before and the Monday after are excluded.
                    mealList = DinnerMenuSelection.DinnerMealSelectionAvailableDays
                    .Where(m => m.Date > StartDate.AddDays(-1) && m.Date < EndDate.AddDays(1)).ToList();
                }

                var mealSelectAvailableDaysList = new List<DinnerMealSelectionAvailableDay>();
                foreach (var item in mealList)
                {
                    // Published days always show; days in any other status show only where a
                    // register already matches both the choice item and the date. A null
                    // DinnerMenuStatus throws here and aborts the whole load.
                    if (item.DinnerMenuStatus.Equals("Published"))
                    {
                        mealSelectAvailableDaysList.Add(item);
                    }
                    else
                    {
                        if (DinnerMenuSelection.DinnerMenuRegisters != null && DinnerMenuSelection.DinnerMenuRegisters.Count > 0)
                        {
                            var listDinnerMenuRegister = DinnerMenuSelection.DinnerMenuRegisters.Where(m => m.DinnerMealChoiceItemID == item.DinnerMealChoiceItemID && m.DinnerDate == item.CalendarDate);
                            if (listDinnerMenuRegister != null && listDinnerMenuRegister.ToList() != null && listDinnerMenuRegister.ToList().Count > 0)
                            {
                                mealSelectAvailableDaysList.Add(item);
                            }
                        }
                    }
                }

                // One group per menu per day, so two menus on the same date give two display
                // models, which are joined into one day group further down.
                var grouping = mealSelectAvailableDaysList.GroupBy(m => (m.DinnerMenuID, m.Date.Date)).ToList();
                var dinnerMenuDisplayModel = new List<DinnerMenuDisplayModel>();

                foreach (var dinnerMenuDay in grouping)
                {
                    var dinnerMenuOneDay = new DinnerMenuDisplayModel();
                    dinnerMenuOneDay.CalenderDate = dinnerMenuDay.First().Date;
                    // Optional items are bucketed by SortOrder and each bucket becomes one
                    // OptionItemsSet numbered by that SortOrder; items with SortOrder 1, 1 and 2
                    // give set 1 holding two items and set 2 holding one.
                    var listDinnerMenuSort = dinnerMenuDay.Where(m => m.IsOptional == true).ToList().GroupBy(m => m.SortOrder).ToList();
                    foreach (var sortOrderItem in listDinnerMenuSort)
                    {
                        var optionItemsSet = new OptionItemsSet();
                        optionItemsSet.AddRange(sortOrderItem.ToList());
                        optionItemsSet.OptionNumber = optionItemsSet.First().SortOrder;
                        dinnerMenuOneDay.OptionalMenuItems.Add(optionItemsSet);
                    }
                    // Non-optional items form the fixed part of this menu.
                    dinnerMenuOneDay.SetMenuItems = dinnerMenuDay.Where(m => m.IsOptional == false).ToList();

                    // Collects the registers for this menu's items, matched on both date and
                    // choice item ID; a register matching several items is added once per match.
                    if (DinnerMenuSelection.DinnerMenuRegisters != null)
                    {
                        var listDinnerMenuRegisterInDinnerMenuDay = new List<DinnerMenuRegister>();
                        foreach (var dinnerMenuRegisterItem in DinnerMenuSelection.DinnerMenuRegisters)
                        {
                            foreach (var dinnerMealSelectAvailableDaysItem in dinnerMenuDay)
                            {
                                if (dinnerMenuRegisterItem.DinnerDate == dinnerMealSelectAvailableDaysItem.CalendarDate && dinnerMenuRegisterItem.DinnerMealChoiceItemID == dinnerMealSelectAvailableDaysItem.DinnerMealChoiceItemID)
                                {
                                    listDinnerMenuRegisterInDinnerMenuDay.Add(dinnerMenuRegisterItem);
                                }
                            }
                        }
                        dinnerMenuOneDay.DinnerMenuRegisters = listDinnerMenuRegisterInDinnerMenuDay;
                    }


                    // An optional item is marked selected when any of this menu's registers names
                    // its choice item ID; the date was already matched above.
                    if (dinnerMenuOneDay.DinnerMenuRegisters != null && dinnerMenuOneDay.DinnerMenuRegisters.Count > 0)
                    {
                        for (int i = 0, setNumber = dinnerMenuOneDay.OptionalMenuItems.Count; i < setNumber; i++)
                        {
                            for (var j = 0; j < dinnerMenuOneDay.OptionalMenuItems[i].Count; j++)
                            {
                                var choiceItemID = dinnerMenuOneDay.OptionalMenuItems[i][j].DinnerMealChoiceItemID;
                                var registerInChoiceID = dinnerMenuOneDay.DinnerMenuRegisters.Where(r => r.DinnerMealChoiceItemID == choiceItemID);
                                if (registerInChoiceID != null && registerInChoiceID.ToList() != null && registerInChoiceID.ToList().Count > 0)
                                {
                                    dinnerMenuOneDay.OptionalMenuItems[i][j].IsSelected = true;
                                }
                            }
                        }
                    }
                    dinnerMenuDisplayModel.Add(dinnerMenuOneDay);
                }

                //fill empty day
                if (dinnerMenuDisplayModel.Count < 7)
                {
                    dinnerMenuDisplayModel = HandleEmptyMenuDays(dinnerMenuDisplayModel);
                }

                if (DinnerMenuDisplayModel == null || DinnerMenuDisplayModel.Count == 0)
                {
                    dinnerMenuDisplayModel = HandleEmptyMenuDays(dinnerMenuDisplayModel);
                }

                // Lock rules run one after another and only ever set IsLocked to true, so a day is
                // locked if any rule locks it. Days before today are always locked.
                for(var i = 0; i < dinnerMenuDisplayModel.Count; i++)
                {
                    //add islocked
                    if (dinnerMenuDisplayModel[i].CalenderDate.Date < DateTime.Today.Date)
                    {
                        dinnerMenuDisplayModel[i].IsLocked = true;
                    }

                    // Cut-off by day count: with CutOffDaysCount 2, every day before the day after
                    // tomorrow is locked, so on a Wednesday both Wednesday and Thursday are locked
                    // and Friday stays open.
                    if (DinnerMenuSelection != null && DinnerMenuSelection.DinnerMenuConfigSettings!=null && DinnerMenuSelection.DinnerMenuConfigSettings.CutOffEnabled)
                    {
                        if (DinnerMenuSelection.DinnerMenuConfigSettings.CutOffDaysCountEnabled)
                        {
                            if (dinnerMenuDisplayModel[i].CalenderDate.Date < DateTime.Today.Date.AddDays(DinnerMenuSelection.DinnerMenuConfigSettings.CutOffDaysCount))
                            {
                                dinnerMenuDisplayModel[i].IsLocked = true;
                            }
                        }
                        else if (DinnerMenuSelection.DinnerMenuConfigSettings.CutOffWeekDayNumberEnabled)
                        {
                            
                            // Cut-off by weekday, counted from Monday as 1, so 3 means Wednesday.
                            // Up to and including that day, the rest of this week is locked; after
                            // it, next week is locked as well. With 3, on a Tuesday days before
                            // next Monday are locked, and on a Thursday days before the Monday
                            // after next.
                            var weekStartDate = DateTimeExtensions.StartOfWeek(DateTime.Today, DayOfWeek.Monday);
                            var cutOffWeekDate = weekStartDate.AddDays(DinnerMenuSelection.DinnerMenuConfigSettings.CutOffWeekDayNumber - 1);
                            if (DateTime.Today.Date <= cutOffWeekDate.Date)
                            {
                                var weekStartDate1 = DateTimeExtensions.StartOfWeek(DateTime.Today, DayOfWeek.Monday);
                                var weekStartDate2 = weekStartDate1.AddDays(7);
                                if (dinnerMenuDisplayModel[i].CalenderDate.Date < weekStartDate2.Date)
                                {
                                    dinnerMenuDisplayModel[i].IsLocked = true;
                                }
                            }
                            else
                            {
                                var weekStartDate1 = DateTimeExtensions.StartOfWeek(DateTime.Today, DayOfWeek.Monday);
                                var weekStartDate2 = weekStartDate1.AddDays(14);
                                if (dinnerMenuDisplayModel[i].CalenderDate.Date < weekStartDate2.Date)
                                {
                                    dinnerMenuDisplayModel[i].IsLocked = true;
                                }
                            }

                        }
                    }
                    // Advance limits apply on top of the cut-off rules, and a day-count limit
                    // takes precedence over a fixed date. Midnight is compared with the current
                    // time, so with 14 the day exactly 14 days ahead stays open during the day and
                    // the 15th day is locked.
                    if (Global.ConfigurationData.MCASDinnerMoneyModule_EnableAdvanceDinnerMenuDaysNumber)
                    {
                        if (dinnerMenuDisplayModel[i].CalenderDate.Date > DateTime.Now.AddDays(Global.ConfigurationData.MCASDinnerMoneyModule_AdvanceDinnerMenuDaysNumber))
                        {
                            dinnerMenuDisplayModel[i].IsLocked = true;
                        }
                    }
                    else if (Global.ConfigurationData.MCASDinnerMoneyModule_EnableAdvanceTimeDinnerMenuDate)
                    {
                        // Days after the configured date are locked.
                        if (dinnerMenuDisplayModel[i].CalenderDate.Date > Global.ConfigurationData.MCASDinnerMoneyModule_AdvanceTimeDinnerMenuDate)
                        {
                            dinnerMenuDisplayModel[i].IsLocked = true;
                        }
                    }
                }

                // Assigned only after all locking, so the page receives the finished list in a
                // single change notification.
                DinnerMenuDisplayModel = dinnerMenuDisplayModel;
                var dinnerMenuDayGroupModelList = new List<DinnerMenuDayGroupModel>();
                // Joins the per-menu models into one group per date; a group takes its lock state
                // from its first model, which matches the others because every lock rule above
                // depends only on the date and the settings.
                var dinnerMenuDayGroup = DinnerMenuDisplayModel.GroupBy(m => m.CalenderDate.Date).ToList();
                foreach (var dinnerMenuDayItem in dinnerMenuDayGroup)
                {
                    var temp = dinnerMenuDayItem.ToList();
                    DinnerMenuDayGroupModel dinnerMenuDayGroupModel = new DinnerMenuDayGroupModel();
                    foreach (var menu in temp)
                    {
                        dinnerMenuDayGroupModel.Add(menu);
                    }
                    dinnerMenuDayGroupModel.MenuDate = dinnerMenuDayItem.Key;
                    dinnerMenuDayGroupModel.IsLocked = temp[0].IsLocked;

                    // When any menu of the day already holds a selection, the day is marked not
                    // selectable and the first such menu becomes SelectedMenu; its registers' food
                    // option names, one per line, then replace the "Already Selected" text.
                    var alreadySelectedMenu = dinnerMenuDayGroupModel.MenuList.Where(m => m.IsAlreadySelected == true).ToList();
                    if (alreadySelectedMenu != null && alreadySelectedMenu.Count > 0)
                    {
                        dinnerMenuDayGroupModel.IsSelectionAvailable = false;
                        dinnerMenuDayGroupModel.IsAlreadySelected = true;
                        dinnerMenuDayGroupModel.SelectedMenu = alreadySelectedMenu.First();
                        dinnerMenuDayGroupModel.SelectionText = "Already Selected";
                    }
                    else
                    {
                        dinnerMenuDayGroupModel.IsSelectionAvailable = true;
                        dinnerMenuDayGroupModel.IsAlreadySelected = false;
                    }
                    if (dinnerMenuDayGroupModel.IsAlreadySelected)
                    {
                        StringBuilder stringBuilder = new StringBuilder();
                        foreach (var selectedMenu in dinnerMenuDayGroupModel.SelectedMenu.DinnerMenuRegisters)
                        {
                            stringBuilder.AppendLine(selectedMenu.FoodOptionName);
                        }
                        dinnerMenuDayGroupModel.SelectionText = stringBuilder.ToString();
                    }

                    // Menus are labelled by their position within the day, as Menu 1, Menu 2 and
                    // so on, in grouping order.
                    for (var i = 0; i < dinnerMenuDayGroupModel.Count; i++)
                    {
                        dinnerMenuDayGroupModel[i].MenuName = "Menu " + (i + 1).ToString();
                    }

                    dinnerMenuDayGroupModelList.Add(dinnerMenuDayGroupModel);
                }

                // add already selected without menu
                try
                {
                    // Registers whose choice item appears on no available day at all, across the
                    // whole response and not just this week, still mark their date as already
                    // selected. A null DinnerMenuRegisters or DinnerMealSelectionAvailableDays
                    // throws here and is only logged, leaving the groups built above as they are.
                    List<DinnerMenuRegister> mealSelectionsNotInSelectionWeekslist = DinnerMenuSelection
                        .DinnerMenuRegisters
                        .Where(c => !DinnerMenuSelection.DinnerMealSelectionAvailableDays.Select(o => o.DinnerMealChoiceItemID).Contains(c.DinnerMealChoiceItemID))
                        .ToList();

                    var group3 = mealSelectionsNotInSelectionWeekslist.GroupBy((m) => m.DinnerDate).ToList();

                    foreach (var group in group3)
                    {
                        var key = group.Key; // string type
                        var currentMealSelections = group.ToList();

                        // DinnerDate is a string: the part before the first T is split on dashes
                        // into year, month and day, so a value shaped YYYY-MM-DDThh:mm:ss gives a
                        // midnight DateTime comparable with MenuDate. Any other shape throws and
                        // is logged below.
                        string dateString = Regex.Split(key, "T").ToList()[0];
                        List<string> dateStringArray = Regex.Split(dateString, "-").ToList();
                        DateTime dt = new DateTime(int.Parse(dateStringArray[0]), int.Parse(dateStringArray[1]), int.Parse(dateStringArray[2])); //year, month ,day

                        // Only dates already shown this week are updated, and registers for other
                        // dates are ignored; the food option names, joined one per line, become
                        // the selection text.
                        var dinnerMenuDayGroupModel = dinnerMenuDayGroupModelList.FirstOrDefault(m => m.MenuDate == dt);
                        if (dinnerMenuDayGroupModel != null)
                        {
                            dinnerMenuDayGroupModel.SelectionText = currentMealSelections.ToString();
                            dinnerMenuDayGroupModel.IsAlreadySelected = true;
                            var tList = currentMealSelections.Select(i => i.FoodOptionName);
                            String combinedFields = String.Join("\n", tList);
                            dinnerMenuDayGroupModel.SelectionText = combinedFields;
                        }

                    }
                }
                catch(Exception ex)
                {
                    Log.Logger.Error(ex, "mealSelectionsNotInSelectionWeeksTable failed!");
                }

                // Published only after the orphan registers have been merged in, so the page sees
                // the final selection texts.
                DinnerMenuDayGroupModelList = dinnerMenuDayGroupModelList;


                // Button states are recomputed on every successful load, once the week and its
                // data are final.
                CheckPreviousAndNext();
                DependencyService.Get<IProgressInterface>().Hide();
                this.IsBusy = false;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IProgressInterface>().Hide();
                this.IsBusy = false;
            }
        }

        private bool _isPreviousEnabled;
        public bool IsPreviousEnabled
        {
            get
            {
                return _isPreviousEnabled;
            }
            set
            {
                // PreviousBackgroundColor has no setter of its own, so its change is raised here
                // to keep the colour in step with the flag.
                _isPreviousEnabled = value;
                OnPropertyChanged(nameof(IsPreviousEnabled));
                OnPropertyChanged(nameof(PreviousBackgroundColor));
            }
        }

        /// <summary>
        /// Separate from the weekly view: it fetches the selections that the alert text calls no
        /// longer available and, if there are any, shows one alert listing each date in dd/MMM/yy
        /// form. Nothing is shown for a null or empty result.
        /// </summary>
        public async Task CheckHiddenMenusAsync()
        {
            var hiddenMenus = await _dinnerMenuDataAccess.FindStudentDinnerHiddenMenus();
            if (hiddenMenus != null && hiddenMenus.Count > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("Your meal selections on the following dates are no longer available. Please re-select your meals for these days or contact the school to make a change.\n");
                foreach (var item in hiddenMenus)
                {
                    stringBuilder.Append("\n" + item.DinnerDate.ToString("dd/MMM/yy"));
                }
                await Application.Current.MainPage.DisplayAlert("Warning", stringBuilder.ToString(), "OK");
            }
        }

        /// <summary>
        /// Computed from the backing field: a disabled button shows LightGray and an enabled one
        /// the hex colour.
        /// </summary>
        public string NextBackgroundColor
        {
            get
            {
                if (!_isNextEnabled)
                    return "LightGray";
                else
                    return "#D65B5C";
            }

        }

        public string PreviousBackgroundColor
        {
            get
            {
                if (!_isPreviousEnabled)
                    return "LightGray";
                else
                    return "#D65B5C";
            }

        }

        private bool _isNextEnabled;
        public bool IsNextEnabled
        {
            get
            {
                return _isNextEnabled;
            }
            set
            {
                _isNextEnabled = value;
                OnPropertyChanged(nameof(IsNextEnabled));
                OnPropertyChanged(nameof(NextBackgroundColor));
            }
        }

        /// <summary>
        /// Each check has its own try, so a failure in one leaves the other intact. First() throws
        /// when no week matches the current start date, and a null selection throws too; either way
        /// the button ends up disabled. A single-week list disables both.
        /// </summary>
        private void CheckPreviousAndNext()
        {
            try
            {
                this.IsPreviousEnabled = false;
                var currentIndex = this.DinnerMenuSelection.SelectionWeeks.IndexOf(this.DinnerMenuSelection.SelectionWeeks.Where(w => w.StartDateDate.Date == this.CurrentDinnerMenuSelectionWeek.StartDateDate.Date).First());

                if (currentIndex == 0)
                {
                    this.IsPreviousEnabled = false;
                }
                else
                {
                    this.IsPreviousEnabled = true;
                }
            }
            catch (Exception)
            {

                this.IsPreviousEnabled = false;
            }

            try
            {
                this.IsNextEnabled = false;
                var currentIndex = this.DinnerMenuSelection.SelectionWeeks.IndexOf(this.DinnerMenuSelection.SelectionWeeks.Where(w => w.StartDateDate.Date == this.CurrentDinnerMenuSelectionWeek.StartDateDate.Date).First());

                if (currentIndex == this.DinnerMenuSelection.SelectionWeeks.Count - 1)
                {
                    this.IsNextEnabled = false;
                }
                else
                {
                    this.IsNextEnabled = true;
                }
            }
            catch (Exception)
            {

                this.IsNextEnabled = false;
            }


        }

        /// <summary>
        /// Adds an empty placeholder for each Monday–Friday with no model, dated from StartDate by
        /// weekday offset; the offsets line up with the weekdays only when StartDate is a Monday,
        /// and weekends are never padded. Models for only Tuesday and Thursday gain Monday,
        /// Wednesday and Friday placeholders. The input list itself is mutated, and the result is
        /// sorted by date.
        /// </summary>
        private List<DinnerMenuDisplayModel> HandleEmptyMenuDays(List<DinnerMenuDisplayModel> mealList)
        {
            try
            {
                if (!CheckDayExists(mealList, DayOfWeek.Monday))
                {
                    DinnerMenuDisplayModel menu = new DinnerMenuDisplayModel { CalenderDate = StartDate.AddDays(0) };
                    menu.IsEmptyMenuDay = true;
                    mealList.Add(menu);
                }
                if (!CheckDayExists(mealList, DayOfWeek.Tuesday))
                {
                    DinnerMenuDisplayModel menu = new DinnerMenuDisplayModel { CalenderDate = StartDate.AddDays(1) };
                    menu.IsEmptyMenuDay = true;
                    mealList.Add(menu);
                }
                if (!CheckDayExists(mealList, DayOfWeek.Wednesday))
                {
                    DinnerMenuDisplayModel menu = new DinnerMenuDisplayModel { CalenderDate = StartDate.AddDays(2) };
                    menu.IsEmptyMenuDay = true;
                    mealList.Add(menu);
                }
                if (!CheckDayExists(mealList, DayOfWeek.Thursday))
                {
                    DinnerMenuDisplayModel menu = new DinnerMenuDisplayModel { CalenderDate = StartDate.AddDays(3) };
                    menu.IsEmptyMenuDay = true;
                    mealList.Add(menu);
                }
                if (!CheckDayExists(mealList, DayOfWeek.Friday))
                {
                    DinnerMenuDisplayModel menu = new DinnerMenuDisplayModel { CalenderDate = StartDate.AddDays(4) };
                    menu.IsEmptyMenuDay = true;
                    mealList.Add(menu);
                }
                mealList = mealList.OrderBy(m => m.CalenderDate).ToList();

                return mealList;
            }
            catch (Exception)
            {
                return mealList;
            }
        }

        /// <summary>
        /// Matches by DayOfWeek alone, so a model with the same weekday from a different week also
        /// counts as present.
        /// </summary>
        private bool CheckDayExists(List<DinnerMenuDisplayModel> mealList, DayOfWeek day)
        {
            try
            {
                var temp = mealList.Where(m => m.CalenderDate.DayOfWeek == day);

                if (temp == null || temp.ToList() == null || temp.ToList().Count == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Locked days and days made only of placeholders get an alert instead of navigation;
        /// otherwise the detail page opens modally with the day group and both balances from the
        /// current response. Any exception is ignored.
        /// </summary>
        private async void OnOpenDetail(DinnerMenuDayGroupModel menuDisplayModel)
        {
            try
            {
                if (menuDisplayModel.IsLocked)
                {
                    await Application.Current.MainPage.DisplayAlert("Message", "Dinner selections are restricted for this date. Please contact the school if you wish to make any changes.", "OK");
                    return;
                }


                if (menuDisplayModel.All(m => m.IsEmptyMenuDay == true))
                {
                    await Application.Current.MainPage.DisplayAlert("Message", "There are no meals available!", "OK");
                    return;
                }
                await Navigation.PushModalAsync(new DashboardDinnerMenuDetailPage(menuDisplayModel, DinnerMenuSelection.DinnerBalance, DinnerMenuSelection.CurrentDinnerBalance));
            }
            catch (Exception)
            {

            }
        }
    }
}
