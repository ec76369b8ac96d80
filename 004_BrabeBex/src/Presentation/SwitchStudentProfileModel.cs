/*
 * Wraps one contact of a grouped student as a selectable profile row, passing its contact id and
 * full name to the base model and keeping the contact.
 */
using Framework.Business.Parent.Entities.Environment;

namespace BrabeBex.Presentation
{
    public class SwitchStudentProfileModel: SelectProfilePresentationModel
    {
        public GroupedStudentContact GroupedStudentContact { get; }

        public SwitchStudentProfileModel(GroupedStudentContact groupedStudentContact) : base(groupedStudentContact.ContactId, groupedStudentContact.FullName)
        {
            GroupedStudentContact = groupedStudentContact;
        }
    }
}
