/*
 * Represents an observation rule read from XML, keyed by the id given in the XML. It holds a
 * report field key, a logic operator and value, detail text, status, category and two flags.
 * CreateRecord parses the node and also inserts a DynamicObservationMapping row that links the
 * observation to the assessment. It returns the observation itself without saving it.
 * GetReportControl finds the ReportControl for a given assessment whose Code equals this
 * observation's ControlCode.
 */
using System.Runtime;
using DatabaseUtility;
using System.Linq;
using System.Xml;
using SQLite;

namespace CalbeRel
{
    public class DynamicObservation : ObservableTable<DynamicObservation>
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string ReportFieldKey { get; set; }
        public string LogicOperator { get; set; }
        public string LogicValue { get; set; }
        public string Detail { get; set; }
        public string Status { get; set; }
        public string Category { get; set; }
        public bool AutoPublish { get; set; }
        public bool AutoVerify { get; set; }
        public int ClientCompanyId { get; set; }
        public string ControlCode { get; set; }

        public const string XmlTag = "DynamicObservation";

        public static object CreateRecord(XmlNode node, int assessmentId)
        {
            var observation = new DynamicObservation
            {
                Id = SafeParseInt(XmlParser.GetFirstItemByTag(node, "id")),
                ReportFieldKey = XmlParser.GetFirstItemByTag(node, "report_field"),
                LogicOperator = XmlParser.GetFirstItemByTag(node, "logic_operator"),
                LogicValue = XmlParser.GetFirstItemByTag(node, "logic_value"),
                Detail = XmlParser.GetFirstItemByTag(node, "detail"),
                Status = XmlParser.GetFirstItemByTag(node, "status"),
                Category = XmlParser.GetFirstItemByTag(node, "category"),
                ClientCompanyId = SafeParseInt(XmlParser.GetFirstItemByTag(node, "client_company_id")),
                ControlCode = XmlParser.GetFirstItemByTag(node, "control_code"),
            };

            // Only a parsed value of exactly 1 sets the flag; any other result leaves it false.
            int autoPublish = SafeParseInt(XmlParser.GetFirstItemByTag(node, "auto_publish"));
            observation.AutoPublish = autoPublish == 1;

            int autoVerify = SafeParseInt(XmlParser.GetFirstItemByTag(node, "auto_verify"));
            observation.AutoVerify = autoVerify == 1;

            // The mapping is written to the database now, while the observation is only returned;
            // the mapping refers to it by the XML id.
            DynamicObservationMapping.CreateRecord(observation.Id, assessmentId);

            return observation;
        }

        public ReportControl GetReportControl(int assessmentId)
        {
            // The query blocks on .Result. Any exception from the query or the wait is swallowed
            // and reported as null.
            try
            {
                var reportControl = DatabaseInterface.Database.Table<ReportControl>().Where(control => (control.AssessmentId == assessmentId && control.Code == ControlCode)).FirstAsync().Result;
                return reportControl;
            }
            catch
            {
                return null;
            }
        }
    }
}
