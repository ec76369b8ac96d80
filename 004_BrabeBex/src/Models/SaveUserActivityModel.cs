namespace BrabeBex.Models
{
    /// <summary>
    /// Body of api/v1/mcas/user/saveUserActivity as the app sends it: ChangeType is Constant.DATA_REQUEST
    /// or LOGIN_REQUEST, Log the page-visit text, PersonID the contact and StudentID the child.
    /// </summary>
    public class SaveUserActivityModel
    {
        public string ChangeType { get; set; }
        public string Log { get; set; }
        public string PersonID { get; set; }
        public string StudentID { get; set; }
    }
}
