using System;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models
{
    /// <summary>
    /// One row of the pupil's "on report" record: the report (ID, live flag, dates, reason,
    /// comments) with one lesson entry (class, subject, teacher, comment, rating 0-5, signed by).
    /// </summary>
    public class OnReportModel
    {
        public int IsLive { get; set; }
        public int OnReportStudentID { get; set; }
        public DateTime Date { get; set; }
        public string ReportTextString { get; set; }
        public string ReportDateString { get; set; }
        public string Reason { get; set; }
        public bool ShouldShowBlankLabel { get; set; }
        public string AdditionalComment { get; set; }
        public string ConclusiveComment { get; set; }
        public string Class { get; set; }
        public string Subject { get; set; }
        public string Teacher { get; set; }
        public string TeacherComment { get; set; }
        public int BehaviourRating { get; set; }
        public string SignedBy { get; set; }

        public void Parse(JToken data)
        {
            IsLive = (int?)data.SelectToken("IsLive") ?? 0;
            OnReportStudentID = (int?)data.SelectToken("OnReportStudentID") ?? 0;
            Date = (DateTime?)data.SelectToken("Date") ?? DateTime.MinValue;
            ReportTextString = (string)data.SelectToken("ReportTextString");
            ReportDateString = (string)data.SelectToken("ReportDateString");
            Reason = (string)data.SelectToken("Reason");
            AdditionalComment = (string)data.SelectToken("AdditionalComment");
            ConclusiveComment = (string)data.SelectToken("ConclusiveComment");
            Class = (string)data.SelectToken("Class");
            Subject = (string)data.SelectToken("Subject");
            Teacher = (string)data.SelectToken("Teacher");
            TeacherComment = (string)data.SelectToken("TeacherComment");
            BehaviourRating = (int?)data.SelectToken("BehaviourRating") ?? 0;
            SignedBy = (string)data.SelectToken("SignedBy");
        }
    }

    /// <summary>
    /// A document the school published for parents; the file is fetched by its attachment ID.
    /// </summary>
    public class ImportantDocumentsModel
    {
        public int ImportantDocumentAttachmentID { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string FileName { get; set; }
        public DateTime? StartDate { get; set; }
        public bool ShouldShowBlankLabel { get; set; }

        public void Parse(JToken data)
        {
            ImportantDocumentAttachmentID = (int?)data.SelectToken("ImportantDocumentAttachmentID") ?? 0;
            Title = (string)data.SelectToken("Title");
            Message = (string)data.SelectToken("Message");
            FileName = (string)data.SelectToken("FileName");
            StartDate = (DateTime?)data.SelectToken("StartDate");
        }
    }

    /// <summary>
    /// A consent the parent can give or withdraw; a switch the parent may not turn off again comes
    /// with DisableSwtichConsent set.
    /// </summary>
    public class ParentalConsentsModel
    {
        public int ParentalConsentTypeID { get; set; }
        public string Title { get; set; }
        public string Statement { get; set; }
        public bool IsGranted { get; set; }
        public bool DisableSwtichConsent { get; set; }

        public void ParseData(JToken data)
        {
            ParentalConsentTypeID = (int?)data.SelectToken("ParentalConsentTypeID") ?? 0;
            Title = (string)data.SelectToken("Title");
            Statement = (string)data.SelectToken("Statement");
            IsGranted = (bool?)data.SelectToken("IsGranted") ?? false;
            DisableSwtichConsent = (bool?)data.SelectToken("DisableSwtichConsent") ?? false;
        }
    }

    /// <summary>
    /// Body of the consents save: the pupil (userID), the parent and comma-separated consent IDs.
    /// </summary>
    public class ParentalConsentSavedModel
    {
        public int userID { get; set; }
        public int ContactID { get; set; }
        public string GrantedParentalConsentTypes { get; set; }
        public string RevokedParentalConsentTypes { get; set; }
    }
}
