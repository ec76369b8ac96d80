using System.Collections.Generic;

namespace BrabeBex.Models.DataCollection
{
    /// <summary>
    /// A further contact of the pupil. Contacts read from the school are listed only
    /// (IsCancellable false, no Contact); those added on the form carry the Person to save.
    /// </summary>
    public class AdditionalContact
    {
        public string LegalFullName { get; set; }
        public string RelationTypeDescription { get; set; }
        public bool IsCancellable { get; set; }
        public Person Contact { get; set; }
        public DataCollectionConfiguration Config { get; set; }
        public string AdditionalContactInfo => string.IsNullOrEmpty(RelationTypeDescription) ? LegalFullName : $"{LegalFullName} ({RelationTypeDescription})";
    }

    public class RelationshipType
    {
        public int RelationTypeID { get; set; }
        public string RelationTypeDescription { get; set; }
    }

    /// <summary>
    /// A country of the address form; the first one in the list is the United Kingdom.
    /// </summary>
    public class Country
    {
        public int NationalityID { get; set; }
        public string NationalityDescription { get; set; }
    }

    public class CountriesList
    {
        public List<Country> Table { get; set; }
    }
}
