/*
 * Builds one row of a message list, either filled property by property or parsed from a JSON
 * object passed to the constructor. ParseData reads the message fields from the JSON. For messages
 * flagged as school messages it instead takes the sender name from the selected school's details
 * kept in Settings, the sender ID from the stored user ID, and uses "0" as the recipient. Every
 * setter raises PropertyChanged, and DateString and IsUnRead are recomputed from the stored date
 * and read flag on each read. MessageID is marked as the SQLite primary key, so each stored row
 * needs a distinct MessageID.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

using Xamarin.Forms;
using System.ComponentModel;
using SQLite;
using BrabeBex.Models;
using System.Globalization;

namespace BrabeBex.Models
{
    public class MessageListingModel: INotifyPropertyChanged
    {
        private string _imageURL = "";
        private string _messageID = "";
        private string _senderID = "";
        private string _senderName = "";
        private string _recipientID = "";
        private string _message = "";
        private string _subject = "";
        private DateTime _date = DateTime.MinValue;
        private string _isSchoolMessage = "";
        /// <summary>
        /// Backing store for IsRead; it starts false, so a message built without parsing reads as
        /// unread.
        /// </summary>
        private bool _isRead { get; set; }
        /// <summary>
        /// Copied from Global.ScreenWidth when the object is created; later changes to the global
        /// value do not reach existing rows.
        /// </summary>
        public double ScreenWidth = Global.ScreenWidth;

        [PrimaryKey]
        public string MessageID
        {

            get
            {
                return _messageID;
            }
            set
            {
                _messageID = value;
                NotifyPropertyChanged("MessageID");
            }
        }

        public string ImageURL
        {
            get
            {
                return _imageURL;
            }
            set
            {
                _imageURL = value;
                NotifyPropertyChanged("ImageURL");
            }
        }

        public string SenderID
        {
            get
            {
                return _senderID;
            }
            set
            {
                _senderID = value;
                NotifyPropertyChanged("SenderID");
            }
        }

        public string SenderName
        {
            get
            {
                return _senderName;
            }
            set
            {
                _senderName = value;
                NotifyPropertyChanged("SenderName");
            }
        }

        public string RecipientID
        {

            get
            {
                return _recipientID;
            }
            set
            {
                _recipientID = value;
                NotifyPropertyChanged("RecipientID");
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                NotifyPropertyChanged("Message");
            }
        }

        public string Subject
        {
            get
            {
                return _subject;
            }
            set
            {
                _subject = value;
                NotifyPropertyChanged("Subject");
            }
        }

        public bool IsRead
        {
            get
            {
                return _isRead;
            }
            set
            {
                _isRead = value;
                NotifyPropertyChanged("IsRead");
            }
        }
        /// <summary>
        /// Derived from IsRead and has no notification of its own; setting IsRead raises only
        /// "IsRead".
        /// </summary>
        public bool IsUnRead
        {
            get
            {
                return !IsRead;
            }
        }
        public DateTime Date
        {
            get
            {
                return _date;
            }
            set
            {
                _date = value;
                NotifyPropertyChanged("Date");
            }
        }

        /// <summary>
        /// Formats Date as the day with an ordinal suffix, then the current culture's month name,
        /// the four-digit year, " | " and the culture's short time. Days 1, 21 and 31 get "st", 2
        /// and 22 get "nd", 3 and 23 get "rd". Every other day falls to "th", including 11, 12 and
        /// 13, so day 12 gives "12th". With the default MinValue date the text begins "1st".
        /// </summary>
        public string DateString
        {
            get
            {
                string suffix = "";
                switch (_date.Day)
                {
                    case 1:
                    case 21:
                    case 31:
                        suffix = "st";
                        break;
                    case 2:
                    case 22:
                        suffix = "nd";
                        break;
                    case 3:
                    case 23:
                        suffix = "rd";
                        break;
                    default:
                        suffix = "th";
                        break;
                }
                string s = _date.Day + suffix;
                s = s + " " + CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(_date.Month) + " " + _date.ToString("yyyy") + " | " + _date.ToShortTimeString();


                return s;


            }
        }

        public string IsSchoolMessage
        {
            get
            {
                return _isSchoolMessage;
            }
            set
            {
                _isSchoolMessage = value;
                NotifyPropertyChanged("IsSchoolMessage");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MessageListingModel()
        {
        }

        public MessageListingModel(JObject data)
        {
            ParseData(data);
        }


        /// <summary>
        /// Fills the properties from a message JSON object inside a try block whose catch discards
        /// any exception. Assignments run in order, so a failure leaves earlier properties set and
        /// later ones at their empty or MinValue defaults. If reading the school details or the
        /// date throws, no property is assigned.
        /// </summary>
        private void ParseData(JObject value)
        {

            try
            {
                // Deserialized before the flag is known, so this runs for every message, not only
                // school messages.
                SchoolInfoModel schoolDetails = JsonConvert.DeserializeObject<SchoolInfoModel>(Helpers.Settings.SelectedSchoolDetails);

                DateTime modifieddate = DateTime.MinValue;
                string date = value.SelectToken("Date").Value<string>();
                // Common.ExtractDateFromString turns the raw Date text into a DateTime; the local
                // starts at MinValue.
                modifieddate = Common.ExtractDateFromString(date);


                // The cast needs a boolean token; a missing key or another type throws and ends
                // the parse here.
                bool isSchoolMessage = (bool)value.GetValue("IsSchoolMessage");
                string instituteName = "";
                string recipientID = "";
                string senderID ="";
                // For school messages the sender name comes from the selected school, the
                // recipient is fixed at "0" and the sender ID is the stored user ID, not a value
                // from the JSON.
                if (isSchoolMessage)
                {
                    instituteName = schoolDetails.SchoolName;
                    recipientID = "0";
                    senderID = Helpers.Settings.userID;
                }

                else
                {
                    instituteName = (string)value.GetValue("Sender");
                    // ToString keeps a numeric RecipientID as text; a missing key yields null,
                    // throws, and stops the parse before any property is set.
                    recipientID = value.GetValue("RecipientID").ToString();
                    senderID = (string)value.GetValue("SenderID");

                }
                MessageID = (string)value.GetValue("MessageID");
                SenderID = senderID;
                SenderName = instituteName;
                RecipientID = recipientID;
                Message = (string)value.GetValue("Message");
                Subject = (string)value.GetValue("Subject");
                IsRead = (bool)value.GetValue("IsRead");
                Date = modifieddate;
                // Stores the IsSchoolMessage token cast to string; it is the same token that was
                // read as a bool above.
                IsSchoolMessage = (string)value.GetValue("IsSchoolMessage");

                // Every parsed row shows the same arrow image.
                ImageURL = "Arrow.png";
            }
            catch (Exception)
            {

            }

        }

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Always throws NotSupportedException; no value is ever returned.
        /// </summary>
        internal string GetValue(string v)
        {
            throw new NotSupportedException();
        }
    }
}
