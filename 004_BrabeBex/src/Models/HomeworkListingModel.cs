/*
 * Builds the homework list rows from a response whose homework rows and resource rows arrive in
 * separate arrays. The JToken constructor copies one homework row and attaches the resources whose
 * HomeworkID equals its own. The parameterless constructor is for quiz rows filled by the caller.
 * StatusColor and TeacherReviewStatusImage are computed on each read from the status texts, so
 * changing HStatus or TeacherReviewStatus changes them too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models
{
    /// <summary>
    /// One row of the extended homework list: a homework (a Table row with its Table2 resources) or
    /// a quiz (QuizModel set, the other fields empty).
    /// </summary>
    public class HomeworkListingModel
    {
        /// <summary>
        /// The JToken constructor leaves this null, as it does QuizResources; only quiz rows set
        /// them.
        /// </summary>
        public QuizModel QuizModel { get; set; }
        public List<QuizResourceModel> QuizResources { get; set; }
        public DateTime DueDate { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays false unless a caller does.
        /// </summary>
        public bool ShouldShowBlankLabel { get; set; }
        public string SchoolID { get; set; }
        public string SchoolName { get; set; }
        public string HomeworkTitle { get; set; }
        public string CollectionDescription { get; set; }
        public string HomeworkDescription { get; set; }
        public string DueDateString { get; set; }
        public string AssignedDateString { get; set; }
        public string HStatus { get; set; }
        public bool ShowTeacherReviewedIndicator { get; set; }
        public string TeacherReviewStatus { get; set; }
        public string Score { get; set; }
        public string AssignedBy { get; set; }
        public string StudentComment { get; set; }
        public string TeacherComment { get; set; }
        public string SubmissionFileName { get; set; }
        public List<HomeworkResourceModel> HomeworkResourcesArray { get; set; }

        /// <summary>
        /// The school's colour for the status ("Completed", "Missed", otherwise not completed).
        /// </summary>
        public string StatusColor =>
            HStatus == "Completed" ? Global.homeworkCompletedColor : HStatus == "Missed" ? Global.homeworkMissedColor : Global.homeworkNotCompletedColor;

        /// <summary>
        /// Only the exact text "Reviewed" picks the reviewed icon; any other value, including null
        /// or "reviewed", shows the not-reviewed one. StatusColor above compares just as strictly.
        /// </summary>
        public string TeacherReviewStatusImage => TeacherReviewStatus == "Reviewed" ? "TeacherReviewed.png" : "TeacherNotReviewed.png";

        public HomeworkListingModel() { }

        public HomeworkListingModel(JToken data, JArray resources)
        {
            // Used only as the key for matching resources; it is not stored on the model.
            var homeworkID = (string)data.SelectToken("HomeworkID");
            SchoolID = (string)data.SelectToken("SchoolID");
            SchoolName = (string)data.SelectToken("SchoolName");
            HomeworkTitle = (string)data.SelectToken("HomeworkTitle");
            CollectionDescription = (string)data.SelectToken("CollectionDescription");
            HomeworkDescription = (string)data.SelectToken("HomeworkDescription");
            // Missing or null dates give DateTime.MinValue, and a missing indicator below gives
            // false.
            DueDate = (DateTime?)data.SelectToken("DueDate") ?? DateTime.MinValue;
            DueDateString = (string)data.SelectToken("DueDateString");
            AssignedDateString = (string)data.SelectToken("AssignedDateString");
            HStatus = (string)data.SelectToken("HStatus");
            ShowTeacherReviewedIndicator = (bool?)data.SelectToken("ShowTeacherReviewedIndicator") ?? false;
            TeacherReviewStatus = (string)data.SelectToken("TeacherReviewStatus");
            Score = (string)data.SelectToken("Score");
            AssignedBy = (string)data.SelectToken("AssignedBy");
            StudentComment = (string)data.SelectToken("StudentComment");
            TeacherComment = (string)data.SelectToken("TeacherComment");
            SubmissionFileName = (string)data.SelectToken("SubmissionFileName");
            // This filter scans the whole resource array once per homework. Matching is ordinal
            // string equality, so a homework without an ID picks up every resource that also lacks
            // one, since null equals null. A null array yields an empty list, never null. Example:
            // for HomeworkID "5", resources with IDs "5", "6", "5" give a two-item list in their
            // original order.
            HomeworkResourcesArray = (resources ?? new JArray()).Where(r => (string)r.SelectToken("HomeworkID") == homeworkID)
                .Select(r => new HomeworkResourceModel
                {
                    FileID = (string)r.SelectToken("FileID"),
                    FileName = (string)r.SelectToken("FileName"),
                    ResourceType = (string)r.SelectToken("ResourceType")
                }).ToList();
        }
    }

    /// <summary>
    /// A homework resource: a file fetched by FileID ("File") or a web address in FileName ("Url").
    /// </summary>
    public class HomeworkResourceModel
    {
        public string FileID { get; set; }
        public string FileName { get; set; }
        public string ResourceType { get; set; }
    }

    /// <summary>
    /// One row of the simple (behaviour-style) homework list.
    /// </summary>
    public class HomeworkBehaviorModel
    {
        public string Subject { get; set; }
        public string Owner { get; set; }
        public string EventDateString { get; set; }
        public string Comments { get; set; }

        /// <summary>
        /// Missing fields become null strings; nothing is validated.
        /// </summary>
        public HomeworkBehaviorModel(JToken data)
        {
            Subject = (string)data.SelectToken("Subject");
            Owner = (string)data.SelectToken("Owner");
            EventDateString = (string)data.SelectToken("EventDateString");
            Comments = (string)data.SelectToken("Comments");
        }
    }

    /// <summary>
    /// An Office 365 / Google Classroom assignment of MCASAssignmentResponse; no screen shows these.
    /// </summary>
    public class HomeworkAssignmentModel
    {
    }
}
