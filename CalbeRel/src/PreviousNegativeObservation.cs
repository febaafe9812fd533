/*
 * Turns one XML record of an earlier assessment's negative observation into a row for the current
 * assessment, and finds the report control that matches it. CreateRecord reads each child element
 * by tag. It keeps the caller's assessment id as AssessmentId and moves the XML assessment_id into
 * PreviousAssessmentId. It then registers an ObservationMapping for the observation id before
 * handing the record back as an object. LinkReportControl later uses that record's ControlId and
 * AssessmentId to query ReportControl synchronously.
 */
using System;
using System.Xml;
using System.Runtime;
using Android.Runtime;
using DatabaseUtility;
using SQLite;
using System.Linq;

namespace CalbeRel
{
    /// <summary>
    /// Negative observation from an earlier assessment, saved against the current one.
    /// </summary>
    public class PreviousNegativeObservation : ObservableTable<PreviousNegativeObservation>
    {
        /// <summary>
        /// Not auto-incremented: the key is the id element from the XML, so records that share an
        /// id map to the same row.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string Reference { get; set; }
        /// <summary>
        /// The assessment this record is stored under, taken from the CreateRecord argument rather
        /// than from the XML.
        /// </summary>
        public int AssessmentId { get; set; }
        /// <summary>
        /// The assessment the observation was first raised in, read from the XML assessment_id
        /// element.
        /// </summary>
        public int PreviousAssessmentId { get; set; }
        public int ControlId { get; set; }
        public int ReportControlId { get; set; }
        public int TopicId { get; set; }
        public string TopicName { get; set; }
        public string ControlCode { get; set; }
        public string Detail { get; set; }
        public string Type { get; set; }
        public string Problem { get; set; }
        public string Solution { get; set; }
        public int ActionPriorityId { get; set; }
        public string ActionPriorityName { get; set; }
        /// <summary>
        /// Filled from the element spelled action_priority_color.
        /// </summary>
        public string ActionPriorityColour { get; set; }
        public int ActionPriorityOrder { get; set; }
        public int ActionPeriod { get; set; }
        public string Comments { get; set; }
        public int Publish { get; set; }
        public int ExecSummary { get; set; }
        public int Resolved { get; set; }
        public string Resolution { get; set; }

        /// <summary>
        /// XML element name that marks each record of this type.
        /// </summary>
        public const string XmlTag = "ReportObservationList";

        /// <summary>
        /// Missing or unparsable numbers become 0 through SafeParseInt; string fields take whatever
        /// the parser returns.
        /// </summary>
        public static object CreateRecord(XmlNode node, int assessmentId)
        {
            // Each element is looked up by tag under this node, and tag names differ from property
            // names; for example, topic fills TopicName and code fills ControlCode.
            var observation = new PreviousNegativeObservation
            {
                Id = SafeParseInt(XmlParser.GetFirstItemByTag(node, "id")),
                Reference = XmlParser.GetFirstItemByTag(node, "reference"),
                AssessmentId = assessmentId,
                PreviousAssessmentId = SafeParseInt(XmlParser.GetFirstItemByTag(node, "assessment_id")),
                ControlId = SafeParseInt(XmlParser.GetFirstItemByTag(node, "control_id")),
                ReportControlId = SafeParseInt(XmlParser.GetFirstItemByTag(node, "report_control_id")),
                TopicId = SafeParseInt(XmlParser.GetFirstItemByTag(node, "topic_id")),
                TopicName = XmlParser.GetFirstItemByTag(node, "topic"),
                ControlCode = XmlParser.GetFirstItemByTag(node, "code"),
                Detail = XmlParser.GetFirstItemByTag(node, "detail"),
                Type = XmlParser.GetFirstItemByTag(node, "type"),
                Problem = XmlParser.GetFirstItemByTag(node, "problem"),
                Solution = XmlParser.GetFirstItemByTag(node, "solution"),
                ActionPriorityId = SafeParseInt(XmlParser.GetFirstItemByTag(node, "action_priority_id")),
                ActionPriorityName = XmlParser.GetFirstItemByTag(node, "action_priority_name"),
                ActionPriorityColour = XmlParser.GetFirstItemByTag(node, "action_priority_color"),
                ActionPriorityOrder = SafeParseInt(XmlParser.GetFirstItemByTag(node, "action_priority_order")),
                ActionPeriod = SafeParseInt(XmlParser.GetFirstItemByTag(node, "action_period")),
                Comments = XmlParser.GetFirstItemByTag(node, "comments"),
                Publish = SafeParseInt(XmlParser.GetFirstItemByTag(node, "publish")),
                ExecSummary = SafeParseInt(XmlParser.GetFirstItemByTag(node, "exec_summary")),
                Resolved = SafeParseInt(XmlParser.GetFirstItemByTag(node, "resolved")),
                Resolution = XmlParser.GetFirstItemByTag(node, "resolution")
            };

            // Inserts the mapping right away, before the observation is saved.
            ObservationMapping.CreateRecord(observation.Id, assessmentId);
            // Returned as object, so callers cast it to PreviousNegativeObservation.
            return observation;
        }

        /// <summary>
        /// Looks up the report control for this observation's ControlId within the assessment it is
        /// saved under, not within PreviousAssessmentId.
        /// </summary>
        public ReportControl LinkReportControl
        {
            // Runs a database query on every read and blocks on Result until the query completes.
            get
            {
                try
                {
                    // Matches on ControlId within this record's AssessmentId; FirstAsync throws
                    // when nothing matches, which is caught below.
                    var reportControl = DatabaseInterface.Database.Table<ReportControl>().Where(control => (control.AssessmentId == AssessmentId && control.ControlId == ControlId)).FirstAsync().Result;
                    return reportControl;
                }
                catch
                {
                    // Any exception ends here, not only an empty result, so null does not tell a
                    // missing control apart from a failed query.
                    return null;
                }
            }


        }
    }
}
