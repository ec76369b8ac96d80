/*
 * Holds a day label and an image name for binding; only Image raises PropertyChanged when set, so
 * changes to Day are not pushed to listeners.
 */
using System;
using System.ComponentModel;

namespace BrabeBex.Models.ClubsAndTrips
{
		public class ClubDays : INotifyPropertyChanged
		{
				public string Day { get; set; }

				public string Image
				{
						get => _image;
						set { _image = value; NotifyPropertyChanged("Image"); }
				}

				private void NotifyPropertyChanged(String propertyName)
				{
						PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
				}
				public event PropertyChangedEventHandler PropertyChanged;
				public string _image = "";
		}
}
