/*
 * Builds one published student report record from a JSON token. The constructor passes the token
 * to ParseData, which copies named fields into properties and turns the published date text into a
 * DateTime through Common.ExtractDateFromString. Setting PublishedDate raises PropertyChanged.
 * DateString formats the stored date as an ordinal day, month name and year.
 */
using System;
using System.ComponentModel;using System.Globalization;using  System.Linq; using System.Text;using  Newtonsoft.Json.Linq;namespace BrabeBex.Models{public class StudentReportModel : INotifyPropertyChanged
{
    #region Properties
    /// <summary>
    /// Stays DateTime.MinValue if parsing fails before the date is assigned.
    /// </summary>
    public string PublishedDocumentName { get; set; }    public DateTime _publishedDate = DateTime.MinValue;
    public DateTime PublishedDate
    {
        get
        {
            return _publishedDate;
        }
        set
        {
            _publishedDate = value;
            NotifyPropertyChanged("PublishedDate");
        }
    }    public string DateString
    {
        get
        {
            string currentDate = _publishedDate.Day.ToString();
            // Days 1, 21 and 31 take "st", 2 and 22 take "nd", and 3 and 23 take "rd". Every other
            // day, including 11, 12 and 13, falls to "th", so day 22 gives "22nd" and day 12 gives
            // "12th".
            switch (_publishedDate.Day)
            {
                case 1:
                    currentDate += "st";
                    break;
                case 2:
                    currentDate += "nd";
                    break;
                case 3:
                    currentDate += "rd";
                    break;
                case 21:
                    currentDate += "st";
                    break;
                case 22:
                    currentDate += "nd";
                    break;
                case 23:
                    currentDate += "rd";
                    break;
                case 31:
                    currentDate += "st";
                    break;
                default:
                    currentDate += "th";
                    break;
            }
            // The month name follows the current culture, while the suffixes above are always
            // English.
            return currentDate + " " + CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(_publishedDate.Month) + " " + _publishedDate.ToString("yyyy");
        }
    }    public string DMSPath { get; set; }    public string FormatType { get; set; }    public string YearName { get; set; }    public string TermName { get; set; }    public bool IsEncrypted { get; set; }    public string DocumentName { get; set; }    public bool ShouldShowBlankLabel { get; set; }
    public string ExceptionMsg = string.Empty;
    #endregion
    #region Custom Events
    public event PropertyChangedEventHandler PropertyChanged;    void NotifyPropertyChanged(String propertyName)
    {
        // Copying the delegate to a local keeps a handler removed between the check and the call
        // from causing a null invocation.
        PropertyChangedEventHandler handler = PropertyChanged;
        if (null != handler)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    #endregion
    #region Constructor
    public StudentReportModel(JToken data)
    {
        ParseData(data);
    }
    #endregion
    #region Data Deserializing Method
    private void ParseData(JToken data)
    {
        try
        {
            var dateValue = DateTime.MinValue;
            var date = data.SelectToken("PublishedDate").Value<string>();
            dateValue = Common.ExtractDateFromString(date);
            PublishedDocumentName = (string)data.SelectToken("PublishedDocumentName");
            // The setter raises PropertyChanged, but no handler can be attached yet while the
            // constructor runs.
            PublishedDate = dateValue;
            DMSPath = (string)data.SelectToken("DMSPath");
            FormatType = (string)data.SelectToken("FormatType");
            YearName = (string)data.SelectToken("YearName");
            TermName = (string)data.SelectToken("TermName");
            // Any exception here is caught and ignored, leaving this and all later properties at
            // their defaults. A missing token yields null for the string casts but throws for this
            // bool cast.
            IsEncrypted = (bool)data.SelectToken("IsEncrypted");
            DocumentName = (string)data.SelectToken("DocumentName");
            ShouldShowBlankLabel = false;        }
        catch (Exception ex)
        {

        }
    }    internal string GetValue(string v)
    {
        // Always throws NotSupportedException.
        throw new NotSupportedException();    }
    #endregion
}
}
