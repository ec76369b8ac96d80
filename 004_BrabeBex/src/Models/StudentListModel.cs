/*
 * Groups a user's students, each with an ID and a list of integer admission form statuses.
 */
using System.Collections.Generic;

namespace BrabeBex.Models
{
    public class UserDetails
    {
        /// <summary>
        /// Has no initializer, so Students is null until assigned.
        /// </summary>
        public List<StudentDetails> Students { get; set; }
    }

    public class StudentDetails
    {
        public int ID { get; set; }
        public List<int> AdmissionFormSubmitStatuses { get; set; }
    }
}
