/*
 * Holds the static SQLite connection that the data classes use and creates, upgrades and clears
 * the schema on it. It also offers blocking record helpers that raise a change notification per
 * table type, and queries by task, assessment and report control. A refresh runs through
 * SyncStaticTablesAsync in this order: probe the server, check-download task types when
 * refreshing, wipe the server-sourced tables, then download each table in a fixed sequence, with
 * CheckResultSuccess judging every step. The sync helpers read the static cancellation source and
 * message callback that SyncStaticTablesAsync stores first, so they must run inside it.
 * DeleteTaskDataAsync removes one assessment's local data in one transaction, then prunes shared
 * rows that no assessment maps any more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DatabaseUtility;
using SQLite;
using System.IO;
using static DatabaseUtility.Constants;
using System.Net;
using System.Threading;
using System.Runtime.CompilerServices;

namespace CalbeRel
{
	public class DatabaseInterface
	{
		const string DATEFORMAT = "yyyy-MM-dd HH:mm:ss";

		/// <summary>
		/// Null until InitialiseDatabaseAsync or CreateStaticDBConnection runs, so every other
		/// member depends on one of them having run first. Replacing it, as the delete retry does,
		/// leaves anyone holding the old reference on the old connection.
		/// </summary>
		public static DatabaseUtility.SQLiteAsyncConnection Database { get; private set; }

		/// <summary>
		/// Shared by the sync helpers: CheckResultSuccess and DeleteExistingData cancel it, and the
		/// download steps check it between stages.
		/// </summary>
		static CancellationTokenSource s_cancellationSource;
		static OnMessageReturn s_delMessages;
		/// <summary>
		/// Must be the first call on this class, because it creates the connection that every later
		/// member reads. It then creates the tables and applies any schema upgrade.
		/// </summary>
		public static async Task InitialiseDatabaseAsync()
		{
			CreateStaticDBConnection();

			var result = await Database.CreateTablesAsync(
				typeof(DBVersion),
				typeof(TaskType),
				typeof(TaskDetails),
				typeof(RelatedAssessment),
				typeof(User),
				typeof(UserHour),
				typeof(Assessment),
				typeof(ReportData),
				typeof(ReportField),
				typeof(SiteInfoOption),
				typeof(ControlTag),
				typeof(ControlTagGroup),
				typeof(ControlTagCategory),
				typeof(ControlMapping),
				typeof(ReportControl),
				typeof(ReportObservation),
				typeof(ReportActionPriority),
				typeof(AssessmentFile),
				typeof(Comment),
				typeof(StockSentence),
				typeof(DataTablesData),
				typeof(DataTablesFields),
				typeof(DataTableNames),
				typeof(SiteInfoStockSentence),
				typeof(ExcludedStockSentenceField),
				typeof(SiteInfoStockSentenceMapping),
				typeof(PreviousNegativeObservation),
				typeof(ObservationMapping),
			    typeof(DynamicObservation),
			    typeof(DynamicObservationMapping)
			);
			await CheckDBVersionAsync();
		}

		/// <summary>
		/// Drops the same table types that InitialiseDatabaseAsync creates, DBVersion included.
		/// With no version row left, the next initialise stamps the fresh schema as current without
		/// running any upgrade step.
		/// </summary>
		public static async Task DropAllTablesAsync()
		{
			await Database.DropTableAsync<DBVersion>();
			await Database.DropTableAsync<TaskType>();
			await Database.DropTableAsync<TaskDetails>();
			await Database.DropTableAsync<RelatedAssessment>();
			await Database.DropTableAsync<User>();
			await Database.DropTableAsync<UserHour>();
			await Database.DropTableAsync<Assessment>();
			await Database.DropTableAsync<ReportData>();
			await Database.DropTableAsync<ReportField>();
			await Database.DropTableAsync<SiteInfoOption>();
			await Database.DropTableAsync<ControlTag>();
			await Database.DropTableAsync<ControlTagGroup>();
			await Database.DropTableAsync<ControlTagCategory>();
			await Database.DropTableAsync<ControlMapping>();
			await Database.DropTableAsync<ReportControl>();
			await Database.DropTableAsync<ReportObservation>();
			await Database.DropTableAsync<ReportActionPriority>();
			await Database.DropTableAsync<AssessmentFile>();
			await Database.DropTableAsync<Comment>();
			await Database.DropTableAsync<StockSentence>();
			await Database.DropTableAsync<DataTablesData>();
			await Database.DropTableAsync<DataTablesFields>();
			await Database.DropTableAsync<DataTableNames>();
			await Database.DropTableAsync<SiteInfoStockSentence>();
			await Database.DropTableAsync<ExcludedStockSentenceField>();
			await Database.DropTableAsync<SiteInfoStockSentenceMapping>();
			await Database.DropTableAsync<PreviousNegativeObservation>();
			await Database.DropTableAsync<ObservationMapping>();
			await Database.DropTableAsync<DynamicObservation>();
			await Database.DropTableAsync<DynamicObservationMapping>();
		}

		/// <summary>
		/// Both factory methods build the same path in the Documents folder, so the async and
		/// synchronous connections open one database file.
		/// </summary>
		public static DatabaseUtility.SQLiteAsyncConnection CreateDBConnection()
		{
			string databasePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "DorveMexLocalDB.db3");
			return new DatabaseUtility.SQLiteAsyncConnection(databasePath, false);
		}

		public static SQLiteConnection CreateSynchronousDBConnection()
		{
			string databasePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "DorveMexLocalDB.db3");
			return new SQLiteConnection(databasePath, true);
		}

		/// <summary>
		/// Discards the current static connection and opens a new one on the same file.
		/// </summary>
		public static void CreateStaticDBConnection()
		{
			Database = CreateDBConnection();
		}

		static async Task CheckDBVersionAsync()
		{
			// Only one row is expected, because SetDBVersion clears the table before inserting.
			var dbVersion = await Database.Table<DBVersion>().FirstOrDefaultAsync();
			// No version row means the tables were just created by InitialiseDatabaseAsync at the
			// current schema, so they only need stamping. A stored version that matches no case,
			// such as 0 or 9, skips every step and is restamped as 8.
			if (dbVersion == null)
			{
				await SetDBVersion();
				return;
			}
			// The step of the stored version runs and then each later step, so a database at
			// version 1 gets every step before being stamped as 8. Version 8 needs no changes.
			switch (dbVersion.Version)
			{
				case 1:
					// Dropping and recreating a table discards its rows, so this and similar steps
					// lose the local data held in those tables.
					await Database.DropTableAsync<ReportData>();
					await Database.CreateTableAsync<ReportData>();
					await Database.DropTableAsync<ReportField>();
					await Database.CreateTableAsync<ReportField>();
					goto case 2;
				case 2:
					// AssessmentFile rows are read before the drop and re-inserted afterwards, so
					// attachment records survive the table rebuild. InsertRecord also raises the
					// AssessmentFile notification once for each row.
					var toBeRestored = await Database.Table<AssessmentFile>().ToListAsync();
					await Database.DropTableAsync<AssessmentFile>();
					await Database.CreateTableAsync<AssessmentFile>();
					toBeRestored.ForEach(file => DatabaseInterface.InsertRecord(file));
					goto case 3;
				case 3:
					await Database.DropTableAsync<RelatedAssessment>();
					await Database.CreateTableAsync<RelatedAssessment>();
					goto case 4;
				case 4:
					await Database.DropTableAsync<DataTableNames>();
					await Database.CreateTableAsync<DataTableNames>();
					await Database.DropTableAsync<DataTablesData>();
					await Database.CreateTableAsync<DataTablesData>();
					await Database.DropTableAsync<DataTablesFields>();
					await Database.CreateTableAsync<DataTablesFields>();
					goto case 5;
				case 5:
					await Database.CreateTableAsync<ReportControl>();
					await Database.CreateTableAsync<Assessment>();
					await Database.DropTableAsync<SiteInfoStockSentence>();
					await Database.CreateTableAsync<SiteInfoStockSentence>();
					await Database.DropTableAsync<ExcludedStockSentenceField>();
					await Database.CreateTableAsync<ExcludedStockSentenceField>();
					await Database.DropTableAsync<SiteInfoStockSentenceMapping>();
					await Database.CreateTableAsync<SiteInfoStockSentenceMapping>();
					goto case 6;
				case 6:
					await Database.DropTableAsync<PreviousNegativeObservation>();
					await Database.CreateTableAsync<PreviousNegativeObservation>();
					await Database.DropTableAsync<ObservationMapping>();
					await Database.CreateTableAsync<ObservationMapping>();
					await Database.CreateTableAsync<Assessment>();
					await Database.CreateTableAsync<ReportObservation>();
					goto case 7;
				case 7:
					await Database.CreateTableAsync<ReportField>();
					await Database.CreateTableAsync<ReportData>();
					await Database.DropTableAsync<DynamicObservation>();
					await Database.CreateTableAsync<DynamicObservation>();
					await Database.DropTableAsync<DynamicObservationMapping>();
					await Database.CreateTableAsync<DynamicObservationMapping>();
					goto case 8;
				case 8:
					break;
			}
			await SetDBVersion();
		}

		/// <summary>
		/// Deleting all rows first keeps a single version row. The number 8 has to match the last
		/// case in CheckDBVersionAsync, or a database would be upgraded again on every start.
		/// </summary>
		static async Task SetDBVersion()
		{
			await Database.DeleteAllAsync<DBVersion>();
			DBVersion dBVersion = new DBVersion();
			dBVersion.Version = 8;
			await Database.InsertAsync(dBVersion);
		}


		/// <summary>
		/// Blocks on the async insert through Result, then raises the notification for table type
		/// T. The count of inserted rows comes back to the caller.
		/// </summary>
		public static int InsertRecord<T>(T record) where T : ObservableTable<T>
		{
			int iResult = 0;
			iResult = Database.InsertAsync(record).Result;
			ObservableTable<T>.NotifyTableUpdated();
			return iResult;
		}

		/// <summary>
		/// Returns the number of rows updated, which is 0 when no stored row has the record's key.
		/// UpdateOrCreateRecord relies on that 0, and the notification fires even then.
		/// </summary>
		public static int UpdateRecord<T>(T obj) where T : ObservableTable<T>
		{
			int iResult = 0;
			iResult = Database.UpdateAsync(obj).Result;
			ObservableTable<T>.NotifyTableUpdated();
			return iResult;
		}

		/// <summary>
		/// Tries an update first and inserts only when nothing was updated. Any exception from
		/// either call is swallowed and reported as false, with no message.
		/// </summary>
		public static bool UpdateOrCreateRecord<T>(T record) where T : ObservableTable<T>
		{
			
			try
			{
				var iNumUpdatedRows = UpdateRecord(record);
				if (iNumUpdatedRows == 0)
				{
					InsertRecord(record);
				}
				ObservableTable<T>.NotifyTableUpdated();
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}


		/// <summary>
		/// Blocks like the other record helpers and returns the number of rows deleted.
		/// </summary>
		public static int DeleteRecord<T>(T record) where T : ObservableTable<T>
		{
			int iResult = 0;
			iResult = Database.DeleteAsync(record).Result;
			ObservableTable<T>.NotifyTableUpdated();
			return iResult;
		}

		/// <summary>
		/// Stores the callback and cancellation source in static fields before anything else,
		/// because every later step reads those fields. The message "End of Refresh" is sent
		/// whether or not the sync worked. True is returned only when the whole download chain
		/// finished.
		/// </summary>
		public static async Task<bool> SyncStaticTablesAsync(OnMessageReturn delMessages, CancellationTokenSource cancellationTokenSource, int iUserId, bool isRefreshing)
		{
			bool bSynced = false;
			s_cancellationSource = cancellationTokenSource;
			s_delMessages = delMessages;
			// A cheap reachability probe against the task types address, run before any local data
			// is deleted.
			bool bCanDownload = await CheckForWebService(URLConsts.TASK_TYPES_TABLE);
			if (bCanDownload)
			{
				bCanDownload = await CheckDownloadAsync(iUserId, isRefreshing);
			}
			if (bCanDownload)
			{
				await DeleteExistingData();
				bSynced = await DownloadDataAsync(iUserId, isRefreshing);
			}
			else
			{
				// Covers both a failed probe and a failed or cancelled check download.
				s_delMessages("Couldn't connect. Please Network Login or Check your Internet Connection.");
			}
			s_delMessages("End of Refresh");
			return bSynced;
		}

		/// <summary>
		/// Runs the synchronous request on a worker thread so the caller is not blocked. Any
		/// failure, including a timeout, ends up in the empty catch and gives false.
		/// </summary>
		static async Task<bool> CheckForWebService(string sURL)
		{
			bool result = await Task.Run(() =>
			{
				try
				{
					HttpWebRequest request = WebRequest.Create(sURL) as HttpWebRequest;
					request.Timeout = 5000; //give it 5 seconds, internet has to be pretty bad for it to not return within 5.
					request.ContentType = "application/x-www-form-urlencoded";
					request.Method = "POST";
					var response = request.GetResponse();
					string sContentType = response.ContentType;
					response.Close();
					// An HTML reply is counted as unreachable, because the exception thrown here
					// lands in the catch just below. Only an exact "text/html" content type
					// matches, so a value like "text/html; charset=utf-8" returns true.
					if (sContentType == "text/html")
						throw new Exception();
					else
						return true;
				}
				catch (Exception)
				{
				}
				return false;

			});
			return result;
		}

		/// <summary>
		/// When the sync is not a refresh, the server is not pre-checked and the caller goes
		/// straight to deletion.
		/// </summary>
		static async Task<bool> CheckDownloadAsync(int iUserId,bool isRefreshing)
		{
			if (!isRefreshing)
			{
				return true;
			}

			// This check sits outside the try, so an already cancelled source throws out to the
			// caller of SyncStaticTablesAsync instead of returning false.
			s_cancellationSource.Token.ThrowIfCancellationRequested();
			
			try
			{
				XmlToDatabaseDownloader tasktypereceiver = new XmlToDatabaseDownloader(URLConsts.TASK_TYPES_TABLE, s_delMessages, TaskType.CreateRecord, TaskType.XmlTag(), Database,false,isRefreshing,3);
				CheckResultSuccess(await tasktypereceiver.StartCheckAsync(s_cancellationSource));
			}
			catch (OperationCanceledException)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Clears the tables that the download refills. Locally downloaded tasks stay: only
		/// TaskDetails whose state is not DOWNLOADED are removed.
		/// </summary>
		static async Task DeleteExistingData()
		{
			// clear out existing data
			// deletion can throw exceptions but it retries
			// it's here to stop possibility of two threads deleting the same stuff
			int iNumDeleteAttemps = 2;
			// Starts with two attempts. After each general failure the connection is reopened and
			// the count drops by one; cancellation leaves the loop without changing the count.
			while (iNumDeleteAttemps > 0)
			{
				try
				{
					s_cancellationSource.Token.ThrowIfCancellationRequested();

					await Database.DeleteAllAsync<TaskType>();
					
					await Database.RunInTransactionAsync((dbconn) =>
					{
						var tasks = dbconn.Table<TaskDetails>().Where(td => (int)td.DownloadState != (int)TaskDetails.DownloadStatus.DOWNLOADED);
						foreach (var task in tasks)
						{
							dbconn.Delete(task);
						}
					});
					await Database.DeleteAllAsync<RelatedAssessment>();

					await Database.DeleteAllAsync<ControlTag>();
					
					await Database.RunInTransactionAsync((dbconn) =>
					{
						// Stock sentences with an Id of 0 or below are kept. Only positive ids are
						// cleared and downloaded again.
						var sentences = dbconn.Table<StockSentence>().Where(ss => ss.Id > 0);
						foreach (var sentence in sentences)
						{
							dbconn.Delete(sentence);
						}
					});
					await Database.RunInTransactionAsync((dbconn) =>
					{
						// Only Custom site-info sentences are removed here. Non-Custom ones are
						// pruned per assessment by DeleteSiteStockSentences.
						var sentences = dbconn.Table<SiteInfoStockSentence>().Where(ss => ss.Id > 0 && ss.Status == "Custom");
						foreach (var sentence in sentences)
						{
							dbconn.Delete(sentence);
						}
					});
					
					await Database.DeleteAllAsync<UserHour>();
					
					break;
				}
				catch (OperationCanceledException)
				{
					break;
				}
				catch (Exception)
				{
					s_delMessages("Unable to delete static tables, reconnecting to database");
					CreateStaticDBConnection();
					iNumDeleteAttemps--;
					continue;
				}
			}
			// After two failed attempts the shared source is cancelled. The
			// ThrowIfCancellationRequested at the start of DownloadDataAsync then throws, and
			// because it is outside that method's try, the exception reaches the caller of
			// SyncStaticTablesAsync.
			if (iNumDeleteAttemps == 0)
				s_cancellationSource.Cancel();
		}

		/// <summary>
		/// Each download runs only after the previous one succeeded. CheckResultSuccess turns any
		/// bad result into OperationCanceledException, which skips the rest of the chain and
		/// returns false.
		/// </summary>
		static async Task<bool> DownloadDataAsync(int iUserId, bool isRefreshing)
		{
			s_cancellationSource.Token.ThrowIfCancellationRequested();

			try
			{
				// set up and start all downloads in turn
				//if there is a failure, this should cancel
				XmlToDatabaseDownloader tasktypereceiver = new XmlToDatabaseDownloader(URLConsts.TASK_TYPES_TABLE, s_delMessages, TaskType.CreateRecord, TaskType.XmlTag(), Database,false,isRefreshing,3);
				CheckResultSuccess(await tasktypereceiver.StartAsync(s_cancellationSource));

				XmlToDatabaseDownloader taskreceiver = new XmlToDatabaseDownloader(URLConsts.TASK_DETAILS + iUserId.ToString(), s_delMessages, TaskDetails.CreateRecord, TaskDetails.XmlTag(), Database, false, isRefreshing, 3);
				CheckResultSuccess(await taskreceiver.StartAsync(s_cancellationSource));
				// Runs right after task details arrive, so validation sees the task rows that were
				// just downloaded.
				await SetTaskDetailsDownloadedStateAsync(s_cancellationSource, s_delMessages);

				XmlToDatabaseDownloader relatedAssessmentsReceiver = new XmlToDatabaseDownloader(URLConsts.GET_RELATED_REPORTS, s_delMessages, RelatedAssessment.CreateRecord, RelatedAssessment.XmlTag(), Database, false, isRefreshing, 3);
				CheckResultSuccess(await relatedAssessmentsReceiver.StartAsync(s_cancellationSource));
				
				XmlToDatabaseDownloader controlTagReceiver = new XmlToDatabaseDownloader(URLConsts.CONTROLS_TAGS_TABLE, s_delMessages, ControlTag.CreateRecord, ControlTag.XmlTag(), Database, false, isRefreshing, 3);
				CheckResultSuccess(await controlTagReceiver.StartAsync(s_cancellationSource));

				XmlToDatabaseDownloader stockSentenceReceiver = new XmlToDatabaseDownloader(URLConsts.STOCK_SENTENCES + iUserId.ToString(), s_delMessages, StockSentence.CreateRecord, StockSentence.XmlTag(), Database, false, isRefreshing, 3);
				CheckResultSuccess(await stockSentenceReceiver.StartAsync(s_cancellationSource));
				// This receiver passes a literal XML tag instead of the XmlTag() call the other
				// receivers use.
				XmlToDatabaseDownloader siteInfoStockSentenceReceiver = new XmlToDatabaseDownloader(URLConsts.USER_SITE_INFO_STOCK_SENTENCES + iUserId.ToString(), s_delMessages,
				   SiteInfoStockSentence.CreateRecord, "SiteInformationStockSentence", Database, false, isRefreshing, 3);
				CheckResultSuccess(await siteInfoStockSentenceReceiver.StartAsync(s_cancellationSource));
				
				XmlToDatabaseDownloader userHoursReceiver = new XmlToDatabaseDownloader(URLConsts.USER_HOURS + iUserId.ToString(), s_delMessages, UserHour.CreateRecord, UserHour.XmlTag(), Database,false,isRefreshing,3);
				CheckResultSuccess(await userHoursReceiver.StartAsync(s_cancellationSource));

				s_delMessages("Refresh Complete");
			}
			catch (OperationCanceledException)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Code 0 is success and returns at once. Codes 1, 2 and 4 first show the server's message
		/// when there is one. Every other code cancels without a message. All non-zero codes cancel
		/// the shared source and throw, so the calling download method stops.
		/// </summary>
		static void CheckResultSuccess(XmlHttpCommunicator.XmlHttpCommunicatorReturnArgs args)
		{
			switch(args.Code)
			{
				case 0:
					return;
				case 1:
				case 2:
				case 4:
					if(args.Message != null)
						s_delMessages(args.Message);
					break;
			}
			s_cancellationSource.Cancel();
			s_cancellationSource.Token.ThrowIfCancellationRequested();
		}
		

		/// <summary>
		/// Only subtasks, meaning rows with a non-zero TaskParentId whose assessment is already
		/// stored locally, are validated. Each result is reported through the callback with the
		/// property name, and no task row is changed here.
		/// </summary>
		public static async Task SetTaskDetailsDownloadedStateAsync(CancellationTokenSource source, OnMessageReturn delMessages)
		{
			var tasks = await Database.Table<TaskDetails>().Where(td => td.TaskParentId != 0).ToListAsync();
			foreach (var td in tasks)
			{

				// A subtask with no local Assessment row is skipped silently.
				var assessment = await Database.Table<Assessment>().Where(ass => td.AssessmentId == ass.Id).FirstOrDefaultAsync();
				if (assessment != null)
				{

					var validator = new TaskValidator(td, delMessages);
					if (!await validator.StartAsync(source))
					{
						delMessages(AndroidContext.Instance.GetString(Resource.String.model_assessmentinvalid) + " (" + td.PropertyName + ")");
					}
					else
					{
						delMessages(AndroidContext.Instance.GetString(Resource.String.model_assessmentvalidated) + " (" + td.PropertyName + ")");
					}
				}
			}
		}

		/// <summary>
		/// Blocks on the query and returns the first stored user, or null when the query throws.
		/// DownloadFileAsync treats null as "no session" and gives up.
		/// </summary>
		public static User GetUser()
		{
			try
			{
				return Database.Table<User>().FirstOrDefaultAsync().Result;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// The time part of the argument is ignored. The range runs from 00:00:00 to 23:59:59
		/// inclusive, so a start time of 23:59:59.5 falls outside both that day and the next.
		/// </summary>
		public static Task<List<TaskDetails>> GetTasksOnDateAsync(DateTime date)
		{
			DateTime date00 = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
			DateTime date23 = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
			return Database.Table<TaskDetails>()
				.Where(td => td.StartDate >= date00 && td.StartDate <= date23)
				.ToListAsync();
		}

		/// <summary>
		/// Deleting the mappings first lets the prune that follows find the negative observations
		/// no assessment references any more, in any assessment, inside the same transaction.
		/// </summary>
		public static async Task DeleteAssessmentObservations(TaskDetails task)
		{
			await Database.RunInTransactionAsync((sqlConn) =>
			{
				var mappings = sqlConn.Table<ObservationMapping>().Where(negmapping => negmapping.AssessmentId == task.AssessmentId);
				foreach (var mapping in mappings)
				{
					sqlConn.Delete(mapping);
				}
				DeletePreviousNegativeObservations(sqlConn);
			});
		}

		/// <summary>
		/// The task row itself is kept and reset to NOTDOWNLOADED at the end. Everything stored
		/// under its AssessmentId is removed. Exceptions are swallowed, so the reset happens even
		/// when the delete fails partway.
		/// </summary>
		public static async Task DeleteTaskDataAsync(TaskDetails task,bool bUseDownloadIcon)
		{
			try
			{
				// The interim state is saved and announced before the slow delete starts. Callers
				// that pass true get the downloading state with progress reset to 0.
				if (bUseDownloadIcon)
				{
					task.DownloadState = TaskDetails.DownloadStatus.DOWNLOADING;
					task.ProgressPC = 0;
				}
				else
				{
					task.DownloadState = TaskDetails.DownloadStatus.DELETING;
				}
				var result = await Database.UpdateAsync(task);
				ObservableTable<TaskDetails>.NotifyTableUpdated();
				// All control mappings are loaded outside the transaction. Inside it, each one's
				// report control is looked up, so this must happen before the ReportControl rows
				// are deleted below.
				var lstMapping = await Database.Table<ControlMapping>().ToListAsync();

				await Database.RunInTransactionAsync((sqlConn) =>
				{
					foreach (var mapping in lstMapping)
					{
						var rc = sqlConn.Find<ReportControl>(mapping.ReportControlId);

						// A mapping whose control is already gone is removed too, whatever its
						// assessment. A failure on a single mapping is ignored so the rest still
						// go.
						if (rc == null || rc.AssessmentId == task.AssessmentId)
						{
							try
							{
								sqlConn.Delete(mapping);
							}
							catch { }
						}
					}

					var actionPriorities = sqlConn.Table<ReportActionPriority>().Where(rap => rap.AssessmentId == task.AssessmentId);
					foreach (var rap in actionPriorities)
					{
						sqlConn.Delete(rap);
					}
					var reportControls = sqlConn.Table<ReportControl>().Where(rc => rc.AssessmentId == task.AssessmentId);
					foreach (var rc in reportControls)
					{
						sqlConn.Delete(rc);
					}
					var tableNames = sqlConn.Table<DataTableNames>().Where(dataNames => dataNames.AssessmentId == task.AssessmentId);
					foreach (var dn in tableNames)
					{
						sqlConn.Delete(dn);
					}
					var tableFields = sqlConn.Table<DataTablesFields>().Where(dataFields => dataFields.AssessmentId == task.AssessmentId);
					foreach (var df in tableFields)
					{
						sqlConn.Delete(df);
					}
					var tableData = sqlConn.Table<DataTablesData>().Where(dataData => dataData.AssessmentId == task.AssessmentId);
					foreach (var dd in tableData)
					{
						sqlConn.Delete(dd);
					}
					var mappings = sqlConn.Table<SiteInfoStockSentenceMapping>().Where(mapping => mapping.AssessmentId == task.AssessmentId);
					foreach (var m in mappings)
					{
						sqlConn.Delete(m);
					}
					// Runs after this assessment's sentence mappings are deleted, so sentences
					// used only by this assessment now have no mapping and are removed.
					DeleteSiteStockSentences(sqlConn);
					var assessments = sqlConn.Table<Assessment>().Where(ass => ass.Id == task.AssessmentId);
					foreach (var ass in assessments)
					{
						sqlConn.Delete(ass);
					}
					var attachments = sqlConn.Table<AssessmentFile>().Where(assfile => assfile.AssessmentId == task.AssessmentId);
					foreach (var file in attachments)
					{
						// The attachment's file is deleted before its row, so the row still
						// describes the file at the moment of deletion.
						file.DeleteFile();
						sqlConn.Delete(file);
					}
					var observations = sqlConn.Table<ReportObservation>().Where(obs => obs.AssessmentId == task.AssessmentId);
					foreach (var obs in observations)
					{
						sqlConn.Delete(obs);
					}
					var negmappings = sqlConn.Table<ObservationMapping>().Where(negmapping => negmapping.AssessmentId == task.AssessmentId);
					foreach (var mapping in negmappings)
					{
						sqlConn.Delete(mapping);
					}
					// Like the sentence prune, this depends on the ObservationMapping rows just
					// above having been deleted first. The dynamic observation prune below works
					// the same way.
					DeletePreviousNegativeObservations(sqlConn);

					var dynamicmappings = sqlConn.Table<DynamicObservationMapping>().Where(dynamicmapping => dynamicmapping.AssessmentId == task.AssessmentId);
					foreach(var mapping in dynamicmappings)
					{
						sqlConn.Delete(mapping);
					}

					DeleteDynamicObservations(sqlConn);
					var reportData = sqlConn.Table<ReportData>().Where(rd => rd.AssessmentId == task.AssessmentId);
					foreach (var rd in reportData)
					{
						sqlConn.Delete(rd);
					}
					var reportFields = sqlConn.Table<ReportField>().Where(rf => rf.AssessmentId == task.AssessmentId);
					foreach (var rf in reportFields)
					{
						sqlConn.Delete(rf);
					}
					var comments = sqlConn.Table<Comment>().Where(comment => comment.AssessmentId == task.AssessmentId);
					foreach (var comment in comments)
					{
						sqlConn.Delete(comment);
					}
					var siteInfo = sqlConn.Table<SiteInfoOption>().Where(sio => sio.AssessmentId == task.AssessmentId);
					foreach (var info in siteInfo)
					{
						sqlConn.Delete(info);
					}
				
				});
			}
			catch(NullReferenceException) { }
			catch { }
			// Reached after success and after any swallowed failure, so the task always ends up
			// marked not downloaded.
			task.DownloadState = TaskDetails.DownloadStatus.NOTDOWNLOADED;
			var iRow = await Database.UpdateAsync(task);
			ObservableTable<TaskDetails>.NotifyTableUpdated();
		}

		/// <summary>
		/// Deletes non-Custom sentences that no assessment maps any more. For example, a sentence
		/// mapped by two assessments survives deleting one of them and goes when the second is
		/// deleted.
		/// </summary>
		static void DeleteSiteStockSentences(SQLiteConnection sqlConn)
		{
			foreach (var sentence in sqlConn.Table<SiteInfoStockSentence>().Where(sentence => sentence.Status != "Custom"))
			{
				var mappings = sqlConn.Table<SiteInfoStockSentenceMapping>().Where(mapping => mapping.StockSentenceId == sentence.Id);
				if (mappings.Count() == 0)
					sqlConn.Delete(sentence);
			}
		}

		/// <summary>
		/// Checks every stored negative observation, not only those of one assessment, and deletes
		/// the ones with no mapping left.
		/// </summary>
		static void DeletePreviousNegativeObservations(SQLiteConnection sqlConn)
		{
			foreach (var negObservation in sqlConn.Table<PreviousNegativeObservation>())
			{
				var mappings = sqlConn.Table<ObservationMapping>().Where(mapping => mapping.NegativeObservationId == negObservation.Id);
				if (mappings.Count() == 0)
					sqlConn.Delete(negObservation);
			}
		}

		/// <summary>
		/// Same orphan rule as above: a dynamic observation goes once no mapping references it.
		/// </summary>
		static void DeleteDynamicObservations(SQLiteConnection sqlConn)
		{
			foreach(var dynamicObservation in sqlConn.Table<DynamicObservation>())
			{
				var mappings = sqlConn.Table<DynamicObservationMapping>().Where(mapping => mapping.DynamicObservationId == dynamicObservation.Id);
				if (mappings.Count() == 0)
					sqlConn.Delete(dynamicObservation);
			}
		}

		/// <summary>
		/// Blocks on the query. Unlike the two task lookups below, this uses FirstAsync rather than
		/// FirstOrDefaultAsync.
		/// </summary>
		public static Assessment GetAssessmentById(int assessmentId)
		{
			return Database.Table<Assessment>().Where(record => record.Id == assessmentId).FirstAsync().Result;
		}

		public static TaskDetails GetTaskById(int iTaskId)
		{
			return Database.Table<TaskDetails>().Where(task => task.Id == iTaskId).FirstOrDefaultAsync().Result;
		}

		/// <summary>
		/// When several tasks share an assessment, only the first one the query returns comes back.
		/// When none do, the result is null.
		/// </summary>
		public static TaskDetails GetTaskByAssessmentId(int iAssessmentId)
		{
			return Database.Table<TaskDetails>().Where(task => task.AssessmentId == iAssessmentId).FirstOrDefaultAsync().Result;
		}

		public static async Task<List<T>> GetAllRecordsAsync<T>() where T : new()
		{
				return await Database.Table<T>().ToListAsync();
		}

		public static async Task<List<ReportControl>> SearchForControlAsync(string sTextToFind, int iAssessmentId, bool bIncludeHidden, CancellationTokenSource source)
		{
			string sSql;
			if (bIncludeHidden)
				sSql = "SELECT * from `ReportControl` WHERE `AssessmentId` = ? AND (`Code` LIKE ? OR `DetailHtml` LIKE ?)";
			else
				sSql = "SELECT * from `ReportControl` WHERE `AssessmentId` = ? AND `Included` = 1 AND (`Code` LIKE ? OR `DetailHtml` LIKE ?)";
			// The text is passed as a bound parameter, wrapped in % on both sides, so "pump"
			// matches any Code or DetailHtml containing it. Any % or _ in the text act as
			// wildcards, and an empty search matches every row with a non-null column.
			string sPattern = "%" + sTextToFind + "%";
			var foundControls = await Database.QueryAsync<ReportControl>(sSql, source, iAssessmentId, sPattern, sPattern);

			return foundControls;
		}

		/// <summary>
		/// Makes one lookup per mapping. A control mapped twice to the same tag is added twice, and
		/// mappings whose control is gone are skipped.
		/// </summary>
		public static async Task<List<ReportControl>> SearchForControlTagAsync(int iAssessmentId, int iControlTagId, bool bIncludeHidden, CancellationTokenSource source)
		{
			List<ReportControl> lstRC = new List<ReportControl>();
			var mappings = await Database.Table<ControlMapping>().Where(cm => cm.ControlTagId == iControlTagId).ToListAsync();
			foreach (var mapping in mappings)
			{
				var rc = await Database.FindAsync<ReportControl>(mapping.ReportControlId);
				if (rc != null && rc.AssessmentId == iAssessmentId)
				{
					// Hidden controls, those with Included false, are returned only when the
					// caller asks for them.
					if (bIncludeHidden || rc.Included)
					{
						lstRC.Add(rc);
					}
				}
			}
			return lstRC;
		}

		/// <summary>
		/// On any failure this returns null, not an empty list, so callers have to check for null.
		/// </summary>
		public static async Task<List<ReportControl>> GetReportControls(int iAssessmentId)
		{
			try
			{
				return await Database.Table<ReportControl>().Where(rc => rc.AssessmentId == iAssessmentId).ToListAsync();
			}
			catch (NullReferenceException)
			{
				return null;
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// The always-true filter keeps every row, so all control tags are returned.
		/// </summary>
		public static async Task<List<ControlTag>> GetControlTags()
		{
			var tags = await Database.Table<ControlTag>().Where(rc => true).ToListAsync();
			return tags;
		}

		/// <summary>
		/// An id of 0 means no file and returns null without a request. The download goes into that
		/// assessment's own folder and sends the stored user's session id.
		/// </summary>
		public static async Task<string> DownloadFileAsync(int iAssessmentId, int iFileId, OnMessageReturn delMessageReturn,bool bVerboseDownload)
		{
			if (iFileId == 0)
				return null;
			String sRelDir = GetFileRoot(iAssessmentId);
			// The square is taken as a long: an id of 50000 gives 2,500,000,000, which is larger
			// than the int maximum.
			long liTemp = iFileId;
			liTemp = liTemp * liTemp;
			// The token is the squared id placed between the two fixed strings and appended to the
			// force-download address.
			string sSaltedToken = "TOKEN_SALT_PREFIX_PLACEHOLDER" + liTemp + "TOKEN_SALT_SUFFIX_PLACEHOLDER";
			FileDownloader downloader = new FileDownloader(URLConsts.FILE_FORCE_DOWNLOAD + sSaltedToken, sRelDir,delMessageReturn,bVerboseDownload);
			User user = GetUser();
			// The downloader is created before this check, but it starts only when a user row
			// exists.
			if (user == null)
				return null;
			var sRelFile = await downloader.StartAsync(user.SessionID);
			return sRelFile;
		}

		/// <summary>
		/// The Pictures folder plus a fixed subfolder, joined with "/" and ending in a slash, so
		/// callers can append names directly.
		/// </summary>
		public static string GetFileRoot()
		{
			String s = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
			s += "/DorveMex/";
			return s;
		}

		public static string GetFileRoot(int iAssessmentId)
		{
			String s = GetFileRoot();
			// For example, assessment 12 gives "<Pictures>/DorveMex/Assessment12/", which always
			// ends with a slash.
			s += "Assessment" + iAssessmentId + "/";
			return s;
		}
	}
}
