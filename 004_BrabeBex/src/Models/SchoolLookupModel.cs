/*
 * Pairs a school's numeric ID with its name.
 */
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models
{
    public class SchoolLookupModel
    {
        public int SchoolID { get; set; }
        public string SchoolName { get; set; }
    }
}
