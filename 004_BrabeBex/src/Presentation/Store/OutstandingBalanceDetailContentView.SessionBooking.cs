/*
 * Lets a parent pick club sessions for one child on a calendar and then submit those choices.
 * DateSelected handles each tapped date: new sessions go into clubChargeSelected, already
 * scheduled sessions marked for removal go into removedClubCharges, and the date's SpecialDate is
 * repainted to match. BtnRunningClub_Clicked reads both lists to work out a net cost and asks for
 * confirmation. It then either saves the schedule as XML, or reserves the sessions and opens a
 * top-up checkout when the balance is too low. BtnPayment_Clicked checks the app version before
 * opening the enrolment popup. Both lists and runningBalanceDetails are shared fields of the
 * partial class, so the button handler sees whatever DateSelected has recorded so far.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamForms.Controls;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.ClubsAndTrips;
using System.Xml.Linq;
using BrabeBex.Models.QuickTopup;
using BrabeBex.Presentation.QuickCheckout;
using BrabeBex.Models.Store;

namespace BrabeBex.Presentation.Store
{
    public partial class OutstandingBalanceDetailContentView : ContentView
    {
        /// <summary>
        /// Handles a tapped calendar day in three branches: a session the child is already
        /// scheduled for (mark or unmark removal), a club with several charge types (choose or
        /// switch the type), and a single-charge club (a plain toggle). If no schedule entry
        /// matches the date, runningBalanceItem is null and the member access below throws, so the
        /// catch block deselects the date.
        /// </summary>
        private async void DateSelected(object sender, DateTimeEventArgs e)
        {

            try
            {
                // Matching uses exact DateTime equality, so the calendar's date must carry the
                // same time part as SessionDate.
                ClubsAndTripsRunningBalanceModel runningBalanceItem = runningBalanceDetails.StudentClubSchedule.Where(x => x.SessionDate == e.DateTime).FirstOrDefault();
                int scheduleID = runningBalanceItem.ClubScheduleID;

                // Only the schedule ID is known at this point; each branch below fills in
                // ClubChargeID differently, or leaves it null.
                ClubChargeSelected selected = new ClubChargeSelected
                {
                    ScheduleID = scheduleID
                };


                // The child is already booked on this date, so a tap toggles removal instead of
                // enrolment. Every path inside this block returns.
                if (runningBalanceItem.IsScheduled)
                {
                    SpecialDate specialDate = myCalender.SpecialDates.Where(x => x.Date == e.DateTime).FirstOrDefault();

                    // A null pattern means the date has no marking yet. Control then falls through
                    // to the code after this block, which marks the date for removal without a
                    // prompt.
                    if (specialDate.BackgroundPattern != null)
                    {
                        Pattern pattern = specialDate.BackgroundPattern.Pattern.FirstOrDefault();
                        // Starts true only for a removable day that is not already marked "X". For
                        // example, a removable day showing a bullet such as "A" is marked for
                        // removal below without asking.
                        bool shouldAdd = runningBalanceItem.IsDayRemovable && pattern.Text != "X";

                        // A "*" date asks first. On a removable day the "Remove" button decides
                        // shouldAdd; on a non-removable day the alert is informational only and
                        // nothing changes.
                        if (pattern.Text == "*")
                        {
                            if (runningBalanceItem.IsDayRemovable)
                            {
                                shouldAdd = await Application.Current.MainPage.DisplayAlert("Enrolled Club Option", runningBalanceItem.ChargeName + " (" + runningBalanceItem.ChargeCost.ToString("C") + ")", "Remove", Constant.OK_Message);
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert("Enrolled Club Option", runningBalanceItem.ChargeName + " (" + runningBalanceItem.ChargeCost.ToString("C") + ")", Constant.OK_Message);
                                return;
                            }
                        }
                        else if (runningBalanceItem.IsDayRemovable && pattern.Text == "X")
                        {
                            // The earlier record has to be read before RemoveAll deletes it,
                            // because its ClubChargeID holds the text the date showed before it
                            // was marked.
                            ClubChargeSelected previousClubCharge = removedClubCharges.Where(x => x.ScheduleID == selected.ScheduleID).FirstOrDefault();
                            removedClubCharges.RemoveAll(x => x.ScheduleID == scheduleID);

                            // Multi-charge clubs get their previous text back, drawn at size 30
                            // for "*" and size 20 otherwise. Single-charge clubs drop the pattern,
                            // so the date goes back to plain black text.
                            if (runningBalanceDetails.clubCharges != null && runningBalanceDetails.clubCharges.Count > 1)
                            {
                                specialDate.BackgroundPattern = new BackgroundPattern(1)
                                {
                                    Pattern = new List<Pattern>() {
                                        new Pattern{
                                            WidthPercent = 1f,
                                            HightPercent =1.1f,
                                            Color = Color.FromHex("#8FC54B"),
                                            TextColor = Color.Black,
                                            TextSize = previousClubCharge.ClubChargeID == "*" ? 30 : 20,
                                            TextAlign = TextAlign.Center,
                                            Text = previousClubCharge.ClubChargeID}
                                        }
                                };
                            }
                            else
                            {
                                specialDate.BackgroundPattern = null;
                                specialDate.TextColor = Color.Black;
                            }


                        }

                        // The current pattern text is stored as ClubChargeID so that the undo
                        // branch above can restore it on a later tap.
                        if (shouldAdd)
                        {


                            selected.ClubChargeID = pattern.Text;
                            removedClubCharges.Add(selected);
                            specialDate.BackgroundPattern = new BackgroundPattern(1)
                            {
                                Pattern = new List<Pattern>() {
                            new Pattern{
                                WidthPercent = 1f,
                                HightPercent =1.1f,
                                Color = Color.FromHex("#8FC54B"),
                                TextColor = Color.Red,
                                TextSize =20,
                                TextAlign = TextAlign.Center,
                                Text = "X"}
                            }
                            };
                        }

                        // The tap also adds the date to SelectedDates, so the date is taken out
                        // again and the calendar redrawn. Otherwise it would look selected on top
                        // of the removal mark.
                        myCalender.RaiseSpecialDatesChanged();
                        myCalender.SelectedDates.RemoveAll(x => x.Date == e.DateTime);
                        myCalender.ForceRedraw();
                        return;
                    }
                  
                    // Marks a scheduled date that had no pattern. The record takes the current
                    // charge type's BulletPoint, which the multi-charge undo path later puts back
                    // as text.
                    selected.ClubChargeID = selectedChargeType.BulletPoint;
                    removedClubCharges.Add(selected);
                    specialDate.BackgroundPattern = new BackgroundPattern(1)
                    {
                        Pattern = new List<Pattern>() {
                    new Pattern{
                        WidthPercent = 1f,
                        HightPercent =1.1f,
                        Color = Color.FromHex("#8FC54B"),
                        TextColor = Color.Red,
                        TextSize =20,
                        TextAlign = TextAlign.Center,
                        Text = "X"}
                    }
                    };

                    // A transparent day number leaves only the red "X" visible.
                    specialDate.TextColor = Color.Transparent;

                    myCalender.RaiseSpecialDatesChanged();
                    myCalender.SelectedDates.RemoveAll(x => x.Date == e.DateTime);
                    myCalender.ForceRedraw();
                    return;
                    
                }

                // The date is not booked yet and the club has more than one charge type, so a type
                // must be chosen first. If none is chosen, the tap is reverted and the user is
                // prompted.
                if (runningBalanceDetails.clubCharges != null && runningBalanceDetails.clubCharges.Count > 1)
                {
                    if (selectedChargeType != null && selectedChargeType.ClubChargeID > 0)
                    {
                        selected.ClubChargeID = selectedChargeType.ClubChargeID.ToString();
                    }
                    else
                    {
                        myCalender.SelectedDates.RemoveAll(x => x.Date == e.DateTime);
                        myCalender.ForceRedraw();
                        await Application.Current.MainPage.DisplayAlert(" ", "Please select an option above before enrolling", Constant.OK_Message);
                        return;
                    }



                    myCalender.SelectedFontSize = Device.RuntimePlatform == "iOS" ? 0 : 1;

                    // Counts the entries already chosen for this schedule, which decides between
                    // toggling off, switching the type, or a first pick.
                    var result = clubChargeSelected.Where(x => x.ScheduleID == scheduleID).Count();

                    if (result > 0)
                    {
                        // Choosing the same type again cancels the pick. The date's SpecialDate is
                        // then replaced with a plain light blue, selectable one.
                        var xResult = clubChargeSelected.Where(x => x.ScheduleID == selected.ScheduleID && x.ClubChargeID == selected.ClubChargeID).Count();

                        if (xResult > 0)
                        {
                            myCalender.SelectedDates.RemoveAll(x => x.Date == e.DateTime);
                            clubChargeSelected.RemoveAll(x => x.ScheduleID == scheduleID);
                            SpecialDate spDate = myCalender.SpecialDates.Where(x => x.Date == e.DateTime).FirstOrDefault();

                            myCalender.SpecialDates.Remove(spDate);

                            myCalender.SpecialDates.Add(new SpecialDate(e.DateTime)
                            {
                                BackgroundColor = Color.LightSkyBlue,
                                TextColor = Color.Black,
                                Selectable = true
                            });

                            myCalender.RaiseSpecialDatesChanged();
                            return;
                        }

                        // A different type replaces the earlier pick, which keeps at most one
                        // entry per ScheduleID.
                        clubChargeSelected.RemoveAll(x => x.ScheduleID == scheduleID);
                        clubChargeSelected.Add(selected);

                        // Repaints the existing SpecialDate in green with the new type's bullet
                        // text. Re-adding the date to SelectedDates keeps it highlighted.
                        SpecialDate specialDate = myCalender.SpecialDates.Where(x => x.Date == e.DateTime).FirstOrDefault();
                        specialDate.BackgroundPattern = new BackgroundPattern(1)
                        {
                            Pattern = new List<Pattern>() {
                            new Pattern{
                                WidthPercent = 1f,
                                HightPercent =1.1f,
                                Color = Color.Green,
                                Text = selectedChargeType.BulletPoint,
                                TextColor = Color.White,
                                TextSize =20,
                                TextAlign = TextAlign.Center}
                            }
                        };

                        myCalender.SelectedDates.Add(e.DateTime);
                        myCalender.RaiseSpecialDatesChanged();


                        return;
                    }

                    // First pick for this date: the old SpecialDate is swapped for a new one that
                    // carries the green bullet pattern.
                    clubChargeSelected.Add(selected);
                    SpecialDate newSpDate = myCalender.SpecialDates.Where(x => x.Date == e.DateTime).FirstOrDefault();
                    myCalender.SpecialDates.Remove(newSpDate);

                    myCalender.SpecialDates.Add(new SpecialDate(e.DateTime)
                    {
                        BackgroundPattern = new BackgroundPattern(1)
                        {
                            Pattern = new List<Pattern>() {
                                new Pattern{
                                    WidthPercent = 1f,
                                    HightPercent =1.1f,
                                    Color = Color.Green,
                                    Text = selectedChargeType.BulletPoint,
                                    TextColor = Color.White,
                                    TextSize =20,
                                    TextAlign = TextAlign.Center}
                                }
                        }
                    });

                    myCalender.RaiseSpecialDatesChanged();
                    return;
                }

                // Single-charge club: the tap is a plain toggle with no repaint, and ClubChargeID
                // stays null. The XML later writes a null ClubChargeID as an empty string.
                var rslt = clubChargeSelected.Where(x => x.ScheduleID == scheduleID).Count();

                if (rslt > 0)
                {
                    // A second tap on a chosen date deselects it and drops the record.
                    myCalender.SelectedDates.RemoveAll(x => x.Date == e.DateTime);
                    clubChargeSelected.RemoveAll(x => x.ScheduleID == scheduleID);
                    return;
                }

                clubChargeSelected.Add(selected);

            }
            catch (Exception ex)
            {
                // Any failure deselects the date, so the calendar does not show a choice that was
                // never recorded.
                Console.WriteLine(ex);
                myCalender.SelectedDates.RemoveAll(x => x.Date == e.DateTime);
                myCalender.ForceRedraw();
            }
        }

        /// <summary>
        /// Turns the chosen and removed sessions into a confirmation prompt and a save or a top-up.
        /// The counts are read once before the try block and used for all the cost and message
        /// arithmetic.
        /// </summary>
        private async void BtnRunningClub_Clicked(object sender, EventArgs e)
        {
            var totalSelectedCount = clubChargeSelected.Count;
            var totalRemovedCount = removedClubCharges.Count;

            try
            {


                ClubsAndTripsDataAccess clubsAndTripsDataAccess = new ClubsAndTripsDataAccess();

                    // Only buying option 2 goes on. Every other option, and the case where nothing
                    // was picked or removed, ends at the "select at least one session" alert at
                    // the end.
                    if (runningBalanceDetails.MCASBuyingOption == 2) //Buy from school
                    {


                        // The non-short-circuit | evaluates both comparisons, but gives the same
                        // result as || here.
                        if (totalSelectedCount > 0 | totalRemovedCount > 0)
                        {
                            double total = 0;

                            // Multi-charge clubs add up each pick's Cost, found by matching the
                            // charge ID as a string. Otherwise the cost is a flat rate: with Cost
                            // 5 and 3 picks, total is 15.
                            if (runningBalanceDetails.clubCharges != null && runningBalanceDetails.clubCharges.Count > 1)
                            {
                                foreach (var selected in clubChargeSelected)
                                {
                                    total += runningBalanceDetails.clubCharges.Where(x => x.ClubChargeID.ToString() == selected.ClubChargeID).FirstOrDefault().Cost;

                                }
                            }
                            else
                            {
                                total = runningBalanceDetails.Cost * totalSelectedCount;
                            }

                            // Removals reduce the total. When clubCharges exists, each removed
                            // schedule's own ChargeCost is used; otherwise the flat Cost times the
                            // removed count. With only removals, the total can go below zero.
                            if (runningBalanceDetails.clubCharges != null && totalRemovedCount > 0)
                            {
                                foreach (var selected in removedClubCharges)
                                {
                                    var charge = runningBalanceDetails.StudentClubSchedule.Where(x => x.ClubScheduleID == selected.ScheduleID).FirstOrDefault();
                                    total -= charge.ChargeCost;
                                }
                            }
                            else
                            {
                                total -= runningBalanceDetails.Cost * totalRemovedCount;
                            }

                            string response = "Yes", cancelResponse = "No";

                            string message = "";
                            // With 2 picks and 1 removal this reads "You're about to enrol your
                            // child into 2 sessions. And remove 1 session." followed by a blank
                            // line.
                            string message2 = "You're about to " + (totalSelectedCount > 0 ? "enrol your child into " + totalSelectedCount + " session" + (totalSelectedCount > 1 ? "s." : ".") : "") + (totalRemovedCount > 0 ? (totalSelectedCount > 0 ? " And " : "") +  "remove " + totalRemovedCount + " session" + (totalRemovedCount > 1 ? "s." : ".") : "") + Environment.NewLine + Environment.NewLine;

                            var shouldTopup = false;

                            // The buying option check repeats the outer condition, so only the
                            // negative-balance configuration flag decides here.
                            if (Global.ConfigurationData.MCASOnlinePaymentConfiguration_PreventNegativeBalance && runningBalanceDetails.MCASBuyingOption == 2) //Buy from School
                            {

                                // Example: total 20 against TotalOutstanding 12 gives
                                // requiredAmount 8. If the minimum deposit applies and is 10, the
                                // message is replaced by the minimum top-up text, which leaves out
                                // the session summary.
                                if (total > outstandingBalance.TotalOutstanding)
                                {
                                    shouldTopup = true;
                                    message = message2 + "You do not have enough money in your balance to complete this transaction. Please top up your balance and retry.";
                                    var requiredAmount = (decimal)total - (decimal)outstandingBalance.TotalOutstanding;

                                    if (Global.ConfigurationData.MCASWraparoundcareClubsModuleApplyMinimumDeposit && (decimal)Global.ConfigurationData.MCASWraparoundcareClubsModuleDepositAmount > requiredAmount)
                                    {
                                        message = $"You do not have enough money in your balance to complete this transaction. Please top up at least £{Global.ConfigurationData.MCASWraparoundcareClubsModuleDepositAmount} as this is the required minimum top up amount specified by your school.";
                                    }

                                    response = "Top up";
                                    cancelResponse = "Cancel";
                                }
                                else
                                {
                                    message = message2 + $"This will create a balance of {total.ToString("C")}, which you can view in the Outstanding Payments page.";
                                }
                            }
                            else
                            {
                                message = message2 + $"This will create a balance of {total.ToString("C")}, which you can view in the Outstanding Payments page.";
                            }

                            // The button labels were set above. True means "Yes" on the normal
                            // path or "Top up" on the shortfall path.
                            var shouldContinue = await Application.Current.MainPage.DisplayAlert(" ", message, response, cancelResponse);

                            if (shouldContinue)
                            {
                                var stringStudentInformation = Settings.SelectedStudentInformation;

                                // The child's details are stored in settings as JSON and
                                // deserialized here to get the student ID.
                                var selectedStudentInformation = JsonConvert.DeserializeObject<SelectChildModel>(stringStudentInformation);
                                var studentID = selectedStudentInformation.studentID;

                                // Builds one StudentClubSchedule element per pick with the
                                // schedule, student and charge IDs. Removed sessions below carry
                                // no charge ID.
                                var preferences = new XElement("StudentClubSchedules");

                                foreach (var selected in clubChargeSelected)
                                {
                                    preferences.Add(
                                        new XElement("StudentClubSchedule",
                                            new XAttribute("ClubScheduleID", selected.ScheduleID),
                                            new XAttribute("StudentID", studentID),
                                            new XAttribute("ClubChargeID", selected.ClubChargeID ?? "")
                                        ));
                                }

                                var removedPreferences = new XElement("RemovedStudentClubSchedules");

                                foreach (var selected in removedClubCharges)
                                {
                                    removedPreferences.Add(
                                        new XElement("RemovedStudentClubSchedule",
                                            new XAttribute("ClubScheduleID", selected.ScheduleID),
                                            new XAttribute("StudentID", studentID)
                                        ));
                                }

                                // Both XML fragments are sent as strings inside one schedule
                                // object, for either the direct save or the top-up path.
                                StudentClubsAndTripsSchedule _schedule = new StudentClubsAndTripsSchedule
                                {
                                    ClubID = outstandingBalance.ClubID,
                                    Preferences = preferences.ToString(),
                                    RemovedPreferences = removedPreferences.ToString()
                                };

                                // Shortfall path: the schedule is kept in
                                // Global.StudentClubsAndTripsSchedule and menu selections are
                                // cleared. The picked sessions are then reserved before checkout
                                // opens.
                                if (shouldTopup)
                                {
                                    // Recomputed as a double from the same values used for the
                                    // message's decimal check.
                                    var requiredAmount = total - outstandingBalance.TotalOutstanding;

                                    Global.StudentMenuSelections = null;
                                    Global.StudentClubsAndTripsSchedule = _schedule;

                                    StringBuilder scheduleIDs = new StringBuilder();

                                    //Build a list of schedule IDs
                                    foreach (var selected in clubChargeSelected)
                                    {
                                        scheduleIDs.Append(selected.ScheduleID);
                                        scheduleIDs.Append(",");
                                    }

                                    string _scheduleIDs = scheduleIDs.ToString();
                                    // Removes the comma the loop adds after the last ID, so
                                    // "12,15," becomes "12,15".
                                    _scheduleIDs = _scheduleIDs.Remove(_scheduleIDs.Length - 1);

                                    var dsM = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);

                                    // The student and user IDs are held as strings and parsed to
                                    // int for the reservation.
                                    var reservation = new WraparoundClubReservations
                                    {
                                        StudentID = int.Parse(dsM.studentID),
                                        UserID = int.Parse(Settings.userID),
                                        ClubScheduleIDs = _scheduleIDs
                                    };

                                    DependencyService.Get<IProgressInterface>().Show("Loading...");

                                    var reservationResult = await new ClubsAndTripsDataAccess().ReserveWraparoundClub(reservation);

                                    DependencyService.Get<IProgressInterface>().Hide();

                                    if (reservationResult)
                                    {
                                        var shouldApplyMinDeposit = false;
                                        // The minimum deposit raises the amount to pay. For
                                        // example, a shortfall of 8 with a deposit of 10 becomes
                                        // 10, and the flag is passed on to the checkout view.
                                        if (Global.ConfigurationData.MCASWraparoundcareClubsModuleApplyMinimumDeposit && Global.ConfigurationData.MCASWraparoundcareClubsModuleDepositAmount > requiredAmount)
                                        {
                                            requiredAmount = Global.ConfigurationData.MCASWraparoundcareClubsModuleDepositAmount;
                                            shouldApplyMinDeposit = true;
                                        }

                                        // Formatted with two decimals, for example "10.00". The
                                        // same string goes into Global.totalAmountOfItems and into
                                        // the checkout view.
                                        var total_amount_of_items = requiredAmount.ToString("0.00");

                                        Global.totalAmountOfItems = total_amount_of_items;

                                        var topupPage = new QuickCheckoutPage();
                                        var qc = new QuickCheckoutContentView(total_amount_of_items, "1", (decimal)outstandingBalance.TotalOutstanding, false, shouldApplyMinDeposit);
                                        qc.SetRunningBalanceClub(outstandingBalance);
                                        topupPage.Content = qc;

                                        await Navigation.PushModalAsync(topupPage);
                                    }
                                    else
                                    {
                                        DependencyService.Get<IProgressInterface>().Hide();

                                        await Application.Current.MainPage.DisplayAlert(" ", $"Failed to enroll club", "OK");
                                        // Reloads the club details after a failed reservation so
                                        // the calendar reflects the stored state.
                                        RefreshClubDetails();
                                    }
                                }
                                else
                                {
                                    DependencyService.Get<IProgressInterface>().Show("Loading...");

                                    // Enough balance, or no balance check: the schedule is saved
                                    // directly and the details reloaded on success.
                                    if (await clubsAndTripsDataAccess.SaveStudentClubSchedule(_schedule))
                                    {
                                        RefreshClubDetails();
                                    }
                                    else
                                    {
                                        DependencyService.Get<IProgressInterface>().Hide();

                                        await Application.Current.MainPage.DisplayAlert(" ", $"Failed to enroll club", "OK");
                                    }
                                }
                            }


                            // Returns whether the user confirmed or cancelled, so the closing
                            // alert only shows when nothing was chosen or the buying option is not
                            // 2.
                            return;
                        }
                    }

                    await Application.Current.MainPage.DisplayAlert(" ", $"Please select at least one session to enrol", Constant.OK_Message);
            }
            catch (Exception ex)
            {
                // The progress indicator is hidden here because an exception may come after it was
                // shown.
                Log.Logger.Error(ex, $"BtnRunningClub_Clicked failed!");
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        /// <summary>
        /// Opens the club enrolment popup for this balance, but only when the app meets the minimum
        /// version.
        /// </summary>
        private async void BtnPayment_Clicked(object sender, EventArgs e)
        {
            try
            {
                // An outdated app stops here with an alert and never opens the payment popup.
                var LatestVersion = await Global.CheckParentAppMinimumVersion();

                if (!LatestVersion)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "You are not currently using the latest version of the MyChildAtSchool App. Please go to your app store and download the latest version before you can continue to make any online payments", Constant.OK_Message);

                    return;
                }

                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // The popup gets the same outstandingBalance object this view shows.
                await PopupNavigation.PushAsync(new BrabeBex.Presentation.ClubsAndTrips.SelectClubEnrolmentPopUpView(outstandingBalance), true);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                // Runs on every path, including the early return after the version alert, so the
                // indicator never stays on screen.
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
    }
}
