/*
 * Describes one student attached to a user from the MCAS user endpoints. It holds school, photo
 * bytes and dimensions, group data, and flags the payload supplies for showing or hiding features
 * such as consents, payments, admission forms and dinner money.
 */
using System.Collections.Generic;

namespace Framework.WebServices.Models.WebServices.MCAS.User
{
    public class MCASStudentDTO
    {
        public string SchoolID { get; set; }
        public string SchoolName { get; set; }
        public int ID { get; set; }
        /// <summary>
        /// Newtonsoft reads and writes a byte array as a base64 string in JSON.
        /// </summary>
        public byte[] StudentPhoto { get; set; }
        public int StudentPhotoHeight { get; set; }
        public int StudentPhotoWidth { get; set; }
        public int StudentAge { get; set; }
        public bool ShowStudentDetails { get; set; }
        public string TutorGroup { get; set; }
        public int YearGroupID { get; set; }
        public string StudentGroups { get; set; }
        public bool HasParentConsents { get; set; }
        public bool HasInstalmentsOrOutstandingPayments { get; set; }
        public bool IsStudentInMCASAdmissionGroups { get; set; }
        public bool IsShowAdmissionForm { get; set; }
        public List<int> AdmissionFormSubmitStatuses { get; set; }
        public bool ShowDinnerMoney { get; set; }
        public string PreferredFullName { get; set; }
    }
}
