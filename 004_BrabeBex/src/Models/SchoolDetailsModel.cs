/*
 * Holds a school's contact details (ID, name, address, phone, email, Skype ID and a user name) as
 * strings that start empty. SchoolID is marked as the SQLite primary key, so each stored school
 * needs its own ID. Each setter stores the value and then raises PropertyChanged with the
 * property's name as a literal string, whether or not the value changed.
 */
using System;
using Xamarin.Forms;
using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrabeBex.Helpers;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrabeBex.Models
{
    public class SchoolDetailsModel
    {
        private string _schoolID = "";
        private string _schoolName = "";
        private string _address = "";
        private string _phoneNumber = "";
        private string _emailID = "";
        private string _skypeID = "";
        private string _userName = "";

        public SchoolDetailsModel()
        {

        }

        /// <summary>
        /// The key attribute applies to SchoolID only; the other properties carry no attribute.
        /// </summary>
        [PrimaryKeyAttribute]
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
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
                NotifyPropertyChanged("Address");
            }
        }

        public string PhoneNumber
        {
            get
            {
                return _phoneNumber;
            }
            set
            {
                _phoneNumber = value;
                NotifyPropertyChanged("PhoneNumber");
            }
        }

        public string EmailID
        {
            get
            {
                return _emailID;
            }
            set
            {
                _emailID = value;
                NotifyPropertyChanged("EmailID");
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

        public string SkypeID
        {
            get
            {
                return _skypeID;
            }
            set
            {
                _skypeID = value;
                NotifyPropertyChanged("SkypeID");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached. Otherwise it passes this object and the given
        /// name, which must match the property name exactly for listeners to recognise it.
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
