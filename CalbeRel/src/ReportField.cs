/*
 * Describes one report question with its wizard placement, answer type, tag lists and show/control
 * conditions, as stored in SQLite. CreateAssessmentRecord builds a record from an XML node for a
 * given assessment and derives the conditional-logic and mandatory flags from the parsed values.
 * GetTagList later reads the yes or no tag string and extracts the include or exclude segment
 * chosen by the caller.
 */
using System;
using System.Xml;
using DatabaseUtility;
using SQLite;

namespace CalbeRel
{
    /// <summary>
    /// Class representing a field from the report, enhanced with extra data needed for the wizard to function
    /// </summary>
    public class ReportField
    {
        public const string XmlTag = "ReportField";

        /// <summary>
        /// Local SQLite key; Id holds the value read from the XML.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int InternalId { get; set; }

        public int Id { get; set; }
        public int AssessmentId { get; set; }
        public int Order { get; set; }
        [MaxLength(50)]
        public string ReportLabel { get; set; }
        [MaxLength(20)]
        public string Wizard { get; set; }
        [MaxLength(50)]
        public string WizardStep { get; set; }
        [MaxLength(100)]
        public string WizardPrompt { get; set; }
        [MaxLength(50)]
        public string Field { get; set; }
        [MaxLength(20)]
        public string Type { get; set; }
        [MaxLength(50)]
        public string OptionsSource { get; set;}
        public string DefaultData { get; set;}
        //core calls
        public string YesTags { get; set; }
        public string NoTags { get; set; }
        //conditional on question
        public bool HasQuestionConditionalLogic { get; set; }
        public bool HasControlConditionalLogic { get; set; }
        public int ParentId { get; set; }
        public string ShowLogicOperator { get; set;}
        public string ShowLogicValue { get; set; }
        //conditional on control
        public string ControlLogic { get; set; }
        public string ControlLogicOperator { get; set; }
        public string ControlLogicValue { get; set; }
        //mandatory control
        public bool IsMandatory { get; set; }
        //hide control
        public bool IsHidden { get; set; }

        public static object CreateAssessmentRecord(XmlNode node, int iAssessmentId)
        {
            ReportField rf = new ReportField();

            // int.Parse requires the id, parent_id, order and mandatory elements to be numeric
            // text, otherwise this throws; the string fields are copied as returned.
            rf.Id = int.Parse(XmlParser.GetFirstItemByTag(node, "id"));
            rf.AssessmentId = iAssessmentId;
            rf.ParentId = int.Parse(XmlParser.GetFirstItemByTag(node, "parent_id"));
            rf.ShowLogicOperator = XmlParser.GetFirstItemByTag(node, "show_logic_operator");
            rf.ShowLogicValue = XmlParser.GetFirstItemByTag(node, "show_logic_value");
            // Question logic needs both a parent (non-zero ParentId) and an operator; e.g. parent
            // 12 with an empty operator gives false.
            rf.HasQuestionConditionalLogic = rf.ParentId != 0 && !string.IsNullOrEmpty(rf.ShowLogicOperator);
            rf.Order = int.Parse(XmlParser.GetFirstItemByTag(node, "order"));
            rf.ReportLabel = XmlParser.GetFirstItemByTag(node, "report_label");
            rf.Wizard = XmlParser.GetFirstItemByTag(node, "wizard");
            rf.WizardStep = XmlParser.GetFirstItemByTag(node, "wizard_step");
            rf.WizardPrompt = XmlParser.GetFirstItemByTag(node, "wizard_prompt");
            rf.Field = XmlParser.GetFirstItemByTag(node, "field");
            rf.Type = XmlParser.GetFirstItemByTag(node, "type");
            rf.OptionsSource = XmlParser.GetFirstItemByTag(node, "options_source");
            rf.DefaultData = null;
            rf.ControlLogic = XmlParser.GetFirstItemByTag(node, "logic");
            rf.ControlLogicOperator = XmlParser.GetFirstItemByTag(node, "logic_operator");
            rf.ControlLogicValue = XmlParser.GetFirstItemByTag(node, "logic_value");
            // Control logic depends only on the operator being present, regardless of ControlLogic
            // or ControlLogicValue.
            rf.HasControlConditionalLogic = !(string.IsNullOrEmpty(rf.ControlLogicOperator));
            rf.YesTags = XmlParser.GetFirstItemByTag(node, "yes_tag");
            rf.NoTags = XmlParser.GetFirstItemByTag(node, "no_tag");

            int iMandatory = int.Parse(XmlParser.GetFirstItemByTag(node, "mandatory"));
           
            // Only the value 1 marks the field mandatory; 0, 2 or any other number gives false.
            rf.IsMandatory = iMandatory == 1;
            rf.IsHidden = false;

            return rf;
        }

        /// <summary>
        /// Returns the text after include| or exclude| up to the next comma, or null when the
        /// chosen list is null or lacks that prefix.
        /// </summary>
        public string GetTagList(bool answer, bool useIncludeHook)
        {
            string ret = null;
            string list;
            if (answer)
            {
                list = YesTags;
            }
            else
            {
                list = NoTags;
            }

            string incExc;
            if (useIncludeHook)
            {
                incExc = "include|";
            }
            else
            {
                incExc = "exclude|";
            }

            int start = 0;
            int end = 0;
            if (list != null)
            {
                start = list.IndexOf(incExc, end);

                if (start != -1)
                {
                    // Both prefixes are 8 characters long, so this skips past the prefix to the
                    // first tag character.
                    start = start + 8;
                }
                else
                {
                    return ret;
                }

                // E.g. "include|a;b,exclude|c": include gives start 8, comma at 11, result "a;b";
                // exclude gives start 20, no comma, result "c".
                end = list.IndexOf(',', start);
                if (end != -1)
                {
                    ret = list.Substring(start, end - start);
                }
                else
                {
                    ret = list.Substring(start);
                }
            }
            return ret;
        }
    }
}
