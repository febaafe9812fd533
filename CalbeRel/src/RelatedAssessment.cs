/*
 * Maps one XML node from the related-reports list into a RelatedAssessment row, and XmlTag names
 * the element that holds such records. CreateRecord reads each field by tag through XmlParser. The
 * id and the site visit date are parsed strictly, so a missing or malformed value throws. The
 * three integer ids go through SafeIntParse and fall back to zero instead.
 */
using System;
using System.Xml;
using SQLite;
using System.Web;
using DatabaseUtility;

namespace CalbeRel
{
    public class RelatedAssessment : ObservableTable<RelatedAssessment>
    {
        [PrimaryKey]
        public long Id { get; set; }
        public int AssessmentId { get; set; }
        public int AssessmentParentId { get; set; }
        public int ConsultantId { get; set; }
        public string ReferenceNumber { get; set; }
        public string MainConsultantName { get; set; }
        public string TaskTypeName { get; set; }
        public DateTime SiteVisitDate { get; set; }

        public static object CreateRecord(XmlNode node)
        {
            RelatedAssessment assessment = new RelatedAssessment();

            // Id is a long primary key taken from the server, not generated locally, so importing
            // the same node twice targets the same key.
            assessment.Id = Int64.Parse(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "id"));
            assessment.AssessmentId = SafeIntParse(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "assessment_id"));
            assessment.AssessmentParentId = SafeIntParse(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "parent_id"));
            assessment.ConsultantId = SafeIntParse(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "consultant_id"));
            assessment.ReferenceNumber = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "report_reference");
            assessment.MainConsultantName = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "main_consultant_name");
            assessment.TaskTypeName = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "task_type");
            // DateTime.Parse uses the current culture, so the date text must be in a format that
            // culture accepts.
            assessment.SiteVisitDate = DateTime.Parse(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "site_visit_date"));

            return assessment;
        }

        public static string XmlTag()
        {
            return "RelatedReportList";
        }

        private static int SafeIntParse(string sValue)
        {
            int nValue;
            // TryParse sets nValue to 0 when parsing fails, so null, empty or non-numeric text
            // gives 0 instead of an exception; for example "abc" yields 0.
            int.TryParse(sValue, out nValue);
            return nValue;
        }
    }
}
