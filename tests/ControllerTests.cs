/*
 * Calls the controllers behind the screens directly, without activities, collecting each callback
 * through Reports and awaiting its End for the final code. Every test but the rich-text one starts
 * a new phone, and most of them log in through the portal before they touch tasks or the
 * assessment. Dialogs raised by a controller are found in Dialog.Showing, waited for by polling,
 * and answered by clicking their buttons. Tests that take the portal down start a new server at
 * the same port in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Text;
using CalbeRel;
using CustomUIElements;
using DatabaseUtility;
using DorveMexController;
using SkiaSharp;
using Xunit;

namespace Tests
{
	// The service layer: login, version check, task actions and the assessment's reads and writes
	public class ControllerTests
	{
		/// <summary>
		/// Assessment id of the task downloaded, selected and worked on by these tests.
		/// </summary>
		private const int GOOD_ASSESSMENT = 101;

		private static UserAccountController Accounts
		{
			get { return Controllers.UserAccountController; }
		}

		/// <summary>
		/// Awaiting the login only gets it under way; its outcome arrives through the callback, so
		/// callers await End on the returned Reports, which is how a dialog can still be answered
		/// after this returns.
		/// </summary>
		private static async Task<Reports> NetworkLoginAsync(string sUsername, string sPassword, bool bForce = false)
		{
			var reports = new Reports();
			await Accounts.NetworkLoginAsync(sUsername, sPassword, reports.Return, bForce, Phone.Context);
			return reports;
		}

		/// <summary>
		/// DownloadTask returns whether the download started; the download's result comes later
		/// through the callback and must end in SUCCESS.
		/// </summary>
		private static async Task<TaskDetails> DownloadAsync(int iAssessmentId)
		{
			TaskDetails task = Controllers.SymetroTasksController.GetTaskByAssessmentId(iAssessmentId);
			var reports = new Reports();
			Assert.True(Controllers.SymetroTasksController.DownloadTask(task, reports.Return, false, "-1", true));
			Assert.Equal(Constants.SUCCESS, await reports.End);
			return task;
		}

		/// <summary>
		/// Polls up to 200 times at 50 ms, about ten seconds, then takes the newest dialog; if none
		/// appeared, Last throws and the test fails there.
		/// </summary>
		private static Dialog WaitForDialog()
		{
			for (int i = 0; i < 200 && Dialog.Showing.Count == 0; i++)
			{
				System.Threading.Thread.Sleep(50);
			}
			return Dialog.Showing.Last();
		}

		[Fact]
		public async Task NetworkLoginStoresTheUserAndSyncs()
		{
			await Phone.StartAsync();
			// The trailing space and capital in the name check that it is stored trimmed and in
			// lower case.
			Reports reports = await NetworkLoginAsync("Assessor ", "site-visit-1");
			Assert.Equal(Constants.SUCCESS, await reports.End);
			User user = Accounts.GetUser();
			Assert.Equal("assessor", user.Username);
			// The password is stored as a hash that validates against the plain text, never as the
			// plain text.
			Assert.NotEqual("site-visit-1", user.Password);
			Assert.True(PasswordHash.ValidatePassword("site-visit-1", user.Password));
			// The login also syncs, so tasks for today are already stored.
			Assert.NotEmpty(await Controllers.SymetroTasksController.GetTasksOnDateAsync(DateTime.Today));

			Reports wrong = await NetworkLoginAsync("assessor", "wrong");
			Assert.Equal(Constants.FAILURE, await wrong.End);
			Assert.Contains(wrong.All, r => (string)r.Data == UserAccountController.USERNOTRECOGNISED);

			// A sync that fails after the login is accepted ends in one FAILURE, and the user stays
			var failing = new Reports();
			// The callback expires the portal's sessions as soon as the login is accepted, so the
			// sync after it fails.
			await Accounts.NetworkLoginAsync("assessor", "site-visit-1", (iCode, oData) =>
			{
				if ((string)oData == UserAccountController.LOGINSUCCESS)
					Phone.Portal.ExpireSessions();
				failing.Return(iCode, oData);
			}, false, Phone.Context);
			Assert.Equal(Constants.FAILURE, await failing.End);
			Assert.DoesNotContain(failing.All, r => r.Code == Constants.SUCCESS);
			// The user saved by the accepted login remains even though the sync failed.
			Assert.Equal("assessor", Accounts.GetUser().Username);
		}

		[Fact]
		public async Task AnotherUsersDataIsWipedOnlyWhenTheUserAgrees()
		{
			await Phone.StartAsync();
			// Forced with no user stored, yes logs in with nothing to wipe
			Reports first = await NetworkLoginAsync("surveyor", "site-visit-2", true);
			((AlertDialog)WaitForDialog()).GetButton((int)DialogButtonType.Positive).PerformClick();
			Assert.Equal(Constants.SUCCESS, await first.End);
			// Marks one of the surveyor's tasks downloaded so a wipe has something to clear.
			TaskDetails task = (await Controllers.SymetroTasksController.GetAllRecordsFromTableAsync<TaskDetails>()).First();
			task.DownloadState = TaskDetails.DownloadStatus.DOWNLOADED;
			DatabaseInterface.UpdateRecord(task);
			// UserDataExists is true here because the phone holds data belonging to a user other
			// than assessor.
			Assert.True(await Accounts.UserDataExists("assessor", "site-visit-1"));
			// The same user is the same whatever the case of either name
			User surveyor = Accounts.GetUser();
			// Capitalising the stored name must not make the surveyor count as another user.
			surveyor.Username = "Surveyor";
			DatabaseInterface.UpdateRecord(surveyor);
			Assert.False(await Accounts.UserDataExists("surveyor", "site-visit-2"));
			surveyor.Username = "surveyor";
			DatabaseInterface.UpdateRecord(surveyor);

			// Refusing first keeps the surveyor and ends CANCELLED; agreeing then wipes and
			// switches, ending SUCCESS, so the refusal has to run first.
			foreach (bool bAgree in new[] { false, true })
			{
				// Clearing Showing makes WaitForDialog wait for this login's dialog instead of
				// returning the previous one.
				Dialog.Showing.Clear();
				Reports reports = await NetworkLoginAsync("assessor", "site-visit-1", true);
				var dialog = (AlertDialog)WaitForDialog();
				// The dialog names the user whose data would be wiped.
				Assert.Contains("surveyor", dialog.Message);
				dialog.GetButton((int)(bAgree ? DialogButtonType.Positive : DialogButtonType.Negative)).PerformClick();
				Assert.Equal(bAgree ? Constants.SUCCESS : Constants.CANCELLED, await reports.End);
				Assert.Equal(bAgree ? "assessor" : "surveyor", Accounts.GetUser().Username);
			}
			// Agreeing removed the surveyor's downloaded task.
			Assert.Empty(await Controllers.SymetroTasksController.GetAllDownloadTasksAsync());
		}

		[Fact]
		public async Task LocalLoginChecksTheStoredUser()
		{
			await Phone.StartAsync();
			var none = new Reports();
			// With no user stored, the local login reports that there are none.
			Accounts.LocalLogin("assessor", "site-visit-1", none.Return);
			Assert.Contains(none.All, r => (string)r.Data == UserAccountController.NOUSERSINDATABASE);

			DatabaseInterface.InsertRecord(new User { Id = 7, Username = "assessor", Password = PasswordHash.CreateHash("site-visit-1") });
			var right = new Reports();
			// The capitalised name still matches the stored one, and the success marks the session
			// as a local login.
			Accounts.LocalLogin("ASSESSOR", "site-visit-1", right.Return);
			Assert.Equal(Constants.SUCCESS, await right.End);
			Assert.True(Accounts.isLocalLogin());
			var wrong = new Reports();
			Accounts.LocalLogin("assessor", "site-visit-2", wrong.Return);
			Assert.Equal(Constants.FAILURE, await wrong.End);
		}

		[Fact]
		public async Task VersionCheckComparesWithThePortal()
		{
			await Phone.StartAsync();
			var reports = new Reports();
			// Both checks reach the portal: the current version passes, the older one fails, and
			// neither sends a report.
			Assert.True(await Accounts.VersionCheck("1.0", reports.Return));
			Assert.False(await Accounts.VersionCheck("0.9", reports.Return));
			Assert.Empty(reports.All);

			// Without the portal the check is skipped, and said so
			int iPort = new Uri(Phone.Portal.Root).Port;
			Phone.Portal.Dispose();
			try
			{
				// With the portal gone the check passes even for 0.9, and its last report carries
				// NETWORK_DOWN.
				Assert.True(await Accounts.VersionCheck("0.9", reports.Return));
				Assert.Equal(Constants.NETWORK_DOWN, reports.All.Last().Code);
			}
			finally
			{
				Phone.Portal = new Portal.PortalServer(iPort);
			}
		}

		[Fact]
		public async Task TaskActionsDownloadSelectValidateDeleteAndUpload()
		{
			await Phone.StartAsync();
			Assert.Equal(Constants.SUCCESS, await (await NetworkLoginAsync("assessor", "site-visit-1")).End);
			SymetroTasksController tasks = Controllers.SymetroTasksController;

			// A second tap on a running download cancels it
			TaskDetails task = tasks.GetTaskByAssessmentId(GOOD_ASSESSMENT);
			var cancelled = new Reports();
			// While the first download is running, the callback starts the same task again; that
			// call returns false and the first download ends as DOWNLOAD_CANCELLED.
			Assert.True(tasks.DownloadTask(task, (iCode, oData) =>
			{
				if (task.DownloadState == TaskDetails.DownloadStatus.DOWNLOADING)
					Assert.False(tasks.DownloadTask(task, null, false, "-1", true));
				cancelled.Return(iCode, oData);
			}, true, "-1", true));
			Assert.Equal((int)SymetroServerInterface.eOperation.DOWNLOAD_CANCELLED, await cancelled.End);

			task = await DownloadAsync(GOOD_ASSESSMENT);
			// The downloaded task is the only one in the download list.
			Assert.Equal(new[] { task.Id }, (await tasks.GetAllDownloadTasksAsync()).Select(t => t.Id));
			// Selecting the task makes its assessment the current one.
			tasks.SelectTask(task);
			Assert.Equal(GOOD_ASSESSMENT, Accounts.GetCurrentAssessmentId());
			await tasks.ValidateAllTasksAsync(s => { });
			// Validating leaves this complete download as downloaded.
			Assert.Equal(TaskDetails.DownloadStatus.DOWNLOADED, tasks.GetTaskById(task.Id).DownloadState);

			var uploaded = new Reports();
			// UploadTask returns true when the upload starts; its last report is UPLOAD_COMPLETE.
			Assert.True(tasks.UploadTask(task, uploaded.Return, false, true, true, Phone.Context));
			Assert.Equal((int)SymetroServerInterface.eOperation.UPLOAD_COMPLETE, await uploaded.End);

			var deleted = new Reports();
			await tasks.DeleteTaskDataAsync(task, deleted.Return);
			Assert.Equal(Constants.SUCCESS, await deleted.End);
			// Deleting removes the assessment's file folder and its task from the download list.
			Assert.False(Directory.Exists(DatabaseInterface.GetFileRoot(GOOD_ASSESSMENT)));
			Assert.Empty(await tasks.GetAllDownloadTasksAsync());
			// A task no longer downloaded cannot be uploaded, so UploadTask returns false at once.
			Assert.False(tasks.UploadTask(task, uploaded.Return, false, true, true, Phone.Context));
		}

		[Fact]
		public async Task TheAssessmentIsReadAndWrittenForTheScreens()
		{
			await Phone.StartAsync();
			Assert.Equal(Constants.SUCCESS, await (await NetworkLoginAsync("assessor", "site-visit-1")).End);
			// Selecting the downloaded task makes its assessment the one the assessment controller
			// reads and writes.
			Controllers.SymetroTasksController.SelectTask(await DownloadAsync(GOOD_ASSESSMENT));
			AssessmentController assessment = Controllers.AssessmentController;

			// Controls: text search, tag filter, verify all and exclude all
			List<ReportControl> all = await assessment.SearchAllReportControlsAsync(true);
			Assert.Equal(4, all.Count);
			ReportControl fire = all.First(rc => rc.Code == "FS-01");
			// A code prefix finds the control, as does filtering by its first tag.
			Assert.Contains(await assessment.SearchReportControlsAsync("FS-0", false), rc => rc.Id == fire.Id);
			string sTag = (await assessment.GetControlTagsForControlAsync(fire)).First();
			Assert.Contains(await assessment.FilterByControlTagAsync(sTag, true), rc => rc.Id == fire.Id);
			await assessment.VerifyAllAsync(all);
			Assert.All(await assessment.GetReportControls(), rc => Assert.Equal("Verified", rc.Status));
			int[] verified = await assessment.GetControlsVerifiedAsync();
			// After VerifyAll, GetControlsVerifiedAsync returns equal first and second values.
			Assert.Equal(verified[1], verified[0]);
			// One excluded control makes the toggle include them all; then it excludes them all
			await assessment.ExcludeAllAsync(all);
			Assert.Equal(4, (await assessment.SearchAllReportControlsAsync(false)).Count);
			await assessment.ExcludeAllAsync(all);
			Assert.Empty(await assessment.SearchAllReportControlsAsync(false));

			// Observations by type; comments; priorities; site information
			await assessment.ExcludeAllAsync(all);
			Assert.All(await assessment.GetReportObservationsAsync(true, false), o => Assert.Equal("Positive", o.Type));
			ReportObservation negative = (await assessment.GetReportObservationsAsync(false, false)).First();
			// Filtering by a control the negative observation does not belong to leaves the
			// filtered read empty.
			assessment.ReportControlFilterBy = all.First(rc => rc.Id != negative.ReportControlId);
			Assert.Empty(await assessment.GetReportObservationsAsync(false, true));
			Assert.Equal(1, await assessment.CreateComment("<p>Checked the loft</p>"));
			Assert.Contains(await assessment.GetAllCommentsAsync(), c => c.CommentHtml == "<p>Checked the loft</p>");
			Assert.Equal(3, (await assessment.GetRiskActionPrioritiesAsync()).Count);
			Assert.NotEmpty(await assessment.GetDynamicObservationsAsync());
			// Takes the first report field from either set, whichever holds one.
			ReportField field = (await assessment.GetReportFieldsAsync(true)).Concat(await assessment.GetReportFieldsAsync(false)).First();
			await assessment.UpdateReportDataFromField(field, "42");
			// A value written through the field is read back as the site information for that
			// field.
			Assert.Equal("42", (await assessment.GetSiteInfoReportData(field)).Value);
			Assert.True((await assessment.GetSiteInfoOptions()).ContainsKey("Boolean"));

			// A picture is added once, resized to 800, and made the property photo
			string sPicture = Path.Combine(Phone.HomeFolder, "Pictures", "wall.png");
			using (var bitmap = new SKBitmap(1600, 1200))
			using (var stream = File.Create(sPicture))
				bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
			var media = new MediaAdapter(new Activity(), sPicture);
			Assert.True(await assessment.CanAddAssessmentFileAsync(media, s => { }));
			// Resizing to 800 scales the longest side, so 1600 by 1200 becomes 800 by 600.
			Assert.True(await assessment.ResizeImageAsync(media, 800));
			using (var resized = SKBitmap.Decode(media.GetFilePath()))
				Assert.Equal(800, Math.Max(resized.Width, resized.Height));
			AssessmentFile file = assessment.CreateAssessmentFile(media.GetFilePath());
			var copy = new MediaAdapter(new Activity(), media.GetFilePath());
			// A copy resized to 400 is written under a new name, and the copy's path must then
			// exist.
			Assert.True(await copy.ResizeFileAsync(Path.Combine(Phone.HomeFolder, "Pictures", "wall-small.jpg"), 400));
			Assert.True(File.Exists(copy.GetFilePath()));
			var messages = new List<string>();
			// Once the file is recorded, the same media is refused and a message says why.
			Assert.False(await assessment.CanAddAssessmentFileAsync(media, messages.Add));
			Assert.NotEmpty(messages);
			// A new file and a stored file with a positive id are each made the property photo in
			// turn, and the assessment follows each.
			foreach (AssessmentFile photo in new[] { file, (await assessment.GetAssesmentFilesAsync()).First(f => f.Id > 0) })
			{
				await assessment.UpdatePropertyPhotoAsync(photo.FilePath, photo.Id);
				Assert.Equal(photo.Id, (await Accounts.GetCurrentAssessmentAsync()).PropertyPhotoId);
			}
		}

		[Fact]
		public void RichTextSurvivesARoundTrip()
		{
			// Covers bold, italics, subscript, superscript, both list kinds and an escaped
			// ampersand; the HTML must come back unchanged and stay the same when fed back in.
			string sHtml = "<p><strong>Bold &amp; co</strong> <em>it</em> x<sub>2</sub> y<sup>3</sup>\n<ul><li>one\n<li>two\n</ul><ol><li>a\n<li>b</ol></p>";
			string sOut = HtmlTextBuilder.GetHtml(new SpannableStringBuilder(HtmlText.FromHtml(sHtml)));
			Assert.Equal(sHtml, sOut);
			Assert.Equal(sOut, HtmlTextBuilder.GetHtml(new SpannableStringBuilder(HtmlText.FromHtml(sOut))));

			// A closing tag with no opener styles from the start, whatever the last call left
			Assert.Equal("<p>and <strong>bold</strong></p>", HtmlTextBuilder.GetHtml(new SpannableStringBuilder(HtmlText.FromHtml("and <b>bold</b>"))));
			Assert.Equal("<p><strong>a</strong>b</p>", HtmlTextBuilder.GetHtml(new SpannableStringBuilder(HtmlText.FromHtml("a</b>b"))));
		}
	}
}
