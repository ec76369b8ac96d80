/*
 * Shows one club, trip or wraparound-care item for the selected student and lets the parent book
 * it. GetDetails loads the item, fills the labels and chooses which booking buttons to show. That
 * choice depends on the price kind ("RunningBalance", "Instalment", "Variable" or fixed), the free
 * spaces and whether the student is already enrolled. For running-balance items it also builds a
 * calendar of sessions. GetDetails sets the shared fields (_detailedModel, clubCharges,
 * clubSchedule, selectedChargeType, clubChargeSelected), and the click handlers read them, so it
 * must finish before any button is used. Fixed-price and instalment items go into the global
 * basket, variable-price and part-pay bookings open an enrolment pop-up, and running-balance
 * sessions are saved as XML so the student is enrolled directly.
 */
using BottomBar.XamarinForms;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.ClubsAndTrips;
using BrabeBex.Models.Store;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamForms.Controls;

namespace BrabeBex.Presentation.ClubsAndTrips
{
    public partial class AvailableClubsAndTripsContentPage : ContentPage
    {
        /// <summary>
        /// The item loaded by the last GetDetails call. Every click handler reads it, so it must
        /// already be set when a button is tapped.
        /// </summary>
        AvailableClubsAndTripsDetailModel _detailedModel;
        /// <summary>
        /// The first instalment (the deposit) of an instalment club or trip.
        /// </summary>
        ClubInstalmentDetails _clubInstalmentDetails;
        /// <summary>
        /// Charges offered for running-balance sessions. When there is more than one, each tapped
        /// session must carry one of their IDs.
        /// </summary>
        ObservableCollection<ClubCharges> clubCharges;
        /// <summary>
        /// Session dates of a running-balance item. GetDetails swaps a missing schedule for an
        /// empty collection, so Count can always be read.
        /// </summary>
        ObservableCollection<ClubsAndTripsRunningBalanceModel> clubSchedule;
        /// <summary>
        /// Sessions picked on the calendar. DateSelected removes any entry with the same schedule
        /// ID before adding, so there is at most one entry per session. ClubChargeID stays null
        /// when only one charge exists. The list is replaced each time the calendar is rebuilt.
        /// </summary>
        List<ClubChargeSelected> clubChargeSelected = new List<ClubChargeSelected>();
        /// <summary>
        /// Charge applied to the next tapped session. It starts as the charge flagged IsDefault, or
        /// null when none is flagged, and changes when a row in the key list is tapped.
        /// </summary>
        ClubCharges selectedChargeType;
        /// <summary>
        /// Created only by GenerateRunningBalanceCalendar, so it exists only for running-balance
        /// items that have sessions.
        /// </summary>
        Calendar myCalender;
        /// <summary>
        /// When true, GetDetails hides every booking and waiting-list button, leaving a read-only
        /// view.
        /// </summary>
        bool _isEnrolled;

        /// <summary>
        /// groupType: 1 clubs, 2 trips, 3 wraparound care; isEnrolled shows the details without
        /// booking buttons. Callers set ClubID and await GetDetails before showing the page.
        /// </summary>
        public AvailableClubsAndTripsContentPage(int groupType, bool isEnrolled) : this()
        {
            // Kept in the field so the basket expiry and the enrolment pop-up can tell clubs,
            // trips and wraparound care apart later.
            this.groupType = groupType;
            _isEnrolled = isEnrolled;
            // Each row template gets the page through parentValues, so rows can reach page state
            // such as the instalment data.
            clubInstalmentsListView.ItemTemplate = new DataTemplate(() => new InstalmentTemplate { parentValues = new object[] { this } }.LoadDataTemplate());
            // The key rows get the page both as root and in parentValues.
            listviewRunningBalanceKey.ItemTemplate = new DataTemplate(() => new RunningBalanceKeyTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate());
        }

        /// <summary>
        /// Loads the club or trip (without attachment data) and fills the page; false when it
        /// cannot be loaded.
        /// </summary>
        public async Task<bool> GetDetails(string clubId)
        {
            // Stored in the field as well as used locally, so later clicks act on exactly the
            // model that was displayed.
            _detailedModel = await _clubsAndTripsDataAccessObject.GetAvailableClubsListingDetail(clubId, false);
            var model = _detailedModel;
            // Exactly one of the two is shown: the content when a model came back, the no-data
            // label otherwise.
            scrollViewParent.IsVisible = model != null;
            lblNoDataFound.IsVisible = model == null;
            if (model == null)
                return false;

            // The price string selects the booking mode. Running-balance items are paid per
            // session and show no place count.
            var isRunningBalance = model.Price == "RunningBalance";
            // Free places can go negative. With a limit of 20, 15 students and 3 reserved, spaces
            // is 2. With 18 students it is -1 and the label reads "Full".
            var spaces = model.MembershipLimit - model.StudentCount - model.ReservedSpaces;
            // Running-balance and unlimited items never count as full, however spaces works out.
            var isFull = !isRunningBalance && !model.IsUnlimited && spaces <= 0;
            // The selected student is kept as JSON in Settings. Only its name is used here.
            var student = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);

            headingLabel.Text = model.CollectionName;
            lblClubName.Text = model.CollectionName;
            // Zero cost wins over every other case and shows "Free". A variable price with minimum
            // 5 and cost 12.5 shows "£5.00 to £12.50". A running-balance cost of 3 shows "£3.00
            // per session".
            lblCost.Text = model.Cost == 0 ? "Free" : model.Price == "Variable" ? "£" + model.VariablePriceMin.ToString("0.00") + " to £" + model.Cost.ToString("0.00") : "£" + model.Cost.ToString("0.00") + (isRunningBalance ? " per session" : "");
            lblTypeValue.Text = model.CollectionTypeName;
            lblMainTeacherValue.Text = model.StaffName;
            lblDayValue.Text = model.DayOfWeek;
            gridDay.IsVisible = !string.IsNullOrEmpty(model.DayOfWeek);
            lblStartTimeValue.Text = model.StartTime.ToString("HH:mm");
            // A start time equal to default(DateTime) means none was given, so the row is hidden.
            gridStartTime.IsVisible = model.StartTime != default(DateTime);
            lblSessionTimeValue.Text = model.SessionLength + " minutes";
            gridSessionTime.IsVisible = model.SessionLength > 0;
            lblPlacesValue.Text = model.IsUnlimited ? "Unlimited" : model.MembershipLimit.ToString();
            // Spaces of 0 or less read "Full". For running-balance items the row is hidden on the
            // next line anyway.
            lblSpacesAvailableValue.Text = model.IsUnlimited ? "Unlimited" : spaces > 0 ? spaces.ToString() : "Full";
            gridPlaces.IsVisible = gridSpacesAvailable.IsVisible = !isRunningBalance;
            lblPupilValue.Text = student.studentName;
            lblDescriptionValue.Text = model.CollectionDescription;

            // The lowest instalment number is taken as the deposit. The result is null when the
            // list is empty, which hides the instalment section and buttons.
            _clubInstalmentDetails = model.ClubInstalmentList.OrderBy(i => i.InstalmentNumber).FirstOrDefault();
            instalmentHeaderGrid.IsVisible = clubInstalmentsListView.IsVisible = model.Price == "Instalment" && _clubInstalmentDetails != null;
            clubInstalmentsListView.ItemsSource = model.ClubInstalmentList;
            // The list height is fixed at 45 per row, so 3 instalments give 135. The same sizing
            // is used for the key and attachment lists.
            clubInstalmentsListView.HeightRequest = model.ClubInstalmentList.Count * 45;

            clubCharges = model.clubCharges;
            clubSchedule = model.ClubSchedule ?? new ObservableCollection<ClubsAndTripsRunningBalanceModel>();
            // Preselects the default charge. Without one, DateSelected refuses taps until a key
            // row is chosen.
            selectedChargeType = clubCharges.FirstOrDefault(c => c.IsDefault);
            // The key list only appears when there are at least two charges to choose between.
            stackRunningBalanceKey.IsVisible = isRunningBalance && clubCharges.Count > 1;
            listviewRunningBalanceKey.ItemsSource = clubCharges;
            listviewRunningBalanceKey.HeightRequest = clubCharges.Count * 45;
            // The calendar is built only for running-balance items that have sessions. This
            // matters because the Min and Max calls in GenerateRunningBalanceCalendar need a
            // non-empty schedule.
            stackCalendarSelect.IsVisible = isRunningBalance && clubSchedule.Count > 0;
            // Buying option 2 enrols straight from the calendar and option 1 goes through the
            // enrolment pop-up. Each has its own notice label.
            lblErol.IsVisible = model.MCASBuyingOption == 2;
            lblPref.IsVisible = model.MCASBuyingOption == 1;
            if (stackCalendarSelect.IsVisible)
                GenerateRunningBalanceCalendar();

            // Button rules. Enrolled students get no buttons. A full item offers only the waiting
            // list, and only if it is enabled. A running-balance item gets the session button.
            // Otherwise the instalment grid or the basket button appears, with Enrol Now added for
            // part-pay items.
            var canBook = !_isEnrolled && !isFull;
            btnAddToWaitingList.IsVisible = !_isEnrolled && isFull && model.IsWaitingListEnabled;
            btnRunningClub.IsVisible = canBook && isRunningBalance;
            gridInstalmentBtn.IsVisible = canBook && model.Price == "Instalment" && _clubInstalmentDetails != null;
            btnEnrollNow.IsVisible = canBook && !isRunningBalance && model.IsPartPay;
            btnAddToBasket.IsVisible = canBook && !isRunningBalance && !gridInstalmentBtn.IsVisible;

            // Cleared on every load so attachments from an earlier item are not carried over.
            _clubAttachments = null;
            AttachmentsListView.ItemsSource = model.ClubAttachmentList;
            AttachmentsListView.HeightRequest = model.ClubAttachmentList.Count * 45;
            // The attachment section is hidden when the item has no attachments.
            AttachmentsStackLayout.IsVisible = model.ClubAttachmentList.Count > 0;
            return true;
        }

        async void BtnBack_Clicked(object sender, EventArgs e)
        {
            // Closes this modal page without booking anything.
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Picks the charge that the next tapped sessions are booked under.
        /// </summary>
        void ListviewRunningBalanceKey_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is ClubCharges charge))
                return;
            foreach (var item in clubCharges)
            {
                // Resets the colour of every charge so that only the newly picked one stands out.
                item.SelectedColour = "#ffffff";
            }
            charge.SelectedColour = "#7ee060";
            selectedChargeType = charge;
            // Clearing the selection lets the same row be tapped again. The re-entrant call with a
            // null item is stopped by the type check above.
            listviewRunningBalanceKey.SelectedItem = null;
        }

        async void BtnAddToBasket_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Variable-price items never reach the basket here. The enrolment pop-up takes
                // over, and the return still runs the finally block that hides the progress
                // indicator.
                if (_detailedModel.Price == "Variable")
                {
                    try
                    {
                        DependencyService.Get<IProgressInterface>().Show("Loading...");

                        await PopupNavigation.PushAsync(new SelectClubEnrolmentPopUpView(_detailedModel, groupType));//Club/Trip store item pop up
                        return;

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                    finally
                    {
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                }

                // The version check comes before any reservation or basket change, so an outdated
                // app leaves the basket untouched.
                bool isClubAndTripEnabled = await Global.CheckParentAppMinimumVersion();

                if (!isClubAndTripEnabled)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "You are not currently using the latest version of the MyChildAtSchool App. Please go to your app store and download the latest version before you can continue to make any online payments", Constant.OK_Message);

                    return;
                }
                var isItemAlreadyPresent = false;
                // The sender must be a Button with a CommandParameter. Its text ("Deposit", "Full
                // Amount" or anything else) decides the name and price below. Any other sender
                // throws, and the outer catch shows the error.
                var checkbtn = (Button)sender;
                var btnType = checkbtn.CommandParameter.ToString(); //command parameter for club and trip pay button

                // Both checks always run, reservation first, so the consent prompt appears even
                // when the reservation fails. If either returns false, nothing is added and the
                // page stays open.
                var isReserved = await CheckClubReservation(ClubID);
                var isConsent = await CheckConsentRequired();

                if (isConsent && isReserved)
                {

                    var selectedStudentData = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);

                    // An item counts as a duplicate only when the product ID and the student both
                    // match. The same item for another child can still be added.
                    if (Global.cartListing != null && Global.cartListing.Count > 0)
                    {
                        foreach (ProductInCartModel _productInCart in Global.cartListing)
                        {
                            if (_productInCart.ItemId == _detailedModel.AttachedProductID && _productInCart.StudentId == selectedStudentData.studentID)
                            {
                                isItemAlreadyPresent = true;
                                break;
                            }
                        }
                    }

                    if (!isItemAlreadyPresent)
                    {
                        // The reservation ID from the server is stored on the basket item as
                        // BasketReservationID.
                        int basketId = await _clubsAndTripsDataAccessObject.GetClubReservation();

                        var newClubOrTripInCart = new ProductInCartModel();

                        // The global counter gives each added basket item a new index.
                        Global.cartIndex = Global.cartIndex + 1;
                        newClubOrTripInCart.Index = Global.cartIndex;
                        newClubOrTripInCart.ItemId = _detailedModel.AttachedProductID;
                        newClubOrTripInCart.IsItemOfTypeClubsAndTrips = true;
                        newClubOrTripInCart.TypeId = 3;
                        newClubOrTripInCart.StudentId = selectedStudentData.studentID;
                        //For increasing the expiry time in basket 
                        if (groupType != 2)
                        {
                            // The expiry is local time plus the configured minutes. For example,
                            // 15 minutes added at 10:00 gives 10:15. Wraparound care (3) takes the
                            // club duration too.
                            newClubOrTripInCart.ExpiryDateTime = DateTime.Now.AddMinutes(Global.ConfigurationData.MCASClubBasketReservationDuration);
                        }
                        //For increasing the expiry time in basket 
                        else if (groupType == 2)
                        {
                            // Trips use their own reservation duration from configuration instead
                            // of the club one.
                            newClubOrTripInCart.ExpiryDateTime = DateTime.Now.AddMinutes(Global.ConfigurationData.MCASTripsBasketReservationDuration);
                        }
                        newClubOrTripInCart.IsOfflinePaymentEnabled = _detailedModel.IsOfflinePaymentEnabled.ToString();
                        // all the info which is needed to proceed further on basket successfully
                        if (btnType == "Deposit")
                        {
                            newClubOrTripInCart.ProductName = _detailedModel.CollectionName + " (" + btnType + ")";
                            newClubOrTripInCart.ProductDetail = _detailedModel.CollectionName + " (" + btnType + ")";
                            newClubOrTripInCart.Price = _clubInstalmentDetails.InstalmentAmount;
                            newClubOrTripInCart.IsDeposit = true;
                        }
                        else if (btnType == "Full Amount")
                        {
                            newClubOrTripInCart.ProductName = _detailedModel.CollectionName + " (" + btnType + ")";
                            newClubOrTripInCart.ProductDetail = _detailedModel.CollectionName + " (" + btnType + ")";
                            newClubOrTripInCart.Price = _detailedModel.Cost;
                        }
                        else
                        {
                            // Any other button text uses the plain name, the description as
                            // detail, and the full cost.
                            newClubOrTripInCart.ProductName = _detailedModel.CollectionName;
                            newClubOrTripInCart.ProductDetail = _detailedModel.CollectionDescription;
                            newClubOrTripInCart.Price = _detailedModel.Cost;
                        }

                        newClubOrTripInCart.BasketReservationID = basketId;
                        // The item is logged before it is added.
                        LogHelper.LogCartListWillAddItem(newClubOrTripInCart, $"{nameof(AvailableClubsAndTripsContentPage)} - {nameof(BtnAddToBasket_Clicked)}");
                        Global.cartListing.Add(newClubOrTripInCart);

                        #region Bottom Bar Notifier Position 3
                        ((MultiPage<Page>)Global.bottomBarPage).Children[2].SetBadgeCount(0);

                        ((MultiPage<Page>)Global.bottomBarPage).Children[2].SetBadgeCount(Global.cartListing.Count);
                        #endregion
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(" ", headingLabel.Text + " payment already in basket", Constant.OK_Message);//headingLabel used since title is changing dynamically
                    }

                    // The page closes both after a successful add and after the duplicate notice.
                    await Navigation.PopModalAsync();
                }
            }
            catch (Exception ex)
            {
                // Any exception in the flow, such as a failed cast or a failed reservation call,
                // is shown to the user as its message.
                await Application.Current.MainPage.DisplayAlert("", ex.Message, "OK");
            }
        }

        async void BtnRunningClub_Clicked(object sender, EventArgs e)
        {
            // The number of picked sessions is read once, before any awaits, and is used both for
            // the condition and in the confirmation text.
            int dates = clubChargeSelected.Count;

            try
            {

                DependencyService.Get<IProgressInterface>().Show("Loading...");
                #region Change in club selection page for buying options dependent on paymentConfiguration
                // Buying option 1 never enrols from here. It opens the pop-up, and finally still
                // hides the progress indicator.
                if (_detailedModel.MCASBuyingOption == 1)
                {
                    await PopupNavigation.PushAsync(new SelectClubEnrolmentPopUpView(_detailedModel, groupType));//Club/Trip store item pop up
                    return;

                }
                #endregion

                //Offline Payment Changes

                if (_detailedModel.MCASBuyingOption == 2 && dates > 0 || (_detailedModel.MCASBuyingOption == 2 && Global.ConfigurationData.MCASOnlinePaymentConfiguration_PreventNegativeBalance))
                {
                    var total = 0.0;
                    var isConsent = await CheckConsentRequired();
                    if (isConsent == false)
                    {
                        return;
                    }
                    // With several charges, each picked session adds its own charge's cost: picks
                    // A, A, B with A at 4.00 and B at 6.00 give 14.00. With one charge, the total
                    // is Cost times sessions, so 3.50 times 4 also gives 14.00.
                    if (clubCharges!=null && clubCharges.Count > 1)
                    {
                        foreach (var selected in clubChargeSelected)
                        {
                            total += clubCharges.Where(x => x.ClubChargeID.ToString() == selected.ClubChargeID).FirstOrDefault().Cost;
                        }

                    }
                    else
                    {
                        total = _detailedModel.Cost * dates;
                    }

                    var isOK = false;
                    // With PreventNegativeBalance on, the confirmation about creating a balance is
                    // skipped and enrolment proceeds at once.
                    if (_detailedModel.MCASBuyingOption == 2 && Global.ConfigurationData.MCASOnlinePaymentConfiguration_PreventNegativeBalance)
                    {
                        isOK = true;
                    }
                    else
                    {
                        // The "C" format uses the device culture's currency symbol, unlike the "£"
                        // labels built in GetDetails.
                        isOK = await DisplayAlert(" ", "You're about to enrol your child into " + dates.ToString() + " session"+ (dates > 1 ? "s." : ".") + Environment.NewLine + Environment.NewLine + "This will create a balance of " + total.ToString("C") + ", which you can view in the Outstanding Payments page.", "Yes", "No");
                    }

                    if (isOK)//online data access for club selection
                    {
                        var studentId = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation).studentID;

                        // Builds StudentClubSchedules holding one StudentClubSchedule element per
                        // picked session, each with ClubScheduleID, StudentID and ClubChargeID
                        // attributes. In the single-charge case ClubChargeID is an empty string,
                        // because DateSelected leaves it null.
                        XElement preferences = new XElement("StudentClubSchedules");

                        foreach (var selected in clubChargeSelected)
                        {
                            preferences.Add(new XElement("StudentClubSchedule",
                                       new XAttribute("ClubScheduleID", selected.ScheduleID),
                                       new XAttribute("StudentID", studentId),
                                       new XAttribute("ClubChargeID", selected.ClubChargeID ?? "")));
                        }

                        var studentClubSchedule = new StudentClubsAndTripsSchedule()
                        {
                            ClubID = ClubID.ToString(),
                            Preferences = preferences.ToString()
                        };


                        // Saving the schedule and enrolling are two calls, and both must succeed.
                        // A failure in either shows the same alert and keeps the page open so the
                        // user can retry.
                        var isSaved = await _clubsAndTripsDataAccessObject.SaveStudentClubSchedule(studentClubSchedule);

                        if (isSaved)
                        {
                            var checkBalance = await _clubsAndTripsDataAccessObject.CheckAndEnrollStudnets(ClubID.ToString());
                            if (checkBalance)
                            {
                                await Navigation.PopModalAsync();
                                // The "SwitchToEnrolled" message is sent only after the page has
                                // closed, and only in the PreventNegativeBalance case. Its sender
                                // is a new ContentPage, so only subscribers registered for
                                // ContentPage senders receive it.
                                if (_detailedModel.MCASBuyingOption == 2 && Global.ConfigurationData.MCASOnlinePaymentConfiguration_PreventNegativeBalance)
                                {
                                    MessagingCenter.Send(new ContentPage(), "SwitchToEnrolled");
                                }

                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(" ", "Failed to enroll in club", "OK");
                                return;
                            }
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(" ", "Failed to enroll in club", "OK");
                            return;
                        }
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(" ", "Please select at least one session to enrol", Constant.OK_Message);
                }
            }
            catch (Exception ex)
            {
                // Errors here are only written to the console. The user sees no alert, but finally
                // still hides the progress indicator.
                Console.WriteLine(ex);

            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        void TestButton(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Requests a waiting-list place for ClubID, then closes the page.
        /// </summary>
        async void BtnAddToWaitingList_Clicked(object sender, EventArgs e)
        {
            bool sucess = await _clubsAndTripsDataAccessObject.AddToClubWaitingList(ClubID.ToString());

            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Uses the same match as the loop in BtnAddToBasket_Clicked (same product ID and same
        /// student) and stops at the first hit.
        /// </summary>
        bool CheckClubAlreadyInBasket()
        {
            var selectedStudentData = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);

            bool isItemAlreadyPresent = false;

            foreach (ProductInCartModel _productInCart in Global.cartListing)
            {
                if (_productInCart.ItemId == _detailedModel.AttachedProductID && _productInCart.StudentId == selectedStudentData.studentID)
                {
                    return true;
                }
            }

            return false;
        }
        async void BtnParPay_Clicked(object sender, EventArgs e)
        {
            try
            {


                // When the item is already in the basket, the page shows the notice and closes
                // before any pop-up is opened.
                if (CheckClubAlreadyInBasket())
                {
                    await Application.Current.MainPage.DisplayAlert(" ", headingLabel.Text + " payment already in basket", Constant.OK_Message);

                    await Navigation.PopModalAsync();
                    return;
                }

                // The progress indicator covers only the pop-up push. Finally hides it even after
                // the return.
                DependencyService.Get<IProgressInterface>().Show("Loading...");

                await PopupNavigation.PushAsync(new SelectClubEnrolmentPopUpView(_detailedModel, groupType));//Club/Trip store item pop up
                return;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }


        }

        private void GenerateRunningBalanceCalendar()
        {
            try
            {
                // Rebuilding the calendar starts a fresh pick list, so no earlier selections
                // survive.
                clubChargeSelected = new List<ClubChargeSelected>();

                // StartDate is the earliest session from now on, so the calendar opens on the
                // first upcoming session. MinDate and MaxDate span every session, past ones
                // included. If no session lies in the future, Min throws, the catch logs it and no
                // calendar is added.
                var minDate = clubSchedule.Where(c => c.SessionDate >= DateTime.Now).Select(c => c.SessionDate).Min();
                var defaultDate = clubSchedule.Select(x => x.SessionDate).Min();
                var maxDate = clubSchedule.Select(x => x.SessionDate).Max();


                Grid grid = new Grid
                {
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Center,
                };

                this.myCalender = new Calendar()
                {
                    BorderColor = Color.Transparent,
                    BackgroundColor = Color.Transparent,
                    SelectedBackgroundColor = Color.Green,
                    SelectedTextColor = Color.White,
                    DisabledBackgroundColor = Color.LightGray,
                    DisabledTextColor = Color.Gray,
                    SelectedBorderWidth = 0,
                    MonthNavigationShow = true,
                    BorderWidth = 0,
                    DisableAllDates = true,
                    DisableDatesLimitToMaxMinRange = true,
                    MultiSelectDates = true,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Center,
                    MinDate = defaultDate,
                    StartDate = minDate,
                    MaxDate = maxDate
                };
                // When the first and last sessions share a month, both navigation arrows are
                // hidden.
                if (defaultDate.Month == maxDate.Month)
                {
                    this.myCalender.TitleLeftArrowIsVisible = false;
                    this.myCalender.TitleRightArrowIsVisible = false;

                }
                //default look was not suitable for android therefore customised parameters
                else
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        myCalender.TitleLeftArrowTextColor = Color.Transparent;
                        myCalender.TitleLeftArrowBorderColor = Color.Transparent;
                        myCalender.TitleLeftArrowImage = "left_arrow.png";
                        myCalender.TitleRightArrowImage = "right_arrow.png";
                        myCalender.TitleRightArrowTextColor = Color.Transparent;
                        myCalender.TitleRightArrowBorderColor = Color.Transparent;
                    }
                }

                // Both collections are cleared before the sessions are marked, so only this
                // schedule's dates are shown.
                myCalender.SpecialDates.Clear();
                myCalender.SelectedDates.Clear();


                grid.Children.Add(this.myCalender);

                for (var day = 0; day < clubSchedule.Count; day++)
                {
                    // Entries without a positive schedule ID are not marked on the calendar.
                    if (clubSchedule[day].ClubScheduleID > 0)
                    {
                        // Open sessions are shown in blue. They are tappable except under buying
                        // option 1, where booking goes through the pop-up.
                        if (clubSchedule[day].IsClubAvailable && !clubSchedule[day].IsDayUnavailable && !clubSchedule[day].IsScheduled)
                        {
                            this.myCalender.SpecialDates.Add(new SpecialDate(clubSchedule[day].SessionDate)
                            {
                                BackgroundColor = Color.LightSkyBlue,
                                TextColor = Color.Black,
                                Selectable = _detailedModel.MCASBuyingOption == 1 ? false : true //Offline Payment Changes

                            });
                        }
                        else if (!clubSchedule[day].IsClubAvailable && !clubSchedule[day].IsDayUnavailable && !clubSchedule[day].IsScheduled)
                        {
                            this.myCalender.SpecialDates.Add(new SpecialDate(clubSchedule[day].SessionDate)
                            {
                                BackgroundColor = Color.IndianRed,
                                TextColor = Color.Black,
                            });
                        }
                    }
                }

                // DateSelected records every tap into clubChargeSelected.
                this.myCalender.DateClicked += DateSelected;


                this.myCalender.DateClicked += (sender, e) =>
                {
                    var selectedDate = this.myCalender.SelectedDate;

                };

                // The calendar only redraws special dates after this call, so it follows the
                // marking loop.
                this.myCalender.RaiseSpecialDatesChanged();

                Device.BeginInvokeOnMainThread(() =>
                {
                    // The calendar grid is added on the main thread in the first cell of
                    // gridCalendar.
                    gridCalendar.Children.Add(grid, 0, 0);
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        async void DateSelected(object sender, DateTimeEventArgs e)
        {
            try
            {
                var validated = true;

                // A session is matched by exact DateTime equality. A date with no session gives
                // schedule ID 0.
                var scheduleID = clubSchedule.Where(x => x.SessionDate == e.DateTime).Select(x => x.ClubScheduleID).FirstOrDefault();

                ClubChargeSelected selected = new ClubChargeSelected() { ScheduleID = scheduleID };

                // With several charges, each pick records the charge chosen in the key list.
                // Without a valid charge, the tap is rejected and the day is deselected again
                // below.
                if (clubCharges!=null && clubCharges.Count > 1)
                {

                    if (selectedChargeType != null && selectedChargeType.ClubChargeID > 0)
                    {
                        selected.ClubChargeID = selectedChargeType.ClubChargeID.ToString();
                    }
                    else
                    {
                        validated = false;
                        await Application.Current.MainPage.DisplayAlert(" ", "Please select an option above before enrolling", Constant.OK_Message);
                    }

                    if (validated)
                    {
                        if (Device.RuntimePlatform == "iOS")
                        {
                            myCalender.SelectedFontSize = 0;
                        }
                        else
                        {
                            myCalender.SelectedFontSize = 1;
                        }
                        // Tapping a day that is already picked under the same charge removes it
                        // and restores the blue mark. Tapping it under another charge replaces the
                        // entry and repaints it with that charge's bullet. For example, a day
                        // picked under A and tapped again under A is removed; tapped under B, it
                        // switches to B.
                        var countScheduleID = clubChargeSelected.Where(x => x.ScheduleID == scheduleID).Count();

                        if (countScheduleID > 0)
                        {
                            var countRemove = clubChargeSelected.Where(x => x.ScheduleID == selected.ScheduleID && x.ClubChargeID == selected.ClubChargeID).Count();
                            if (countRemove > 0)
                            {
                                myCalender.SelectedDates.RemoveAll(x => (x.Date == e.DateTime));
                                clubChargeSelected.RemoveAll(x => x.ScheduleID == scheduleID);

                                // The old special date is replaced rather than edited, which
                                // clears the green pattern that was drawn on it.
                                var spd = myCalender.SpecialDates.Where(x => x.Date == e.DateTime).FirstOrDefault();
                                myCalender.SpecialDates.Remove(spd);

                                myCalender.SpecialDates.Add(new SpecialDate(e.DateTime)
                                {
                                    BackgroundColor = Color.LightSkyBlue,
                                    TextColor = Color.Black,
                                    Selectable = true

                                });
                                myCalender.RaiseSpecialDatesChanged();
                            }
                            else
                            {
                                clubChargeSelected.RemoveAll(x => x.ScheduleID == scheduleID);
                                clubChargeSelected.Add(selected);

                                var spd = myCalender.SpecialDates.Where(x => x.Date == e.DateTime).FirstOrDefault();

                                // Here the existing special date is edited in place to show the
                                // new charge's bullet.
                                spd.BackgroundPattern = new BackgroundPattern(TemplateType.Background1)
                                {
                                    Pattern = new List<Pattern>
                                                         {
                                                             new Pattern
                                                             {
                                                                 WidthPercent = 1f,
                                                                 HightPercent = 1.1f,
                                                                 Color = Color.Green,
                                                                 Text = selectedChargeType.BulletPoint,
                                                                 TextSize = 20f,
                                                                 TextColor = Color.White,
                                                                 TextAlign = TextAlign.Center

                                                             }
                                                         }
                                };
                                myCalender.SelectedDates.Add(e.DateTime);
                                myCalender.RaiseSpecialDatesChanged();
                            }
                        }
                        else
                        {
                            // A day not yet picked is added, and its mark is replaced with a green
                            // pattern showing the current charge's bullet.
                            clubChargeSelected.Add(selected);

                            var spd = myCalender.SpecialDates.Where(x => x.Date == e.DateTime).FirstOrDefault();

                            myCalender.SpecialDates.Remove(spd);

                            myCalender.SpecialDates.Add(new SpecialDate(e.DateTime)
                            {
                                Selectable = true,
                                BackgroundPattern = new BackgroundPattern(TemplateType.Background1)
                                {
                                    Pattern = new List<Pattern>
                                                 {
                                                     new Pattern
                                                     {
                                                         WidthPercent = 1f,
                                                         HightPercent = 1.1f,
                                                         Color = Color.Green,
                                                         Text = selectedChargeType.BulletPoint,
                                                         TextSize = 20f,
                                                         TextColor = Color.White,
                                                         TextAlign = TextAlign.Center

                                                     }
                                                 }
                                }
                            });
                            myCalender.RaiseSpecialDatesChanged();
                        }
                    }
                    else
                    {
                        // The rejected day is taken off the calendar's own selection and the
                        // calendar is forced to redraw.
                        myCalender.SelectedDates.RemoveAll(x => x.Date == e.DateTime);
                        myCalender.ForceRedraw();
                    }
                }
                else
                {
                    // With zero or one charge, a tap simply toggles the session in the list, and
                    // ClubChargeID stays null.
                    var countSelected = clubChargeSelected.Where(x => x.ScheduleID == scheduleID).Count();

                    if (countSelected > 0)
                    {
                        myCalender.SelectedDates.RemoveAll(x => x.Date == e.DateTime);
                        clubChargeSelected.RemoveAll(x => x.ScheduleID == scheduleID);
                    }
                    else
                    {
                        clubChargeSelected.Add(selected);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Returns true when no consent is required or the consent message is empty. Otherwise it
        /// returns the parent's answer to the prompt, and false if anything throws.
        /// </summary>
        private async Task<bool> CheckConsentRequired()
        {
            try
            {
                if (_detailedModel.ConsentRequired)
                {
                    if (!string.IsNullOrEmpty(_detailedModel.ConsentMessage))
                    {
                       
                        var response = await Application.Current.MainPage.DisplayAlert("Consent Required", _detailedModel.ConsentMessage, "Yes I give Consent", "No");
                        return response;
                    }
                }
                return true;
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }
    }
}
