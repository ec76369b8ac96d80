/*
 * User record from the MCAS user endpoints, holding names, email, a student ID, that user's list
 * of students and an error message field.
 */
using System.Collections.Generic;

namespace Framework.WebServices.Models.WebServices.MCAS.User
{
    public class MCASUserDTO
    {
        public int UserID { get; set; }
        public string FullName { get; set; }
        public string UserEmail { get; set; }
        public int StudentID { get; set; }
        public List<MCASStudentDTO> Students { get; set; }
        public string ErrorMessage { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
