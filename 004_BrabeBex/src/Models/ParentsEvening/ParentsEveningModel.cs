/*
 * Holds one parents' evening read from a JSON token: ParseData copies each field through the
 * Common null-check helpers, and the text properties are derived from those values. GetDate has to
 * run after StartDate is set, because it builds DateString, which ParseData then joins with
 * EventName to form ParentEveningNameAndDateInfo. DeadlineMessage is computed on every read from
 * BookingDeadline and the current clock, so its wording switches from "will close" to "closed"
 * once the deadline passes. The plain auto-properties raise no PropertyChanged on set, so bound
 * views see new values only when they read again.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models.ParentsEvening
{
		public class ParentsEveningModel : System.ComponentModel.INotifyPropertyChanged
		{
				public int ParentsEveningID { get; set; }
				public int EventID { get; set; }
				public string EventName { get; set; }
				public string EventDescription { get; set; }
				public DateTime StartDate { get; set; }
				public DateTime EndDate { get; set; }
				public string ParentEveningNameAndDateInfo { get; set; }
				public DateTime CreatedDate { get; set; }
				public string LocationFreeText { get; set; }
				public int CollectionDiaryID { get; set; }
				public int DiaryTypeID { get; set; }
				public int RecurrenceParentID { get; set; }
				public int RecurrencePatternID { get; set; }
				public DateTime LastOccurrenceDate { get; set; }
				public string RecurrencePatternSettings { get; set; }
				public int OwnerID { get; set; }
				public string PreferredFullName { get; set; }
				public int EventTypeID { get; set; }
				public string EventTypeName { get; set; }
				public string EventTypeDescription { get; set; }
				public string Colour { get; set; }
				public bool IsSystemGenerated { get; set; }
				public bool IsActive { get; set; }
				public System.DateTime BookingDeadline { get; set; }
				public object LocationID { get; set; }
				public string ScopeSettings { get; set; }
				public int InterviewLength { get; set; }
				public bool IncludeTravelTimeInScheduling { get; set; }
				public int TravelTimeAmount { get; set; }
				public bool IsActive1 { get; set; }
				public bool IsViewOnly { get; set; }
				/// <summary>
				/// Set only by GetDate, in a form such as "22nd November 2024", with the month name
				/// taken from the current culture.
				/// </summary>
				public string DateString { get; set; }
				/// <summary>
				/// Rebuilt on each read, and a deadline equal to or later than DateTime.Now counts
				/// as still open.
				/// </summary>
				public string DeadlineMessage
				{
						get
						{
								try
								{
										// A two-digit day first and a space plus a five-character
										// time last (not the culture's "f", which may start with
										// the weekday). For example, "05 March 2024 14:30" becomes
										// "5th March 2024, 14:30".
										string dateStr = BookingDeadline.ToString("dd MMMM yyyy HH:mm");

										// Days 11, 12 and 13 are not listed, so they fall to the
										// default and get "th", as do 4 to 20 and 24 to 30.
										String dateOfMonth = BookingDeadline.Day.ToString();
										switch (BookingDeadline.Day)
										{
												case 1:
														dateOfMonth += "st";
														break;

												case 2:
														dateOfMonth += "nd";
														break;

												case 3:
														dateOfMonth += "rd";
														break;

												case 21:
														dateOfMonth += "st";
														break;

												case 22:
														dateOfMonth += "nd";
														break;

												case 23:
														dateOfMonth += "rd";
														break;

												case 31:
														dateOfMonth += "st";
														break;

												default:
														dateOfMonth += "th";
														break;
										}
										// Because "dd" always yields two characters, removing the
										// first two replaces the whole zero-padded day, so "09"
										// becomes "9th".
										dateStr = dateStr.Remove(0, 2).Insert(0, dateOfMonth);
										// The last six characters are the space and the HH:mm
										// time; they are swapped for a comma and the culture's
										// short time, which in some cultures differs from HH:mm,
										// for example by adding AM or PM.
										dateStr = dateStr.Remove(dateStr.Length - 6, 6) + ", " + BookingDeadline.ToString("t");
										if (BookingDeadline < DateTime.Now)
										{
												return "Booking closed on " + dateStr;
										}
										else
										{
												return "Booking will close on " + dateStr;
										}
								}
								catch (Exception ex)
								{
										// If any formatting step throws, the message falls back to
										// the culture's full date and time pattern, without the
										// ordinal day.
										string dateStr = BookingDeadline.ToString("f");

										if (BookingDeadline < DateTime.Now)
										{
												return "Booking closed on " + dateStr;
										}
										else
										{
												return "Booking will close on " + dateStr;
										}
								}
						}
				}

				/// <summary>
				/// Leaves every property at its default; values arrive only through ParseData.
				/// </summary>
				public ParentsEveningModel()
				{

				}

				/// <summary>
				/// Runs to completion synchronously, since it contains no await. Any exception
				/// silently stops the remaining assignments: properties set before the failing step
				/// keep their new values, and later ones keep what they had.
				/// </summary>
				public async void ParseData(JToken data)
				{
						try
						{
								ParentsEveningID = Common.CheckNullValueForInt(data, "ParentsEveningID");
								EventID = Common.CheckNullValueForInt(data, "EventID");
								EventName = Common.CheckNullValueForString(data, "EventName");
								EventDescription = Common.CheckNullValueForString(data, "EventDescription");
								StartDate = Common.CheckNullValueForDateTime(data, "StartDate");
								// Must follow the StartDate assignment, since GetDate reads
								// StartDate to build DateString.
								GetDate();
								EndDate = Common.CheckNullValueForDateTime(data, "EndDate");
								LocationFreeText = Common.CheckNullValueForString(data, "LocationFreeText");
								DiaryTypeID = Common.CheckNullValueForInt(data, "DiaryTypeID");
								RecurrenceParentID = Common.CheckNullValueForInt(data, "RecurrenceParentID");
								LastOccurrenceDate = Common.CheckNullValueForDateTime(data, "LastOccurrenceDate");
								RecurrencePatternSettings = Common.CheckNullValueForString(data, "RecurrencePatternSettings");
								OwnerID = Common.CheckNullValueForInt(data, "OwnerID");
								PreferredFullName = Common.CheckNullValueForString(data, "PreferredFullName");
								EventTypeID = Common.CheckNullValueForInt(data, "EventTypeID");
								EventTypeName = Common.CheckNullValueForString(data, "EventTypeName");
								EventTypeDescription = Common.CheckNullValueForString(data, "EventTypeDescription");
								Colour = Common.CheckNullValueForString(data, "Colour");
								// A non-empty value gets a "#" prefix in front of the raw token
								// text, so FF8800 becomes #FF8800; an empty value is left as the
								// helper returned it.
								if (!String.IsNullOrEmpty(Colour))
								{
										Colour = "#" + (string)data.SelectToken("Colour");
								}
								IsSystemGenerated = Common.CheckNullValueForBool(data, "IsSystemGenerated");
								IsActive = Common.CheckNullValueForBool(data, "IsActive");
								BookingDeadline = Common.CheckNullValueForDateTime(data, "BookingDeadline");
								// The helper's int is boxed into the object-typed property, so
								// readers have to unbox it as int.
								LocationID = (object)Common.CheckNullValueForInt(data, "LocationID");

								ScopeSettings = Common.CheckNullValueForString(data, "ScopeSettings");
								InterviewLength = Common.CheckNullValueForInt(data, "InterviewLength");
								IncludeTravelTimeInScheduling = Common.CheckNullValueForBool(data, "IncludeTravelTimeInScheduling");
								TravelTimeAmount = Common.CheckNullValueForInt(data, "TravelTimeAmount");
								IsActive1 = Common.CheckNullValueForBool(data, "IsActive1");
								IsViewOnly = Common.CheckNullValueForBool(data, "IsViewOnly");
								// When the token exists, its direct cast replaces the helper's
								// value; a value that cannot convert to bool throws, and the catch
								// ends parsing before the name and date text is built.
								if (data.SelectToken("IsViewOnly") != null)
								{
										IsViewOnly = (bool)data.SelectToken("IsViewOnly");
								}

								// Set only when both parts are non-empty, giving for example
								// "Autumn Evening | 22nd November 2024"; otherwise it keeps its
								// previous value.
								if (!String.IsNullOrEmpty(EventName) && !String.IsNullOrEmpty(DateString))
								{
										ParentEveningNameAndDateInfo = EventName + " | " + DateString;
								}
						}
						catch (Exception ex)
						{

						}

				}



				/// <summary>
				/// Builds the same ordinal day as DeadlineMessage, then adds the current culture's
				/// month name and the four-digit year, so 3 May 2025 gives "3rd May 2025" under an
				/// English culture.
				/// </summary>
				private void GetDate()
				{
						string dateOfMonth;
						dateOfMonth = StartDate.Day.ToString();
						switch (StartDate.Day)
						{
								case 1:
										dateOfMonth += "st";
										break;

								case 2:
										dateOfMonth += "nd";
										break;

								case 3:
										dateOfMonth += "rd";
										break;

								case 21:
										dateOfMonth += "st";
										break;

								case 22:
										dateOfMonth += "nd";
										break;

								case 23:
										dateOfMonth += "rd";
										break;

								case 31:
										dateOfMonth += "st";
										break;

								default:
										dateOfMonth += "th";
										break;
						}
						DateString = dateOfMonth + " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(StartDate.Month) + " " + StartDate.ToString("yyyy");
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
