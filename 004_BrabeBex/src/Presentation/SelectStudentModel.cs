/*
 * Wraps one child for a selectable list. It holds the child, an image and a school ID, plus a
 * selection flag seeded from the child's IsSelectedStudent. Setting IsSelected raises change
 * notices for both the flag and the icon file name derived from it, so a bound row redraws its
 * tick image.
 */
using System.ComponentModel;
using Framework.Business.Parent.Entities.Environment;
using Xamarin.Forms;

namespace BrabeBex.Presentation
{
    /// <summary>
    /// One child row in the switch-child popup. The child shown now starts selected.
    /// </summary>
    public class SelectStudentModel : INotifyPropertyChanged
    {
        private bool _isSelected;

        public GroupedStudent GroupedStudent { get; }
        public ImageSource StudentImageSource { get; }
        public string SchoolId { get; }

        public SelectStudentModel(GroupedStudent groupedStudent, ImageSource studentImage, string schoolId)
        {
            GroupedStudent = groupedStudent;
            StudentImageSource = studentImage;
            SchoolId = schoolId;
            _isSelected = groupedStudent.IsSelectedStudent;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // There is no equality check, so both notices fire even when the value does not
                // change.
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectionIconImageSource)));
            }
        }

        public string SelectionIconImageSource => IsSelected ? "Message_selected.png" : "Message_Deselected.png";

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
