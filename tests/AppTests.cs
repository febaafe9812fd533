/*
 * Drives the app end to end through its activities and views against the portal server that Phone
 * holds, using the App helpers to start a new phone, launch the launcher activity, tap jobs and
 * wait on conditions checked on the main thread. Each test begins with a new phone and its
 * credentials before it launches anything. Tests that take the portal down or rewrite the manifest
 * put it back in a finally block, so a failed assertion leaves the next step or test with the
 * usual setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using CalbeRel;
using DorveMexView;
using Resource = DorveMexView.Resource;
using Xunit;

namespace Tests
{
	// The app as the device runs it: started from its launcher activity against the portal's
	// replacement, and driven through its views
	public class AppTests
	{
		/// <summary>
		/// Walks the login through its paths: online with the stored credentials, offline against
		/// the user the first login saved, refused for a wrong password, and refused offline when
		/// no user is stored.
		/// </summary>
		[Fact]
		public async Task LoginShowsTheJobsOrRefusesOrWorksOffline()
		{
			await App.NewPhoneAsync("assessor", "site-visit-1");
			Activity activity = App.StartApp();
			// StartApp returns only once the login progress is hidden, so the list already holds
			// the portal's jobs for this user, in this order.
			Assert.Equal(new[] { 1001, 1002 }, App.ListedTasks(activity).Select(t => t.Id));

			// Offline, the user stored on the phone logs in there
			int iPort = new Uri(Phone.Portal.Root).Port;
			// Disposing the portal makes requests fail; the port is read first so the finally
			// block can start a new server at the same root.
			Phone.Portal.Dispose();
			try
			{
				// The phone keeps the same preferences, so this offline login checks them against
				// the user saved by the online login above.
				activity = App.StartApp();
				Assert.True(App.Toasted(Resource.String.offline_mode));
				// Offline, the two jobs can only come from what the phone stored during the first
				// login.
				Assert.Equal(2, App.ListedTasks(activity).Count);

				// A wrong password, or no user stored on the phone, logs nobody in
				ViewUtility.SetUserPreference(ViewUtility.PREF_PASSWORD, Phone.Context, "wrong");
				App.StartApp();
				Assert.True(App.Toasted(Resource.String.login_refused));
				// With the stored users deleted there is nothing to check offline, so the app
				// reports the network as down rather than a refusal.
				DatabaseInterface.Database.DeleteAllAsync<User>().Wait();
				App.StartApp();
				Assert.True(App.Toasted(Resource.String.error_network_connection_down));
			}
			finally
			{
				Phone.Portal = new Portal.PortalServer(iPort);
			}

			// Back online, a new phone with a wrong password is refused by the portal itself and
			// its job list stays empty.
			await App.NewPhoneAsync("assessor", "wrong");
			activity = App.StartApp();
			Assert.True(App.Toasted(Resource.String.login_refused));
			Assert.Empty(App.ListedTasks(activity));
		}

		/// <summary>
		/// The app's version name is read from the manifest beside the test binaries, so rewriting
		/// that file makes the running app report 0.9, which the portal does not accept while it
		/// accepts 1.0.
		/// </summary>
		[Fact]
		public async Task AnOutOfDateAppIsToldSo()
		{
			await App.NewPhoneAsync("assessor", "site-visit-1");
			App.StartApp();
			// The first start, with the manifest unchanged, must not raise the dialog; it is
			// matched by its title.
			Assert.DoesNotContain(Dialog.Showing, d => d is AlertDialog a && a.Title == Phone.Context.GetString(Resource.String.version_outofdate_title));

			string sManifest = Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml");
			string sOriginal = File.ReadAllText(sManifest);
			try
			{
				// Replace changes nothing unless the manifest holds exactly this attribute text,
				// in which case the file is written back unchanged and the assertion below fails.
				File.WriteAllText(sManifest, sOriginal.Replace("android:versionName=\"1.0\"", "android:versionName=\"0.9\""));
				App.StartApp();
				Assert.Contains(Dialog.Showing, d => d is AlertDialog a && a.Title == Phone.Context.GetString(Resource.String.version_outofdate_title));
			}
			finally
			{
				File.WriteAllText(sManifest, sOriginal);
			}
		}

		/// <summary>
		/// Checks the diary page of the launcher: a task cell, a day off, the task's details
		/// dialog, and the span the diary falls back to once the task table is empty.
		/// </summary>
		[Fact]
		public async Task TheDiaryShowsTheWeeksTasksAndDaysOff()
		{
			await App.NewPhoneAsync("assessor", "site-visit-1");
			Activity activity = App.StartApp();
			// Page 1 of the offsite pager holds the diary grid; the page change is a view change,
			// so it runs on the main thread and waits for idle before views are read.
			App.Host.RunOnMainSync(() => activity.FindViewById<ViewPager>(Resource.Id.offsitePager).CurrentItem = 1);
			App.Host.WaitForIdleSync();

			View diary = activity.FindViewById(Resource.Id.gvDiaryPlanner);
			// The task's cell is found by the property name in its text.
			TextView task = App.Views(diary).OfType<TextView>().First(tv => tv.Text.Contains("Harbour View"));
			Assert.Contains(App.Texts(diary), s => s == Phone.Context.GetString(Resource.String.nonworkingday));
			App.Host.RunOnMainSync(() => task.PerformClick());
			Assert.Contains("Harbour View", ((AlertDialog)Dialog.Showing.Last()).Message);

			// With no tasks the diary spans four months either side of today
			await DatabaseInterface.Database.DeleteAllAsync<TaskDetails>();
			// NotifyTableUpdated tells the table's observers that it changed, so the diary
			// rebuilds from the now empty table.
			ObservableTable<TaskDetails>.NotifyTableUpdated();
			// Waits for the rebuilt adapter to pass 200 cells before its count is bounded.
			App.Until(() => ((CustomUIElements.GridViewLinearLayout)diary).Adapter.Count > 200);
			Assert.InRange(((CustomUIElements.GridViewLinearLayout)diary).Adapter.Count, 224, 266);
		}

		[Fact]
		public async Task AJobIsDownloadedCancelledValidatedClearedAndUploaded()
		{
			await App.NewPhoneAsync("assessor", "site-visit-1");
			Activity activity = App.StartApp();

			// A tap on a running download cancels it
			App.TaskAction(activity, 0, Resource.String.job_download);
			Activity picker = App.Host.CurrentActivity;
			// Ticks the first related assessment and confirms with the add-related action, which
			// starts the download.
			App.Host.RunOnMainSync(() => ((ViewGroup)picker.FindViewById<ListView>(Resource.Id.relatedAssessmentItem).GetChildAt(0)).FindViewById(Resource.Id.adapterCheckBox).PerformClick());
			App.Host.RunOnMainSync(() => picker.PerformOptionsItemSelected(picker.OptionsMenu.FindItem(Resource.Id.action_add_related)));
			// The download's steps run on the UI thread, so none runs between seeing its progress
			// and the tap
			App.Until(() =>
			{
				// A progress above zero shows the download has started; until then Until keeps
				// polling.
				if (App.ListedTasks(activity)[0].ProgressPC <= 0)
					return false;
				// This block runs inside one main-thread call from Until, so the tap and the pick
				// happen together.
				activity.FindViewById<ListView>(Resource.Id.lvTasks).PerformItemClick(null, 0, 0);
				var dialog = (AlertDialog)Dialog.Showing.Last();
				dialog.PickItem(Array.IndexOf(dialog.Items, Phone.Context.GetString(Resource.String.job_canceldownload)));
				return true;
			});
			Assert.True(App.Toasted(Resource.String.job_cancelled));
			// Reads the task from the database so the cancel is checked where it is stored, not
			// only in the list.
			Assert.Equal(TaskDetails.DownloadStatus.NOTDOWNLOADED, DatabaseInterface.GetTaskById(1001).DownloadState);

			App.Download(activity, 0);
			Assert.True(App.Toasted(Resource.String.job_downloaded));
			Assert.Equal(TaskDetails.DownloadStatus.DOWNLOADED, App.ListedTasks(activity)[0].DownloadState);
			// Validate-all runs over the downloaded job; only the start of its toast text is
			// fixed.
			App.Host.RunOnMainSync(() => activity.FindViewById<Button>(Resource.Id.btnValidateAll).PerformClick());
			App.Host.WaitForIdleSync();
			Assert.Contains(Toast.Shown, t => t.Text.StartsWith(Phone.Context.GetString(CalbeRel.Resource.String.model_assessmentvalidated)));

			// A change on site reaches the portal, and comes back with the next download
			DatabaseInterface.InsertRecord(new Comment { AssessmentId = 101, CommentHtml = "<p>Seen from the roof</p>" });
			// Set before the upload so that it carries comments; the added comment is later
			// expected back from the portal.
			ViewUtility.SetUserPreference(ViewUtility.PREF_UPLOADCOMMENTS, Phone.Context, true);
			App.TaskAction(activity, 0, Resource.String.job_upload);
			Assert.True(App.Toasted(Resource.String.job_uploaded));

			App.TaskAction(activity, 0, Resource.String.job_delete);
			// Clearing a job asks for confirmation; the positive button confirms it.
			App.Host.RunOnMainSync(() => ((AlertDialog)Dialog.Showing.Last()).GetButton((int)DialogButtonType.Positive).PerformClick());
			App.Host.WaitForIdleSync();
			Assert.Equal(TaskDetails.DownloadStatus.NOTDOWNLOADED, App.ListedTasks(activity)[0].DownloadState);
			// Clearing removes the job's comments from the phone, so a matching comment after the
			// next download must have come from the portal.
			Assert.Empty(await DatabaseInterface.Database.Table<Comment>().ToListAsync());

			App.Download(activity, 0);
			Assert.Contains(await DatabaseInterface.Database.Table<Comment>().ToListAsync(), c => c.CommentHtml == "<p>Seen from the roof</p>");
		}

		/// <summary>
		/// OpenOnSiteAsync downloads the first job and opens it; the on-site activity starts on its
		/// first tab and first page, and assessment 101 becomes current.
		/// </summary>
		[Fact]
		public async Task ADownloadedJobOpensOnSiteAtItsKeyInfo()
		{
			Activity onSite = await App.OpenOnSiteAsync();
			Assert.IsType<TabActivityOnSite>(onSite);
			Assert.Equal(0, onSite.ActionBar.SelectedNavigationIndex);
			Assert.Equal(0, onSite.FindViewById<ViewPager>(Resource.Id.tabContainer).CurrentItem);
			Assert.Contains(App.Texts(onSite.FindViewById(Resource.Id.tabContainer)), s => s.Contains("Harbour View"));
			Assert.Equal(101, DorveMexController.Controllers.UserAccountController.GetCurrentAssessmentId());
		}

		[Fact]
		public async Task SettingsChangeTheThemeAndTheJobList()
		{
			await App.NewPhoneAsync("assessor", "site-visit-1");
			Activity activity = App.StartApp();
			// The settings menu item opens ActivitySettings.
			App.Host.RunOnMainSync(() => activity.PerformOptionsItemSelected(activity.OptionsMenu.FindItem(Resource.Id.action_settings)));
			App.Host.WaitForIdleSync();
			Assert.IsType<ActivitySettings>(App.Host.CurrentActivity);

			// The preferences are written directly; pressing back then returns to a launcher built
			// anew with them.
			ViewUtility.SetUserPreference(ViewUtility.PREF_SHOWASSESSMENTID, Phone.Context, true);
			ViewUtility.SetUserPreference(ViewUtility.PREF_COLOURSCHEME, Phone.Context, "1");
			App.Host.SendBackKey();
			App.Host.WaitForIdleSync();

			// The launcher came back anew, with the light theme
			Activity restarted = App.Host.CurrentActivity;
			// NotSame shows the launcher is a new instance, not the one started earlier.
			Assert.NotSame(activity, restarted);
			var linen = new Android.Util.TypedValue();
			// Passing true asks ResolveAttribute to follow references to the final colour value.
			Assert.True(restarted.Theme.ResolveAttribute(Resource.Attribute.linenColour, linen, true));
			Assert.Equal(unchecked((int)0xFFFAF0E6), linen.Data);
			// With the id preference on, a job's row text ends with its assessment id in brackets.
			Assert.Contains(App.Texts(restarted.FindViewById(Resource.Id.lvTasks)), s => s.EndsWith("(101)"));
		}

		[Fact]
		public async Task RefreshDownloadsTheSharedTablesAgain()
		{
			await App.NewPhoneAsync("assessor", "site-visit-1");
			Activity activity = App.StartApp();
			// Emptying UserHour gives the refresh something it must download again.
			await DatabaseInterface.Database.DeleteAllAsync<UserHour>();

			App.Host.RunOnMainSync(() => activity.PerformOptionsItemSelected(activity.OptionsMenu.FindItem(Resource.Id.action_refresh)));
			App.Host.WaitForIdleSync();
			Assert.True(await DatabaseInterface.Database.Table<UserHour>().CountAsync() > 0);
			// The job list keeps its two jobs after the refresh.
			Assert.Equal(2, App.ListedTasks(activity).Count);
		}
	}
}
