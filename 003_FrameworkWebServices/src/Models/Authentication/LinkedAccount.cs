/*
 * Immutable pair of school and contact identifiers, set once through the constructor and read-only
 * after that.
 */
namespace Framework.WebServices.Models.Authentication
{
    public class LinkedAccount
    {
        public LinkedAccount(string schoolId, string contactId)
        {
            SchoolID = schoolId;
            ContactID = contactId;
        }

        public string SchoolID { get; }
        public string ContactID { get; }
    }
}
