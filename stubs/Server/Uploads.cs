// Part of the stand-in for the maker's portal, which can't be had here: the uploads that change its data
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;

namespace Portal
{
	// A payload the portal won't take; its message goes back as <message>.
	public class UploadException : Exception
	{
		public UploadException(string sMessage)
			: base(sMessage)
		{
		}
	}

	public partial class PortalServer
	{
		private static readonly HashSet<string> s_uploads = new HashSet<string>
		{
			"status_check", "stock_sentences", "site_info_stock_sentences", "report_controls", "control_tag_mappings",
			"report_observation", "report_data", "data_tables", "assessment_file", "property_file", "historic_negative_observations_config"
		};

		// Reply: success 1 with an <id><old/><new/></id> for each record given a new id (a file
		// upload: <id>NEWID</id>), or success 0 with the reason; nothing is kept from a failed upload.
		private string Upload(string sEndpoint, string sArg, int iUserId, string sContentType, byte[] abBody)
		{
			if (sEndpoint == "status_check")
			{
				return new Reply().Element("status", "ok").Finish(true);
			}

			Multipart part = Multipart.Parse(sContentType, abBody);
			lock (m_store.Lock)
			{
				Dictionary<string, List<Row>> snapshot = m_store.Snapshot();
				try
				{
					Reply reply = new Reply().Element("success", 1);
					List<int> lstIds = Store.ToIds(sArg);
					Row assessment = lstIds.Count > 0 ? m_store.Find("assessments", lstIds[0]) : null;
					if (assessment == null && sEndpoint != "stock_sentences")
					{
						throw new UploadException("Assessment " + sArg.Split('/')[0] + " not found");
					}
					if (sEndpoint == "assessment_file" || sEndpoint == "property_file")
					{
						return reply.Element("id", UploadFile(assessment, part, sEndpoint == "property_file")).Finish(true);
					}

					JsonElement json = ParseJson(part.Text());
					Dictionary<long, long> ids = new Dictionary<long, long>();
					switch (sEndpoint)
					{
						case "stock_sentences":
							UploadSentences(json, "ControlSentenceList", ids, new Row { ["user_id"] = iUserId.ToString(), ["client_company_id"] = "0" });
							break;
						case "site_info_stock_sentences":
							UploadSentences(json, "SiteInfoSentenceList", ids, new Row { ["user_id"] = iUserId.ToString(), ["assessment_id"] = assessment.Get("id"), ["client_company_id"] = "0" });
							break;
						case "report_controls":
							UploadReportControls(json, assessment, ids);
							break;
						case "control_tag_mappings":
							UploadControlMappings(json, assessment);
							break;
						case "report_observation":
							UploadObservations(json, assessment, ids);
							break;
						case "report_data":
							UploadReportData(json, assessment);
							break;
						case "data_tables":
							UploadDataTables(json, assessment, ids);
							break;
						case "historic_negative_observations_config":
							assessment["related"] = string.Join(",", Store.ToIds(Text(json, "related_assessments")).Where(id => id > 0));
							break;
					}
					foreach (KeyValuePair<long, long> id in ids)
					{
						reply.Open("id").Element("old", id.Key).Element("new", id.Value).Close("id");
					}
					return reply.Finish(true);
				}
				catch (Exception e) when (e is UploadException || e is JsonException)
				{
					m_store.Restore(snapshot);
					return new Reply().Element("success", 0).Element("message", e.Message).Finish(true);
				}
			}
		}

		// The JSON of a body that is raw JSON or data=JSON (raw or URL-encoded).
		private static JsonElement ParseJson(string sText)
		{
			sText = (sText ?? string.Empty).Trim().TrimStart('\uFEFF');
			if (sText.StartsWith("data=", StringComparison.Ordinal))
			{
				sText = sText.Substring(5);
			}
			if (sText.StartsWith("%7B", StringComparison.OrdinalIgnoreCase))
			{
				sText = WebUtility.UrlDecode(sText);
			}
			if (sText.Length == 0)
			{
				throw new UploadException("The upload is empty");
			}
			using (JsonDocument document = JsonDocument.Parse(sText))
			{
				return document.RootElement.Clone();
			}
		}

		private static JsonElement Child(JsonElement parent, string sName)
		{
			JsonElement child;
			if (parent.ValueKind != JsonValueKind.Object || !parent.TryGetProperty(sName, out child) || child.ValueKind != JsonValueKind.Object)
			{
				throw new UploadException("The upload has no " + sName);
			}
			return child;
		}

		// Each member of an object keyed by a (local or server) id, with that id.
		private static IEnumerable<KeyValuePair<long, JsonElement>> Entries(JsonElement parent)
		{
			List<KeyValuePair<long, JsonElement>> lstEntries = new List<KeyValuePair<long, JsonElement>>();
			foreach (JsonProperty member in parent.EnumerateObject())
			{
				long liId;
				if (!long.TryParse(member.Name, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out liId) || member.Value.ValueKind != JsonValueKind.Object)
				{
					throw new UploadException("Bad record " + member.Name);
				}
				lstEntries.Add(new KeyValuePair<long, JsonElement>(liId, member.Value));
			}
			return lstEntries;
		}

		// A member as text, whether sent as a string, a number or a boolean; null or missing is "".
		private static string Text(JsonElement parent, string sName)
		{
			JsonElement value;
			if (parent.ValueKind != JsonValueKind.Object || !parent.TryGetProperty(sName, out value))
			{
				return string.Empty;
			}
			switch (value.ValueKind)
			{
				case JsonValueKind.String:
					return value.GetString();
				case JsonValueKind.Number:
					return value.GetRawText();
				case JsonValueKind.True:
					return "1";
				case JsonValueKind.False:
					return "0";
				default:
					return string.Empty;
			}
		}

		private static string Number(JsonElement parent, string sName)
		{
			return Store.ToInt(Text(parent, sName)).ToString(CultureInfo.InvariantCulture);
		}

		private static string Flag(JsonElement parent, string sName)
		{
			string sValue = Text(parent, sName).Trim();
			return Store.ToInt(sValue) != 0 || string.Equals(sValue, "true", StringComparison.OrdinalIgnoreCase) ? "1" : "0";
		}

		// New stock sentences (control or site information), each a copy of the fixed columns given
		private void UploadSentences(JsonElement json, string sList, Dictionary<long, long> ids, Row fixedColumns)
		{
			foreach (KeyValuePair<long, JsonElement> entry in Entries(Child(json, sList)))
			{
				string sTable = sList == "ControlSentenceList" ? "stock_sentences" : "site_info_sentences";
				Row sentence = new Row(fixedColumns) { ["id"] = m_store.NextId(sTable).ToString() };
				m_store.Add(sTable, sentence);
				sentence["detail"] = Text(entry.Value, "detail");
				if (sList == "ControlSentenceList")
				{
					sentence["code"] = Text(entry.Value, "code");
					sentence["positive"] = Flag(entry.Value, "positive");
				}
				else
				{
					sentence["report_field_id"] = Number(entry.Value, "fieldId");
					sentence["status"] = Text(entry.Value, "status").Length > 0 ? Text(entry.Value, "status") : "Custom";
					sentence["global"] = Flag(entry.Value, "global");
				}
				ids[entry.Key] = sentence.Int("id");
			}
		}

		// Known controls of the assessment are updated; any other id is a new control.
		private void UploadReportControls(JsonElement json, Row assessment, Dictionary<long, long> ids)
		{
			foreach (KeyValuePair<long, JsonElement> entry in Entries(Child(json, "ReportControl")))
			{
				Row control = entry.Key > 0 ? m_store.Where("report_controls", "assessment_id", assessment.Get("id")).FirstOrDefault(c => c.Is("id", entry.Key)) : null;
				if (control == null)
				{
					control = m_store.Add("report_controls", new Row { ["id"] = m_store.NextId("report_controls").ToString(), ["assessment_id"] = assessment.Get("id"), ["control_id"] = "0" });
					ids[entry.Key] = control.Int("id");
				}
				int iControlId = Store.ToInt(Text(entry.Value, "controlid"));
				if (iControlId != 0)
				{
					control["control_id"] = iControlId.ToString();
				}
				else if (control.Int("control_id") == 0)
				{
					control["control_id"] = m_store.NextId("report_controls", "control_id").ToString();
				}
				control["code"] = Text(entry.Value, "code");
				control["detail"] = Text(entry.Value, "detail");
				control["status"] = Text(entry.Value, "status");
				control["included"] = Flag(entry.Value, "included");
				control["custom"] = Flag(entry.Value, "custom");
			}
		}

		// Each report control named in the upload gets exactly the tags uploaded for it.
		private void UploadControlMappings(JsonElement json, Row assessment)
		{
			List<KeyValuePair<string, string>> lstPairs = new List<KeyValuePair<string, string>>();
			foreach (KeyValuePair<long, JsonElement> entry in Entries(Child(json, "ControlMapping")))
			{
				string sControl = Number(entry.Value, "report_control_id");
				string sTag = Number(entry.Value, "control_tag_id");
				if (!m_store.Where("report_controls", "assessment_id", assessment.Get("id")).Any(c => c.Is("id", sControl)))
				{
					throw new UploadException("Report control " + sControl + " is not in assessment " + assessment.Get("id"));
				}
				if (m_store.Find("control_tags", sTag) == null)
				{
					throw new UploadException("Unknown control tag " + sTag);
				}
				lstPairs.Add(new KeyValuePair<string, string>(sControl, sTag));
			}
			HashSet<string> controls = new HashSet<string>(lstPairs.Select(p => p.Key));
			m_store.Table("control_mappings").RemoveAll(m => controls.Contains(m.Get("report_control_id")));
			foreach (KeyValuePair<string, string> pair in lstPairs.Distinct())
			{
				m_store.Add("control_mappings", new Row { ["id"] = m_store.NextId("control_mappings").ToString(), ["report_control_id"] = pair.Key, ["control_tag_id"] = pair.Value });
			}
		}

		// The assessment's observations become the uploaded set: absent ones go, unknown ids are new.
		private void UploadObservations(JsonElement json, Row assessment, Dictionary<long, long> ids)
		{
			HashSet<string> kept = new HashSet<string>();
			string sAssessmentId = assessment.Get("id");
			foreach (KeyValuePair<long, JsonElement> entry in Entries(Child(json, "ReportObservations")))
			{
				Row observation = entry.Key > 0 ? m_store.Where("observations", "assessment_id", sAssessmentId).FirstOrDefault(o => o.Is("id", entry.Key)) : null;
				if (observation == null)
				{
					observation = m_store.Add("observations", new Row { ["id"] = m_store.NextId("observations").ToString(), ["assessment_id"] = sAssessmentId, ["exec_summary"] = "0" });
					ids[entry.Key] = observation.Int("id");
				}
				JsonElement values = entry.Value;
				observation["control_id"] = Number(values, "controlid");
				observation["report_control_id"] = Number(values, "reportcontrolid");
				observation["type"] = Text(values, "type");
				observation["problem"] = Text(values, "problem");
				observation["problem_file"] = FileList(Text(values, "problemfiles"));
				observation["solution"] = Text(values, "solution");
				observation["solution_file"] = FileList(Text(values, "solutionfiles"));
				observation["action_priority_id"] = Number(values, "actionpriorityid");
				observation["action_period"] = Number(values, "actionperiod");
				observation["comments"] = Text(values, "comments");
				observation["comments_file"] = FileList(Text(values, "commentsfiles"));
				observation["publish"] = Number(values, "publishinpdf");
				observation["resolved"] = Number(values, "resolved");
				observation["resolution"] = Text(values, "resolution");
				observation["opportunity"] = Text(values, "commercialopportunity");
				if (observation["opportunity"].Length == 0)
				{
					observation.Remove("opportunity");
				}
				kept.Add(observation.Get("id"));
			}
			m_store.Table("observations").RemoveAll(o => o.Is("assessment_id", sAssessmentId) && !kept.Contains(o.Get("id")));
		}

		// The ids of a list such as "5003,-2" that are stored files.
		private string FileList(string sList)
		{
			return string.Join(",", Store.ToIds(sList).Where(id => m_store.Find("files", id) != null));
		}

		private void UploadReportData(JsonElement json, Row assessment)
		{
			string sAssessmentId = assessment.Get("id");
			HashSet<string> fields = new HashSet<string>(m_store.Where("report_fields", "assessment_id", sAssessmentId).Select(f => f.Get("field")));
			foreach (KeyValuePair<long, JsonElement> entry in Entries(Child(json, "ReportData")))
			{
				string sField = Text(entry.Value, "field");
				if (!fields.Contains(sField))
				{
					throw new UploadException("Assessment " + sAssessmentId + " has no field " + sField);
				}
				Row data = m_store.Where("report_data", "assessment_id", sAssessmentId).FirstOrDefault(d => d.Is("field", sField))
					?? m_store.Add("report_data", new Row { ["assessment_id"] = sAssessmentId, ["field"] = sField });
				data["value"] = Text(entry.Value, "value");
			}
		}

		// Rows by table key: known rows are updated or (deleted 1) removed; a negative key is a new
		// row, whose new id also goes into field 1.
		private void UploadDataTables(JsonElement json, Row assessment, Dictionary<long, long> ids)
		{
			if (json.ValueKind != JsonValueKind.Object)
			{
				throw new UploadException("The upload is not a set of data tables");
			}
			foreach (JsonProperty tableMember in json.EnumerateObject())
			{
				Row table = m_store.Where("data_tables", "assessment_id", assessment.Get("id")).FirstOrDefault(t => t.Is("key", tableMember.Name));
				if (table == null || tableMember.Value.ValueKind != JsonValueKind.Object)
				{
					throw new UploadException("Assessment " + assessment.Get("id") + " has no data table " + tableMember.Name);
				}
				Dictionary<string, string> columns = m_store.Where("data_table_fields", "table_id", table.Get("id")).Where(f => f.Int("id") > 1)
					.ToDictionary(f => f.Get("name"), f => "field_" + f.Get("id"));
				List<Row> lstRows = m_store.Table("data_table_rows");
				foreach (KeyValuePair<long, JsonElement> entry in Entries(tableMember.Value))
				{
					bool bDeleted = Flag(entry.Value, "deleted") == "1";
					Row row = entry.Key > 0 ? lstRows.FirstOrDefault(r => r.Is("table_id", table.Get("id")) && r.Is("id", entry.Key)) : null;
					if (bDeleted)
					{
						if (row != null)
						{
							lstRows.Remove(row);
						}
						continue;
					}
					if (row == null)
					{
						row = m_store.Add("data_table_rows", new Row { ["table_id"] = table.Get("id"), ["id"] = m_store.NextId("data_table_rows").ToString() });
						ids[entry.Key] = row.Int("id");
					}
					foreach (JsonProperty cell in entry.Value.EnumerateObject())
					{
						string sColumn;
						if (columns.TryGetValue(cell.Name, out sColumn))
						{
							row[sColumn] = Text(entry.Value, cell.Name);
						}
					}
				}
			}
		}

		// The file becomes a new file of the assessment, replacing one of the same name; a property
		// file also becomes the property's photo.
		private int UploadFile(Row assessment, Multipart part, bool bPropertyPhoto)
		{
			string sName = Path.GetFileName((part.FileName ?? string.Empty).Replace('\\', '/'));
			if (part.Content.Length == 0)
			{
				throw new UploadException("The uploaded file is empty");
			}
			int iId = m_store.NextId("files");
			if (sName.Length == 0)
			{
				sName = "upload-" + iId;
			}
			foreach (Row old in m_store.Where("files", "assessment_id", assessment.Get("id")).Where(f => f.Is("name", sName)))
			{
				m_store.Table("files").Remove(old);
				File.Delete(Path.Combine(m_store.FileFolder, old.Get("path")));
			}
			string sPath = iId + "-" + sName;
			File.WriteAllBytes(Path.Combine(m_store.FileFolder, sPath), part.Content);
			m_store.Add("files", new Row { ["id"] = iId.ToString(), ["assessment_id"] = assessment.Get("id"), ["name"] = sName, ["path"] = sPath });
			if (bPropertyPhoto)
			{
				Row property = m_store.Find("properties", assessment.Get("property_id"));
				if (property != null)
				{
					property["photo"] = iId.ToString();
				}
			}
			return iId;
		}

	}
}
