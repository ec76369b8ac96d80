/*
 * Holds one received message, parsed from a JSON object or filled through its setters, with every
 * setter raising PropertyChanged. ParseData always takes the sender name, sender ID and recipient
 * from the JSON. It adds one to the shared Global.numberOfUnreadMessages counter for each message
 * it parses as unread. DateString and IsUnRead are recomputed from the stored date and read flag
 * on each read. MessageID is marked as the SQLite primary key.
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
    public class RecievedMessagesModel : INotifyPropertyChanged
    {
        private string _messageID = "";
        private string _senderID = "";
        private string _senderName = "";
        private string _recipientID = "";
        private string _message = "";
        private string _subject = "";
        private string _imageURL = "";
        private string _isSchoolMessage = "";
        /// <summary>
        /// Backing store for IsRead; it is false until set, so a default-constructed message reads
        /// as unread.
        /// </summary>
        private bool _isRead { get; set; }
        private DateTime _date = DateTime.MinValue;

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
        /// Builds text starting like "23rd", then the current culture's month name, the four-digit
        /// year, " | " and the short time. Only days 1, 21, 31, 2, 22, 3 and 23 get a special
        /// suffix; every other day, 11 to 13 included, gets "th".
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
        /// <summary>
        /// Computed from IsRead on each read; no change notification is raised under this name.
        /// </summary>
        public bool IsUnRead
        {
            get
            {
                return !IsRead;
            }
        }

        /// <summary>
        /// Parses the JSON straight away, which also bumps the global unread counter when the
        /// message is unread.
        /// </summary>
        public RecievedMessagesModel(JObject data)
        {
            ParseData(data);
        }

        public RecievedMessagesModel()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Any exception inside the try block is swallowed, so a malformed object yields a partly
        /// filled message. Properties assigned before the failing read keep their values, and later
        /// ones keep their defaults.
        /// </summary>
        private void ParseData(JObject value)
        {

            try
            {
                DateTime modifieddate = DateTime.MinValue;
                string date = value.SelectToken("Date").Value<string>();
                modifieddate = Common.ExtractDateFromString(date);


                // The cast must succeed: a missing or non-boolean token throws before any property
                // is assigned.
                bool isSchoolMessage = (bool)value.GetValue("IsSchoolMessage");

                string instituteName = "";
                string recipientID = "";
                instituteName = (string)value.GetValue("Sender");
                // ToString keeps a numeric RecipientID as text; a missing key yields null, throws,
                // and stops the parse before any property is set.
                recipientID = value.GetValue("RecipientID").ToString();

                MessageID = (string)value.GetValue("MessageID");
                SenderID = (string)value.GetValue("SenderID");
                SenderName = instituteName;
                RecipientID = recipientID;
                Message = (string)value.GetValue("Message");
                Subject = (string)value.GetValue("Subject");
                IsRead = (bool)value.GetValue("IsRead");

                // Each parse of an unread message adds one, so parsing the same message twice
                // counts it twice. The increment comes before the remaining assignments, so it
                // stands even if a later read fails.
                if (!IsRead)
                {
                    Global.numberOfUnreadMessages++;
                }
                Date = modifieddate;
                IsSchoolMessage = (string)value.GetValue("IsSchoolMessage");
                // Every parsed message uses the same arrow image.
                ImageURL = "Arrow.png";
            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; otherwise does nothing.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
