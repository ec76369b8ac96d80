/*
 * Models for the editable contact rows of the data-collection form (telephones, emails, addresses
 * and languages) plus the small type lists their pickers offer. NotifyingModel supplies Set, which
 * the selected-type and language-name properties call so a picker updates its row without
 * rebinding the list. Each row type has a Parse that copies a server object through the Common
 * helpers. Address adds ParseToken for postcode look-up results, which Parse reuses before reading
 * the saved-address fields.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models
{
    /// <summary>
    /// Raises PropertyChanged for the values the data-collection lists show, because those lists are
    /// edited in place and not rebound.
    /// </summary>
    public abstract class NotifyingModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigns first, then notifies, so handlers read the new value. It raises the event on
        /// every call, even when the value is unchanged. The name defaults to the calling
        /// property's name, e.g. "Image" or "SelectedTelephoneType".
        /// </summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            // With no subscriber, the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class Telephones : NotifyingModel
    {
        string _selectedTelephoneType;
        public int TelephoneID { get; set; }
        public string Number { get; set; }
        /// <summary>The TelephoneTypeID of the chosen type; this is what is saved.</summary>
        public int TelephoneTypeCategory { get; set; }
        /// <summary>
        /// Parse leaves this 0; only TelephoneTypeCategory is read from the row.
        /// </summary>
        public int TelephoneTypeID { get; set; }
        public string TelephoneTypeDescription { get; set; }
        public int PersonID { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// The options for this row's picker; Parse does not fill it, so it stays null until set.
        /// </summary>
        public List<TelephoneTypes> TelephoneTypes { get; set; }
        public string SelectedTelephoneType { get => _selectedTelephoneType; set => Set(ref _selectedTelephoneType, value); }
        public bool TelephoneEditable { get; set; }

        public void Parse(JToken data)
        {
            TelephoneID = Common.CheckNullValueForInt(data, "TelephoneID");
            Number = Common.CheckNullValueForString(data, "Number");
            TelephoneTypeCategory = Common.CheckNullValueForInt(data, "TelephoneTypeCategory");
            TelephoneTypeDescription = Common.CheckNullValueForString(data, "TelephoneTypeDescription");
            // Starts the picker on the saved type's description and raises PropertyChanged for it.
            SelectedTelephoneType = TelephoneTypeDescription;
            PersonID = Common.CheckNullValueForInt(data, "PersonID");
            SortOrder = Common.CheckNullValueForInt(data, "SortOrder");
        }
    }

    public class Emails : NotifyingModel
    {
        string _selectedEmailType;
        public int EmailID { get; set; }
        public int ID { get; set; }
        public string Address { get; set; }
        /// <summary>The EmailTypeID of the chosen type; this is what is saved.</summary>
        public int EmailType { get; set; }
        /// <summary>
        /// Parse leaves this 0 and reads EmailType instead.
        /// </summary>
        public int EmailTypeID { get; set; }
        public string EmailTypeDescription { get; set; }
        public int PersonID { get; set; }
        public int SortOrder { get; set; }
        public List<EmailTypes> EmailTypes { get; set; }
        public string SelectedEmailType { get => _selectedEmailType; set => Set(ref _selectedEmailType, value); }
        public bool EmailEditable { get; set; }

        public void Parse(JToken data)
        {
            // Both ids receive the same EmailID value, so either can identify the row afterwards.
            EmailID = ID = Common.CheckNullValueForInt(data, "EmailID");
            Address = Common.CheckNullValueForString(data, "Address");
            EmailType = Common.CheckNullValueForInt(data, "EmailType");
            EmailTypeDescription = Common.CheckNullValueForString(data, "EmailTypeDescription");
            SelectedEmailType = EmailTypeDescription;
            PersonID = Common.CheckNullValueForInt(data, "PersonID");
            SortOrder = Common.CheckNullValueForInt(data, "SortOrder");
        }
    }

    public class Address : NotifyingModel
    {
        string _selectedAddressType;
        public string ID { get; set; }
        /// <summary>
        /// Both ids are strings here, unlike the int ids of telephones and emails, so a UPRN can
        /// stand in for them.
        /// </summary>
        public string AddressID { get; set; }
        public int AddressTypeID { get; set; }
        public string AddressTypeDescription { get; set; }
        public List<AddressTypes> AddressTypes { get; set; }
        public string SelectedAddressType { get => _selectedAddressType; set => Set(ref _selectedAddressType, value); }
        public bool AddressEditable { get; set; }
        public string FormattedAddress { get; set; }
        public int NationalityID { get; set; }
        public string FlatNameNumber { get; set; }
        public string BuildingNameNumber { get; set; }
        public string Street { get; set; }
        public string Locality { get; set; }
        public string Town { get; set; }
        public string PostCode { get; set; }
        public string UPRN { get; set; }
        public int SortOrder { get; set; }

        /// <summary>
        /// Reads one of the person's saved addresses.
        /// </summary>
        public void Parse(JToken data)
        {
            // ParseToken runs first to fill the address lines and FormattedAddress. The next line
            // then sets both ids from AddressID alone, so for a saved address the UPRN fallback of
            // ParseToken does not carry over.
            ParseToken(data);
            ID = AddressID = Common.CheckNullValueForString(data, "AddressID");
            AddressTypeID = Common.CheckNullValueForInt(data, "AddressTypeID");
            AddressTypeDescription = Common.CheckNullValueForString(data, "AddressTypeDescription");
            SelectedAddressType = AddressTypeDescription;
            NationalityID = Common.CheckNullValueForInt(data, "NationalityID");
            SortOrder = Common.CheckNullValueForInt(data, "SortOrder");
        }

        /// <summary>
        /// Reads one postcode look-up result. Without an AddressID the UPRN identifies it, so a saved
        /// surgery address can be found again in a later look-up.
        /// </summary>
        public void ParseToken(JToken data)
        {
            FlatNameNumber = Common.CheckNullValueForString(data, "FlatNameNumber");
            BuildingNameNumber = Common.CheckNullValueForString(data, "BuildingNameNumber");
            Street = Common.CheckNullValueForString(data, "Street");
            Locality = Common.CheckNullValueForString(data, "Locality");
            Town = Common.CheckNullValueForString(data, "Town");
            PostCode = Common.CheckNullValueForString(data, "PostCode");
            UPRN = Common.CheckNullValueForString(data, "UPRN");
            var id = Common.CheckNullValueForString(data, "AddressID");
            // IsNullOrEmpty catches a missing AddressID whether the helper gives null or "".
            // Example: no AddressID and UPRN "U1" give ID and AddressID "U1".
            ID = AddressID = string.IsNullOrEmpty(id) ? UPRN : id;
            FormattedAddress = Common.CheckNullValueForString(data, "FormattedAddress");
            // A server-formatted address wins; otherwise it is built from the parts.
            if (string.IsNullOrEmpty(FormattedAddress))
            {
                // Empty parts are dropped so no doubled commas appear. Example: flat "", building
                // "B", street "S", locality "", town "T" and postcode "P" give "B, S, T, P". If
                // every part is empty, the result is "".
                FormattedAddress = string.Join(", ", new[] { FlatNameNumber, BuildingNameNumber, Street, Locality, Town, PostCode }.Where(x => !string.IsNullOrEmpty(x)));
            }
        }
    }

    /// <summary>
    /// Both a row of the language lookup (LanguageID, LanguageDescription) and one of the pupil's
    /// languages (ID, LanguageName, LanguageType...).
    /// </summary>
    public class Languages : NotifyingModel
    {
        string _languageName;
        string _languageType;
        public int ID { get; set; }
        public int LanguageID { get; set; }
        /// <summary>
        /// Notifies because the language picker changes it in place; the plain-text
        /// LanguageDescription does not notify.
        /// </summary>
        public string LanguageName { get => _languageName; set => Set(ref _languageName, value); }
        public string LanguageDescription { get; set; }
        public int LanguageTypeID { get; set; }
        public string LanguageType { get => _languageType; set => Set(ref _languageType, value); }
        public string LanguageTypeDescription { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// The options for this row's language picker, itself a list of Languages used as lookup
        /// rows.
        /// </summary>
        public List<Languages> LanguageList { get; set; }
        public List<LanguageTypes> LanguageTypes { get; set; }
        public bool LanguageEditable { get; set; }

        public void Parse(JToken data)
        {
            ID = Common.CheckNullValueForInt(data, "ID");
            LanguageID = Common.CheckNullValueForInt(data, "LanguageID");
            // The pupil's language arrives under "Language", not "LanguageName". Parse leaves
            // LanguageDescription and LanguageTypeDescription untouched.
            LanguageName = Common.CheckNullValueForString(data, "Language");
            LanguageTypeID = Common.CheckNullValueForInt(data, "LanguageTypeID");
            LanguageType = Common.CheckNullValueForString(data, "LanguageType");
            SortOrder = Common.CheckNullValueForInt(data, "SortOrder");
        }
    }

    /// <summary>
    /// Option rows for the type pickers, each an id and the description the picker shows; the
    /// chosen id is what the row stores in its type field.
    /// </summary>
    public class TelephoneTypes
    {
        public int TelephoneTypeID { get; set; }
        public string TelephoneTypeDescription { get; set; }
    }

    public class EmailTypes
    {
        public int EmailTypeID { get; set; }
        public string EmailTypeDescription { get; set; }
    }

    public class AddressTypes
    {
        public int AddressTypeID { get; set; }
        public string AddressTypeDescription { get; set; }
    }

    public class LanguageTypes
    {
        public int LanguageTypeID { get; set; }
        public string LanguageTypeDescription { get; set; }
    }
}
