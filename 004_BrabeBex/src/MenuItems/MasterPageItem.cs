/*
 * Holds the data for one menu entry: a title, icons, a target type, a position and optional
 * right-side text. Icon, RightText and ShouldShowRightText raise PropertyChanged through one
 * shared helper when set, so bound views can refresh; the other members are plain auto-properties
 * or a field and raise nothing.
 */
using System;
using System.ComponentModel;

namespace BrabeBex.MenuItems
{
    public class MasterPageItem : INotifyPropertyChanged
    {
        private string _icon = "";
        private string _rightText = "";
        private bool _shouldShowRightText;

        public string Title { get; set; }


        public string Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                _icon = value;
                // Raised on every set, even when the new value equals the old one.
                NotifyPropertyChanged(nameof(Icon));
            }
        }

        public string SelectedIcon { get; set; }

        public string UnselectedIcon { get; set; }

        public Type TargetType { get; set; }

        public int Index { get; set; }

        public string RightText
        {
            get
            {
                return _rightText;
            }
            set
            {
                _rightText = value;
                NotifyPropertyChanged(nameof(RightText));
            }
        }

        public bool ShouldShowRightText
        {
            get
            {
                return _shouldShowRightText;
            }
            set
            {
                _shouldShowRightText = value;
                NotifyPropertyChanged(nameof(ShouldShowRightText));
            }
        }

        /// <summary>
        /// A public field rather than a property, so changing it raises no PropertyChanged event.
        /// </summary>
        public bool IsEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal string GetValue(string v)
        {
            throw new NotSupportedException();
        }
    }
}
