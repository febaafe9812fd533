/*
 * Works on the database layer directly: rows are seeded through DatabaseInterface, then schema
 * upgrades, observer notices, the validator, task deletion, upload JSON payloads and an empty XML
 * download are checked. DownloadedTaskAsync builds the smallest downloaded assessment these tests
 * start from: a task, its assessment, one mapped control, an action priority and a report field.
 * Every test starts a new phone first, and ids are derived from the assessment id so that two
 * seeded assessments can be told apart after a deletion.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using CalbeRel;
using DatabaseUtility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
	public class DataLayerTests
	{
		/// <summary>
		/// Counts TableUpdated calls so a test can tell how many notices one registration brings.
		/// </summary>
		private class Observer : ITableObserver
		{
			public int Updates;

			public void TableUpdated()
			{
				Updates++;
			}
		}

		/// <summary>
		/// ControlId is the id plus 1000, so control 10 gets 1010 and control -1 gets 999; each
		/// starts unverified and included.
		/// </summary>
		private static ReportControl Control(int id, int assessmentId, string code)
		{
			return new ReportControl { Id = id, ControlId = id + 1000, AssessmentId = assessmentId, Code = code, DetailHtml = "Detail " + code, Status = "Unverified", Included = true };
		}

		/// <summary>
		/// Ids follow the assessment: assessment 1 gives task 101, control 10 mapped to tag 1, and
		/// priority and field both with id 1.
		/// </summary>
		private static async Task<TaskDetails> DownloadedTaskAsync(int assessmentId)
		{
			var task = new TaskDetails { Id = assessmentId + 100, AssessmentId = assessmentId, TaskParentId = 1, PropertyName = "Site " + assessmentId, DownloadState = TaskDetails.DownloadStatus.DOWNLOADED };
			DatabaseInterface.InsertRecord(task);
			DatabaseInterface.InsertRecord(new Assessment { Id = assessmentId });
			DatabaseInterface.InsertRecord(Control(assessmentId * 10, assessmentId, "C1"));
			DatabaseInterface.InsertRecord(new ControlMapping { ReportControlId = assessmentId * 10, ControlTagId = 1 });
			await DatabaseInterface.Database.InsertAsync(new ReportActionPriority { Id = assessmentId, AssessmentId = assessmentId, Name = "High", PeriodDays = 7 });
			await DatabaseInterface.Database.InsertAsync(new ReportField { Id = assessmentId, AssessmentId = assessmentId, Field = "field" + assessmentId });
			return task;
		}

		[Fact]
		public async Task DatabaseIsCreatedAndOlderVersionsUpgraded()
		{
			await Phone.StartAsync();
			// A new database is created at version 8.
			Assert.Equal(8, (await DatabaseInterface.Database.Table<DBVersion>().FirstAsync()).Version);

			// Version 2 rebuilds AssessmentFile and keeps its rows, then takes the later steps (3
			// rebuilds RelatedAssessment); version 1 rebuilds the report data without them
			DatabaseInterface.InsertRecord(new AssessmentFile { Id = 5, AssessmentId = 1, FilePath = "a.jpg" });
			DatabaseInterface.InsertRecord(new ReportData { AssessmentId = 1, Field = "f", Value = "v" });
			DatabaseInterface.InsertRecord(new RelatedAssessment { Id = 3, AssessmentId = 1 });
			// Setting the stored version back makes InitialiseDatabaseAsync run the upgrade steps
			// from that version.
			await DatabaseInterface.Database.ExecuteAsync("UPDATE DBVersion SET Version = 2");
			await DatabaseInterface.InitialiseDatabaseAsync();
			// The AssessmentFile row survives its rebuild while RelatedAssessment comes back
			// empty.
			Assert.Equal(1, await DatabaseInterface.Database.Table<AssessmentFile>().CountAsync());
			Assert.Equal(0, await DatabaseInterface.Database.Table<RelatedAssessment>().CountAsync());

			await DatabaseInterface.Database.ExecuteAsync("UPDATE DBVersion SET Version = 1");
			await DatabaseInterface.InitialiseDatabaseAsync();
			// From version 1 the report data is rebuilt without its rows.
			Assert.Equal(0, await DatabaseInterface.Database.Table<ReportData>().CountAsync());
			Assert.Equal(8, (await DatabaseInterface.Database.Table<DBVersion>().FirstAsync()).Version);
			// The upgrade leaves a single version row at 8 rather than adding one per run.
			Assert.Equal(1, await DatabaseInterface.Database.Table<DBVersion>().CountAsync());
		}

		[Fact]
		public async Task RecordsGoInAndOutAndObserversAreTold()
		{
			await Phone.StartAsync();
			var observer = new Observer();
			// Registered twice on purpose, to show that a duplicate registration adds no extra
			// notices.
			ObservableTable<ReportControl>.RegisterObserver(observer);
			ObservableTable<ReportControl>.RegisterObserver(observer);
			try
			{
				ReportControl control = ReportControl.CreateNewRecord();
				// CreateNewRecord hands out a negative id.
				Assert.True(control.Id < 0);
				Assert.Equal(1, DatabaseInterface.InsertRecord(control));
				control.Code = "NEW";
				Assert.Equal(1, DatabaseInterface.UpdateRecord(control));
				Assert.Equal("NEW", (await DatabaseInterface.Database.FindAsync<ReportControl>(control.Id)).Code);
				Assert.Equal(1, DatabaseInterface.DeleteRecord(control));
				// The observer registered twice is told once each time
				Assert.Equal(3, observer.Updates);

				// UpdateOrCreateRecord inserts the row when its key is not stored yet.
				Assert.True(DatabaseInterface.UpdateOrCreateRecord(Control(7, 1, "C7")));
				Assert.NotNull(await DatabaseInterface.Database.FindAsync<ReportControl>(7));
				// An insert that clashes with a stored key fails
				Assert.ThrowsAny<System.Exception>(() => DatabaseInterface.InsertRecord(Control(7, 1, "C7")));
			}
			finally
			{
				// Unregistering in finally keeps this observer from being told of later tests'
				// changes.
				ObservableTable<ReportControl>.UnregisterObserver(observer);
			}
		}

		[Fact]
		public async Task ValidatorKeepsCompleteAssessmentsAndTrimsThem()
		{
			await Phone.StartAsync();
			var messages = new List<string>();
			TaskDetails task = await DownloadedTaskAsync(1);
			// A control without a mapping and a file missing from disk are dropped
			DatabaseInterface.InsertRecord(Control(11, 1, "UNMAPPED"));
			DatabaseInterface.InsertRecord(new AssessmentFile { Id = 3, AssessmentId = 1, FilePath = "/nowhere/x.jpg" });

			// The validator returns true for an assessment it keeps, after dropping the unmapped
			// control and the file missing from disk.
			Assert.True(await new TaskValidator(task, messages.Add).StartAsync(new System.Threading.CancellationTokenSource()));
			Assert.Equal(TaskDetails.DownloadStatus.DOWNLOADED, task.DownloadState);
			Assert.Null(await DatabaseInterface.Database.FindAsync<ReportControl>(11));
			Assert.NotNull(await DatabaseInterface.Database.FindAsync<ReportControl>(10));
			Assert.Equal(0, await DatabaseInterface.Database.Table<AssessmentFile>().CountAsync());
			// The message names the dropped control by its code.
			Assert.Contains(messages, m => m.Contains("Deleted control: UNMAPPED"));

			// Without action priorities the assessment is refused
			await DatabaseInterface.Database.DeleteAllAsync<ReportActionPriority>();
			// Re-validating the downloaded tasks without any action priority marks task 101 not
			// downloaded, naming its property in the message.
			await DatabaseInterface.SetTaskDetailsDownloadedStateAsync(new System.Threading.CancellationTokenSource(), messages.Add);
			Assert.Equal(TaskDetails.DownloadStatus.NOTDOWNLOADED, DatabaseInterface.GetTaskById(task.Id).DownloadState);
			Assert.Contains("Assessment invalid (Site 1)", messages);
		}

		[Fact]
		public async Task DeletingATaskRemovesOnlyItsOwnData()
		{
			// Two assessments are seeded so the deletion of the first can be checked against the
			// second.
			string home = await Phone.StartAsync();
			TaskDetails task = await DownloadedTaskAsync(1);
			await DownloadedTaskAsync(2);
			string sPhoto = Path.Combine(DatabaseInterface.GetFileRoot(1), "photo.jpg");
			Directory.CreateDirectory(DatabaseInterface.GetFileRoot(1));
			File.WriteAllText(sPhoto, "jpg");
			DatabaseInterface.InsertRecord(new AssessmentFile { Id = 4, AssessmentId = 1, FilePath = sPhoto });
			// A historic observation shared by both assessments stays until neither maps it
			DatabaseInterface.InsertRecord(new PreviousNegativeObservation { Id = 9 });
			DatabaseInterface.InsertRecord(new ObservationMapping { NegativeObservationId = 9, AssessmentId = 1 });
			DatabaseInterface.InsertRecord(new ObservationMapping { NegativeObservationId = 9, AssessmentId = 2 });

			// Deleting assessment 1's task leaves only assessment 2's control 20, mapping,
			// priority and field.
			await DatabaseInterface.DeleteTaskDataAsync(task, false);

			Assert.Equal(TaskDetails.DownloadStatus.NOTDOWNLOADED, DatabaseInterface.GetTaskById(task.Id).DownloadState);
			Assert.False(File.Exists(sPhoto));
			var db = DatabaseInterface.Database;
			Assert.Equal(new[] { 20 }, (await db.Table<ReportControl>().ToListAsync()).ConvertAll(rc => rc.Id));
			Assert.Equal(1, await db.Table<ControlMapping>().CountAsync());
			Assert.Equal(1, await db.Table<ReportActionPriority>().CountAsync());
			Assert.Equal(1, await db.Table<ReportField>().CountAsync());
			Assert.Equal(0, await db.Table<AssessmentFile>().CountAsync());
			// The shared observation stays because assessment 2 still maps it; deleting that
			// assessment's observations removes it.
			Assert.NotNull(await db.FindAsync<PreviousNegativeObservation>(9));

			await DatabaseInterface.DeleteAssessmentObservations(DatabaseInterface.GetTaskByAssessmentId(2));
			Assert.Null(await db.FindAsync<PreviousNegativeObservation>(9));
		}

		[Fact]
		public async Task UploadPayloadsAreBuiltFromTheTables()
		{
			await Phone.StartAsync();
			var db = DatabaseInterface.Database;
			// A control with negative id whose ControlId works out as -1 plus 1000, 999.
			DatabaseInterface.InsertRecord(Control(-1, 1, "TEMP1"));
			DatabaseInterface.InsertRecord(new StockSentence { Id = -1, ControlCode = "C1", DetailHtml = "Good", IsPositive = true });
			DatabaseInterface.InsertRecord(new StockSentence { Id = -2, ControlCode = "TEMP1", DetailHtml = "Later" });
			DatabaseInterface.InsertRecord(new StockSentence { Id = 5, ControlCode = "C1", DetailHtml = "Server's" });
			DatabaseInterface.InsertRecord(new DataTableNames { TableName = "Rooms", Key = "rooms", AssessmentId = 1 });
			DatabaseInterface.InsertRecord(new DataTablesFields { FieldId = 1, FieldName = "name", TableName = "Rooms", AssessmentId = 1 });
			DatabaseInterface.InsertRecord(new DataTablesFields { FieldId = 2, FieldName = "size", TableName = "Rooms", AssessmentId = 1 });
			// One downloaded row and one added on the device, their values stored in turn
			DatabaseInterface.InsertRecord(new DataTablesData { FieldId = 1, Value = "Hall", RowId = 40, RawId = -1, TableName = "Rooms", AssessmentId = 1 });
			DatabaseInterface.InsertRecord(new DataTablesData { FieldId = 1, Value = "Loft", RowId = -1, RawId = 3, TableName = "Rooms", AssessmentId = 1 });
			DatabaseInterface.InsertRecord(new DataTablesData { FieldId = 2, Value = "9", RowId = 40, RawId = -1, TableName = "Rooms", AssessmentId = 1 });
			DatabaseInterface.InsertRecord(new DataTablesData { FieldId = 2, Value = "4", RowId = -1, RawId = 3, TableName = "Rooms", AssessmentId = 1, isDeleted = true });

			JObject controls = JObject.Parse(await ReportControl.GetJsonStringAllObjectsAsync(db, 1));
			Assert.Equal("TEMP1", (string)controls["ReportControl"]["-1"]["code"]);
			// The payload keys the control by its id and writes its included flag as 1.
			Assert.Equal(999, (int)controls["ReportControl"]["-1"]["controlid"]);
			Assert.Equal(1, (int)controls["ReportControl"]["-1"]["included"]);

			JObject sentences = JObject.Parse(StockSentence.GetJsonStringNewObjects(db));
			// Only sentence -1 appears in the new-objects payload, its IsPositive written as the
			// string 1.
			Assert.Equal(new[] { "-1" }, ((JObject)sentences["ControlSentenceList"]).Properties().Select(p => p.Name));
			Assert.Equal("1", (string)sentences["ControlSentenceList"]["-1"]["positive"]);

			JObject tables = JObject.Parse(await JointDataTable.GetJsonStringAllDataTablesAsync(db, 1));
			// Tables are keyed by DataTableNames.Key and values by field name; row 40 is sent as
			// not deleted.
			Assert.Equal("Hall", (string)tables["rooms"]["40"]["name"]);
			Assert.Equal(0, (int)tables["rooms"]["40"]["deleted"]);
			// The device row is keyed by its RawId negated, 3 giving -3, and its value marked
			// deleted is still sent.
			Assert.Equal("4", (string)tables["rooms"]["-3"]["size"]);

			// Nothing new gives no payload at all
			Assert.Null(await ReportObservation.GetJsonStringAllObjectsAsync(db, 1));
			Assert.Null(SiteInfoStockSentence.GetJsonStringNewObjects(db));
		}

		[Fact]
		public async Task AnEmptyDownloadSaysNoRecordsFoundInItsTag()
		{
			await Phone.StartAsync();
			var messages = new List<string>();
			var downloader = new XmlToDatabaseDownloader("http://127.0.0.1:9/", messages.Add, TaskType.CreateRecord, "ReportObservationList", DatabaseInterface.Database, false, false);
			var doc = new XmlDocument();
			// The session is valid but the document holds no list element.
			doc.LoadXml("<response><Session><valid>1</valid></Session></response>");

			// No rows are inserted from it.
			Assert.Equal(0, await downloader.InsertRecordsFromXmlAsync(doc));
			// The observation download compares this text to tell an empty list from a failure
			Assert.Equal(new[] { "No records found in ReportObservationList" }, messages);
		}
	}
}
