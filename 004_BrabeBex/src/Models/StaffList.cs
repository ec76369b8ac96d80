/*
 * A list of TeacherListingModel items that also carries a Heading string.
 */
using System.Collections.Generic;

namespace BrabeBex.Models
{
    public  class StaffList :List<TeacherListingModel>
    {
        public string Heading { get; set; }

        public StaffList()
        {
        }
    }
}
