using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace BrabeBex.ViewModels
{
    /// <summary>
    /// Change notification, the busy flag and the page navigation shared by the view models.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        bool _isBusy;

        public INavigation Navigation { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; OnPropertyChanged(nameof(IsBusy)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
