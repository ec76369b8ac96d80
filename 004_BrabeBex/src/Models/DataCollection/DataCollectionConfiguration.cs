/*
 * Holds the school's data-collection switches and fills them from a key-value table sent by the
 * server. Parse walks the rows and uses reflection to find the public property whose name matches
 * KeyName. It then converts KeyValue to that property's type, int or bool. Properties keep their
 * values between calls, so a row absent from a second Parse leaves the earlier value in place
 * rather than resetting it.
 */
using System;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models.DataCollection
{
    /// <summary>
    /// The school's data-collection settings: which fields are visible, required or editable.
    /// Each setting is a row {KeyName, KeyValue} of the configurations "Table" whose KeyName is the
    /// property name; a missing row leaves the setting false (or 0).
    /// </summary>
    public class DataCollectionConfiguration
    {
        /// <summary>
        /// Every bool below starts false and the one int starts 0 until Parse sets them. Names must
        /// match KeyName exactly, because the lookup is case-sensitive; renaming a property
        /// silently stops it from being filled.
        /// </summary>
        public bool MCASContactDetailsContactsCanAddadditionalContactDetail { get; set; }
        public bool MCASContactDetailsEmailRequired { get; set; }
        public bool MCASContactDetailsEmailVisible { get; set; }
        public bool MCASContactDetailsHomeEditable { get; set; }
        public bool MCASContactDetailsHomeRequired { get; set; }
        public bool MCASContactDetailsHomeVisible { get; set; }
        public bool MCASContactDetailsHonoursRequired { get; set; }
        /// <summary>
        /// The only int setting, parsed with int.TryParse; every other property takes the bool
        /// branch of Parse.
        /// </summary>
        public int MCASContactDetailsMinimumNumberOfAdditionalContacts { get; set; }
        public bool MCASContactDetailsPreferredConsentRequired { get; set; }
        public bool MCASContactDetailsPriorityRequired { get; set; }
        public bool MCASContactDetailsRelationshipRequired { get; set; }
        public bool MCASContactDetailsSalutationRequired { get; set; }
        public bool MCASContactDetailsTelephoneRequired { get; set; }
        public bool MCASContactDetailsTelephoneVisible { get; set; }
        public bool MCASContactDetailsTitleRequired { get; set; }
        public bool MCASMedicalDetailsBloodGroupRequired { get; set; }
        public bool MCASMedicalDetailsDisabilitiesEditable { get; set; }
        public bool MCASMedicalDetailsDisabilitiesRequired { get; set; }
        public bool MCASMedicalDetailsEmerConsentRequired { get; set; }
        public bool MCASMedicalDetailsLinkedSurgForcesRequired { get; set; }
        public bool MCASMedicalDetailsMedicalConditionsEditable { get; set; }
        public bool MCASMedicalDetailsMedicalConditionsRequired { get; set; }
        public bool MCASMedicalDetailsNHSNumberRequired { get; set; }
        public bool MCASMedicalDetailsParamedSupportEditable { get; set; }
        public bool MCASMedicalDetailsParamedSupportRequired { get; set; }
        public bool MCASStudentDetailsHomeEditable { get; set; }
        public bool MCASStudentDetailsHomeRequired { get; set; }
        public bool MCASStudentDetailsHomeVisible { get; set; }
        public bool MCASStudentPersonalBirthdateRequired { get; set; }
        public bool MCASStudentPersonalCountryOfBirthRequired { get; set; }
        public bool MCASStudentPersonalDateOfArrivalRequired { get; set; }
        public bool MCASStudentPersonalDateOfArrivalVisible { get; set; }
        public bool MCASStudentPersonalEmailRequired { get; set; }
        public bool MCASStudentPersonalEmailVisible { get; set; }
        public bool MCASStudentPersonalEthinicityRequired { get; set; }
        public bool MCASStudentPersonalFormerLastNameRequired { get; set; }
        public bool MCASStudentPersonalGenderRequired { get; set; }
        public bool MCASStudentPersonalLanguageRequired { get; set; }
        public bool MCASStudentPersonalLanguageVisible { get; set; }
        public bool MCASStudentPersonalNationalityRequired { get; set; }
        public bool MCASStudentPersonalPreferredFirstNameRequired { get; set; }
        public bool MCASStudentPersonalPreferredLastNameRequired { get; set; }
        public bool MCASStudentPersonalPreviousSchoolEditable { get; set; }
        public bool MCASStudentPersonalPreviousSchoolRequired { get; set; }
        public bool MCASStudentPersonalRefugeeRequired { get; set; }
        public bool MCASStudentPersonalReligiousAffiliationRequired { get; set; }
        public bool MCASStudentPersonalServiceChildRequired { get; set; }
        public bool MCASStudentPersonalTelephoneRequired { get; set; }
        public bool MCASStudentPersonalTelephoneVisible { get; set; }
        public bool MCASStudentPersonalTravellerRequired { get; set; }

        /// <summary>
        /// Applies the rows of {"Table":[{"KeyName":..,"KeyValue":..}]}. A flag is on for
        /// "True"/"true"/"1"; rows naming no setting are ignored.
        /// </summary>
        public void Parse(JObject json)
        {
            // A missing "Table" yields an empty array, so nothing changes. The JObject itself must
            // not be null, and each row must be an object for the indexers below. If two rows name
            // the same setting, the later one wins.
            foreach (var row in json.GetValue("Table") ?? new JArray())
            {
                // A missing or null KeyName becomes the empty string, which matches no property,
                // so the row is skipped below.
                var property = GetType().GetProperty((string)row["KeyName"] ?? "");
                // Trimming lets " 1 " or "true " count. A JSON number or boolean is turned into
                // text by the string cast, e.g. true becomes "True".
                var value = ((string)row["KeyValue"] ?? "").Trim();
                if (property == null)
                {
                    continue;
                }
                // Example: KeyValue "2" gives 2, while "two" or "" fails TryParse and sets 0,
                // overwriting any earlier value.
                if (property.PropertyType == typeof(int))
                {
                    property.SetValue(this, int.TryParse(value, out int number) ? number : 0);
                }
                else
                {
                    // Any value other than "1" or a case-insensitive "true" sets false, e.g.
                    // "yes", "0" or "" all give false.
                    property.SetValue(this, value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase));
                }
            }
        }
    }
}
