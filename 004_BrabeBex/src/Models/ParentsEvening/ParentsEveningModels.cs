/*
 * Models for the parents' evening screens. Booked appointments and unbooked teacher entries are
 * parsed from JSON tokens inside their constructors. ParentsEveningCommonInfoModel turns either
 * one into a single display row with labels, colours and a book or cancel command parameter. Each
 * parse method wraps its work in a catch-all, so bad input yields a partly filled object instead
 * of an exception. The booking and delete-booking classes are plain property holders with
 * camel-case names that no parser here fills.
 */
using System;
using Newtonsoft.Json.Linq;
namespace BrabeBex.Models.ParentsEvening
{
    public class ParentsEveningBookedAppointmentsModel
    {
        public bool Yo;
        /// <summary>
        /// The index becomes CommandParameterForCancelBtn, which the common model later copies as
        /// its CommandParameter.
        /// </summary>
        public ParentsEveningBookedAppointmentsModel(JToken data, int index)
        {
            ParseData(data, index);
        }
        public int ParentsEveningAppointmentID { get; set; }
        public DateTime AppointmentDate { get; set; }
        public int EmployeeID { get; set; }
        public string EmployeeName { get; set; }
        public string Description { get; set; }
        public int AppointmentLocationID { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// ParseData does not read this, so it stays null unless a caller sets it.
        /// </summary>
        public string ParentsEveningID { get; set; }
        public string CommandParameterForCancelBtn { get; set; }

        public string EventDateString
        {
            // Formats only the time in 24-hour hours and minutes, so 2:05 pm gives 14:05; the date
            // part is dropped.
            get { return AppointmentDate.ToString("HH") + ":" + AppointmentDate.ToString("mm"); }
        }
        /// <summary>
        /// Although marked async, the body has no await, so it runs to the end before the
        /// constructor returns. Any exception is swallowed, which leaves the properties parsed so
        /// far set and the rest at their defaults.
        /// </summary>
        public async void ParseData(JToken data, int index)
        {
            try
            {
                ParentsEveningAppointmentID = Common.CheckNullValueForInt(data, "ParentsEveningAppointmentID");
                AppointmentDate = Common.CheckNullValueForDateTime(data, "AppointmentDate");
                EmployeeID = Common.CheckNullValueForInt(data, "EmployeeID");
                EmployeeName = Common.CheckNullValueForString(data, "EmployeeName");
                Description = Common.CheckNullValueForString(data, "Description");
                AppointmentLocationID = Common.CheckNullValueForInt(data, "AppointmentLocationID");
                Location = Common.CheckNullValueForString(data, "Location");
                CommandParameterForCancelBtn = index.ToString();

            }
            catch (Exception ex)
            {
            }


        }
    }

    public class UnbookedParentsEveningModel
    {
        public UnbookedParentsEveningModel()
        {
        }
        public UnbookedParentsEveningModel(JToken data, int index)
        {
            ParseData(data, index);
        }
        public string EmployeeID { get; set; }
        public string EmployeeName { get; set; }
        public string Description { get; set; }
        public bool IsOutstanding { get; set; }
        public string SubjectDescription { get; set; }
        /// <summary>
        /// Typed object, but ParseData stores a string in it.
        /// </summary>
        public object Note { get; set; }
        public string CollectionID { get; set; }

        public string MultipleSubjects { get; set; }
        public string ShortName { get; set; }
        public string ParentsEveningID { get; set; }
        public string CommandParameterForBookButton { get; set; }
        public bool Yo { get; set; }

        /// <summary>
        /// Runs synchronously like the booked model's ParseData. CommandParameterForBookButton is
        /// set last, so a failure while building ShortName leaves it null.
        /// </summary>
        public async void ParseData(JToken data, int index)
        {
            try
            {
                IsOutstanding = Common.CheckNullValueForBool(data, "IsOutstanding");
                SubjectDescription = Common.CheckNullValueForString(data, "SubjectDescription");
                Note = Common.CheckNullValueForString(data, "Note");
                CollectionID = Common.CheckNullValueForString(data, "CollectionID");
                MultipleSubjects = Common.CheckNullValueForString(data, "MultipleSubjects");
                EmployeeID = Common.CheckNullValueForString(data, "EmployeeID");
                EmployeeName = Common.CheckNullValueForString(data, "EmployeeName");
                Description = Common.CheckNullValueForString(data, "Description");
                // ShortName takes two initials after dropping the first word. "Mr John Smith"
                // becomes "John Smith", giving "J", then "Smith" after the next space gives "S",
                // so the result is "JS". A name without spaces repeats its first letter, so
                // "Smith" gives "SS". An empty name makes Substring throw, and the catch swallows
                // that.
                var fullName = EmployeeName.Remove(0, EmployeeName.IndexOf(' ') + 1);
                var firstMember = EmployeeName.Remove(0, EmployeeName.IndexOf(' ') + 1).Substring(0, 1);
                var secondMember = fullName.Remove(0, fullName.IndexOf(' ') + 1).Substring(0, 1);
                ShortName = firstMember + secondMember;

                // Adds 1000 to the index, so index 3 gives "1003"; the booked model uses the bare
                // index for its cancel parameter.
                CommandParameterForBookButton = (index + 1000).ToString(); ;
            }
            catch (Exception ex)
            {
            }

        }

    }

   /// <summary>
   /// Every booking field, the appointment date included, is carried as a string.
   /// </summary>
   public class ParentsEveningBookingModel
    {
        public ParentsEveningBookingModel()
        {
        }
        public string parentsEveningID { get; set; }
        public string employeeID { get; set; }
        public string appointmentDate { get; set; }
        public string description { get; set; }
        public string contactID { get; set; }
        public string studentID { get; set; }
        public string subjectID { get; set; }

    }

    /// <summary>
    /// Carries the appointment ID as a string, while the booked model parses that same ID as an
    /// int.
    /// </summary>
    public class ParentsEveningDeleteBookingModel
    {
        public ParentsEveningDeleteBookingModel()
        {
        }
        public string parentsEveningAppointmentID { get; set; }
    }

    public class ParentsEveningCommonInfoModel
    {
        public string EmployeeName { get; set; }
        public string SubjectDescription { get; set; }
        public string Location { get; set; }
        public string Time { get; set; }
        public string BookOrCancelString { get; set; }
        public string ImageBookStatus { get; set; }
        public string BookedString { get; set; }
        public string ShortName { get; set; }
        public bool IsBookedParentsEvening { get; set; }
        public bool shouldShowCancelButton { get; set; }
        public string BookOrCancelTextColor { get; set; }
        public string BookOrCancelBackgroundColor { get; set; }
        public bool IsUnbookedParentsEvening { get; set; }
        public string CommandParameter { get; set; }
        public bool ShouldDisplaySpaceLabel { get; set; }
        public bool ShouldShowBookButton { get; set; }
        /// <summary>
        /// Neither branch of ParseData sets this, so it stays false unless a caller sets it.
        /// </summary>
        public bool IsMessagingEnabled { get; set; }
        /// <summary>
        /// data must be a ParentsEveningBookedAppointmentsModel when isBookedParentsEvening is
        /// true, and an UnbookedParentsEveningModel otherwise.
        /// </summary>
        public ParentsEveningCommonInfoModel(object data, bool isBookedParentsEvening)
        {
            ParseData(data, isBookedParentsEvening);
        }

        /// <summary>
        /// If data is not the expected type, the as-cast yields null and the first model access
        /// throws. The catch then leaves only IsBookedParentsEvening set in the booked branch, and
        /// nothing set in the other branch.
        /// </summary>
        public void ParseData(object data, bool isBookedParentsEvening)
        {
            try
            {
                if (isBookedParentsEvening)
                {
                    var model = data as ParentsEveningBookedAppointmentsModel;
                    IsBookedParentsEvening = true;
                    EmployeeName = model.EmployeeName;
                    SubjectDescription = model.Description;
                    Location = model.Location;
                    Time = model.EventDateString;
                    BookOrCancelString = "Cancel";              
                    ImageBookStatus = "green.png";
                    BookedString = "Booked";
                    ShortName = "";
                    isBookedParentsEvening = true;
                    shouldShowCancelButton = true;
                    IsUnbookedParentsEvening = false;
                    ShouldShowBookButton = false;
                    // The booked and unbooked rows swap the same two colour strings between text
                    // and background.
                    BookOrCancelTextColor = "#FFEF5558";
                    BookOrCancelBackgroundColor = "#ffffff";
                    CommandParameter = model.CommandParameterForCancelBtn;
                    ShouldDisplaySpaceLabel = false;
                }
                else
                {
                    var model = data as UnbookedParentsEveningModel;
                    EmployeeName = model.EmployeeName;
                    SubjectDescription = model.SubjectDescription;
                    Location = "";
                    Time = "";
                    IsUnbookedParentsEvening = true;
                    ShouldShowBookButton = true;
                    IsBookedParentsEvening = false;
                    shouldShowCancelButton = false;
                    BookOrCancelString = "Book";
                    // Unbooked rows get a null image and an empty status label, where booked rows
                    // show green.png and "Booked".
                    ImageBookStatus = null;
                    BookedString = "";
                    ShortName = model.ShortName;
                    BookOrCancelTextColor = "#ffffff";
                    BookOrCancelBackgroundColor = "#FFEF5558";
                    CommandParameter = model.CommandParameterForBookButton;
                    ShouldDisplaySpaceLabel = false;
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
