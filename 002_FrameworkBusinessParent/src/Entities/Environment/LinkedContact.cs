/*
 * Pairs a school id with a user id; the token provider uses UserId as the contact id.
 */
namespace Framework.Business.Parent.Entities.Environment
{
    public class LinkedContact
    {
        public string SchoolId { get; }
        public int UserId { get; }
        public LinkedContact(string schoolId, int userId)
        {
            SchoolId = schoolId;
            UserId = userId;
        }
    }
}
