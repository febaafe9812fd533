/*
 * Runs the data layer's network jobs end to end against the portal reached through Phone: the
 * login sync of shared tables, whole assessment downloads and their failure, cancellation,
 * historic observations on their own, single files, and an upload whose local ids come back as the
 * portal's. Most tests begin with SyncAsync, because the task list and shared tables it fills are
 * what DownloadAsync and the uploads read. Progress is collected in a Reports object, and the test
 * awaits its End for the last operation code. Two tests check failures the code must survive: an
 * HTML page where an answer was expected, and an expired session.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalbeRel;
using DatabaseUtility;
using Xunit;

namespace Tests
{
	// The data layer's network jobs against the portal's replacement
	public class NetworkTests
	{
		/// <summary>
		/// An assessment the tests expect to download whole; UNKNOWN_ASSESSMENT is one whose
		/// download is expected to fail.
		/// </summary>
		private const int GOOD_ASSESSMENT = 101;
		private const int UNKNOWN_ASSESSMENT = 105;

		/// <summary>
		/// Starts the phone, logs in and syncs the static tables, returning the user for its Id. If
		/// the sync returns false the test fails with every collected message joined by newlines. A
		/// caller may pass its own list to read those messages afterwards.
		/// </summary>
		private static async Task<User> SyncAsync(List<string> messages = null)
		{
			await Phone.StartAsync();
			User user = await Phone.LoginAsync();
			// A null list is replaced so that messages.Add is always a usable callback.
			messages = messages ?? new List<string>();
			// The token source is never cancelled, so the sync runs to its end.
			Assert.True(await DatabaseInterface.SyncStaticTablesAsync(messages.Add, new CancellationTokenSource(), user.Id, false), string.Join("\n", messages));
			return user;
		}

		/// <summary>
		/// Clears the task's local data, downloads it, and returns the task with the Reports that
		/// collected its progress. sSelections is passed through unchanged; with "0" no previous
		/// negative observations are stored, as HistoricObservationsDownloadAlone checks.
		/// </summary>
		private static async Task<(TaskDetails Task, Reports Reports)> DownloadAsync(int iAssessmentId, string sSelections = "-1")
		{
			TaskDetails task = DatabaseInterface.GetTaskByAssessmentId(iAssessmentId);
			var reports = new Reports();
			// The task list clears a task's local data before each download
			await DatabaseInterface.DeleteTaskDataAsync(task, true);
			// The callback fills reports, and callers read the final code by awaiting reports.End.
			await task.DownloadAsync(reports.Return, true, sSelections, true);
			return (task, reports);
		}

		// The data tables download as the task download sets it up, into the database given
		private static Task<XmlHttpCommunicator.XmlHttpCommunicatorReturnArgs> DownloadDataTablesAsync(DatabaseUtility.SQLiteAsyncConnection db)
		{
			// Aimed at the good assessment's data tables URL; the connection passed in decides
			// where rows are written, so a database lacking the tables can be tried.
			var downloader = new XmlToDatabaseDownloader(URLConsts.DATA_TABLES + GOOD_ASSESSMENT, s => { }, null, GOOD_ASSESSMENT, null, db, true, 1);
			// Each record type is given by its factory and its XML tag, in the order names,
			// fields, data.
			downloader.SetupDataTableArgs(DataTableNames.CreateRecord, DataTablesFields.CreateRecord, DataTablesData.CreateRecord, DataTableNames.XmlTag(), DataTablesFields.XmlTag(), DataTablesData.XmlTag());
			// The returned args carry the result Code, which is 1 in both bare-database cases
			// below.
			return downloader.StartAsync(new CancellationTokenSource());
		}

		// A web server that answers every request with an HTML page, as a web server's error page
		private static string StartHtmlServer()
		{
			// The root URL, with its trailing slash, is both the listener prefix, which
			// HttpListener requires to end in '/', and the base the tests append paths to.
			string sRoot = "http://127.0.0.1:" + Portal.PortalServer.FreePort() + "/";
			var listener = new System.Net.HttpListener();
			listener.Prefixes.Add(sRoot);
			listener.Start();
			// Serves on a background task for the rest of the run; each request body is drained
			// first, so a client still sending a file can finish before the page comes back.
			Task.Run(async () =>
			{
				while (true)
				{
					var context = await listener.GetContextAsync();
					context.Request.InputStream.CopyTo(Stream.Null);
					// The reply says it is HTML, which the clients under test must not take as an
					// answer.
					context.Response.ContentType = "text/html; charset=UTF-8";
					byte[] abPage = System.Text.Encoding.UTF8.GetBytes("<html><body>Not here</body></html>");
					context.Response.OutputStream.Write(abPage, 0, abPage.Length);
					context.Response.Close();
				}
			});
			return sRoot;
		}

		/// <summary>
		/// Row count of table T in the shared database; the new() constraint matches the one
		/// Table&lt;T&gt; puts on its type.
		/// </summary>
		private static Task<int> CountAsync<T>() where T : new()
		{
			return DatabaseInterface.Database.Table<T>().CountAsync();
		}

		[Fact]
		public async Task LoginSyncFillsTheSharedTables()
		{
			var messages = new List<string>();
			await SyncAsync(messages);

			// The sync reports through the list, and "Refresh Complete" is the message taken as
			// its successful end.
			Assert.Contains("Refresh Complete", messages);
			Assert.True(await CountAsync<TaskType>() > 0);
			// Today's task list must hold the good assessment, since the download tests look its
			// task up by assessment id.
			Assert.Contains(await DatabaseInterface.GetTasksOnDateAsync(System.DateTime.Today), t => t.AssessmentId == GOOD_ASSESSMENT);
			Assert.True(await CountAsync<RelatedAssessment>() > 0);
			Assert.True(await CountAsync<ControlTag>() > 0);
			Assert.True(await CountAsync<ControlTagGroup>() > 0);
			Assert.True(await CountAsync<StockSentence>() > 0);
			Assert.True(await CountAsync<SiteInfoStockSentence>() > 0);
			Assert.True(await CountAsync<UserHour>() > 0);
		}

		[Fact]
		public async Task AnAssessmentDownloadsWholeOrFails()
		{
			await SyncAsync();
			var (task, reports) = await DownloadAsync(GOOD_ASSESSMENT);

			// The download must end complete, with the task marked downloaded at 100 percent.
			Assert.Equal((int)SymetroServerInterface.eOperation.DOWNLOAD_COMPLETE, await reports.End);
			Assert.Equal(TaskDetails.DownloadStatus.DOWNLOADED, task.DownloadState);
			Assert.Equal(100, task.ProgressPC);
			Assessment assessment = DatabaseInterface.GetAssessmentById(GOOD_ASSESSMENT);
			// The download fills the photo and logo paths, and both point at files written to
			// disk.
			Assert.True(File.Exists(assessment.PropertyPhotoFilePath));
			Assert.True(File.Exists(assessment.CompanyLogoFilePath));
			var db = DatabaseInterface.Database;
			Assert.True(await db.Table<ReportControl>().Where(rc => rc.AssessmentId == GOOD_ASSESSMENT).CountAsync() > 0);
			Assert.True(await db.Table<ControlMapping>().CountAsync() > 0);
			Assert.True(await db.Table<ReportActionPriority>().Where(p => p.AssessmentId == GOOD_ASSESSMENT).CountAsync() > 0);
			Assert.True(await db.Table<ReportObservation>().Where(o => o.AssessmentId == GOOD_ASSESSMENT).CountAsync() > 0);
			Assert.True(await db.Table<PreviousNegativeObservation>().CountAsync() > 0);
			Assert.True(await db.Table<DataTablesData>().Where(d => d.AssessmentId == GOOD_ASSESSMENT).CountAsync() > 0);
			Assert.True(await db.Table<ReportField>().Where(f => f.AssessmentId == GOOD_ASSESSMENT).CountAsync() > 0);
			Assert.True(await db.Table<SiteInfoOption>().Where(o => o.AssessmentId == GOOD_ASSESSMENT).CountAsync() > 0);
			// The comments page becomes comments, and every other file is on disk
			Assert.True(await db.Table<Comment>().Where(c => c.AssessmentId == GOOD_ASSESSMENT).CountAsync() > 0);
			var files = await db.Table<AssessmentFile>().Where(f => f.AssessmentId == GOOD_ASSESSMENT).ToListAsync();
			Assert.NotEmpty(files);
			// VerifyDownloaded is checked for each file row of the assessment; Assert.All fails on
			// the first that isn't.
			Assert.All(files, f => Assert.True(f.VerifyDownloaded()));

			// An assessment the portal doesn't know must end in failure, leave its task not
			// downloaded, and never report completion along the way.
			var (badTask, badReports) = await DownloadAsync(UNKNOWN_ASSESSMENT);
			Assert.Equal((int)SymetroServerInterface.eOperation.DOWNLOAD_FAILED, await badReports.End);
			Assert.Equal(TaskDetails.DownloadStatus.NOTDOWNLOADED, badTask.DownloadState);
			Assert.DoesNotContain(badReports.All, r => r.Code == (int)SymetroServerInterface.eOperation.DOWNLOAD_COMPLETE);

			// Data tables whose names, or whose rows, can't be stored are no download
			var bare = new DatabaseUtility.SQLiteAsyncConnection(Path.Combine(Phone.HomeFolder, "bare.db3"), true);
			// A fresh database with none of the data table tables: the download gives code 1.
			Assert.Equal(1, (await DownloadDataTablesAsync(bare)).Code);
			// With the names and fields tables made but the data table still missing, the download
			// still gives 1.
			await bare.CreateTablesAsync(typeof(DataTableNames), typeof(DataTablesFields));
			Assert.Equal(1, (await DownloadDataTablesAsync(bare)).Code);
			await bare.CloseAsync();
		}

		[Fact]
		public async Task ARunningDownloadCanBeCancelled()
		{
			await SyncAsync();
			TaskDetails task = DatabaseInterface.GetTaskByAssessmentId(GOOD_ASSESSMENT);
			var reports = new Reports();
			// Cancelled as soon as it reports its first step
			await task.DownloadAsync((iCode, oData) => { reports.Return(iCode, oData); task.CancelDownload(); }, true, "-1", true);

			// Cancelling must end with the cancelled code.
			Assert.Equal((int)SymetroServerInterface.eOperation.DOWNLOAD_CANCELLED, await reports.End);
			// GetTaskById reads the stored row, so this checks what was saved, not the in-memory
			// task.
			Assert.Equal(TaskDetails.DownloadStatus.NOTDOWNLOADED, DatabaseInterface.GetTaskById(task.Id).DownloadState);
		}

		[Fact]
		public async Task HistoricObservationsDownloadAlone()
		{
			await SyncAsync();
			// Starting from zero rows makes the later count show only what
			// DownloadObservationsAsync stores.
			var (task, _) = await DownloadAsync(GOOD_ASSESSMENT, "0");
			Assert.Equal(0, await CountAsync<PreviousNegativeObservation>());

			var reports = new Reports();
			// The second argument is a comma-separated list of ids.
			await task.DownloadObservationsAsync(reports.Return, "91,92");
			Assert.Equal((int)SymetroServerInterface.eOperation.DOWNLOAD_COMPLETE, await reports.End);
			Assert.True(await CountAsync<PreviousNegativeObservation>() > 0);
			// FindAsync looks up by primary key; the row with key 811 must have Resolved equal to
			// 0.
			Assert.Equal(0, (await DatabaseInterface.Database.FindAsync<PreviousNegativeObservation>(811)).Resolved);

			// An assessment with no negative observations is no failure
			var empty = new Reports();
			await task.DownloadObservationsAsync(empty.Return, "999");
			Assert.Equal((int)SymetroServerInterface.eOperation.DOWNLOAD_COMPLETE, await empty.End);
			// The empty answer shows up as a VERBOSE report, while the final code is still
			// complete.
			Assert.Contains(empty.All, r => r.Code == (int)SymetroServerInterface.eOperation.VERBOSE);
		}

		[Fact]
		public async Task OneFileDownloadsOrGivesNoPath()
		{
			await SyncAsync();
			await DownloadAsync(GOOD_ASSESSMENT);
			// The first file row of the download has its file deleted, so DownloadFileAsync has to
			// fetch it again.
			AssessmentFile file = (await DatabaseInterface.Database.Table<AssessmentFile>().ToListAsync()).First();
			File.Delete(file.FilePath);

			// True on success, with the file written back under the assessment's file root.
			Assert.True(await file.DownloadFileAsync(s => { }, false));
			Assert.True(File.Exists(file.FilePath));
			Assert.StartsWith(DatabaseInterface.GetFileRoot(GOOD_ASSESSMENT), file.FilePath);
			// A file id the portal doesn't have gives null rather than a path.
			Assert.Null(await DatabaseInterface.DownloadFileAsync(GOOD_ASSESSMENT, 987654, s => { }, false));
		}

		[Fact]
		public async Task AnUploadReachesThePortalAndTakesItsIds()
		{
			await SyncAsync();
			var (task, _) = await DownloadAsync(GOOD_ASSESSMENT);
			var db = DatabaseInterface.Database;

			// Records are made locally; the checks after the upload take an id under zero as one
			// not yet replaced by the portal's.
			ReportControl control = ReportControl.CreateNewRecord();
			control.AssessmentId = GOOD_ASSESSMENT;
			control.Custom = true;
			control.Included = true;
			control.DetailHtml = "Fire doors wedged open";
			DatabaseInterface.InsertRecord(control);
			ControlTag tag = (await DatabaseInterface.GetControlTags()).First();
			// The mapping ties the new control to an existing tag through the control's local id,
			// which the upload must rewrite.
			DatabaseInterface.InsertRecord(new ControlMapping { ReportControlId = control.Id, ControlTagId = tag.Id });
			string sPicture = Path.Combine(DatabaseInterface.GetFileRoot(GOOD_ASSESSMENT), "door.png");
			// The picture is a copy of a file already downloaded, placed under the assessment's
			// file root.
			File.Copy((await db.Table<AssessmentFile>().FirstAsync()).FilePath, sPicture);
			AssessmentFile picture = AssessmentFile.CreateNew(GOOD_ASSESSMENT);
			picture.FilePath = sPicture;
			DatabaseInterface.InsertRecord(picture);
			ReportObservation observation = ReportObservation.CreateNewRecord();
			observation.AssessmentId = GOOD_ASSESSMENT;
			observation.ReportControlId = control.Id;
			observation.Type = "Negative";
			observation.Problem = "Door held open";
			// The observation refers to the picture by its id as text, so that reference has to be
			// rewritten too.
			observation.ProblemFile = picture.Id.ToString();
			DatabaseInterface.InsertRecord(observation);
			StockSentence sentence = StockSentence.CreateNewRecord();
			sentence.ControlCode = "All";
			sentence.DetailHtml = "Keep fire doors shut";
			DatabaseInterface.InsertRecord(sentence);
			// An existing answer is edited so it can be read back after the next download.
			ReportData answer = await db.Table<ReportData>().Where(rd => rd.AssessmentId == GOOD_ASSESSMENT).FirstAsync();
			answer.Value = "Changed on site";
			DatabaseInterface.UpdateRecord(answer);

			var reports = new Reports();
			// Upload isn't awaited; the test waits on reports.End for its final code.
			task.Upload(reports.Return, true, true, true, new Android.App.Application());
			Assert.Equal((int)SymetroServerInterface.eOperation.UPLOAD_COMPLETE, await reports.End);
			Assert.Equal(TaskDetails.DownloadStatus.DOWNLOADED, DatabaseInterface.GetTaskById(task.Id).DownloadState);

			// Every local id is replaced by the portal's, wherever it was used
			Assert.Empty(await db.Table<ReportControl>().Where(rc => rc.Id < 0).ToListAsync());
			Assert.Empty(await db.Table<ReportObservation>().Where(o => o.Id < 0).ToListAsync());
			Assert.Empty(await db.Table<AssessmentFile>().Where(f => f.Id < 0).ToListAsync());
			Assert.Empty(await db.Table<StockSentence>().Where(s => s.Id < 0).ToListAsync());
			ReportObservation uploaded = await db.Table<ReportObservation>().Where(o => o.Problem == "Door held open").FirstAsync();
			ReportControl uploadedControl = await db.Table<ReportControl>().Where(rc => rc.DetailHtml == "Fire doors wedged open").FirstAsync();
			// The observation's control id has followed the control to its portal id.
			Assert.Equal(uploadedControl.Id, uploaded.ReportControlId);
			// ProblemFile, parsed back to an int, now names a stored file row.
			Assert.NotNull(await db.FindAsync<AssessmentFile>(int.Parse(uploaded.ProblemFile)));
			// Exactly one mapping uses the control's portal id.
			Assert.Equal(1, await db.Table<ControlMapping>().Where(cm => cm.ReportControlId == uploadedControl.Id).CountAsync());

			// A new download shows what was uploaded, under the same ids
			var (_, again) = await DownloadAsync(GOOD_ASSESSMENT);
			// If the download fails, every reported Data is shown so the cause can be seen.
			Assert.True((int)SymetroServerInterface.eOperation.DOWNLOAD_COMPLETE == await again.End, string.Join("\n", again.All.Select(r => r.Data)));
			Assert.Equal("Door held open", (await db.FindAsync<ReportObservation>(uploaded.Id)).Problem);
			Assert.Equal("Fire doors wedged open", (await db.FindAsync<ReportControl>(uploadedControl.Id)).DetailHtml);
			// The edited answer survives a fresh download, so the upload stored it on the portal.
			Assert.Equal("Changed on site", (await db.Table<ReportData>().Where(rd => rd.AssessmentId == GOOD_ASSESSMENT && rd.Field == answer.Field).FirstAsync()).Value);
			Assert.Contains(await db.Table<Comment>().Where(c => c.AssessmentId == GOOD_ASSESSMENT).ToListAsync(), c => c.CommentHtml != null);
		}

		[Fact]
		public async Task AnHtmlPageIsNoAnswer()
		{
			await Phone.StartAsync();
			string sRoot = StartHtmlServer();
			var messages = new List<string>();
			string sFile = Path.Combine(Phone.HomeFolder, "Documents", "note.txt");
			File.WriteAllText(sFile, "note");

			// When the server answers with HTML, FileUploader returns false and reports a message
			// starting "URL not found".
			Assert.False(new FileUploader(sRoot + "mobile_upload/assessment_file/" + GOOD_ASSESSMENT, sFile).UploadFile(messages.Add, 1));
			Assert.Contains(messages, m => m.StartsWith("URL not found"));
			// The XML client gives the same message in its result args rather than throwing.
			var args = await new XmlHttpCommunicator(null, sRoot + "mobile/task_types_table/", 1).StartAsync(new CancellationTokenSource());
			Assert.StartsWith("URL not found", args.Message);
		}

		[Fact]
		public async Task AnExpiredSessionIsReportedNotACrash()
		{
			await SyncAsync();
			// After the portal's sessions are expired, downloads and uploads are expected to fail
			// with the app's session-expired string.
			Phone.Portal.ExpireSessions();
			var (task, reports) = await DownloadAsync(GOOD_ASSESSMENT);

			Assert.Equal((int)SymetroServerInterface.eOperation.DOWNLOAD_FAILED, await reports.End);
			Assert.True(reports.Said(CalbeRel.AndroidContext.Instance.GetString(CalbeRel.Resource.String.model_sessionexpired)));
			Assert.Equal(TaskDetails.DownloadStatus.NOTDOWNLOADED, task.DownloadState);

			var uploads = new Reports();
			// The task is read again by id and uploaded with every flag false and no application
			// object.
			DatabaseInterface.GetTaskById(task.Id).Upload(uploads.Return, false, false, false, null);
			Assert.Equal((int)SymetroServerInterface.eOperation.UPLOAD_FAILED, await uploads.End);
			Assert.True(uploads.Said(CalbeRel.AndroidContext.Instance.GetString(CalbeRel.Resource.String.model_sessionexpired)));
		}
	}
}
