/*
 * Turns one XML node into a single flat Assessment row. It reads the node's sections in turn:
 * assessment, property, client company, quote contact and historic negative observations. Text
 * fields are copied as they come, and ids are converted to integers. The observation id list goes
 * through CheckList before it is stored, and both file paths are left null for the caller to fill.
 */
using System;
using System.Xml;
using DatabaseUtility;
using SQLite;

namespace CalbeRel
{
    /// <summary>
    /// Built from a "details" element holding Assessment, Property, ClientCompany, QuoteContact and
    /// HistoricNegativeObservation children.
    /// </summary>
    public class Assessment:ObservableTable<Assessment>
    {
        public const string XmlTag = "details";

        /// <summary>
        /// The primary key is copied from the assessment element's id, not generated locally, so
        /// the same server assessment always maps to the same key.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Id of property
        /// </summary>
        public int PropertyId { get; set; }
        public string PropertyName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Town { get; set; }
        public string County { get; set; }
        public string Postcode { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// PropertyPhotoId and CompanyLogoId hold the ids from the XML. The matching FilePath
        /// properties are separate columns that CreateRecord does not set from the XML.
        /// </summary>
        public int PropertyPhotoId { get; set; }
        public string PropertyPhotoFilePath { get; set; }

        public int CompanyId { get; set; }
        public string CompanyName { get; set; }
        public int CompanyLogoId { get; set; }
        public string CompanyLogoFilePath { get; set; }
        public int RiskWiseId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string JobTitle { get; set; }
        public string Email { get; set; }
        public string Telephone { get; set; }
        public string MobilePhone { get; set; }

        /// <summary>
        /// Holds comma-separated observation ids as one text column rather than as related rows.
        /// CheckList passes null or empty input through unchanged, so this can be null or empty.
        /// </summary>
        public string ObservationRelatedList { get; set; }

        /// <summary>
        /// Builds the record as it reads, but if any int.Parse throws, nothing is returned. The
        /// result is typed as object, so callers must cast it back to Assessment.
        /// </summary>
        public static object CreateRecord(XmlNode node)
        {
            Assessment asm = new Assessment();

            // Only the id is read from the assessment section. Every other field comes from the
            // sibling sections below.
            XmlElement assessmentNode = XmlParser.GetFirstElementByTag(node, "Assessment");
            // The assessment id, property id and photo id use int.Parse, so they must be present
            // and numeric.
            asm.Id = int.Parse(XmlParser.GetFirstItemByTag(assessmentNode, "id"));

            XmlElement propertyNode = XmlParser.GetFirstElementByTag(node, "Property");
            asm.PropertyId = int.Parse(XmlParser.GetFirstItemByTag(propertyNode, "id"));
            asm.PropertyName = XmlParser.GetFirstItemByTag(propertyNode, "name");
            asm.Address1 = XmlParser.GetFirstItemByTag(propertyNode, "address_1");
            asm.Address2 = XmlParser.GetFirstItemByTag(propertyNode, "address_2");
            asm.Town = XmlParser.GetFirstItemByTag(propertyNode, "town");
            asm.County = XmlParser.GetFirstItemByTag(propertyNode, "county");
            asm.Postcode = XmlParser.GetFirstItemByTag(propertyNode, "postcode");
            asm.Country = XmlParser.GetFirstItemByTag(propertyNode, "country");
            asm.PropertyPhotoId = int.Parse(XmlParser.GetFirstItemByTag(propertyNode, "photo"));

            XmlElement clientCompanyNode = XmlParser.GetFirstElementByTag(node, "ClientCompany");
            string sClientId = XmlParser.GetFirstItemByTag(clientCompanyNode, "id");
            // The company, logo and riskwise ids become 0 when empty or missing. A non-numeric
            // value still throws.
            asm.CompanyId = string.IsNullOrEmpty(sClientId) ? 0 : int.Parse(sClientId);
            asm.CompanyName = XmlParser.GetFirstItemByTag(clientCompanyNode, "name");
            string sLogoId = XmlParser.GetFirstItemByTag(clientCompanyNode, "logo");
            asm.CompanyLogoId = string.IsNullOrEmpty(sLogoId) ? 0 : int.Parse(sLogoId);
            // For example, an empty riskwise_id gives 0, and "12" gives 12.
            string sRWId =  XmlParser.GetFirstItemByTag(clientCompanyNode, "riskwise_id");
            asm.RiskWiseId = string.IsNullOrEmpty(sRWId) ? 0 : int.Parse(sRWId);

            XmlElement quoteContactNode = XmlParser.GetFirstElementByTag(node, "QuoteContact");

            // Contact values are stored exactly as returned, with no trimming or format checks.
            asm.FirstName = XmlParser.GetFirstItemByTag(quoteContactNode, "f_name");
            asm.LastName = XmlParser.GetFirstItemByTag(quoteContactNode, "l_name");
            asm.JobTitle = XmlParser.GetFirstItemByTag(quoteContactNode, "job_title");
            asm.Email = XmlParser.GetFirstItemByTag(quoteContactNode, "email");
            asm.Telephone = XmlParser.GetFirstItemByTag(quoteContactNode, "telephone");
            asm.MobilePhone = XmlParser.GetFirstItemByTag(quoteContactNode, "phone_mobile");

            // File paths always start null. Only the photo and logo ids come from the XML.
            asm.PropertyPhotoFilePath = null;
            asm.CompanyLogoFilePath = null;

            XmlElement historicNegativeObservationNode = XmlParser.GetFirstElementByTag(node, "HistoricNegativeObservation");
            string idList = XmlParser.GetFirstItemByTag(historicNegativeObservationNode, "ids");
            // A single trailing comma is removed, so "3,7,9," becomes "3,7,9".
            string obsList = CheckList(idList);
            asm.ObservationRelatedList = obsList;

            return asm;

        }
        /// <summary>
        /// Removes at most one trailing comma, so "5,," becomes "5,". Null or empty input is
        /// returned unchanged.
        /// </summary>
        private static string CheckList(string list)
        {
            if (!string.IsNullOrEmpty(list))
            {
                // This is reached only when the list is non-empty, so Length - 1 is at least 0.
                // Substring then yields just the last character.
                string lastChar = list.Substring(list.Length - 1);
                if (lastChar.Equals(","))
                {
                    // Only one comma is dropped and there is no loop. A list of just "," becomes
                    // an empty string.
                    list = list.Substring(0, list.Length - 1);
                }
            }
            return list;
        }


    }
}
