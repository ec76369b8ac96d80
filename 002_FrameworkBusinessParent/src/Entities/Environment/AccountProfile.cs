/*
 * Immutable record of one selectable profile: the account email, the school and contact, and the
 * student being viewed. The token provider reads its school and contact ids.
 */
namespace Framework.Business.Parent.Entities.Environment
{
    public class AccountProfile
    {
        public string Email { get; }
        public string SchoolId { get; }
        public int ContactId { get; }
        public int StudentId { get; }

        public AccountProfile(string email, string schoolId, int contactId, int studentId)
        {
            Email = email;
            SchoolId = schoolId;
            ContactId = contactId;
            StudentId = studentId;
        }
    }
}
