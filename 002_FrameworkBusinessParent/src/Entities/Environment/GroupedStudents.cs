/*
 * Models for a student picker grouped by school. Each GroupedStudentCollection is an observable
 * list of GroupedStudent entries for one school. Each student carries the contacts through which
 * it can be reached. IAppEnvironment.GetSwitchStudentSelectionList returns a sequence of these
 * groups.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Framework.Business.Parent.Entities.Environment
{
    public class GroupedStudentCollection : ObservableCollection<GroupedStudent>
    {
        public string SchoolId { get; }
        public string SchoolName { get; }

        public GroupedStudentCollection(string schoolId, string schoolName)
        {
            SchoolId = schoolId;
            SchoolName = schoolName;
        }
    }

    public class GroupedStudent
    {
        public int StudentId { get; }
        public string StudentName { get; }
        public byte[] StudentImage { get; }
        public bool IsSelectedStudent { get; }
        /// <summary>
        /// The only settable member, so it can be decided after construction; every other value is
        /// fixed by the constructor.
        /// </summary>
        public bool RequiresProfileSwitch { get; set; }
        /// <summary>
        /// Starts empty; callers fill the list directly because the property has no setter.
        /// </summary>
        public List<GroupedStudentContact> Contacts { get; }

        public GroupedStudent(int studentId, string studentName, byte[] studentImage, bool isSelectedStudent)
        {
            StudentId = studentId;
            StudentName = studentName;
            StudentImage = studentImage;
            IsSelectedStudent = isSelectedStudent;

            Contacts = new List<GroupedStudentContact>();
        }
    }

    public class GroupedStudentContact
    {
        public string FullName { get; }
        public string SchoolId { get; }
        public int ContactId { get; }
        public string ContactEMail { get; }

        public GroupedStudentContact(string fullName, string schoolId, int contactId, string contactEMail)
        {
            FullName = fullName;
            SchoolId = schoolId;
            ContactId = contactId;
            ContactEMail = contactEMail;
        }
    }
}
