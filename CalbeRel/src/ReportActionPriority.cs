/*
 * Maps one XML element onto a stored report action priority row, and lets a list of these rows be
 * sorted by Order.
 */
using System;
using SQLite;

using System.Xml;

using DatabaseUtility;

namespace CalbeRel
{
    public class ReportActionPriority : IComparable<ReportActionPriority>
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int AssessmentId { get; set; }
        public int ClientCompanyId { get; set; }
        [MaxLength(50)]
        public string Name { get; set; }
        public int PeriodDays { get; set; }
        public int Order { get; set; }

        /// <summary>
        /// Reads id, name, period_days and order from the node's child tags; AssessmentId comes
        /// from the caller, and int.Parse throws when numeric text is malformed.
        /// </summary>
        public static object CreateRecord(XmlNode node, int iAssessmentId)
        {
            ReportActionPriority oRet = new ReportActionPriority();

            oRet.Id = int.Parse(XmlParser.GetFirstItemByTag(node, "id"));
            oRet.AssessmentId = iAssessmentId;
            oRet.Name = XmlParser.GetFirstItemByTag(node, "name");
            oRet.PeriodDays = int.Parse(XmlParser.GetFirstItemByTag(node, "period_days"));
            oRet.Order = int.Parse(XmlParser.GetFirstItemByTag(node, "order"));
            
            return oRet;
        }

        public int CompareTo(ReportActionPriority other)
        {
            // Negative when this Order is lower, e.g. 1 versus 3 gives -2, so ascending sorts put
            // low Order first.
            return Order - other.Order;
        }

        public static string XmlTag() { return "ReportActionPriority"; }
    }
}
