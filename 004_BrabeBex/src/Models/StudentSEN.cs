/*
 * Plain data classes that Newtonsoft.Json fills from JSON and that carry no behaviour of their
 * own. Each JsonProperty attribute names the same key as its property, so the JSON keys must keep
 * these exact spellings, and StudentSEN ties one provision record and one need record together.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrabeBex.Models
{
    /// <summary>
    /// The lists here have no JsonProperty, so Newtonsoft matches them by property name. They have
    /// no initializer, so a key missing from the JSON leaves that list null, not empty, and callers
    /// must check before looping.
    /// </summary>
    public class StudentDataDetails
    {
        public List<CountryOfBirth> CountryOfBirth { get; set; }
        public List<Languages> Languages { get; set; }
        public List<LanguageTypes> LanguageTypes { get; set; }
        public List<ReligiousAffiliations> ReligiousAffiliations { get; set; }
        public List<Ethnicities> Ethnicities { get; set; }
        public List<RefugeeAsylumSeekerTypes> RefugeeAsylumSeekerTypes { get; set; }
        public List<GypsyCodes> GypsyCodes { get; set; }
        public List<Nationalities> Nationalities { get; set; }
        public List<ServiceChildrenInEducation> ServiceChildrenInEducation { get; set; }
    }
    public class BloodGroup
    {
        [JsonProperty("BloodGroupID")]
        public int BloodGroupID { get; set; }
        [JsonProperty("BloodGroupDescription")]
        public string? BloodGroupDescription { get; set; }
    }
    public class Surgeries
    {
        [JsonProperty("SurgeryID")]
        public int SurgeryID { get; set; }
        [JsonProperty("SurgeryName")]
        public string? SurgeryName { get; set; }
        [JsonProperty("SurgeryDescription")]
        public string? SurgeryDescription { get; set; }
    }

    public class MedicalConditionTypes
    {
        [JsonProperty("ID")]
        public int ID { get; set; }
        [JsonProperty("Name")]
        public string? Name { get; set; }
        [JsonProperty("Description")]
        public string? Description { get; set; }
    }
    public class StudentMedical
    {
        /// <summary>
        /// As in StudentDataDetails, any list whose key is absent stays null.
        /// </summary>
        public List<BloodGroup> BloodGroup { get; set; }
        public List<ParamedicalSupportTypes> ParamedicalSupportTypes { get; set; }
        public List<Surgeries> Surgeries { get; set; }
        public List<MedicalConditionTypes> MedicalConditionTypes { get; set; }
        public List<MedicalConditions> MedicalConditions { get; set; }
        public List<Disabilities> Disabilities { get; set; }
    }

    public class StudentProvisions
    {
        /// <summary>
        /// When the key is missing or null, this keeps the int default of 0 instead of failing.
        /// </summary>
        [JsonProperty("StudentID")]
        public int StudentID { get; set; }

        [JsonProperty("Provision")]
        public string? Provision { get; set; }

        /// <summary>
        /// Dates are kept as raw strings with no parsing, so no format is checked. Sorting or
        /// comparing them compares text, not dates.
        /// </summary>
        [JsonProperty("StartDate")]
        public string? StartDate { get; set; }

        [JsonProperty("EndDate")]
        public string? EndDate { get; set; }

        [JsonProperty("ReviewDate")]
        public string? ReviewDate { get; set; }
    }
    public class StudentNeeds
    {
        [JsonProperty("StudentID")]
        public int StudentID { get; set; }

        [JsonProperty("TypeOfNeed")]
        public string? TypeOfNeed { get; set; }

        /// <summary>
        /// Priority also falls back to 0 when the key is absent, so 0 cannot be told apart from no
        /// value.
        /// </summary>
        [JsonProperty("Priority")]
        public int Priority { get; set; }

        [JsonProperty("StartDate")]
        public string? StartDate { get; set; }

        [JsonProperty("EndDate")]
        public string? EndDate { get; set; }

        [JsonProperty("NeedNote")]
        public string? NeedNote { get; set; }
    }
    /// <summary>
    /// Holds a single provision and a single need, not lists. Either is null when its key is
    /// missing.
    /// </summary>
    public class StudentSEN
    {
        public StudentProvisions? Provisions { get; set; }
        public StudentNeeds? Needs { get; set; }

    }
}
