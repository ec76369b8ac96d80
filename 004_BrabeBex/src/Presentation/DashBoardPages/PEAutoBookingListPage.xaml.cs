/*
 * Shows a modal list of auto-booked appointment suggestions for one parents' evening, contact and
 * student, and lets the user tick or untick each before sending the ticked ones to the server. The
 * constructor stores the three ids, clears the tick on unavailable appointments and binds the
 * list. The row button flips a tick and rebinds the list. The book button turns each ticked row
 * into an AutoBookedAppointmentRequestModel carrying the stored ids, posts them through
 * ParentsEveningDataAccess behind a progress overlay, and then closes the modal.
 */
using System;
using System.Collections.Generic;
using BrabeBex.DataAccess;
using BrabeBex.Models.ParentsEvening;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PEAutoBookingListPage : ContentPage
    {
        /// <summary>
        /// Ids fixed at construction and copied into every booking request.
        /// </summary>
        private readonly int _parentsEveningId;
        private readonly int _contactId;
        private readonly int _studentId;
        private ObservableCollection<AutoBookedAppointmentModel> AutoBookedAppointments { get; set; }


        public PEAutoBookingListPage (List<AutoBookedAppointmentModel> autoBookedAppointments,
            int parentsEveningId, int contactId, int studentId)
        {
            _parentsEveningId = parentsEveningId;
            _contactId = contactId;
            _studentId = studentId;

            InitializeComponent ();

            // The model's constructor defaults IsChecked to true, so unavailable appointments are
            // cleared here and the others keep the tick they arrived with.
            foreach (var autoBookedAppointmentModel in autoBookedAppointments)
            {
                if (autoBookedAppointmentModel.IsAvailable==false)
                {
                    autoBookedAppointmentModel.IsChecked = false;
                }
            }

            // The collection holds the same model objects as the list passed in, so later tick
            // changes edit those objects.
            AutoBookedAppointments = new ObservableCollection<AutoBookedAppointmentModel>(autoBookedAppointments);

            listViewBooked.ItemsSource = AutoBookedAppointments;
        }

        private async void ButtonBookBookings_OnClicked(object sender, EventArgs e)
        {
            // Only ticked rows become requests; with none ticked, an empty list is still sent.
            List<AutoBookedAppointmentRequestModel> reqModel = new List<AutoBookedAppointmentRequestModel>();
            foreach (var autoBookedAppointmentModel in AutoBookedAppointments)
            {
                if (autoBookedAppointmentModel.IsChecked)
                {
                    reqModel.Add(new AutoBookedAppointmentRequestModel(autoBookedAppointmentModel, _parentsEveningId, _contactId, _studentId));
                }
            }
            // The overlay stays up until the booking call finishes, and the modal is closed only
            // after that.
            DependencyService.Get<IProgressInterface>().Show("Loading...");
            var pEDa = new ParentsEveningDataAccess();
            await pEDa.ParentsEveningAutoBook(reqModel);
            DependencyService.Get<IProgressInterface>().Hide();
            await Navigation.PopModalAsync();
        }

        private async void ButtonCancel_OnClicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private void BtnBookedInListView_OnClicked(object sender, EventArgs e)
        {
            try
            {
                var btn = sender as Button;
                var appointmentModel = btn.CommandParameter as AutoBookedAppointmentModel;

                // CommandParameter is expected to be the row's model; any exception from reading
                // it is caught and written to the console below.
                appointmentModel.IsChecked = !appointmentModel.IsChecked;

                // AutoBookedAppointmentModel raises no property-change events, so the source is
                // cleared and set again to make the list redraw BookedCheckBoxIcon.
                listViewBooked.ItemsSource = null;
                listViewBooked.ItemsSource = AutoBookedAppointments;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
            
        }
    }

    public class AutoBookedAppointmentModel
    {
        public DateTime AppointmentDate { set; get; }
        public int EmployeeID { set; get; }
        public string EmployeeName { set; get; }
        public int SubjectID { set; get; }
        public string SubjectName { set; get; }
        public string Description { get; set; }
        public bool IsAvailable { get; set; }
        public bool IsChecked { get; set; }

        /// <summary>
        /// Always false for these suggestions.
        /// </summary>
        public bool IsLocationAvailable => false;

        public AutoBookedAppointmentModel()
        {
            IsChecked = true;
        }
        /// <summary>
        /// Unavailable slots show "N/A" instead of a 24-hour time such as "18:15".
        /// </summary>
        public string AppointmentTimeStr
        {
            get
            {
                if (IsAvailable == false)
                {
                    return "N/A";
                }
                return AppointmentDate .ToString("HH:mm");
            }
        }

        /// <summary>
        /// Expects a title, first name and last name separated by single spaces: "Mr John Smith"
        /// drops "Mr " to give "John Smith" and takes "J", then drops "John " and takes "S",
        /// returning "JS".
        /// </summary>
        public string ShortName
        {
            get
            {
                var nameAfterTitle = EmployeeName.Remove(0, EmployeeName.IndexOf(' ') + 1);
                var firstName = EmployeeName.Remove(0, EmployeeName.IndexOf(' ') + 1).Substring(0, 1);
                var lastname = nameAfterTitle.Remove(0, nameAfterTitle.IndexOf(' ') + 1).Substring(0, 1);
                return firstName + lastname;
            }
        }


        /// <summary>
        /// Image name for the row's tick button; it changes on screen only when the list is
        /// rebound.
        /// </summary>
        public string BookedCheckBoxIcon
        {
            get
            {
                if (IsChecked)
                {
                    return "FilledCheckBox";
                }
                else
                {
                    return "EmptyBox";
                }
                    
            }
        }
    }

    public class AutoBookedAppointmentRequestModel
    {
        public  int parentsEveningID { get; set; }
        public  string description { get; set; }
        public  int employeeID { get; set; }
        public  int contactID { get; set; }
        public  int studentID { get; set; }
        public  int subjectID { get; set; }
        public  string appointmentDate { get; set; }

        /// <summary>
        /// Takes slot data from the appointment and ids from the page; IsAvailable and IsChecked
        /// are not carried over.
        /// </summary>
        public AutoBookedAppointmentRequestModel(AutoBookedAppointmentModel appointmentModel, int parentsEveningId, int contactId, int studentId)
        {
            description = appointmentModel.Description;
            employeeID = appointmentModel.EmployeeID;
            subjectID = appointmentModel.SubjectID;
            // The "s" format gives a sortable yyyy-MM-ddTHH:mm:ss string with no time-zone part.
            appointmentDate = appointmentModel.AppointmentDate.ToString("s");
            contactID =contactId;
            studentID=studentId;
            parentsEveningID=parentsEveningId;
        }
    }
}
