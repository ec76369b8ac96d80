namespace BrabeBex.Models
{
    /// <summary>
    /// A document shown on the data-collection page; DocumentData is the file as base64.
    /// IsChecked is bound to the acknowledgement switch.
    /// </summary>
    public class DataConsentDocuments
    {
        public int DocumentID { get; set; }
        public string DocumentTitle { get; set; }
        public string DocumentName { get; set; }
        public string DocumentData { get; set; }
        public bool IsActive { get; set; }
        public bool IncludeInAdmissionForm { get; set; }
        public bool AckRequired { get; set; }
        public bool IsChecked { get; set; }
    }
}
