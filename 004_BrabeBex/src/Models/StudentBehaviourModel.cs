/*
 * Data shapes for the behaviour screens: one event read from a JObject, the school's caption and
 * position for each detail field, point totals, and the actions that carry points.
 * StudentBehaviourModel reads each field through SelectToken, so a missing key leaves null or 0.
 * Its colour always passes through ColorHelper.WithHash on assignment. BehaviourAction builds its
 * display label from its name and description.
 */
using System.Collections.Generic;
using BrabeBex.Helpers;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models
{
    /// <summary>
    /// One behaviour event of the pupil (a StudentEventsList row); the dates come as display text.
    /// </summary>
    public class StudentBehaviourModel
    {
        /// <summary>
        /// Backing field, so every colour assigned, bindings included, goes through
        /// ColorHelper.WithHash.
        /// </summary>
        string _eventColour;

        public int Adjustment { get; set; }
        public string EventType { get; set; }
        public string EventColour { get => _eventColour; set => _eventColour = ColorHelper.WithHash(value); }
        public bool ShouldShowBlankLabel { get; set; }
        public string EventName { get; set; }
        public string EventDateString { get; set; }
        public string Owner { get; set; }
        public string Subject { get; set; }
        public string Comments { get; set; }
        public string OutcomeName { get; set; }
        public string OutcomeDescription { get; set; }
        public string ActionName { get; set; }
        public string ActionDescription { get; set; }
        public string InstantDateString { get; set; }
        public string Class { get; set; }
        public string Witness { get; set; }

        /// <summary>
        /// The sign of the points picks the icon drawn over the event type's colour.
        /// </summary>
        public string EventTypeImageString =>
            Adjustment > 0 ? "BehaviourPositive.png" : Adjustment < 0 ? "BehaviourNegative.png" : "BehaviourNeutral.png";

        public StudentBehaviourModel(JObject data)
        {
            // A missing Adjustment becomes 0, which makes EventTypeImageString pick the neutral
            // icon. The constructor never sets EventColour or ShouldShowBlankLabel, so they stay
            // null and false until a caller assigns them.
            Adjustment = (int?)data.SelectToken("Adjustment") ?? 0;
            EventType = (string)data.SelectToken("EventType");
            EventName = (string)data.SelectToken("EventName");
            EventDateString = (string)data.SelectToken("EventDateString");
            Owner = (string)data.SelectToken("Owner");
            Subject = (string)data.SelectToken("Subject");
            Comments = (string)data.SelectToken("Comments");
            OutcomeName = (string)data.SelectToken("OutcomeName");
            OutcomeDescription = (string)data.SelectToken("OutcomeDescription");
            ActionName = (string)data.SelectToken("ActionName");
            ActionDescription = (string)data.SelectToken("ActionDescription");
            InstantDateString = (string)data.SelectToken("InstantDateString");
            Class = (string)data.SelectToken("Class");
            Witness = (string)data.SelectToken("Witness");
        }
    }

    /// <summary>
    /// The school's caption and position for one field of the behaviour detail page.
    /// </summary>
    public class BehaviourConfigurationModel
    {
        public string FieldName { get; set; }
        public string DisplayedName { get; set; }
        public int PositionFromTop { get; set; }

        /// <summary>
        /// Lets callers build a configuration entry without JSON.
        /// </summary>
        public BehaviourConfigurationModel() { }

        /// <summary>
        /// A missing PositionFromTop becomes 0. A missing FieldName or DisplayedName stays null.
        /// </summary>
        public BehaviourConfigurationModel(JToken data)
        {
            FieldName = (string)data.SelectToken("FieldName");
            DisplayedName = (string)data.SelectToken("DisplayedName");
            PositionFromTop = (int?)data.SelectToken("PositionFromTop") ?? 0;
        }
    }

    /// <summary>
    /// Behaviour points of the pupil: event counts for the pie, year-to-date and all-time totals and
    /// the points per action.
    /// </summary>
    public class StudentBehaviourPoints
    {
        public int PositivePointsPieChart { get; set; }
        public int NegativePointsPieChart { get; set; }
        public int NeutralPointsPieChart { get; set; }
        public int OverallPointsYTD { get; set; }
        public int PositivePointsYTD { get; set; }
        public int NegativePointsYTD { get; set; }
        public int OverallPointsAllTime { get; set; }
        public int PositivePointsAllTime { get; set; }
        public int NegativePointsAllTime { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add to it or iterate it without a null check.
        /// </summary>
        public List<BehaviourAction> BehaviourActions { get; set; } = new List<BehaviourAction>();
    }

    public class BehaviourAction
    {
        public int ActionID { get; set; }
        public string ActionName { get; set; }
        public string ActionDescription { get; set; }
        public int SortingOrder { get; set; }
        /// <summary>
        /// Points and SubjectID are nullable, so an action may carry no points or no subject.
        /// </summary>
        public int? Points { get; set; }
        public int? SubjectID { get; set; }

        /// <summary>
        /// The description is appended only when it adds something. Name "Detention" with
        /// description "After school" gives "Detention (After school)". A blank description, or one
        /// equal to the name, gives just "Detention".
        /// </summary>
        public string FormattedName =>
            string.IsNullOrWhiteSpace(ActionDescription) || ActionDescription == ActionName ? ActionName : ActionName + " (" + ActionDescription + ")";
    }
}
