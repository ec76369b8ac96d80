/*
 * Holds one club charge read from a JSON token, with display strings built from its values and two
 * properties a list screen can change to show selection. Parse fills the data properties from the
 * token and builds DisplayText and DisplayKey from the values it has just read. It then resets
 * Image and SelectedColour, so parsing again clears any selection shown. Only Image and
 * SelectedColour raise PropertyChanged; the other properties are plain and do not notify a bound
 * view.
 */
using System.ComponentModel;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models.ClubsAndTrips
{
    public class ClubCharges : INotifyPropertyChanged
    {
        #region Initialise
        public ClubCharges()
        {
        }

        public int ClubChargeID { get; set; }

        public int ClubID { get; set; }

        public string ChargeCode { get; set; }

        public string ChargeName { get; set; }

        public double Cost { get; set; }

        public bool IsDefault { get; set; }

        public bool IsActive { get; set; }

        public bool InUse { get; set; }

        public bool IsForParents { get; set; }

        public string DisplayText { get; set; }

        public string DisplayKey { get; set; }

        public string BulletPoint { get; set; }

        /// <summary>
        /// Backing fields for the two notifying properties; they stay empty strings until Parse or
        /// a caller sets them.
        /// </summary>
        string image = "", selectedColour = "";
        public string Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
                NotifyPropertyChanged("Image");
            }
        }

        public string SelectedColour
        {
            get
            {
                return selectedColour;
            }
            set
            {
                selectedColour = value;
                NotifyPropertyChanged("SelectedColour");
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Parse(JToken data)
        {
            ClubChargeID = Common.CheckNullValueForInt(data, "ClubChargeID");
            ClubID = Common.CheckNullValueForInt(data, "ClubID");
            ChargeCode = Common.CheckNullValueForString(data, "ChargeCode");
            ChargeName = Common.CheckNullValueForString(data, "ChargeName");
            Cost = Common.CheckNullValueForDouble(data, "Cost");
            IsDefault = Common.CheckNullValueForBool(data, "IsDefault");
            IsActive = Common.CheckNullValueForBool(data, "IsActive");
            InUse = Common.CheckNullValueForBool(data, "InUse");
            IsForParents = Common.CheckNullValueForBool(data, "IsForParents");
            // Must run after ChargeCode and Cost are read; "C" formats with the current culture,
            // so code "TRIP" with cost 12.5 gives "TRIP - £12.50" under a UK culture.
            DisplayText = ChargeCode + " - " + Cost.ToString("C");
            DisplayKey = ChargeName + " (" + ChargeCode + ")";
            Image = "Message_Deselected.png";
            SelectedColour = "#ffffff";
        }

        #endregion
    }
}
