/*
 * Builds a User row from an XML node and, along the way, creates ExcludedStockSentenceField
 * records from a nested list. CreateRecord reads the fields by tag, leaves the password empty and
 * processes the exclusion rows. It then returns null unless the node gave a non-zero id, a
 * non-empty username and a non-null session id.
 */
using System.Xml;
using SQLite;
using System.Web;
using DatabaseUtility;

namespace CalbeRel
{
    public class User : ObservableTable<User>
    {
        [PrimaryKey]
        public int Id { get; set; }
        [MaxLength(61)]
        public string Name { get; set; }
        [MaxLength(40)]
        public string Username { get; set; }
        public string Password { get; set; }
        [MaxLength(64)]
        public string EMail { get; set; }
        [MaxLength(20)]
        public string PhoneNumber { get; set; }
        public string SessionID { get; set; }
        /// <summary>
        /// CreateRecord does not set this or ActiveAssessmentID, so a freshly parsed user has 0 in
        /// both.
        /// </summary>
        public int ActiveTaskDetailsID { get; set; }
        public int ActiveAssessmentID { get; set; }

        public static object CreateRecord(XmlNode node)
        {
            User user = new User();

            // int.Parse throws on a missing or non-numeric id, before the validity check below can
            // return null.
            user.Id    = int.Parse(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "id"));
            user.Name  = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "name");
            user.Username  = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "username");
            // Password is never read from the XML; it always starts empty here.
            user.Password  = "";
            user.EMail     = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "email");
            user.PhoneNumber   = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "phone");
            user.SessionID = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "session_id");

            XmlElement xmlSICols = XmlParser.GetFirstElementByTag(node, "exclude_site_information_stock_sentence_fields");
            if (xmlSICols != null)
            {
                XmlNodeList cols = xmlSICols.GetElementsByTagName("rows");
                if (cols.Count > 0)
                {
                    // These records are created before the validity check, so they are created
                    // even when the method returns null.
                    foreach (XmlNode col in cols)
                    {
                        ExcludedStockSentenceField.CreateRecord(col);
                    }
                }
            }

            // Only a null SessionID is rejected, so an empty session id still passes; for example
            // id 5, username "a" and session "" return a user.
            if (user.Id == 0 || user.Username == null || user.Username == "" || user.SessionID == null)
            {
                return null;
            }
            else
            {
                return user;
            }
        }

        public override string ToString()
        {
            return string.Format("[User: Id={0}, Name={1}, Username={2}, PhoneNumber={3}]",
                Id, Name, Username, PhoneNumber);
        }
    }
}
