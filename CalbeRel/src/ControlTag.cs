using System;
using System.Linq.Expressions;
using DatabaseUtility;
using SQLite;

namespace CalbeRel
{
    /// <summary>
    /// Tag that links findings to a named group within a category; rows are loaded from server XML.
    /// </summary>
    public class ControlTag : System.IComparable
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int ControlGroupId { get; set; }

        public string Name { get; set; }
        
        public int StructureHookId { get; set; }
        public string PropertyStructureHook { get; set; }
        public static object CreateRecord(System.Xml.XmlNode node)
        {
            ControlTag ct = new ControlTag();
                
            ct.Id = int.Parse(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "id"));
            String sCategory = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "category");
            String sGroupName = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "group");
            // Resolving the group inserts the group and its category rows when they do not exist
            // yet, so parsing writes to the database.
            ct.ControlGroupId = ControlTagGroup.FindOrCreateId(sGroupName, sCategory);
             
            ct.Name = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "name");
            // Throws if the category element is missing. Property tags keep the raw structure_hook
            // text; all other categories store it as an integer.
            if( sCategory.Equals("Property") )
            {
                ct.PropertyStructureHook = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "structure_hook");
            }
            else
            {
                // A missing or non-numeric hook is stored as 0 rather than failing the load.
                ct.StructureHookId = SafeParseInt(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "structure_hook"));
            }
            return ct;
        }
      
        private static int SafeParseInt( String sXmlValue )
        {
            int iValue;
            if (Int32.TryParse(sXmlValue, out iValue))
            {
                return iValue;
            }
            return 0;
        }

        /// <summary>
        /// Get name of tag in server xml database.
        /// </summary>
        /// <returns></returns>
        public static string XmlTag()
        {
            return "ControlTag";
        }

        public int CompareTo(object obj)
        {
            ControlTag control2 = obj as ControlTag;
            if (control2 == null) return 0;
            // Throws if this tag's Name is null.
            return (Name.CompareTo(control2.Name));
        }
    }

    /// <summary>
    /// Needed to separate into groups like 
    /// "Fire", "Control access to unused internal communications", etc.
    /// </summary>
    public class ControlTagGroup : ObservableTable<ControlTagGroup>
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ControlCategoryId { get; set; }
        [MaxLength(50)]
        public string Group { get; set; }
        /// <summary>
        /// When parsing we must lookup "current" row id. Only adds new row if not already found.
        /// Often called multiple times with same values.
        /// </summary>
        /// <param name="sGroupName"></param>
        /// <param name="sControlCategory"></param>
        /// <returns></returns>
        public static int FindOrCreateId(string sGroupName, string sControlCategory)
        {
            // Groups are matched by name only, so the same group name under two categories shares
            // one row and keeps the category of whichever was inserted first.
            ControlTagGroup tmpGroup = DatabaseInterface.Database.Table<ControlTagGroup>().Where(gp => gp.Group == sGroupName).FirstOrDefaultAsync().Result;
            if (tmpGroup == null)
            {
                tmpGroup = new ControlTagGroup();
                tmpGroup.ControlCategoryId = ControlTagCategory.FindOrCreateId(sControlCategory);
                tmpGroup.Group = sGroupName;
                DatabaseInterface.InsertRecord(tmpGroup);
            }
            // Relies on InsertRecord filling the auto-increment Id on the new row; otherwise
            // callers would receive 0.
            return tmpGroup.Id;
        }
    }

    /// <summary>
    /// Looking at the schema, we have figured out two discrete categories "Prevention Measure" and "Property" and so we must separate things
    /// </summary>
    public class ControlTagCategory : ObservableTable<ControlTagCategory> 
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [MaxLength(20)]
        public string Category { get; set; }
        public static int FindOrCreateId(string sCategoryName)
        {
            // Matching is exact and case-sensitive, so "Property" and "property" produce separate
            // rows.
            ControlTagCategory category = DatabaseInterface.Database.Table<ControlTagCategory>().Where(cat => cat.Category == sCategoryName).FirstOrDefaultAsync().Result;
            if (category == null)
            {
                category = new ControlTagCategory();
                category.Category = sCategoryName;
                DatabaseInterface.InsertRecord(category);
            }
            return category.Id;
        }
    }
}
