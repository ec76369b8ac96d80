/*
 * Row types for the look-up lists that the data-collection form offers as choices, each pairing a
 * numeric id with the description shown. The three medical lists derive from NotifyingModel, so
 * changing a row's Image tells a bound view to update that row's tick as the user selects or
 * clears it.
 */
namespace BrabeBex.Models
{
    // Rows of the data-collection look-up lists (api/v1/lookup/...), read by property name.

    public class Prefixes
    {
        public int PrefixID { get; set; }
        public string PrefixDescription { get; set; }
    }

    public class FormsOfWrittenContact
    {
        public int FormsOfWrittenContactID { get; set; }
        public string FormsOfWrittenContactDescription { get; set; }
    }

    /// <summary>
    /// Shares its property names with Nationalities, so both accept rows of the same shape.
    /// </summary>
    public class CountryOfBirth
    {
        public int NationalityID { get; set; }
        public string NationalityDescription { get; set; }
    }

    public class ReligiousAffiliations
    {
        public int ReligiousAffiliationID { get; set; }
        public string ReligiousAffiliationDescription { get; set; }
    }

    public class Ethnicities
    {
        public int EthnicityID { get; set; }
        public string EthnicityDescription { get; set; }
    }

    public class RefugeeAsylumSeekerTypes
    {
        public int RefugeeAsylumSeekerTypeID { get; set; }
        public string RefugeeAsylumSeekerTypeDescription { get; set; }
    }

    public class GypsyCodes
    {
        public int GypsyCodeID { get; set; }
        public string GypsyCodeDescription { get; set; }
    }

    public class Nationalities
    {
        public int NationalityID { get; set; }
        public string NationalityDescription { get; set; }
    }

    public class ServiceChildrenInEducation
    {
        public int ServiceChildrenInEducationID { get; set; }
        public string ServiceChildrenInEducationDescription { get; set; }
    }

    /// <summary>
    /// Image is the tick shown in the multi-select list: "Message_selected.png" when chosen,
    /// "Message_Deselected.png" when not.
    /// </summary>
    public class ParamedicalSupportTypes : NotifyingModel
    {
        /// <summary>
        /// Starts deselected; setting Image through the property raises PropertyChanged with the
        /// name "Image".
        /// </summary>
        string _image = "Message_Deselected.png";
        public int ParamedicalSupportTypeID { get; set; }
        public string ParamedicalSupportTypeDescription { get; set; }
        /// <summary>
        /// Set raises the notification on every assignment, even when the file name is unchanged.
        /// </summary>
        public string Image { get => _image; set => Set(ref _image, value); }
    }

    public class MedicalConditions : NotifyingModel
    {
        /// <summary>
        /// As with ParamedicalSupportTypes, a new row starts with the deselected image.
        /// </summary>
        string _image = "Message_Deselected.png";
        public int MedicalConditionID { get; set; }
        public string MedicalConditionDescription { get; set; }
        public string Image { get => _image; set => Set(ref _image, value); }
    }

    public class Disabilities : NotifyingModel
    {
        /// <summary>
        /// Every new row starts unselected; in this class the selection state lives only in this
        /// image name, with no separate flag.
        /// </summary>
        string _image = "Message_Deselected.png";
        public int DisabilityID { get; set; }
        public string DisabilityDescription { get; set; }
        public string Image { get => _image; set => Set(ref _image, value); }
    }
}
