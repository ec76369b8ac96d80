/*
 * Shows a student's dinner records or dinner payments in a list, filtered to the date range chosen
 * in two date pickers. Each time the page appears it loads the details behind a progress indicator
 * and keeps them in a field. DisplayDinnerList then rebuilds the list from that cached data using
 * the current tab and picker dates, so changing a date or switching tabs refilters without
 * reloading. The focus handlers save a picker's date so the unfocus handlers can put it back if
 * the start date ends up after the end date. DinnerListItem turns either kind of record into one
 * row shape with titles, date text and an amount in pounds.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrabeBex.DataAccess;
using BrabeBex.Models.DinnerMenu;
using System.Collections.Generic;
using System.Linq;
using System;
using BrabeBex.Helpers;

namespace BrabeBex.Presentation
{
    public partial class DinnersPage : ContentPage
    {
        /// <summary>
        /// Cached result of the last load. It stays null until the first load finishes, and while
        /// it is null the list is shown empty.
        /// </summary>
        private StudentDinnerMenuDetails _studentDinnerMenuDetails;

        /// <summary>
        /// Holds "Dinner" or "Payment". Any value other than "Dinner" makes DisplayDinnerList show
        /// payments.
        /// </summary>
        private string _selectedTab = "Dinner";

        /// <summary>
        /// Date of whichever picker was focused last. Both pickers share this field, and the
        /// unfocus handlers use it to restore a rejected date.
        /// </summary>
        private DateTime _currentDate;

        public DinnersPage()
        {
            InitializeComponent();

            // By default the range runs from 15 days ago up to today.
            StartDatePicker.Date = DateTime.Now.AddDays(-15);

            EndDatePicker.Date = DateTime.Now;

            StartDateLabel.Text = StartDatePicker.Date.ToShortDateString();

            EndDateLabel.Text = EndDatePicker.Date.ToShortDateString();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            DependencyService.Get<IProgressInterface>().Show("Loading...");

            var gateway = new DinnerMenuDataAccess();

            // This reloads every time the page appears, not only the first time, and replaces the
            // cached details.
            _studentDinnerMenuDetails = await gateway.FindStudentDinnerDetails();

            DependencyService.Get<IProgressInterface>().Hide();

            DisplayDinnerList();
        }

        private void DisplayDinnerList()
        {
            var list = new List<DinnerListItem>();

            if (_studentDinnerMenuDetails != null)
            {
                if (_selectedTab == "Dinner")
                {
                    // Covers the whole end day. For an end date of 10 Mar the cutoff is 10 Mar
                    // 23:59:59, so a payment at 10 Mar 14:30 is still included.
                    TimeSpan ts = new TimeSpan(23, 59, 59);

                    DateTime endDate = EndDatePicker.Date.Add(ts);
                    var dinners = _studentDinnerMenuDetails.Table.Where(i=>i.DinnerDate >= StartDatePicker.Date && i.DinnerDate <= endDate).ToList();

                    foreach (var dinner in dinners)
                    {
                        var dinnerItem = new DinnerListItem(dinner);
                        list.Add(dinnerItem);
                    }
                }
                else
                {
                    TimeSpan ts = new TimeSpan(23, 59, 59);

                    DateTime endDate = EndDatePicker.Date.Add(ts);
                    var payments = _studentDinnerMenuDetails.Table1.Where(i=>i.PaymentDate >= StartDatePicker.Date && i.PaymentDate <= endDate).ToList();

                    foreach (var payment in payments)
                    {
                        var dinnerItem = new DinnerListItem(payment);
                        list.Add(dinnerItem);
                    }
                }
            }
            // The old source is set to null before the new list is bound, so the view drops its
            // previous rows.
            DinnersListView.ItemsSource = null;
            DinnersListView.ItemsSource = list;
        }

        private void StartDateTapGesture_OnTapped(object sender, EventArgs e)
        {
            // Tapping the date label opens the hidden picker by giving it focus.
            StartDatePicker.Focus();
        }

        private void StartDatePicker_OnDateSelected(object sender, DateChangedEventArgs e)
        {
            StartDateLabel.Text = StartDatePicker.Date.ToShortDateString();

            DisplayDinnerList();
        }

        private void EndDateTapGesture_OnTapped(object sender, EventArgs e)
        {
            EndDatePicker.Focus();
        }

        private void EndDatePicker_OnDateSelected(object sender, DateChangedEventArgs e)
        {
            EndDateLabel.Text = EndDatePicker.Date.ToShortDateString();

            DisplayDinnerList();
        }

        private void TabButtonGR_OnTapped(object sender, EventArgs e)
        {
            TappedEventArgs tapped = e as TappedEventArgs;
            // The gesture's parameter chooses the tab. Anything other than "Dinner", null
            // included, selects the payment tab.
            string type = tapped.Parameter as string;

            if (type == "Dinner")
            {
                LineDinner.IsVisible = true;
                LinePayment.IsVisible = false;

                LabelDinner.TextColor = Color.FromHex("#515563"); // black
                LabelPayment.TextColor = Color.FromHex("#CBCCD0");   // gray

                _selectedTab = "Dinner";
            }
            else
            {
                LineDinner.IsVisible = false;
                LinePayment.IsVisible = true;

                LabelDinner.TextColor = Color.FromHex("#CBCCD0");   // gray
                LabelPayment.TextColor = Color.FromHex("#515563");   // black

                _selectedTab = "Payment";
            }

            DisplayDinnerList();
        }

        private void StartDatePicker_OnFocused(object sender, FocusEventArgs e)
        {
            _currentDate = StartDatePicker.Date;
        }

        private void EndDatePicker_OnFocused(object sender, FocusEventArgs e)
        {
            _currentDate = EndDatePicker.Date;
        }

        private async void StartDatePicker_OnUnfocused(object sender, FocusEventArgs e)
        {
            // DateSelected has already refiltered with the bad range by this point. Restoring the
            // saved date raises DateSelected again, which refreshes the label and the list.
            if(StartDatePicker.Date > EndDatePicker.Date)
            {
                await DisplayAlert("", "Start date cannot be greater than the end date", "OK");

                StartDatePicker.Date = _currentDate;
            }
        }

        private async void EndDatePicker_OnUnfocused(object sender, FocusEventArgs e)
        {
            if (StartDatePicker.Date > EndDatePicker.Date)
            {
                await DisplayAlert("", "Start date cannot be greater than the end date", "OK");

                EndDatePicker.Date = _currentDate;
            }
        }
    }

    /// <summary>
    /// Row model shared by dinner and payment records. Each constructor copies the date, detail and
    /// amount and sets the column titles for that kind of record.
    /// </summary>
    public class DinnerListItem
    {
        public string DateTitle { get; set; }

        public DateTime Date { get; set; }

        public string DateStr { get; private set; }

        public string DetailTitle { get; set; }

        public string Detail { get; set; }

        public string AmountTitle { get; set; }

        public decimal? Amount { get; set; }

        /// <summary>
        /// An Amount of 3.5 gives "£3.50". A null Amount gives just "£".
        /// </summary>
        public string AmountStr => $"£{Amount?.ToString("0.00")}";

        public DinnerListItem(DinnerMenuDetails item)
        {
            Date = item.DinnerDate;
            Detail = item.Detail;
            Amount = item.Cost;

            DateTitle = "Dinner Date";
            DetailTitle = "Meal Detail";
            AmountTitle = "Cost";

            // Dinners show the date only ("d"). Payments use "g" below, so they also show the
            // short time.
            DateStr = Date.ToString("d");
        }

        public DinnerListItem(DinnerPaymentDetails item)
        {
            Date = item.PaymentDate;
            Detail = item.Detail;
            Amount = item.Amount;

            DateTitle = "Payment Date";
            DetailTitle = "Payment Detail";
            AmountTitle = "Amount";

            DateStr = Date.ToString("g");
        }
    }

}
