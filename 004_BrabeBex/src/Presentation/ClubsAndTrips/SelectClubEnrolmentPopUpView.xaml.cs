/*
 * One popup serves four flows, chosen by the constructor used: a club or trip with a variable or
 * part-payment price; a running-balance club under buying option 1, where the parent picks days;
 * an instalment part payment; and a top-up of a running balance. The constructors set _minAmount,
 * _maxAmount and the prompt. BtnOk_Clicked checks the entered amount against those limits and
 * dispatches on whichever of _club, _instalment or _runningBalance is non-null. Every basket path
 * ends in AddToBasket, which numbers the line from Global.cartIndex and refreshes the basket tab
 * badge. The day path saves the chosen days to the server instead.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BottomBar.XamarinForms;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.ClubsAndTrips;
using BrabeBex.Models.Store;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.ClubsAndTrips
{
    /// <summary>
    /// Amount or days for a club/trip before it goes to the basket: a variable price or a part
    /// payment of a club or trip, the days wanted for a club whose sessions the school allocates
    /// (buying option 1), a part payment of an instalment, or a top-up of a running-balance club.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectClubEnrolmentPopUpView : PopupPage
    {
        /// <summary>
        /// The image name is also each day row's selection state, and SavePreferencesAsync reads it
        /// back.
        /// </summary>
        private const string DaySelected = "Message_selected.png";
        private const string DayDeselected = "Message_Deselected.png";
        private readonly AvailableClubsAndTripsDetailModel _club;
        /// <summary>
        /// 1 means club, 2 trip, and anything else wraparound club. It picks the wording of the
        /// no-space message and which reservation duration applies.
        /// </summary>
        private readonly int _groupType;
        private readonly InstalmentDetailModel _instalment;
        /// <summary>
        /// Exactly one of _club, _instalment and _runningBalance is set, by the constructor that
        /// ran.
        /// </summary>
        private readonly OutstandingBalanceModel _runningBalance;
        private readonly bool _isPreferences;
        private readonly double _minAmount;
        /// <summary>
        /// 0 means no upper limit.
        /// </summary>
        private readonly double _maxAmount;
        /// <summary>
        /// Ignores a second OK tap while the first is still awaiting the server.
        /// </summary>
        private bool _isBusy;

        public SelectClubEnrolmentPopUpView(AvailableClubsAndTripsDetailModel club, int groupType)
        {
            InitializeComponent();
            _club = club;
            _groupType = groupType;
            lblTitle.Text = club.CollectionName;
            // On this path the day list replaces the amount entry, and both amount limits stay 0.
            _isPreferences = club.Price == "RunningBalance" && club.MCASBuyingOption == 1;
            if (_isPreferences)
            {
                // Every day starts deselected, since the day objects belong to the club model and
                // may keep selections from an earlier opening.
                foreach (var day in club.ClubScheduleDays)
                {
                    day.Image = DayDeselected;
                }
                lblMessage.Text = "Please select the days your child would like to attend.";
                entryAmount.IsVisible = false;
                listViewDays.IsVisible = true;
                listViewDays.ItemsSource = club.ClubScheduleDays;
                return;
            }
            // Variable-price items use their own minimum; other prices use the part-payment
            // minimum. The club's Cost is the upper limit.
            _minAmount = club.Price == "Variable" ? club.VariablePriceMin : club.PriceOptionMin;
            _maxAmount = club.Cost;
            lblMessage.Text = (club.Price == "Variable" ? "Please enter the amount you would like to pay" : "Please enter the amount you would like to pay now") + AmountRangeText();
        }

        public SelectClubEnrolmentPopUpView(InstalmentDetailModel instalment)
        {
            InitializeComponent();
            _instalment = instalment;
            lblTitle.Text = instalment.ItemName + " " + instalment.InstalmentName;
            // The instalment's minimum payment is the lower limit and its full amount the upper
            // one.
            _minAmount = instalment.MinPaymentAmount;
            _maxAmount = instalment.Amount;
            lblMessage.Text = "Please enter the amount you would like to pay now" + AmountRangeText();
        }

        public SelectClubEnrolmentPopUpView(OutstandingBalanceModel runningBalance)
        {
            InitializeComponent();
            _runningBalance = runningBalance;
            lblTitle.Text = runningBalance.ClubName;
            // The minimum is the configured deposit when the module applies one, otherwise 1.
            // There is no upper limit, because _maxAmount stays 0.
            _minAmount = Global.ConfigurationData.MCASWraparoundcareClubsModuleApplyMinimumDeposit ? Global.ConfigurationData.MCASWraparoundcareClubsModuleDepositAmount : 1;
            // A negative balance is prefilled with the amount that brings it back to zero: -12.5
            // shows "12.50".
            if (runningBalance.TotalOutstanding < 0)
            {
                entryAmount.Text = (-runningBalance.TotalOutstanding).ToString("0.00");
            }
            lblMessage.Text = "Please enter the amount you would like to add to the balance" + AmountRangeText();
        }

        private string AmountRangeText()
        {
            // Example: a minimum of 5 and a maximum of 20 give " (£5.00 to £20.00)." A maximum of
            // 0 gives " (at least £5.00).".
            return _maxAmount > 0 ? " (£" + _minAmount.ToString("0.00") + " to £" + _maxAmount.ToString("0.00") + ")." : " (at least £" + _minAmount.ToString("0.00") + ").";
        }

        private void ListViewDays_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is ClubDays day)
            {
                // Each tap flips the row between the two images.
                day.Image = day.Image == DaySelected ? DayDeselected : DaySelected;
            }
            listViewDays.SelectedItem = null;
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (_instalment != null)
            {
                // Cancelling sets the instalment row enabled again, so it can be tapped once more.
                _instalment.IsItemEnabled = true;
            }
            await PopupNavigation.PopAsync();
        }

        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            if (_isBusy)
                return;
            try
            {
                _isBusy = true;
                if (_isPreferences)
                {
                    // The day path returns here and never reads the amount entry.
                    await SavePreferencesAsync();
                    return;
                }
                double amount;
                // A £ sign and surrounding spaces are stripped, and the number is read in the
                // current culture. Rejected: unparsable text, an amount below the minimum, above a
                // non-zero maximum, or zero or less. So a minimum of 0 still needs a positive
                // amount.
                if (!double.TryParse(entryAmount.Text?.Replace("£", "").Trim(), NumberStyles.Number, CultureInfo.CurrentCulture, out amount)
                    || amount < _minAmount || (_maxAmount > 0 && amount > _maxAmount) || amount <= 0)
                {
                    await DisplayAlert(" ", "Please enter an amount" + AmountRangeText(), Constant.OK_Message);
                    return;
                }
                // Rounded to two decimals after the range check, so the basket price is in whole
                // pence.
                amount = Math.Round(amount, 2);
                // Checked before any basket change, so an app below the required version adds
                // nothing.
                if (!await Global.CheckParentAppMinimumVersion())
                {
                    await DisplayAlert("Alert", "You are not currently using the latest version of the MyChildAtSchool App. Please go to your app store and download the latest version before you can continue to make any online payments", Constant.OK_Message);
                    return;
                }
                // The selected pupil comes from settings, and its studentID tags club and top-up
                // lines.
                var student = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                if (_club != null)
                    await AddClubToBasketAsync(amount, student.studentID);
                else if (_instalment != null)
                    await AddInstalmentToBasketAsync(amount);
                else
                    await AddRunningBalanceToBasketAsync(amount, student.studentID);
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "SelectClubEnrolmentPopUpView OK failed!");
            }
            finally
            {
                // Runs on every path, early returns and exceptions included: it hides the
                // indicator and releases the busy flag.
                DependencyService.Get<IProgressInterface>().Hide();
                _isBusy = false;
            }
        }

        /// <summary>
        /// Same checks as the club page: a basket hold on a place, consent, one line per pupil.
        /// </summary>
        private async Task AddClubToBasketAsync(double amount, string studentId)
        {
            var dataAccess = new ClubsAndTripsDataAccess();
            DependencyService.Get<IProgressInterface>().Show("Loading...");
            // The space check runs before consent, so a full club is refused without asking.
            if (!await dataAccess.CheckClubReservation(int.Parse(_club.CollectionID)))
            {
                DependencyService.Get<IProgressInterface>().Hide();
                var title = _groupType == 1 ? "Club" : _groupType == 2 ? "Trip" : "Wraparound Club";
                await DisplayAlert(" ", $"Selected {title} cannot be added as there is not enough space.", Constant.OK_Message);
                return;
            }
            DependencyService.Get<IProgressInterface>().Hide();
            if (!await CheckConsentAsync())
                return;
            // One line per product and pupil. A second attempt shows a message and closes both the
            // popup and the club page.
            if (Global.cartListing.Any(c => c.ItemId == _club.AttachedProductID && c.StudentId == studentId))
            {
                await DisplayAlert(" ", _club.CollectionName + " payment already in basket", Constant.OK_Message);
                await CloseAllAsync();
                return;
            }
            // A variable-price club is paid in full at the chosen amount. Any other price is a
            // part payment, labelled and flagged as one.
            var isVariable = _club.Price == "Variable";
            // TypeId 3 matches the instalment path's value for club items. Expiry is now plus the
            // trips or clubs reservation minutes, by group type. The reservation ID is fetched
            // while the item is being built.
            var item = new ProductInCartModel
            {
                ItemId = _club.AttachedProductID,
                ProductName = _club.CollectionName + (isVariable ? "" : " (Part Paid)"),
                ProductDetail = _club.CollectionName + (isVariable ? "" : " (Part Paid)"),
                Price = amount,
                ProductCount = 1,
                IsItemOfTypeClubsAndTrips = true,
                TypeId = 3,
                StudentId = studentId,
                IsPartPay = !isVariable,
                IsOfflinePaymentEnabled = _club.IsOfflinePaymentEnabled.ToString(),
                ExpiryDateTime = DateTime.Now.AddMinutes(_groupType == 2 ? Global.ConfigurationData.MCASTripsBasketReservationDuration : Global.ConfigurationData.MCASClubBasketReservationDuration),
                BasketReservationID = await dataAccess.GetClubReservation()
            };
            AddToBasket(item);
            await CloseAllAsync();
        }

        private async Task AddInstalmentToBasketAsync(double amount)
        {
            // A product ID of 0 or below cannot become a basket line, so the instalment is
            // refused.
            if (_instalment.ProductID <= 0)
            {
                await DisplayAlert(" ", "Instalment could not be added to basket.", Constant.OK_Message);
                return;
            }
            // Example: item "Trip" with instalment "Payment 2" gives "Trip (Part Paid) Payment 2".
            var name = _instalment.ItemName + " (Part Paid) " + _instalment.InstalmentName;
            AddToBasket(new ProductInCartModel
            {
                ItemId = _instalment.ProductID.ToString(),
                ProductName = name,
                ProductDetail = name,
                Price = amount,
                ProductCount = 1,
                IsOfflinePaymentEnabled = _instalment.IsOfflinePaymentEnabled.ToString(),
                IsItemOfTypeProduct = _instalment.ItemType == "Product",
                IsItemOfTypeClubsAndTrips = _instalment.ItemType == "Club",
                TypeId = _instalment.ItemType == "Product" ? 1 : 3,
                InstalmentID = _instalment.PaymentInstalmentID,
                StudentId = _instalment.StudentID.ToString(),
                HideClubTimer = 1,
                IsPartPay = true
            });
            // Only the popup closes here; this path has no club page below it.
            await PopupNavigation.PopAsync();
        }

        private async Task AddRunningBalanceToBasketAsync(double amount, string studentId)
        {
            // Matches running-club lines for the same club and pupil, so at most one top-up per
            // club and pupil waits in the basket.
            if (Global.cartListing.Any(c => c.IsItemOfTypeRunningClub && c.ItemId == _runningBalance.ClubID && c.StudentId == studentId))
            {
                await DisplayAlert(" ", _runningBalance.ClubName + " payment already in basket", Constant.OK_Message);
                return;
            }
            AddToBasket(new ProductInCartModel
            {
                ItemId = _runningBalance.ClubID,
                ProductName = _runningBalance.ClubName + " (Top Up)",
                ProductDetail = _runningBalance.ClubName + " (Top Up)",
                Price = amount,
                ProductCount = 1,
                IsOfflinePaymentEnabled = false.ToString(),
                IsItemOfTypeClubsAndTrips = true,
                IsItemOfTypeRunningClub = true,
                TypeId = 3,
                StudentId = studentId,
                HideClubTimer = 1
            });
            await PopupNavigation.PopAsync();
        }

        private void AddToBasket(ProductInCartModel item)
        {
            // Each added line takes the next number in Global.cartIndex: with cartIndex 4 the item
            // gets 5.
            Global.cartIndex = Global.cartIndex + 1;
            item.Index = Global.cartIndex;
            LogHelper.LogCartListWillAddItem(item, $"{nameof(SelectClubEnrolmentPopUpView)} - {nameof(AddToBasket)}");
            Global.cartListing.Add(item);
            // Children[2] receives the number of basket lines, not the sum of their quantities.
            Global.bottomBarPage.Children[2].SetBadgeCount(0);
            Global.bottomBarPage.Children[2].SetBadgeCount(Global.cartListing.Count);
        }

        /// <summary>
        /// Days wanted for a club whose sessions the school allocates.
        /// </summary>
        private async Task SavePreferencesAsync()
        {
            // The selected days are the rows showing the selected image, kept in schedule order.
            var days = _club.ClubScheduleDays.Where(d => d.Image == DaySelected).Select(d => d.Day).ToList();
            if (days.Count == 0)
            {
                await DisplayAlert(" ", "Please select at least one day.", Constant.OK_Message);
                return;
            }
            if (!await CheckConsentAsync())
                return;
            // Case-insensitive, so a schedule day named "monday" still sets the Monday flag.
            bool IsChosen(string day) => days.Any(d => string.Equals(d, day, StringComparison.OrdinalIgnoreCase));
            var student = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
            // Days are sent twice: as a comma list in Preferences, such as "Monday,Wednesday", and
            // as one flag per weekday.
            var preferences = new StudentClubsAndTripsPreferences
            {
                ClubID = _club.CollectionID,
                StudentID = student.studentID,
                ModifiedBy = Settings.userID,
                Preferences = string.Join(",", days),
                Monday = IsChosen("Monday"),
                Tuesday = IsChosen("Tuesday"),
                Wednesday = IsChosen("Wednesday"),
                Thursday = IsChosen("Thursday"),
                Friday = IsChosen("Friday"),
                Saturday = IsChosen("Saturday"),
                Sunday = IsChosen("Sunday")
            };
            DependencyService.Get<IProgressInterface>().Show("Loading...");
            var isSaved = await new ClubsAndTripsDataAccess().SaveStudentClubPreferences(preferences);
            DependencyService.Get<IProgressInterface>().Hide();
            // On failure the popup stays open, so the user can try again.
            if (!isSaved)
            {
                await DisplayAlert(" ", "Failed to save your preferences", Constant.OK_Message);
                return;
            }
            await DisplayAlert(" ", "Your preferences have been sent to the school.", Constant.OK_Message);
            await CloseAllAsync();
        }

        private async Task<bool> CheckConsentAsync()
        {
            // Consent is asked only when the club requires it and has a message. Answering "No"
            // returns false, and the caller stops with nothing changed.
            if (_club.ConsentRequired && !string.IsNullOrEmpty(_club.ConsentMessage))
            {
                return await DisplayAlert("Consent Required", _club.ConsentMessage, "Yes I give Consent", "No");
            }
            return true;
        }

        /// <summary>
        /// Closes this popup and the club page below it.
        /// </summary>
        private async Task CloseAllAsync()
        {
            await PopupNavigation.PopAsync();
            // The club page is popped only when it is the top modal, so the navigation stack is
            // left alone when this popup was opened from elsewhere.
            if (Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is AvailableClubsAndTripsContentPage)
            {
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
        }
    }
}
