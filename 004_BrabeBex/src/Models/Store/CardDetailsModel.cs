/*
 * Represents one saved payment card read from a JSON token, plus the state a card picker needs: a
 * radio-button image and a pair of flags for showing account details. Parse reads the stored
 * fields, turns the card type and the number sent by the server into a readable label, and resets
 * the new-card options. ImageString and that label use the same type mapping: 1 is Visa, 2 is
 * American Express, and any other value is treated as Mastercard. Only the three view-state
 * properties raise PropertyChanged.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models.Store
{
    public class CardDetailsModel : INotifyPropertyChanged
    {
        #region Initialisation

        public CardDetailsModel()
        {
        }

        public int UserCardDetailID { get; set; }

        public string TokenID { get; set; }

        public string CardNumber { get; set; }

        public int CardType { get; set; }

        public string CardHolderName { get; set; }

        public string ExpiryMonth { get; set; }

        public int ExpiryYear { get; set; }

        public bool UseNewCard { get; set; }

        public bool SaveNewCard { get; set; }

        public string NewCardNumber { get; set; }

        /// <summary>
        /// Computed on each read from CardType and raises no notification, so changing CardType
        /// later does not refresh a bound image.
        /// </summary>
        public string ImageString
        {
            get
            {
                if (CardType == 1)
                    return "visa.png";
                else if (CardType == 2)
                    return "americanExpress.png";
                else
                    return "masterCard.jpg";
            }
        }

        string _radioButtonImage = "UnselectedOval.png";
        public string RadioButtonImage
        {
            get { return _radioButtonImage; }
            set
            {
                _radioButtonImage = value;
                NotifyPropertyChanged("RadioButtonImage");
            }
        }

        /// <summary>
        /// This flag and ShouldNotShowCurrentAccountDetails are stored separately and start as
        /// opposites; nothing keeps them in step, so callers set both.
        /// </summary>
        bool _shouldShowCurrentAccountDetails = false;
        public bool ShouldShowCurrentAccountDetails
        {
            get { return _shouldShowCurrentAccountDetails; }
            set
            {
                _shouldShowCurrentAccountDetails = value;
                NotifyPropertyChanged("ShouldShowCurrentAccountDetails");
            }
        }

        bool _shouldNotShowCurrentAccountDetails = true;
        public bool ShouldNotShowCurrentAccountDetails
        {
            get { return _shouldNotShowCurrentAccountDetails; }
            set
            {
                _shouldNotShowCurrentAccountDetails = value;
                NotifyPropertyChanged("ShouldNotShowCurrentAccountDetails");
            }
        }

        public void Parse(JToken response)
        {
            // Any exception from the casts is caught and dropped, so properties assigned before
            // the failing read keep their new values and later ones keep what they had; a key
            // missing from the token yields null, which cannot be cast to int.
            try
            {
                UserCardDetailID = (int)response.SelectToken(("UserCardDetailID"));
                TokenID = (string)response.SelectToken("TokenID");
                CardType = (int)response.SelectToken("CardType");
                if (CardType == 1)
                {
                    // The server value is appended unchanged, so "1234" with type 1 gives "VISA
                    // ending in 1234".
                    CardNumber = "VISA ending in " + (string)response.SelectToken("CardNumber");
                }
                else if (CardType == 2)
                {
                    CardNumber = "American Express ending in " + (string)response.SelectToken("CardNumber");
                }
                else
                {
                    CardNumber = "Master Card  ending in " + (string)response.SelectToken("CardNumber");
                }
                CardHolderName = (string)response.SelectToken("CardHolderName");
                ExpiryMonth = (string)response.SelectToken("ExpiryMonth");
                ExpiryYear = (int)response.SelectToken("ExpiryYear");
                UseNewCard = false;
                SaveNewCard = false;
                NewCardNumber = "";
            }
            catch (Exception)
            {

            }
        }

        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
