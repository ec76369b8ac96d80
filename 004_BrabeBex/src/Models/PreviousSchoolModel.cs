/*
 * Holds one previous-school record read from a JSON token. Parse fills every property except
 * IsCancellable through the Common null-checking helpers, and DateEntryAndLeaving joins the two
 * date strings for display.
 */
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models
{
    public class PreviousSchoolModel
    {
        public int ID { get; set; }

        public int SchoolID { get; set; }

        public string SchoolName { get; set; }

        public string DateOfEntry { get; set; }

        public string DateOfLeaving { get; set; }

        public bool IsCancellable { get; set; }

        /// <summary>
        /// Gives DateOfEntry alone when DateOfLeaving is null or empty. Otherwise entry "A" and
        /// leaving "B" give "A - B".
        /// </summary>
        public string DateEntryAndLeaving 
        {
            get 
            {
                var dates = DateOfEntry;
                if (!string.IsNullOrEmpty(DateOfLeaving))
                {
                    dates = $"{dates} - {DateOfLeaving}";
                }
                return dates;
            }
        }

        public void Parse(JToken data)
        {
            ID = Common.CheckNullValueForInt(data, "ID");
            SchoolID = Common.CheckNullValueForInt(data, "SchoolID");
            SchoolName = Common.CheckNullValueForString(data, "SchoolName");
            DateOfEntry = Common.CheckNullValueForString(data, "DateOfEntry");
            DateOfLeaving = Common.CheckNullValueForString(data, "DateOfLeaving");
        }
    }
}
