/*
 * Holds one teacher entry for a list: an ID marked as the SQLite primary key, a name, an
 * ImageSource for the picture, and two plain strings, FirstLetter and NameOnly. The ID, name and
 * image raise PropertyChanged when set.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using System.ComponentModel;

namespace BrabeBex.Models
{
    public class TeacherListingModel : INotifyPropertyChanged
    {
        private string _teacherID = "";
        private string _teacherName = "";

        public TeacherListingModel()
        {

        }

        [SQLite.PrimaryKeyAttribute]
        public string TeacherID
        {
            get
            {
                return _teacherID;
            }
            set
            {
                _teacherID = value;
                NotifyPropertyChanged("TeacherID");
            }
        }

        public string TeacherName
        {
            get
            {
                return _teacherName;
            }
            set
            {
                _teacherName = value;
                NotifyPropertyChanged("TeacherName");
            }
        }

        /// <summary>
        /// Private auto-property used as the backing store for UserImage; it is null until an image
        /// is assigned.
        /// </summary>
        private ImageSource _userImage { get; set; }
        public ImageSource UserImage
        {
            get
            {
                return _userImage;
            }
            set
            {
                _userImage = value;
                NotifyPropertyChanged("UserImage");
            }
        }

        /// <summary>
        /// These two are plain auto-properties with no notification, so a later change is not
        /// announced to anything bound to them.
        /// </summary>
        public string FirstLetter { get; set; }
        public string NameOnly { get; set; }


        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
