/*
 * Describes the person edited on the data-collection form as one object graph. Person holds names,
 * contact lists and flags, StudentAdditionalDetails holds the pupil's lookup answers as value and
 * text pairs, and NewSurgeryDetails holds a surgery entered by hand. The lists and the details
 * object start as empty instances so callers can add to them without null checks, though
 * deserialised JSON can replace them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrabeBex.Models
{
    /// <summary>
    /// The pupil or contact edited on the data-collection form. The "Person" object of the
    /// personal-details response fills the name fields; DataCollectionDataAccess sets the rest.
    /// </summary>
    public class Person
    {
        /// <summary>
        /// All int ids and keys here stay 0 until something sets them.
        /// </summary>
        public int PersonID { get; set; }
        public int PrefixID { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string PreferredFirstName { get; set; }
        public string PreferredLastName { get; set; }
        public string FormerLastName { get; set; }
        /// <summary>
        /// With NullValueHandling.Ignore, a JSON null is skipped when reading, leaving DateOfBirth
        /// as it was (DateTime.MinValue on a new object) instead of failing on a non-nullable
        /// DateTime. When writing, a DateTime is never null, so it is always sent.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime DateOfBirth { get; set; }
        public string Honours { get; set; }
        public string Salutation { get; set; }
        public int FormsOfWrittenContactID { get; set; }
        public bool MemberOfArmedForces { get; set; }
        public StudentAdditionalDetails StudentAdditionalDetails { get; set; } = new StudentAdditionalDetails();
        public List<Telephones> Telephones { get; set; } = new List<Telephones>();
        public List<Emails> Emails { get; set; } = new List<Emails>();
        public List<Address> Addresses { get; set; } = new List<Address>();
        /// <summary>
        /// These flags are plain booleans with no change notification, so changing them after
        /// binding does not update a view by itself.
        /// </summary>
        public bool TelephonesVisible { get; set; }
        public bool EmailsVisible { get; set; }
        public bool AddressesVisible { get; set; }
        public bool LanguagesVisible { get; set; }
        public bool IsSourceAdmissionForm { get; set; }
        public bool IsOtherContact { get; set; }
        public int StudentRelationTypeId { get; set; }
        public int ContactPriority { get; set; }
        public int StudentId { get; set; }
        public int StudentContactID { get; set; }
    }

    /// <summary>
    /// Each lookup answer is kept as a Val (the option id, or comma-joined ids for the multi-select
    /// medical lists) and a Text (the description shown).
    /// </summary>
    public class StudentAdditionalDetails
    {
        public string GenderVal { get; set; }
        public string GenderText { get; set; }
        public string BirthCountryVal { get; set; }
        public string BirthCountryText { get; set; }
        /// <summary>
        /// Same handling as DateOfBirth: a JSON null leaves CountryArrivalDate unchanged rather
        /// than failing.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime CountryArrivalDate { get; set; }
        public string ReligiousAffiliationVal { get; set; }
        public string ReligiousAffiliationText { get; set; }
        public string EthnicityVal { get; set; }
        public string EthnicityText { get; set; }
        public string RefugeeAsylumSeekerTypeVal { get; set; }
        public string RefugeeAsylumSeekerTypeText { get; set; }
        public string GypsyCodeVal { get; set; }
        public string GypsyCodeText { get; set; }
        public string NationalityVal { get; set; }
        public string NationalityText { get; set; }
        public string ServiceChildrenInEducationVal { get; set; }
        public string ServiceChildrenInEducationText { get; set; }
        public string NHSNumber { get; set; }
        public string BloodGroupVal { get; set; }
        public string BloodGroupText { get; set; }
        /// <summary>
        /// Kept as text rather than a bool, so it carries whatever value the form or server gives.
        /// </summary>
        public string EmergencyConsentGivenToSchool { get; set; }
        public string ParamedicalSupportTypeVal { get; set; }
        public string ParamedicalSupportTypeText { get; set; }
        public string SurgeryVal { get; set; }
        public string SurgeryText { get; set; }
        public string MedicalConditionVal { get; set; }
        public string MedicalConditionText { get; set; }
        public string DisabilityVal { get; set; }
        public string DisabilityText { get; set; }
        /// <summary>
        /// Unlike the lists below, this starts null; nothing here creates it.
        /// </summary>
        public NewSurgeryDetails NewSurgeryDetails { get; set; }
        public List<PreviousSchoolModel> PreviousSchools { get; set; } = new List<PreviousSchoolModel>();
        public List<Languages> Languages { get; set; } = new List<Languages>();
    }

    /// <summary>
    /// A doctor's surgery that is not in the surgery lookup, entered on the form.
    /// </summary>
    public class NewSurgeryDetails
    {
        /// <summary>
        /// A full Address object, whose ID may be a UPRN when it came from a postcode look-up.
        /// </summary>
        public Address Address { get; set; }
        public string Description { get; set; }
        public string Telephone { get; set; }
    }
}
