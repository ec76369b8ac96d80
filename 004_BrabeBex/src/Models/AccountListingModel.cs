/*
 * Holds one account row (a school ID and name, a user name and a label for a delete button) as
 * plain strings that start empty. Each setter stores its value and then raises PropertyChanged
 * with the property's name, even when the new value equals the old one, so anything subscribed to
 * the event refreshes after every assignment.
 */
using BrabeBex.Helpers;
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models
{
    public class AccountListingModel
    {
        private string _schoolID = "";
        private string _schoolName = "";
        private string _userName = "";
        private string _deleteButtonValue = "";
        public AccountListingModel()
        {

        }

        public string DeleteButtonValue
        {
            get
            {
                return _deleteButtonValue;
            }
            set
            {
                _deleteButtonValue = value;
                NotifyPropertyChanged("DeleteButtonValue");
            }
        }

        public string SchoolID
        {
            get
            {
                return _schoolID;
            }
            set
            {
                _schoolID = value;
                NotifyPropertyChanged("SchoolID");
            }
        }

        public string SchoolName
        {
            get
            {
                return _schoolName;
            }
            set
            {
                _schoolName = value;
                NotifyPropertyChanged("SchoolName");
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
                NotifyPropertyChanged("UserName");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; with no subscribers the event is null and the
        /// call does nothing. Names are passed as literal strings, so renaming a property means
        /// changing its string too.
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
