/*
 * Represents one bookable time slot read from a JSON token, parsed as soon as it is constructed.
 * ParseData fills the raw fields, builds two text forms of AppointmentDate, and sets the display
 * colour and enabled flag from IsAvailable. The list index passed in is kept as
 * CommandParameterForTime. Only Image raises PropertyChanged, so changing its picture updates a
 * bound view while the other properties do not.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models.ParentsEvening
{
		public class ParentsEveningTimeSlotsModel : System.ComponentModel.INotifyPropertyChanged
		{
				public DateTime AppointmentDate { get; set; }
				public string AppointmentDateString
				{
						get
						{
								// Always 24-hour with zero-padded parts, so 9:05 in the morning
								// gives 09:05 and 9:05 in the evening gives 21:05, whatever the
								// culture's time pattern.
								return AppointmentDate.ToString("HH") + ":" + AppointmentDate.ToString("mm");
						}
				}

				public string AppointmentDateNewString { get; set; }
				public int EmployeeID { get; set; }
				public string Description { get; set; }
				public bool IsAvailable { get; set; }
				public bool IsBooked { get; set; }
				public string CommandParameterForTime { get; set; }
				public bool ShouldTimeEnabled { get; set; }
				public string DateColor { get; set; }

				public ParentsEveningTimeSlotsModel(JToken data, int index)
				{
						ParseData(data, index);
				}

                public string Image
                {
                    get => _image;
                    set { _image = value; NotifyPropertyChanged("Image"); }
                }
                /// <summary>
                /// Writing this field directly skips the change notification that the Image setter
                /// raises.
                /// </summary>
                public string _image = "";
				public async void ParseData(JToken data, int index)
				{
						try
						{
								AppointmentDate = Common.CheckNullValueForDateTime(data, "AppointmentDate");
								// Built by hand as year-month-day, "T", then hour:minute:second
								// with two-digit parts, so 5 March 2024 09:05:00 gives
								// 2024-03-05T09:05:00; the year is not padded and no time zone is
								// added.
								AppointmentDateNewString = AppointmentDate.Year + "-" + AppointmentDate.Month.ToString("00") + "-" + AppointmentDate.Day.ToString("00") + "T" + AppointmentDate.Hour.ToString("00") + ":" + AppointmentDate.Minute.ToString("00") + ":" + AppointmentDate.Second.ToString("00");
								EmployeeID = Common.CheckNullValueForInt(data, "EmployeeID");
								Description = Common.CheckNullValueForString(data, "Description");
								IsAvailable = Common.CheckNullValueForBool(data, "IsAvailable");
								IsBooked = Common.CheckNullValueForBool(data, "IsBooked");
								// Keeps the caller's index as text for use as a command parameter.
								CommandParameterForTime = index.ToString();
								Image = "Message_Deselected.png";
								// Availability alone sets the look: unavailable slots are grey and
								// disabled, available ones black and enabled; IsBooked plays no
								// part here.
								if (!IsAvailable)
								{
										DateColor = "#D3D3D3";
										ShouldTimeEnabled = false;
								}
								else
								{
										DateColor = "#000000";
										ShouldTimeEnabled = true;
								}
						}
						catch (Exception ex)
						{

						}
				}

				private void NotifyPropertyChanged(String propertyName)
				{
						if (PropertyChanged != null)
								PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
				}

				public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

				internal string GetValue(string v)
				{
						throw new NotSupportedException();
				}
		}
}
