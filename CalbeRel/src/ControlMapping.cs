using System;
using System.Collections.Generic;
using System.Json;
using SQLite;

namespace CalbeRel
{
    /// <summary>
    /// This becomes another fundamental class, needed to represent the relationship between
    /// "ReportControl" and "ControlTag" object instances.
    /// </summary>
    public class ControlMapping : ObservableTable<ControlMapping>
    {
        /// <summary>
        /// The local auto-increment Id is the key; the server XML supplies no id for a mapping.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int ReportControlId { get; set; }
        [Indexed]
        public int ControlTagId { get; set; }

        /// <summary>
        /// Polymorphs the object. Used when constructing Control Specific lists in report
        /// and to enable dragging them into Objectives that have a use the associated ControlTags. 
        /// </summary>
        public ReportControl LinkReportControl
        {
            get
            {
                // A missing row returns null; any exception, such as the database not being ready,
                // also returns null, so callers must handle null in both cases.
                try { return DatabaseInterface.Database.FindAsync<ReportControl>(ReportControlId).Result; }
                catch { return null; }  // Error could occur early during loading before database is initialized.
            }
        }

        /// <summary>
        /// Polymorhps the object as above. Used in Objective hotspots to automatically compile
        /// a list of recommendations for a generic objective.
        /// </summary>
		public ControlTag LinkControlTag 
        { 
            get
            {
                 try { return DatabaseInterface.Database.FindAsync<ControlTag>(ControlTagId).Result; }
                 catch { return null; }  // Error could occur early during loading before database is initialized.
            }
        }

        /// <summary>
        /// Data object reader
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static object CreateRecord(System.Xml.XmlNode node)
        {
            // Each parsed node becomes a new row, so loading the same XML twice inserts duplicate
            // links.
            ControlMapping mapping = new ControlMapping();

            // Element names are the other classes' XML tags; int.Parse throws if either one is
            // missing or not numeric.
            mapping.ReportControlId = int.Parse(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "ReportControl"));
            mapping.ControlTagId = int.Parse(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "ControlTag"));

            return mapping;
        }

        /// <summary>
        /// XML tag of this structure on server file.
        /// </summary>
        /// <returns></returns>
        public static string XmlTag()
        {
            return "Mapping";
        }

        /// <summary>
        /// Do create the json string.
        /// </summary>
        /// <param name="lstMappingsUpdated"></param>
        /// <returns></returns>
        public static String GetJsonStringSpecifiedObjects( List<ControlMapping> lstMappingsUpdated )
        {
            // Returns null rather than an empty object when the list is empty, so callers must
            // check for null before uploading.
            if (lstMappingsUpdated.Count == 0)
            {
                return null;
            }

            JsonObject jsonObjectMappings = new JsonObject();
            JsonObject jsonObjectControls = new JsonObject();

            foreach (var mapping in lstMappingsUpdated)
            {
                JsonObject jsonObjectControl = new JsonObject();
                jsonObjectControl.Add("report_control_id", mapping.ReportControlId);
                jsonObjectControl.Add("control_tag_id", mapping.ControlTagId);
                // Keyed by the local mapping Id, which means nothing on the server; the ids that
                // matter are the two values inside each entry.
                jsonObjectControls.Add(mapping.Id.ToString(), jsonObjectControl);
            }
            jsonObjectMappings.Add("ControlMapping", jsonObjectControls);
            return jsonObjectMappings.ToString();
        }
    }
}
