/*
 * Gathers the selected school's identity and contact details in one object for the pages. The
 * second constructor takes the id and user name as given and reads the rest from the school
 * details JSON, including the nested Telephone, Email and Address objects.
 */
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models
{
    /// <summary>
    /// The selected school as the pages need it: id, name, the signed-in user name and the
    /// school's contact details from api/v1/school/details.
    /// </summary>
    public class SchoolInfoModel
    {
        /// <summary>
        /// Leaves every property null for callers that fill it themselves.
        /// </summary>
        public SchoolInfoModel()
        {
        }

        public SchoolInfoModel(JObject schoolDetails, string schoolId, string userName, string password)
        {
            SchoolID = schoolId;
            UserName = userName;
            SchoolName = (string)schoolDetails.SelectToken("SchoolName");
            // Dotted paths reach into nested objects; if the parent object or the field is
            // missing, the property becomes null instead of throwing. schoolDetails itself must
            // not be null.
            Number = (string)schoolDetails.SelectToken("Telephone.Number");
            EmailAddress = (string)schoolDetails.SelectToken("Email.Address");
            BuildingNameNumber = (string)schoolDetails.SelectToken("Address.BuildingNameNumber");
            Street = (string)schoolDetails.SelectToken("Address.Street");
            Town = (string)schoolDetails.SelectToken("Address.Town");
            AdministrativeArea = (string)schoolDetails.SelectToken("Address.AdministrativeArea");
            PostCode = (string)schoolDetails.SelectToken("Address.PostCode");
        }

        public string SchoolID { get; set; }
        public string SchoolName { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Neither constructor sets this.
        /// </summary>
        public string ExceptionMsg { get; set; }
        public string Number { get; set; }
        public string EmailAddress { get; set; }
        public string BuildingNameNumber { get; set; }
        public string Street { get; set; }
        public string Town { get; set; }
        public string AdministrativeArea { get; set; }
        public string PostCode { get; set; }
    }
}
