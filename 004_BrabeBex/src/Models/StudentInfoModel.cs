/*
 * Holds one line of a student's attendance view: an image path, subject name, attendance category,
 * time, and text and line colours kept as strings. Nothing is parsed here; callers fill the values
 * through the setters. Each setter raises PropertyChanged with its property name, so subscribers
 * refresh after any assignment. All fields start as empty strings until a caller sets them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using System.ComponentModel;

namespace BrabeBex.Models
{
    public class StudentInfoModel : INotifyPropertyChanged
    {
        public StudentInfoModel()
        {
        }

        private string _imageURL = "";
        private string _subjectName = "";
        private string _attendenceCategory = "";
        private string _time = "";
        private string _attendenceCategoryTextColor = "";
        private string _lineColor = "";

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

        public string SubjectName
        {
            get
            {
                return _subjectName;
            }
            set
            {
                _subjectName = value;
                NotifyPropertyChanged("SubjectName");
            }
        }

        public string AttendenceCategory
        {
            get
            {
                return _attendenceCategory;
            }
            set
            {
                _attendenceCategory = value;
                NotifyPropertyChanged("AttendenceCategory");
            }
        }

        public string AttendenceCategoryTextColor
        {
            get
            {
                return _attendenceCategoryTextColor;
            }
            set
            {
                _attendenceCategoryTextColor = value;
                NotifyPropertyChanged("AttendenceCategoryTextColor");
            }
        }

        public string LineColor
        {
            get
            {
                return _lineColor;
            }
            set
            {
                _lineColor = value;
                NotifyPropertyChanged("LineColor");
            }
        }
        public string Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
                NotifyPropertyChanged("Time");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Skips raising when no handler is subscribed; the name string must match the property
        /// exactly.
        /// </summary>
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
