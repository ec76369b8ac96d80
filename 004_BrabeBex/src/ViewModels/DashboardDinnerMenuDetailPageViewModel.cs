/*
 * The constructor wires the commands, and Load turns the day's saved registers into ticked items
 * and opened menus. Taps then change only the in-memory flags, through OpenSelectedMenu and
 * OnSelectOption. OnSave reads those flags back, checks them, and prices the new meal against the
 * balance after refunding the day's earlier meal. It then saves the meal directly or hands it to
 * TopUpAsync. TopUpAsync parks the choice in Global.StudentMenuSelections and waits for a
 * MessagingCenter message before closing. CloseAsync is the one exit: it drops that subscription,
 * clears the parked choice and pops the modal page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.DinnerMenu;
using BrabeBex.Presentation.DashBoardPages;
using BrabeBex.Presentation.QuickCheckout;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Serilog;
using Xamarin.Forms;

namespace BrabeBex.ViewModels
{
    /// <summary>
    /// Choosing the meal for one day: the day's menus, of which one is chosen; in it one item of
    /// each option (items of equal SortOrder) plus its set items. The choice replaces the day's
    /// earlier one; Clear deletes it. A choice that costs more than the dinner balance left needs
    /// a top-up first when the school prevents negative balances.
    /// </summary>
    public class DashboardDinnerMenuDetailPageViewModel : BaseViewModel
    {
        /// <summary>
        /// This is both subscribed and unsubscribed with QuickOrderConfirmationContentView as the
        /// sender type; the two must match for Unsubscribe to remove the handler.
        /// </summary>
        private const string TopUpCompletedMessage = "DinnerTopUpCompleted";
        private readonly DinnerMenuDataAccess _dinnerMenuDataAccess = new DinnerMenuDataAccess();
        /// <summary>
        /// May be null; RefreshList then does nothing.
        /// </summary>
        private readonly ListView _menuList;
        /// <summary>
        /// What is left after the meals already chosen and not yet charged.
        /// </summary>
        private readonly decimal _dinnerBalance;
        /// <summary>
        /// The money on the pupil's dinner account now.
        /// </summary>
        private readonly decimal _currentDinnerBalance;
        private bool _isPreviousEnabled;

        public ICommand BackCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand DeleteCommand { get; set; }
        public ICommand SelectOptionCommand { get; set; }
        public ICommand OpenDetailCommand { get; set; }

        public DinnerMenuDayGroupModel DinnerMenuDayGroupModel { get; set; }

        /// <summary>
        /// Enables Clear: true while the day has a saved choice.
        /// </summary>
        public bool IsPreviousEnabled
        {
            get { return _isPreviousEnabled; }
            set { _isPreviousEnabled = value; OnPropertyChanged(nameof(IsPreviousEnabled)); }
        }

        public DashboardDinnerMenuDetailPageViewModel(INavigation navigation, DinnerMenuDayGroupModel dinnerMenuDayGroupModel, ListView menuList, ContentView contentMain, decimal dinnerBalance, decimal currentDinnerBalance)
        {
            Navigation = navigation;
            DinnerMenuDayGroupModel = dinnerMenuDayGroupModel;
            _menuList = menuList;
            _dinnerBalance = dinnerBalance;
            _currentDinnerBalance = currentDinnerBalance;
            // Back goes through CloseAsync, so leaving also drops any pending top-up subscription.
            BackCommand = new Command(async () => await CloseAsync());
            SaveCommand = new Command(OnSave);
            DeleteCommand = new Command(OnDelete);
            SelectOptionCommand = new Command<DinnerMealSelectionAvailableDay>(OnSelectOption);
            OpenDetailCommand = new Command<DinnerMealSelectionAvailableDay>(OnOpenDetail);
        }

        /// <summary>
        /// Shows the saved choice: its items ticked and its menu opened (a lone menu is always
        /// open).
        /// </summary>
        public void Load()
        {
            foreach (var menu in DinnerMenuDayGroupModel)
            {
                foreach (var item in menu.OptionalMenuItems.SelectMany(s => s))
                {
                    // The register list is the only source of ticks, so stale ticks are cleared.
                    // For example, with item 12 registered, item 12 is ticked and every other item
                    // is unticked.
                    item.IsSelected = menu.DinnerMenuRegisters.Any(r => r.DinnerMealChoiceItemID == item.DinnerMealChoiceItemID);
                }
                // A lone menu is opened even when nothing is saved, so it can be chosen straight
                // away.
                menu.IsOpened = DinnerMenuDayGroupModel.Count == 1 || menu.IsAlreadySelected;
            }
            IsPreviousEnabled = DinnerMenuDayGroupModel.Any(m => m.IsAlreadySelected);
            RefreshList();
        }

        public void OpenSelectedMenu(DinnerMenuDisplayModel menu)
        {
            if (menu == null)
                return;
            menu.IsOpened = !menu.IsOpened;
            RefreshList();
        }

        /// <summary>
        /// Rows of the outer list change height with IsOpened, so the list is bound again.
        /// </summary>
        private void RefreshList()
        {
            if (_menuList == null)
                return;
            // Assigning the same collection again would not change the bindable value, so it is
            // nulled first to force the rows to be rebuilt.
            _menuList.ItemsSource = null;
            _menuList.ItemsSource = DinnerMenuDayGroupModel;
        }

        /// <summary>
        /// One item per option; choosing in one menu clears the other menus of the day.
        /// </summary>
        private void OnSelectOption(DinnerMealSelectionAvailableDay item)
        {
            if (item == null)
                return;
            // An item that belongs to no menu of this day is ignored.
            var menu = DinnerMenuDayGroupModel.FirstOrDefault(m => m.OptionalMenuItems.Any(s => s.Contains(item)));
            if (menu == null)
                return;
            // Only option items of the other menus are cleared; set items are never ticked by
            // hand.
            foreach (var otherItem in DinnerMenuDayGroupModel.Where(m => m != menu).SelectMany(m => m.OptionalMenuItems).SelectMany(s => s))
            {
                otherItem.IsSelected = false;
            }
            // This cannot fail, because the menu was found by the same Contains test.
            var optionSet = menu.OptionalMenuItems.First(s => s.Contains(item));
            foreach (var optionItem in optionSet)
            {
                // Gives radio behaviour within one option. For example, with [A, B, C] and B
                // tapped, only B ends up ticked; other options of the same menu keep their ticks.
                optionItem.IsSelected = optionItem == item;
            }
            optionSet.SelectedItemId = item.DinnerMealChoiceItemID;
        }

        private async void OnOpenDetail(DinnerMealSelectionAvailableDay item)
        {
            if (item == null)
                return;
            await PopupNavigation.PushAsync(new DinnerItemDetialPopupPagePage(item));
        }

        private async void OnSave()
        {
            // Async void handlers can be re-entered while awaiting; the flag turns a second tap
            // into a no-op.
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // The fallback is an opened menu with no options and only set items, which is
                // chosen just by being open. In both cases items below is non-empty, so items[0]
                // exists.
                var menu = DinnerMenuDayGroupModel.FirstOrDefault(m => m.OptionalMenuItems.SelectMany(s => s).Any(i => i.IsSelected))
                    ?? DinnerMenuDayGroupModel.FirstOrDefault(m => m.IsOpened && m.OptionalMenuItems.Count == 0 && m.SetMenuItems.Count > 0);
                if (menu == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Message", "Please select a meal from the menu.", Constant.OK_Message);
                    return;
                }
                // For example, a menu with two options and only one ticked is refused.
                if (menu.OptionalMenuItems.Any(s => !s.Any(i => i.IsSelected)))
                {
                    await Application.Current.MainPage.DisplayAlert("Message", "Please select one item from each option of " + menu.MenuName + ".", Constant.OK_Message);
                    return;
                }
                // Ticked option items come first, then the set items; all of them carry the same
                // DinnerMenuID and price, so items[0] speaks for the meal.
                var items = menu.OptionalMenuItems.SelectMany(s => s.Where(i => i.IsSelected)).Concat(menu.SetMenuItems).ToList();
                if (items.Any(i => i.IsHidden))
                {
                    await Application.Current.MainPage.DisplayAlert("Warning", "You cannot make selections from this menu as it has been made unavailable. Please make a selection from a different menu.", Constant.OK_Message);
                    return;
                }

                // A non-numeric ID makes int.Parse throw, which lands in the catch below and is
                // only logged.
                var student = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                var selections = new StudentMenuSelections
                {
                    StudentID = int.Parse(student.studentID),
                    UserID = int.Parse(Settings.userID),
                    DinnerMenuID = items[0].DinnerMenuID,
                    DinnerDate = DinnerMenuDayGroupModel.MenuDate.ToString("yyyy-MM-dd"),
                    DinnerMealChoiceItemIDs = items.Select(i => i.DinnerMealChoiceItemID).ToList()
                };

                // The day's earlier choice is given back when it is replaced. Every item carries
                // its menu's price: a meal costs that once, whatever its dishes.
                var savedItemIds = DinnerMenuDayGroupModel.SelectMany(m => m.DinnerMenuRegisters).Select(r => r.DinnerMealChoiceItemID).ToList();
                // Grouping by menu counts each saved meal once. For example, saved items 5 and 6
                // of a 2.30 menu give 2.30, not 4.60.
                var previousCost = DinnerMenuDayGroupModel.SelectMany(m => m.OptionalMenuItems.SelectMany(s => s).Concat(m.SetMenuItems))
                    .Where(i => savedItemIds.Contains(i.DinnerMealChoiceItemID)).GroupBy(i => i.DinnerMenuID).Sum(g => g.First().Price);
                var cost = items[0].Price;
                // For example, a 1.00 balance with a 2.30 earlier meal gives 3.30, so a 2.50 meal
                // needs no top-up.
                var available = _dinnerBalance + previousCost;

                // When negative balances are allowed, the meal is saved even if it overdraws.
                if (cost > available && Global.IsDinnerNegativeBalanceIsNotAllowed)
                {
                    // The shortfall is passed on; for example, a cost of 2.50 against an available
                    // -0.50 asks for 3.00.
                    await TopUpAsync(selections, cost - available);
                    return;
                }

                DependencyService.Get<IProgressInterface>().Show("Loading...");
                var isSaved = await _dinnerMenuDataAccess.SaveStudentMenuSelections(selections);
                DependencyService.Get<IProgressInterface>().Hide();
                if (!isSaved)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Your order could not be saved. Please try again.", Constant.OK_Message);
                    return;
                }
                // The page closes only after a confirmed save; a failed save keeps the choice on
                // screen.
                await CloseAsync();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IProgressInterface>().Hide();
                Log.Logger.Error(ex, "Save dinner menu selection failed!");
            }
            finally
            {
                // Also runs after TopUpAsync returns, which is once the checkout is pushed, not
                // once it is paid.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Pays the shortfall (at least the school's minimum dinner deposit) through the quick
        /// checkout; the confirmation page saves Global.StudentMenuSelections once paid.
        /// </summary>
        private async Task TopUpAsync(StudentMenuSelections selections, decimal requiredAmount)
        {
            var shouldApplyMinDeposit = false;
            // The minimum only raises the amount. With a 5.00 minimum, 3.00 becomes 5.00 and the
            // flag is set; 6.00 stays 6.00.
            if (Global.ConfigurationData.MCASApplyMinimumDinnerDeposit && (decimal)Global.ConfigurationData.MCASMinimumDinnerDepositAmount > requiredAmount)
            {
                requiredAmount = (decimal)Global.ConfigurationData.MCASMinimumDinnerDepositAmount;
                shouldApplyMinDeposit = true;
            }
            var shouldTopUp = await Application.Current.MainPage.DisplayAlert(" ", $"You do not have enough money in your dinner balance for this meal. Please top up at least £{requiredAmount:0.00}.", "Top up", "Cancel");
            if (!shouldTopUp)
                return;
            if (!await Global.CheckParentAppMinimumVersion())
            {
                await Application.Current.MainPage.DisplayAlert("Alert", "You are not currently using the latest version of the MyChildAtSchool App. Please go to your app store and download the latest version before you can continue to make any online payments", Constant.OK_Message);
                return;
            }

            // Only the dinner choice is left in Global for the checkout to act on.
            Global.StudentClubsAndTripsSchedule = null;
            Global.StudentMenuSelections = selections;
            var amount = requiredAmount.ToString("0.00");
            Global.totalAmountOfItems = amount;

            // Subscribe would add a second handler; unsubscribing first keeps repeated top-ups to
            // one.
            MessagingCenter.Unsubscribe<QuickOrderConfirmationContentView>(this, TopUpCompletedMessage);
            MessagingCenter.Subscribe<QuickOrderConfirmationContentView>(this, TopUpCompletedMessage, async (sender) =>
            {
                // Closes the checkout modals above this page, then this page.
                while (Navigation.ModalStack.Count > 0 && !(Navigation.ModalStack.Last() is BrabeBex.Presentation.DashboardDinnerMenuDetailPage))
                {
                    // With the stack [detail, checkout, confirmation], two pops leave the detail
                    // page on top. The loop also stops on an empty stack.
                    await Navigation.PopModalAsync(false);
                }
                await CloseAsync();
            });

            var topupPage = new QuickCheckoutPage();
            // The checkout is shown the current account balance, not the balance net of unpaid
            // meals.
            topupPage.Content = new QuickCheckoutContentView(amount, "1", _currentDinnerBalance, true, shouldApplyMinDeposit);
            await Navigation.PushModalAsync(topupPage);
        }

        private async void OnDelete()
        {
            var registers = DinnerMenuDayGroupModel.SelectMany(m => m.DinnerMenuRegisters).ToList();
            // Every register of the day is collected, whichever menu it belongs to.
            if (IsBusy || registers.Count == 0)
                return;
            try
            {
                IsBusy = true;
                var shouldClear = await Application.Current.MainPage.DisplayAlert(" ", "Are you sure you want to clear the meal selection for " + DinnerMenuDayGroupModel.MenuDate.ToString("dddd, d MMMM") + "?", "Yes", "No");
                if (!shouldClear)
                    return;
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                foreach (var register in registers)
                {
                    // Deletes run one at a time; if one throws, the earlier ones stay deleted and
                    // the page stays open.
                    await _dinnerMenuDataAccess.DeleteStudentMenuSelections(register.DinnerRegisterID);
                }
                DependencyService.Get<IProgressInterface>().Hide();
                await CloseAsync();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IProgressInterface>().Hide();
                Log.Logger.Error(ex, "Delete dinner menu selection failed!");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task CloseAsync()
        {
            // After this, a later confirmation message can no longer close the page.
            MessagingCenter.Unsubscribe<QuickOrderConfirmationContentView>(this, TopUpCompletedMessage);
            Global.StudentMenuSelections = null;
            // The page is popped only when something is on the modal stack, so calling this twice
            // does not throw on an empty stack.
            if (Navigation.ModalStack.Count > 0)
                await Navigation.PopModalAsync();
        }
    }
}
