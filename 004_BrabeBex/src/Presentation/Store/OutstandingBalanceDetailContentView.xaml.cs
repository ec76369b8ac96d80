/*
 * Shows the details of one club's outstanding balance: the club's name, session count, cost,
 * payments and balance, plus a calendar of the student's sessions and the club's attachments. The
 * balance model comes from the constructor, or is reloaded by club ID in RefreshClubDetails.
 * PopulateBalanceDetails fills the labels, fetches running-balance details and calls
 * GenerateCalendar, which rebuilds the calendar from that shared runningBalanceDetails state. The
 * value of MCASBuyingOption then decides whether day preferences (1) or session buying controls
 * and a charge key list (2) are shown. Attachments are listed and opened by ID from a list that is
 * cached after the first tap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using BrabeBex.DataAccess;
using BrabeBex.Models.ClubsAndTrips;
using static BrabeBex.Models.ClubsAndTrips.StudentClubsAndTripsPreferences;
using BrabeBex.Models.Store;
using BrabeBex.Presentation.QuickCheckout;
using XamForms.Controls;
using TextAlign = XamForms.Controls.TextAlign;

namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutstandingBalanceDetailContentView
    {

        /// <summary>
        /// Calendar control that GenerateCalendar rebuilds on every call; this initial instance is
        /// replaced before it is ever shown.
        /// </summary>
        Calendar myCalender = new Calendar();
        /// <summary>
        /// Attachments with their file data, loaded on the first tap and reused by later taps; it
        /// stays null until a load succeeds.
        /// </summary>
        List<ClubAttachment> _clubAttachments;
        public OutstandingBalanceDetailContentView()
     {
          

            InitializeComponent();
            RefreshClubDetails();
        }
        
        /// <summary>
        /// Running-balance details for the club, replaced by PopulateBalanceDetails;
        /// GenerateCalendar and Handle_ItemSelected both read it.
        /// </summary>
        EnrolledRunningBalanceClubDetails runningBalanceDetails = new EnrolledRunningBalanceClubDetails();

        /// <summary>
        /// Lists of dates the user has picked and dropped, cleared whenever the calendar is
        /// rebuilt.
        /// </summary>
        List<ClubChargeSelected> clubChargeSelected = new List<ClubChargeSelected>();
        List<ClubChargeSelected> removedClubCharges = new List<ClubChargeSelected>();
        /// <summary>
        /// Charge type in effect for new sessions, set from the single charge or from the user's
        /// choice in the key list.
        /// </summary>
        ClubCharges selectedChargeType = new ClubCharges();
        /// <summary>
        /// Main entry point: takes a balance already loaded by the caller and fills the view from
        /// it.
        /// </summary>
        public OutstandingBalanceDetailContentView(OutstandingBalanceModel ob)
        {


            InitializeComponent();
            clubChargeSelected = new List<ClubChargeSelected>();
            removedClubCharges = new List<ClubChargeSelected>();
            selectedChargeType = new ClubCharges();
            outstandingBalance = ob;
            PopulateBalanceDetails();
            // When a top-up completes from the quick order confirmation, the pages opened on top
            // of this view are closed.
            MessagingCenter.Subscribe<QuickOrderConfirmationContentView>(this, "RunningBalanceTopUpCompleted", async (sender) =>
            {
                // A QuickPaymentPage on the modal stack adds one more layer, so three pops are
                // made instead of two.
                int count = Navigation.ModalStack.Count(p => p is QuickPaymentPage);
                if (count != 0)
                {
                    await Navigation.PopModalAsync(false);
                }
                await Navigation.PopModalAsync(false);
                await Navigation.PopModalAsync(false);
            });
        }

        /// <summary>
        /// Fetches the club listing with the flag set to false and shows the attachment section
        /// only when at least one attachment exists. The progress indicator is hidden in finally,
        /// but exceptions still reach the caller.
        /// </summary>
        public async Task PopulateAttachmentList()
        {
            DependencyService.Get<IProgressInterface>().Show("Loading...");
            try
            {
                var dataAccess = new ClubsAndTripsDataAccess();
                var clubsListingDetail = await dataAccess.GetAvailableClubsListingDetail(outstandingBalance.ClubID, false);

                if (clubsListingDetail?.ClubAttachmentList?.Count > 0)
                {
                    AttachmentsStackLayout.IsVisible = true;
                    AttachmentsListView.ItemsSource = clubsListingDetail.ClubAttachmentList;
                    // Each row gets 40 units of height, so 3 attachments give a list 120 high.
                    int height = clubsListingDetail.ClubAttachmentList.Count * 40;
                    AttachmentsListView.HeightRequest = height;
                }
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        /// <summary>
        /// Opens the tapped attachment, loading the full attachment list with file data the first
        /// time.
        /// </summary>
        async void AttachmentsListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var clickedItem = e.Item as ClubAttachment;
            if (_clubAttachments == null)
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                try
                {
                    var dataAccess = new ClubsAndTripsDataAccess();
                    // Requested with the flag set to true, unlike PopulateAttachmentList. A failed
                    // load leaves the cache null, so the next tap retries.
                    var clubsListingDetail = await dataAccess.GetAvailableClubsListingDetail(outstandingBalance.ClubID, true);
                    _clubAttachments = clubsListingDetail.ClubAttachmentList.ToList();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex);
                }
                finally
                {
                    DependencyService.Get<IProgressInterface>().Hide();
                }
            }

            // Nothing can be opened when the load failed.
            if (_clubAttachments == null)
            {
                return;
            }

            // The tapped row is matched by ClubAttachmentID against the cached list, because the
            // listed items may lack FileData.
            var selectedAttachment =
                _clubAttachments.FirstOrDefault(c => c.ClubAttachmentID == clickedItem.ClubAttachmentID);

            if (selectedAttachment == null || selectedAttachment.FileData == null)
            {
                return;
            }

            // The platform document opener is tried first; if it throws, the file is shown in a
            // ViewDocumentContentPage instead.
            try
            {
                DependencyService.Get<Interfaces.IDocumentOpener>()
                    .OpenDocument(selectedAttachment.FileData, selectedAttachment.FileName);
            }
            catch (Exception)
            {
                await Navigation.PushAsync(new ViewDocumentContentPage(selectedAttachment.FileData,
                    selectedAttachment.FileName, false));
            }
        }
        /// <summary>
        /// Writes the balance figures to the labels, fetches running-balance details and builds the
        /// calendar. Because it is async void, callers carry on before it finishes, and errors are
        /// only written to the console.
        /// </summary>
        async void PopulateBalanceDetails()
        {
            try
            {
                lblClubName.Text = outstandingBalance.ClubName;
                lblNumbeOfSessions.Text = outstandingBalance.NumberOfSessions.ToString();
                // "C" formats the value as currency under the current culture.
                lblTotalCost.Text = outstandingBalance.TotalCost.ToString("C");
                lblPaymentReceived.Text = outstandingBalance.PaymentReceived.ToString("C");
                lblBalance.Text = outstandingBalance.TotalOutstanding.ToString("C");
                runningBalanceDetails = await new ClubsAndTripsDataAccess().GetRunningClubDetails(outstandingBalance.ClubID, false);
                // The calendar is built before the option-specific controls, so it is drawn even
                // if that later setup throws.
                GenerateCalendar();
                // Buying option 1 shows the student's preferred days as a comma-separated list.
                if (runningBalanceDetails.MCASBuyingOption == 1)
                {
                    lblPref.IsVisible = true;
                    prefStackLayout.IsVisible = true;
                    var pref = runningBalanceDetails.StudentClubPreferences;
                    var prefDays = pref.Monday ? "Monday" : "";
                    // Commas go only between entries, so Monday and Wednesday give "Monday,
                    // Wednesday".
                    prefDays += pref.Tuesday ? prefDays == "" ? "Tuesday" : ", Tuesday" : "";
                    prefDays += pref.Wednesday ? prefDays == "" ? "Wednesday" : ", Wednesday" : "";
                    prefDays += pref.Thursday ? prefDays == "" ? "Thursday" : ", Thursday" : "";
                    prefDays += pref.Friday ? prefDays == "" ? "Friday" : ", Friday" : "";
                    prefDays += pref.Saturday ? prefDays == "" ? "Saturday" : ", Saturday" : "";
                    prefDays += pref.Sunday ? prefDays == "" ? "Sunday" : ", Sunday" : "";
                    lblPrefDays.Text = prefDays;
                }
                else if (runningBalanceDetails.MCASBuyingOption == 2)
                {
                    SessionButton.IsVisible = true;
                    lblErol.IsVisible = true;
                    if (runningBalanceDetails.clubCharges != null && runningBalanceDetails.clubCharges.Count > 1)
                    {
                        // Each charge row gets 50 units plus 10 overall, so 3 charges give a
                        // height of 160.
                        listviewRunningBalanceKey.HeightRequest = 50 * runningBalanceDetails.clubCharges.Count + 10;
                        listviewRunningBalanceKey.ItemsSource = runningBalanceDetails.clubCharges;
                        // The charge flagged IsDefault starts as selected, which raises
                        // Handle_ItemSelected.
                        listviewRunningBalanceKey.SelectedItem = runningBalanceDetails.clubCharges.Where(x => x.IsDefault).FirstOrDefault();
                        stackRunningBalanceKey.IsVisible = true;
                    }
                    else
                    {
                        // With a single charge there is nothing to choose, so it becomes the
                        // selected charge type directly.
                        selectedChargeType = runningBalanceDetails.clubCharges[0];
                    }
                    

                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Reloads the balance by club ID and repopulates the view, or closes the modal when no
        /// balance comes back. The progress indicator is hidden as soon as PopulateBalanceDetails
        /// starts, before its own fetch ends.
        /// </summary>
        async void RefreshClubDetails()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                outstandingBalance = await new ClubsAndTripsDataAccess().GetClubOutstandingBalance(outstandingBalance.ClubID);
                if (outstandingBalance != null)
                {
                    PopulateBalanceDetails();
                    return;
                }

                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        /// <summary>
        /// Rebuilds the calendar from StudentClubSchedule. Every date starts disabled, and only the
        /// sessions added as special dates are coloured or marked.
        /// </summary>
        void GenerateCalendar()
        {
            try
            {
                clubChargeSelected = new List<ClubChargeSelected>();
                removedClubCharges = new List<ClubChargeSelected>();
                // The calendar opens at the earliest session on or after now. With no such
                // session, Min throws, the catch below logs it and no calendar is added.
                var maxdatecalendarset = runningBalanceDetails.StudentClubSchedule.Where(c => c.SessionDate >= DateTime.Now).Select(c => c.SessionDate).Min();
                var minDate = runningBalanceDetails.StudentClubSchedule.Select(x => x.SessionDate).Min();
                var maxDate = runningBalanceDetails.StudentClubSchedule.Select(x => x.SessionDate).Max();
                var grid = new Grid
                {
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Center,
                };
                myCalender = new Calendar()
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
                    MinDate = minDate,
                    StartDate = maxdatecalendarset,
                    MaxDate = maxDate
                };
                // When the first and last session dates have the same Month value, there is no
                // other month to move to, so the arrows are hidden.
                if (minDate.Month == maxDate.Month)
                {
                    myCalender.TitleLeftArrowIsVisible = false;
                    myCalender.TitleRightArrowIsVisible = false;
                }
                else
                {
                    // On Android the text arrows are made transparent and replaced with images.
                    if (Device.RuntimePlatform == "Android")
                    {
                        myCalender.TitleLeftArrowTextColor = Color.Transparent;
                        myCalender.TitleLeftArrowBorderColor = Color.Transparent;
                        myCalender.TitleLeftArrowImage = "left_arrow.png";
                        myCalender.TitleRightArrowImage = "right_arrow.png";
                        myCalender.TitleRightArrowTextColor = Color.Transparent;
                        myCalender.TitleRightArrowBorderColor = Color.Transparent;
                    }

                }
                myCalender.SpecialDates.Clear();
                myCalender.SelectedDates.Clear();

                grid.Children.Add(myCalender);
                for (int i = 0; i < runningBalanceDetails.StudentClubSchedule.Count; i++)
                {

                    // Only entries with a positive ClubScheduleID are drawn; the rest stay
                    // disabled.
                    if (runningBalanceDetails.StudentClubSchedule[i].ClubScheduleID > 0)
                    {
                        // Open days the student has not booked are light blue, and can be picked
                        // only when the buying option is not 1.
                        if (runningBalanceDetails.StudentClubSchedule[i].IsClubAvailable && !runningBalanceDetails.StudentClubSchedule[i].IsDayUnavailable && !runningBalanceDetails.StudentClubSchedule[i].IsScheduled)
                        {
                            myCalender.SpecialDates.Add(new SpecialDate(runningBalanceDetails.StudentClubSchedule[i].SessionDate)
                            {
                                BackgroundColor = Color.LightSkyBlue,
                                TextColor = Color.Black,
                                Selectable = runningBalanceDetails.MCASBuyingOption == 1 ? false : true,
                            });

                        }
                        else if (!runningBalanceDetails.StudentClubSchedule[i].IsClubAvailable && !runningBalanceDetails.StudentClubSchedule[i].IsDayUnavailable && !runningBalanceDetails.StudentClubSchedule[i].IsScheduled)
                        {
                            myCalender.SpecialDates.Add(new SpecialDate(runningBalanceDetails.StudentClubSchedule[i].SessionDate)
                            {
                                BackgroundColor = Color.IndianRed,
                                TextColor = Color.Black,
                            });

                        }
                        else if (runningBalanceDetails.StudentClubSchedule[i].IsScheduled)
                        {
                            if (runningBalanceDetails.clubCharges != null && runningBalanceDetails.clubCharges.Count > 1)
                            {
                                // A booked session whose ChargeCode is in the charge list shows
                                // that charge's BulletPoint and can be picked only when
                                // IsDayRemovable.
                                if (runningBalanceDetails.clubCharges.Where(x => x.ChargeCode == runningBalanceDetails.StudentClubSchedule[i].ChargeCode).Count() > 0)
                                {
                                    myCalender.SpecialDates.Add(new SpecialDate(runningBalanceDetails.StudentClubSchedule[i].SessionDate)
                                    {
                                        FontSize = Device.RuntimePlatform == "iOS" ? 0 : 1,
                                        Selectable = runningBalanceDetails.StudentClubSchedule[i].IsDayRemovable,
                                        BackgroundPattern = new BackgroundPattern(1)
                                        {
                                            Pattern = new List<Pattern>()
                                            {
                                                new Pattern(){WidthPercent=1,HightPercent=1.1f,Color=Color.FromHex("#8FC54B"),TextColor=Color.Black,TextSize=20,TextAlign=TextAlign.Center,Text=runningBalanceDetails.clubCharges.Where(x=>x.ChargeCode==runningBalanceDetails.StudentClubSchedule[i].ChargeCode).FirstOrDefault().BulletPoint},

                                            }
                                        }
                                    });
                                }
                                else
                                {
                                    // A booked session with an unknown charge code is marked "*"
                                    // and stays selectable, and the star legend is shown.
                                    lblStarCodes.IsVisible = true;
                                    myCalender.SpecialDates.Add(new SpecialDate(runningBalanceDetails.StudentClubSchedule[i].SessionDate)
                                    {
                                        FontSize = Device.RuntimePlatform == "iOS" ? 0 : 1,
                                        Selectable = true,
                                        BackgroundPattern = new BackgroundPattern(1)
                                        {
                                            Pattern = new List<Pattern>()
                                            {
                                                new Pattern(){WidthPercent=1,HightPercent=1.1f,Color=Color.FromHex("#8FC54B"),TextColor=Color.Black,TextSize=30,TextAlign=TextAlign.Center,Text="*"},

                                            }
                                        }
                                    });
                                }
                            }
                            else
                            {
                                // With one charge or none, booked days are plain green and can be
                                // picked only when removable.
                                myCalender.SpecialDates.Add(new SpecialDate(runningBalanceDetails.StudentClubSchedule[i].SessionDate)
                                {
                                    BackgroundColor = Color.FromHex("#8FC54B"),
                                    TextColor = Color.Black,

                                    Selectable = runningBalanceDetails.StudentClubSchedule[i].IsDayRemovable,
                                });
                            }

                        }
                    }



                }
                // Clicks on enabled dates are routed to DateSelected.
                myCalender.DateClicked += DateSelected;

                // Raised once after all special dates are added, so the calendar redraws with the
                // full set.
                myCalender.RaiseSpecialDatesChanged();
                Device.BeginInvokeOnMainThread(() => {

                // The new grid is placed in cell 0,0 of gridCalendar through the main thread
                // dispatcher.
                gridCalendar.Children.Add(grid, 0, 0);

                });
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Records the charge chosen in the key list and highlights it.
        /// </summary>
        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ClubCharges item = listviewRunningBalanceKey.SelectedItem as ClubCharges;
            selectedChargeType = new ClubCharges();
            selectedChargeType = item;
            // Sets every charge's SelectedColour back to white; ToList forces the lazy Select to
            // run, and then the chosen item is coloured green.
            runningBalanceDetails.clubCharges.Select(x => { x.SelectedColour = "#ffffff"; return x; }).ToList();
            item.SelectedColour = "#7ee060";
        }
    }
}
