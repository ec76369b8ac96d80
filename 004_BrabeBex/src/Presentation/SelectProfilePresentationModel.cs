using System.ComponentModel;
using System.Linq;
using Framework.WebServices.Models.WebServices.MCAS.User;
using Xamarin.Forms;

namespace BrabeBex.Presentation
{
    /// <summary>
    /// One contact in the profile lists. IsSelected and the photo notify the list, because the photo
    /// arrives after the row is shown.
    /// </summary>
    public class SelectProfilePresentationModel : INotifyPropertyChanged
    {
        private bool _isSelected;
        private ImageSource _contactPhotoImageSource;

        public int UserId { get; }
        public string Name { get; }
        public string SchoolId { get; }
        public string SchoolName { get; }

        /// <summary>
        /// The school is the one of the contact's first student, as sign-in completes it.
        /// </summary>
        public SelectProfilePresentationModel(MCASUserDTO contact) : this(contact.UserID, contact.FullName)
        {
            var student = contact.Students.First();
            SchoolId = student.SchoolID;
            SchoolName = student.SchoolName;
        }

        public SelectProfilePresentationModel(int userId, string name)
        {
            UserId = userId;
            Name = name;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(SelectionIconImageSource));
            }
        }

        public string SelectionIconImageSource => IsSelected ? "Message_selected.png" : "Message_Deselected.png";

        public ImageSource ContactPhotoImageSource
        {
            get => _contactPhotoImageSource;
            set
            {
                _contactPhotoImageSource = value;
                OnPropertyChanged(nameof(ContactPhotoImageSource));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
