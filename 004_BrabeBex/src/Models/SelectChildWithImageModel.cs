using System.Collections.Generic;

namespace BrabeBex.Models
{
    /// <summary>
    /// A child in the picker together with its selection icon, copied into SelectChildModel.
    /// </summary>
    public class SelectChildWithImageModel
    {
        public string SelectioImage { get; set; }
        public string studentName { get; set; }
        public string studentID { get; set; }
        public string studentImageString { get; set; }
        public bool IsStudentInMCASAdmissionGroups { get; set; }
        public bool IsShowAdmissionForm { get; set; }
        public List<int> AdmissionFormSubmitStatuses { get; set; }
        public bool ShowStudentDetails { get; set; }
        public bool HasParentConsents { get; set; }
        public bool ShowDinnerMoney { get; set; }
    }
}
