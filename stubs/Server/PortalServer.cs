// Part of the stand-in for the maker's portal, which can't be had here: the HTTP server and its downloads
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Portal
{
	// Serves the portal's mobile/ and mobile_upload/ addresses on http://127.0.0.1:port/ from a
	// Store of its own: a login opens a session (cookie s2Secure), later calls are answered only
	// for a live session, downloads are built from the store and uploads change it.
	public partial class PortalServer : IDisposable
	{
		private const string SESSION_COOKIE = "s2Secure";
		private const string XML_TYPE = "application/xml; charset=utf-8";

		private static readonly UTF8Encoding s_utf8 = new UTF8Encoding(false);

		// Per-assessment downloads: the first id after the name is an assessment of the store
		private static readonly HashSet<string> s_assessmentDownloads = new HashSet<string>
		{
			"assessment_details", "site_information_stock_sentences", "report_controls", "get_control_tag_mappings",
			"data_tables", "report_action_priorities", "report_observation", "dynamic_observations",
			"assessment_files", "get_site_characteristics"
		};
		private static readonly HashSet<string> s_otherDownloads = new HashSet<string>
		{
			"task_types_table", "task_details", "get_related_reports", "control_tags_table", "stock_sentences",
			"user_site_information_stock_sentences", "user_hours", "historic_negative_observations"
		};

		private readonly HttpListener m_listener;
		private readonly Thread m_thread;
		private readonly string m_dataFolder;
		private Store m_store;
		private readonly Dictionary<string, int> m_sessions = new Dictionary<string, int>();

		public string Root { get; }

		// Told one line for each request served, when set.
		public Action<string> Log { get; set; }

		// The Data folder copied beside this assembly.
		public static string DefaultDataFolder
		{
			get { return Path.Combine(Path.GetDirectoryName(typeof(PortalServer).Assembly.Location), "Data"); }
		}

		public PortalServer(int iPort)
			: this(iPort, DefaultDataFolder)
		{
		}

		public PortalServer(int iPort, string sDataFolder)
		{
			m_dataFolder = sDataFolder;
			m_store = new Store(sDataFolder);
			Root = "http://127.0.0.1:" + iPort.ToString(CultureInfo.InvariantCulture) + "/";
			m_listener = new HttpListener();
			m_listener.Prefixes.Add(Root);
			try
			{
				m_listener.Start();
			}
			catch
			{
				m_store.Dispose();
				throw;
			}
			m_thread = new Thread(Listen) { IsBackground = true, Name = "Portal stand-in" };
			m_thread.Start();
		}

		// A loopback port that nothing listens on at the moment.
		public static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int iPort = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return iPort;
		}

		// Forgets every session, so the next call with an old cookie is refused.
		public void ExpireSessions()
		{
			lock (m_sessions)
			{
				m_sessions.Clear();
			}
		}

		// Puts the store back as its data folder seeds it, dropping what uploads changed.
		public void Reset()
		{
			Store old = m_store;
			m_store = new Store(m_dataFolder);
			old.Dispose();
		}

		public void Dispose()
		{
			try
			{
				m_listener.Stop();
				m_listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
			m_thread.Join(2000);
			m_store.Dispose();
		}

		private void Listen()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = m_listener.GetContext();
				}
				catch (Exception)
				{
					return; // stopped
				}
				ThreadPool.QueueUserWorkItem(_ => Serve(context));
			}
		}

		private void Serve(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			int iStatus = 200;
			try
			{
				byte[] abBody;
				using (MemoryStream ms = new MemoryStream())
				{
					request.InputStream.CopyTo(ms);
					abBody = ms.ToArray();
				}
				List<string> lstParts = Uri.UnescapeDataString(request.Url.AbsolutePath).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
				string sArea = lstParts.Count > 0 ? lstParts[0] : string.Empty;
				string sEndpoint = lstParts.Count > 1 ? lstParts[1] : string.Empty;
				string sArg = string.Join("/", lstParts.Skip(2));
				int iUserId = SessionUser(request);

				string sXml = null;
				if (sArea == "mobile" && sEndpoint == "download_file")
				{
					iStatus = SendFile(response, iUserId, sArg);
					return;
				}
				else if (sArea == "mobile" && sEndpoint == "login")
				{
					sXml = Login(response, abBody);
				}
				else if (sArea == "mobile" && sEndpoint == "version_check")
				{
					lock (m_store.Lock)
					{
						sXml = new Reply().Element("Version", m_store.Setting().Get("version")).Finish(true);
					}
				}
				else if (sArea == "mobile" && (s_assessmentDownloads.Contains(sEndpoint) || s_otherDownloads.Contains(sEndpoint)))
				{
					sXml = iUserId == 0 ? Reply.Invalid() : Download(sEndpoint, sArg, iUserId);
				}
				else if (sArea == "mobile_upload" && s_uploads.Contains(sEndpoint))
				{
					sXml = iUserId == 0 ? Reply.Invalid() : Upload(sEndpoint, sArg, iUserId, request.ContentType, abBody);
				}

				if (sXml == null)
				{
					iStatus = 404;
					Send(response, 404, "text/plain; charset=utf-8", s_utf8.GetBytes("Not found: " + request.Url.AbsolutePath));
				}
				else
				{
					Send(response, 200, XML_TYPE, s_utf8.GetBytes(sXml));
				}
			}
			catch (Exception e)
			{
				iStatus = 500;
				try
				{
					Send(response, 500, "text/plain; charset=utf-8", s_utf8.GetBytes(e.ToString()));
				}
				catch (Exception)
				{
				}
			}
			finally
			{
				Log?.Invoke(request.HttpMethod + " " + request.Url.AbsolutePath + " -> " + iStatus);
			}
		}

		private static void Send(HttpListenerResponse response, int iStatus, string sContentType, byte[] abBody)
		{
			response.StatusCode = iStatus;
			response.ContentType = sContentType;
			response.ContentLength64 = abBody.Length;
			response.OutputStream.Write(abBody, 0, abBody.Length);
			response.OutputStream.Close();
			response.Close();
		}

		// The user whose live session the Cookie header names, or 0.
		private int SessionUser(HttpListenerRequest request)
		{
			foreach (string sPart in (request.Headers["Cookie"] ?? string.Empty).Split(';', ','))
			{
				int iEquals = sPart.IndexOf('=');
				if (iEquals > 0 && sPart.Substring(0, iEquals).Trim() == SESSION_COOKIE)
				{
					lock (m_sessions)
					{
						int iUserId;
						if (m_sessions.TryGetValue(sPart.Substring(iEquals + 1).Trim(), out iUserId))
						{
							return iUserId;
						}
					}
				}
			}
			return 0;
		}

		private string Login(HttpListenerResponse response, byte[] abBody)
		{
			string sUsername = string.Empty;
			string sPassword = string.Empty;
			try
			{
				JsonElement application = Child(ParseJson(s_utf8.GetString(abBody)), "Application");
				sUsername = Text(application, "username").Trim();
				sPassword = Text(application, "password");
			}
			catch (Exception e) when (e is JsonException || e is UploadException)
			{
			}

			lock (m_store.Lock)
			{
				Row user = m_store.Table("users").FirstOrDefault(u => sUsername.Length > 0
					&& string.Equals(u.Get("username"), sUsername, StringComparison.OrdinalIgnoreCase) && u.Get("password") == sPassword);
				if (user == null)
				{
					return new Reply().Element("message", "Invalid username or password").Finish(false);
				}

				string sSessionId = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
				lock (m_sessions)
				{
					m_sessions[sSessionId] = user.Int("id");
				}
				response.AppendHeader("Set-Cookie", SESSION_COOKIE + "=" + sSessionId + "; path=/");
				response.AppendHeader("Set-Cookie", "SERVERID=" + m_store.Setting().Get("server") + "; path=/");

				Reply reply = new Reply().Element("message", m_store.Setting().Get("welcome"));
				reply.Open("User").Fields(user, "id", "name", "username", "email", "phone").Element("session_id", sSessionId);
				reply.Open("exclude_site_information_stock_sentence_fields");
				foreach (int iFieldId in Store.ToIds(user.Get("exclude_fields")))
				{
					reply.Element("rows", iFieldId);
				}
				return reply.Close("exclude_site_information_stock_sentence_fields").Close("User").Finish(true);
			}
		}

		private string Download(string sEndpoint, string sArg, int iSessionUserId)
		{
			lock (m_store.Lock)
			{
				Reply reply = new Reply();
				List<int> lstIds = Store.ToIds(sArg);
				int iUserId = lstIds.Count > 0 ? lstIds[0] : iSessionUserId;
				if (s_assessmentDownloads.Contains(sEndpoint))
				{
					Row assessment = lstIds.Count > 0 ? m_store.Find("assessments", lstIds[0]) : null;
					if (assessment == null)
					{
						return reply.Element("mobile_error", "Assessment " + sArg.Split('/')[0].Trim(',') + " not found").Finish(true);
					}
					AssessmentDownload(reply, sEndpoint, assessment);
					return reply.Finish(true);
				}

				switch (sEndpoint)
				{
					case "task_types_table":
						foreach (Row type in m_store.Table("task_types"))
						{
							reply.Record("TaskType", type, "id", "name");
						}
						break;
					case "task_details":
						TaskDetails(reply, iUserId);
						break;
					case "get_related_reports":
						RelatedReports(reply, iSessionUserId);
						break;
					case "control_tags_table":
						foreach (Row tag in m_store.Table("control_tags"))
						{
							reply.Record("ControlTag", tag, "id", "category", "group", "name", "structure_hook");
						}
						break;
					case "stock_sentences":
						foreach (Row sentence in m_store.Table("stock_sentences").Where(s => s.Is("user_id", 0) || s.Is("user_id", iUserId)))
						{
							Row company = m_store.Find("companies", sentence.Get("client_company_id")) ?? new Row();
							reply.Open("ControlSentenceList").Fields(sentence, "id", "client_company_id").Element("client_company_name", company.Get("name"))
								.Fields(sentence, "code", "detail").Element("is_positive", sentence.Get("positive")).Close("ControlSentenceList");
						}
						break;
					case "user_site_information_stock_sentences":
						foreach (Row sentence in m_store.Where("site_info_sentences", "user_id", iUserId))
						{
							SiteInfoSentence(reply, sentence);
						}
						break;
					case "user_hours":
						foreach (Row hour in m_store.Where("user_hours", "user_id", iUserId))
						{
							reply.Record("UserHour", hour, "id", "name");
						}
						break;
					case "historic_negative_observations":
						foreach (int iAssessmentId in lstIds.Distinct())
						{
							foreach (Row observation in m_store.Where("observations", "assessment_id", iAssessmentId).Where(o => o.Is("type", "Negative")))
							{
								HistoricObservation(reply, observation);
							}
						}
						break;
				}
				return reply.Finish(true);
			}
		}

		private static string At(DateTime day, string sTime)
		{
			TimeSpan time;
			TimeSpan.TryParse(sTime, CultureInfo.InvariantCulture, out time);
			return (day + time).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		// Each element of a CalendarTaskList record and where it comes from: a column of the task or
		// of its type, property, company or assessment
		private static readonly string[] s_taskElements =
		{
			"id=task.id", "property_name=property.name", "property_address_1=property.address_1", "property_address_2=property.address_2",
			"property_town=property.town", "property_country=property.country", "property_postcode=property.postcode",
			"client_full_name=property.owner", "client_company_name=company.name", "client_employee_email=company.contact_email",
			"client_employee_phone=company.contact_phone", "client_employee_phone_mobile=company.contact_mobile", "task_type_id=task.type_id",
			"task_parent_id=task.parent_id", "assessment_id=task.assessment_id", "task_color=type.color", "assessment_status=assessment.status",
			"tentative=task.tentative", "task_type_structure_hook=type.hook", "task_status=task.status", "chargeable=task.chargeable",
			"job_start_time=task.start_time", "diary_job_detail=task.detail"
		};

		private void TaskDetails(Reply reply, int iUserId)
		{
			foreach (Row task in m_store.Where("tasks", "user_id", iUserId))
			{
				Dictionary<string, Row> sources = new Dictionary<string, Row>
				{
					["task"] = task, ["type"] = m_store.Find("task_types", task.Get("type_id")) ?? new Row(),
					["property"] = m_store.Find("properties", task.Get("property_id")) ?? new Row(),
					["company"] = m_store.Find("companies", task.Get("company_id")) ?? new Row(),
					["assessment"] = m_store.Find("assessments", task.Get("assessment_id")) ?? new Row()
				};
				DateTime day = DateTime.Today.AddDays(task.Int("start_day"));
				reply.Open("CalendarTaskList");
				foreach (string sElement in s_taskElements)
				{
					string[] asParts = sElement.Split('=', '.');
					reply.Element(asParts[0], sources[asParts[1]].Get(asParts[2]));
				}
				reply.Element("start_date", At(day, task.Get("start_time"))).Element("end_date", At(day, task.Get("end_time")))
					.Element("client_employee_name", (sources["company"].Get("contact_first") + " " + sources["company"].Get("contact_last")).Trim())
					.Close("CalendarTaskList");
			}
		}

		// The finished assessments that share a parent job with one of the user's tasks, each listed
		// under the task it relates to (the app asks for them by task id)
		private void RelatedReports(Reply reply, int iUserId)
		{
			foreach (Row task in m_store.Where("tasks", "user_id", iUserId).Where(t => t.Get("parent_id") != "0" && t.Get("parent_id").Length > 0))
			{
				foreach (Row assessment in m_store.Table("assessments").Where(a => a.Is("status", "Complete") && a.Get("parent_id") == task.Get("parent_id")))
				{
					Row consultant = m_store.Find("users", assessment.Get("consultant_id")) ?? new Row();
					Row type = m_store.Find("task_types", assessment.Get("type_id")) ?? new Row();
					reply.Open("RelatedReportList").Element("id", assessment.Get("id")).Element("assessment_id", assessment.Get("id"))
						.Element("parent_id", task.Get("id")).Fields(assessment, "consultant_id").Element("report_reference", "#R-" + assessment.Get("id"))
						.Element("main_consultant_name", consultant.Get("name")).Element("task_type", type.Get("name"))
						.Element("site_visit_date", assessment.Get("visit_date")).Close("RelatedReportList");
				}
			}
		}

		private static void SiteInfoSentence(Reply reply, Row sentence)
		{
			reply.Record("SiteInformationStockSentence", sentence, "id", "report_field_id", "detail", "status", "client_company_id", "global");
		}

		private void HistoricObservation(Reply reply, Row observation)
		{
			Row control = m_store.Find("report_controls", observation.Get("report_control_id")) ?? new Row();
			Row priority = m_store.Find("action_priorities", observation.Get("action_priority_id")) ?? new Row();
			Row topic = m_store.Where("control_mappings", "report_control_id", control.Get("id"))
				.Select(m => m_store.Find("control_tags", m.Get("control_tag_id"))).FirstOrDefault(t => t != null && !t.Is("category", "Property")) ?? new Row();
			reply.Open("ReportObservationList").Element("id", observation.Get("id")).Element("reference", "#R-" + observation.Get("assessment_id"))
				.Fields(observation, "assessment_id", "control_id", "report_control_id")
				.Element("topic_id", topic.Get("id")).Element("topic", topic.Get("name")).Element("code", control.Get("code")).Element("detail", control.Get("detail"))
				.Fields(observation, "type", "problem", "solution", "action_priority_id")
				.Element("action_priority_name", priority.Get("name")).Element("action_priority_color", priority.Get("color"))
				.Element("action_priority_order", priority.Get("order")).Fields(observation, "action_period", "comments", "publish", "exec_summary", "resolved", "resolution")
				.Close("ReportObservationList");
		}

		private void AssessmentDownload(Reply reply, string sEndpoint, Row assessment)
		{
			string sId = assessment.Get("id");
			string sCompanyId = assessment.Get("company_id");
			switch (sEndpoint)
			{
				case "assessment_details":
					AssessmentDetails(reply, assessment);
					break;
				case "site_information_stock_sentences":
					foreach (Row sentence in m_store.Table("site_info_sentences").Where(s => s.Is("assessment_id", sId) || (s.Is("global", 1) && s.Is("client_company_id", sCompanyId))))
					{
						SiteInfoSentence(reply, sentence);
					}
					break;
				case "report_controls":
					foreach (Row control in m_store.Where("report_controls", "assessment_id", sId))
					{
						reply.Record("ReportControl", control, "id", "control_id", "assessment_id", "status", "code", "detail", "included", "custom");
					}
					break;
				case "get_control_tag_mappings":
					HashSet<string> controls = new HashSet<string>(m_store.Where("report_controls", "assessment_id", sId).Select(c => c.Get("id")));
					foreach (Row mapping in m_store.Table("control_mappings").Where(m => controls.Contains(m.Get("report_control_id"))))
					{
						reply.Open("Mapping").Element("ReportControl", mapping.Get("report_control_id")).Element("ControlTag", mapping.Get("control_tag_id")).Close("Mapping");
					}
					break;
				case "data_tables":
					DataTables(reply, sId);
					break;
				case "report_action_priorities":
					foreach (Row priority in m_store.Where("action_priorities", "client_company_id", sCompanyId))
					{
						reply.Record("ReportActionPriority", priority, "id", "name", "period_days", "order");
					}
					break;
				case "report_observation":
					foreach (Row observation in m_store.Where("observations", "assessment_id", sId))
					{
						reply.Open("ReportObservation").Fields(observation, "id", "assessment_id", "control_id", "report_control_id", "type", "problem", "problem_file",
							"solution", "solution_file", "action_priority_id", "action_period", "comments", "comments_file", "publish", "resolved", "resolution");
						// An observation with no commercial opportunity has no opportunity element
						if (observation.ContainsKey("opportunity"))
						{
							reply.Element("opportunity", observation.Get("opportunity"));
						}
						reply.Close("ReportObservation");
					}
					break;
				case "dynamic_observations":
					foreach (Row observation in m_store.Where("dynamic_observations", "client_company_id", sCompanyId))
					{
						reply.Record("DynamicObservation", observation, "id", "report_field", "logic_operator", "logic_value", "detail", "status", "category",
							"client_company_id", "control_code", "auto_publish", "auto_verify");
					}
					break;
				case "assessment_files":
					foreach (Row file in m_store.Where("files", "assessment_id", sId))
					{
						reply.Open("Note").Element("documentation", file.Get("id")).Element("file_name", file.Get("name")).Close("Note");
					}
					break;
				case "get_site_characteristics":
					SiteCharacteristics(reply, sId);
					break;
			}
		}

		private void AssessmentDetails(Reply reply, Row assessment)
		{
			Row property = m_store.Find("properties", assessment.Get("property_id")) ?? new Row();
			Row company = m_store.Find("companies", assessment.Get("company_id")) ?? new Row();
			reply.Open("details");
			reply.Open("Assessment").Fields(assessment, "id", "status").Close("Assessment");
			reply.Open("Property").Element("id", property.Int("id")).Fields(property, "name", "address_1", "address_2", "town", "county", "postcode", "country")
				.Element("photo", property.Int("photo")).Close("Property");
			reply.Open("ClientCompany").Element("id", company.Int("id")).Fields(company, "name").Element("logo", company.Int("logo"))
				.Fields(company, "riskwise_id").Close("ClientCompany");
			reply.Open("QuoteContact").Element("f_name", company.Get("contact_first")).Element("l_name", company.Get("contact_last"))
				.Element("job_title", company.Get("contact_title")).Element("email", company.Get("contact_email"))
				.Element("telephone", company.Get("contact_phone")).Element("phone_mobile", company.Get("contact_mobile")).Close("QuoteContact");
			// The portal lists the ids with a trailing comma; no ids leaves the element out
			reply.Open("HistoricNegativeObservation");
			List<int> lstRelated = Store.ToIds(assessment.Get("related"));
			if (lstRelated.Count > 0)
			{
				reply.Element("ids", string.Join(",", lstRelated) + ",");
			}
			reply.Close("HistoricNegativeObservation").Close("details");
		}

		// Names first, then each table with its fields (ids 1..N in column order) and rows
		// (field_1 is the row id).
		private void DataTables(Reply reply, string sAssessmentId)
		{
			List<Row> lstTables = m_store.Where("data_tables", "assessment_id", sAssessmentId).ToList();
			foreach (Row table in lstTables)
			{
				reply.Record("table_name", table, "name", "key");
			}
			foreach (Row table in lstTables)
			{
				List<Row> lstFields = m_store.Where("data_table_fields", "table_id", table.Get("id")).OrderBy(f => f.Int("id")).ToList();
				reply.Open("data_table").Fields(table, "name", "key");
				foreach (Row field in lstFields)
				{
					reply.Open("Field").Fields(field, "id", "type", "name");
					if (field.Get("max_length").Length > 0)
					{
						reply.Fields(field, "max_length");
					}
					reply.Fields(field, "display_name", "column", "order");
					foreach (string sOption in field.Get("options").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
					{
						string[] asOption = sOption.Split(new[] { '=' }, 2);
						reply.Open("option").Element("key", asOption[0]).Element("value", asOption.Length > 1 ? asOption[1] : asOption[0]).Close("option");
					}
					reply.Close("Field");
				}
				foreach (Row row in m_store.Where("data_table_rows", "table_id", table.Get("id")))
				{
					reply.Open("row").Element("field_1", row.Get("id"));
					foreach (Row field in lstFields.Where(f => f.Int("id") > 1))
					{
						reply.Element("field_" + field.Get("id"), row.Get("field_" + field.Get("id")));
					}
					reply.Close("row");
				}
				reply.Close("data_table");
			}
		}

		private void SiteCharacteristics(Reply reply, string sAssessmentId)
		{
			List<Row> lstFields = m_store.Where("report_fields", "assessment_id", sAssessmentId).OrderBy(f => f.Int("order")).ToList();
			reply.Open("fields");
			foreach (Row field in lstFields)
			{
				reply.Record("ReportField", field, "id", "parent_id", "order", "mandatory", "show_logic_operator", "show_logic_value", "report_label", "wizard",
					"wizard_step", "wizard_prompt", "field", "type", "options_source", "logic", "logic_operator", "logic_value", "yes_tag", "no_tag");
			}
			reply.Close("fields").Open("field_sources");
			foreach (Row field in lstFields.Where(f => f.Get("default").Length > 0))
			{
				reply.Element(field.Get("field"), field.Get("default"));
			}
			reply.Close("field_sources").Open("field_options");
			foreach (IGrouping<string, Row> list in m_store.Table("field_options").GroupBy(o => o.Get("list")))
			{
				reply.Open(list.Key);
				foreach (Row option in list)
				{
					reply.Fields(option, "id", "value");
				}
				reply.Close(list.Key);
			}
			reply.Close("field_options").Open("report_data");
			HashSet<string> names = new HashSet<string>(lstFields.Select(f => f.Get("field")));
			foreach (Row data in m_store.Where("report_data", "assessment_id", sAssessmentId).Where(d => names.Contains(d.Get("field"))))
			{
				reply.Element(data.Get("field"), data.Get("value"));
			}
			reply.Close("report_data");
		}

		// download_file/PREFIX{id*id}SUFFIX: the stored file as an attachment; 403 without a live
		// session, 404 for a token that is no square of a stored file's id.
		private int SendFile(HttpListenerResponse response, int iUserId, string sToken)
		{
			if (iUserId == 0)
			{
				Send(response, 403, "text/plain; charset=utf-8", s_utf8.GetBytes("No live session"));
				return 403;
			}
			// The token's only digits are the square, between the salt words
			long liSquare;
			string sPath = null;
			string sName = null;
			if (long.TryParse(new string(sToken.Where(char.IsDigit).ToArray()), NumberStyles.None, CultureInfo.InvariantCulture, out liSquare))
			{
				long liRoot = (long)Math.Round(Math.Sqrt(liSquare));
				lock (m_store.Lock)
				{
					Row file = liRoot * liRoot == liSquare ? m_store.Find("files", liRoot) : null;
					if (file != null)
					{
						sPath = Path.Combine(m_store.FileFolder, file.Get("path"));
						sName = file.Get("name");
					}
				}
			}
			if (sPath == null || !File.Exists(sPath))
			{
				Send(response, 404, "text/plain; charset=utf-8", s_utf8.GetBytes("No such file"));
				return 404;
			}
			response.AddHeader("Content-Disposition", "attachment; filename=\"" + sName + "\"");
			Send(response, 200, "application/octet-stream", File.ReadAllBytes(sPath));
			return 200;
		}

	}
}
