/*
 * Represents one child a user can pick, built from a student JSON object, copied from a
 * SelectChildWithImageModel, or left empty. Parsing composes the display name, stores the photo
 * string and ID, and starts the selection image as the deselected icon. It also reads the
 * admission, details, consent and dinner-money flags. Only SelectioImage raises PropertyChanged,
 * so it is the one property whose changes are announced; the rest are plain auto-properties.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using BrabeBex.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace BrabeBex.Models
{
    public class SelectChildModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Public backing store for SelectioImage; writing it directly skips the change
        /// notification.
        /// </summary>
        public string _selectioImage { get; set; }

        public string studentName { get; set; }
        public string studentImageString { get; set; }
        public string studentID { get; set; }
        public bool IsStudentInMCASAdmissionGroups { get; set; }
        public bool IsShowAdmissionForm { get; set; }
        public List<int> AdmissionFormSubmitStatuses { get; set; }
        public bool ShowStudentDetails { get; set; }
        public bool HasParentConsents { get; set; }
        public bool ShowDinnerMoney { get; set; }
        public string SelectioImage
        {
            get
            {
                return _selectioImage;
            }
            set
            {
                _selectioImage = value;
                NotifyPropertyChanged("SelectioImage");
            }
        }

        /// <summary>
        /// Keeps the JSON object the instance was parsed from; it stays null for the other two
        /// constructors.
        /// </summary>
        private JObject data;

        public event PropertyChangedEventHandler PropertyChanged;

        public SelectChildModel() { }

        public SelectChildModel(JObject data)
        {
            this.data = data;
            ParseData(data);
        }
        /// <summary>
        /// Copies every field from the image model. AdmissionFormSubmitStatuses is the same list
        /// reference, so changes to that list show in both objects.
        /// </summary>
        public SelectChildModel(SelectChildWithImageModel input)
        {
            SelectioImage = input.SelectioImage;
            studentName = input.studentName;
            studentID = input.studentID;
            studentImageString = input.studentImageString;
            IsStudentInMCASAdmissionGroups = input.IsStudentInMCASAdmissionGroups;
            IsShowAdmissionForm = input.IsShowAdmissionForm;
            AdmissionFormSubmitStatuses = input.AdmissionFormSubmitStatuses;
            ShowStudentDetails = input.ShowStudentDetails;
            HasParentConsents = input.HasParentConsents;
            ShowDinnerMoney = input.ShowDinnerMoney;

        }

        /// <summary>
        /// Has no try/catch, so a missing boolean field or a missing AdmissionFormSubmitStatuses
        /// makes a cast or ToObject throw out of the constructor.
        /// </summary>
        private void ParseData(JObject data)
        {
            string firstName;
            string middleName;
            string lastName;

            string name;
            string space;

            string fullname;

            
            firstName = (string)data.SelectToken("FirstName");
            middleName = (string)data.SelectToken("MiddleName");
            lastName = (string)data.SelectToken("LastName");


            // The separator keeps single spaces between name parts: first "A", middle "B" and last
            // "C" give "A B C", and with no middle name the result is "A C".
            if (String.IsNullOrEmpty(middleName))
            {
                space = " ";
            }
            else
            {
                space = " " + middleName + " ";
            }

            studentID = (string)data.SelectToken("ID");
            studentName = firstName + space + lastName;
            studentImageString = (string)data.SelectToken("StudentPhoto");
            // Every parsed child starts with the deselected image.
            SelectioImage = "Message_Deselected.png";

            IsStudentInMCASAdmissionGroups = (bool)data.SelectToken("IsStudentInMCASAdmissionGroups");
            IsShowAdmissionForm = (bool)data.SelectToken("IsShowAdmissionForm");
            AdmissionFormSubmitStatuses = data.SelectToken("AdmissionFormSubmitStatuses").ToObject<List<int>>();
            ShowStudentDetails = (bool)data.SelectToken("ShowStudentDetails");
            HasParentConsents = (bool)data.SelectToken("HasParentConsents");
            ShowDinnerMoney = (bool)data.SelectToken("ShowDinnerMoney");
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        internal string GetValue(string v)
        {
            throw new NotSupportedException();
        }
    }
}
