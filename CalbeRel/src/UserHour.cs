/*
 * Builds a stored row holding an id and a name from one XML element; XmlTag returns the element
 * name paired with this type.
 */
using SQLite;

using DatabaseUtility;

using System.Xml;

namespace CalbeRel
{
    public class UserHour : ObservableTable<UserHour>
    {
        [PrimaryKey]
        public int Id { get; set; }
        [MaxLength(20)]
        public string Name { get; set; }

        public static object CreateRecord(XmlNode node)
        {
            UserHour oRet = new UserHour();

            // int.Parse throws when the id text is not an integer; the name text is stored as
            // returned.
            oRet.Id = int.Parse(XmlParser.GetFirstItemByTag(node, "id"));
            oRet.Name = XmlParser.GetFirstItemByTag(node, "name");

            return oRet;
        }

        public static string XmlTag() { return "UserHour"; }
    }
}
