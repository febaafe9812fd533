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
		private static Instrumentation Host
		{
			get { return Instrumentation.Instance; }
		}

		// A new phone whose settings hold these credentials
		private static async Task NewPhoneAsync(string sUsername, string sPassword)
		{
			Host.RunOnMainSync(() => Host.Activities.ToList().ForEach(a => a.Finish()));
			Host.WaitForIdleSync();
			await Phone.StartAsync();
			ViewUtility.SetUserPreference(ViewUtility.PREF_USERNAME, Phone.Context, sUsername);
			ViewUtility.SetUserPreference(ViewUtility.PREF_PASSWORD, Phone.Context, sPassword);
		}

		private static Activity StartApp()
		{
			while (Toast.Shown.TryDequeue(out _))
			{
			}
			Dialog.Showing.Clear();
			return Host.StartActivitySync(new Intent(Phone.Context, typeof(ActivityTask)));
		}

		private static IEnumerable<View> Views(View view)
		{
			yield return view;
			if (view is ViewGroup group)
			{
				for (int i = 0; i < group.ChildCount; i++)
				{
					foreach (View child in Views(group.GetChildAt(i)))
						yield return child;
				}
			}
		}

		private static IEnumerable<string> Texts(View view)
		{
			return Views(view).OfType<TextView>().Select(tv => tv.Text);
		}

		private static bool Toasted(int iText)
		{
			return Toast.Shown.Any(t => t.Text == Phone.Context.GetString(iText));
		}

		private static List<TaskDetails> ListedTasks(Activity activity)
		{
			var adapter = (ArrayAdapter<TaskDetails>)activity.FindViewById<ListView>(Resource.Id.lvTasks).Adapter;
			return Enumerable.Range(0, adapter.Count).Select(adapter.GetItem).ToList();
		}

		// Taps a job in the list and picks one of the actions it offers
		private static void TaskAction(Activity activity, int iTask, int iAction)
		{
			Host.RunOnMainSync(() => activity.FindViewById<ListView>(Resource.Id.lvTasks).PerformItemClick(null, iTask, iTask));
			var dialog = (AlertDialog)Dialog.Showing.Last();
			Host.RunOnMainSync(() => dialog.PickItem(Array.IndexOf(dialog.Items, Phone.Context.GetString(iAction))));
			Host.WaitForIdleSync();
		}

		// Waits for work that runs off the UI thread, such as a download
		private static void Until(Func<bool> condition)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(60);
			while (!Host.RunOnMainSync(condition) && DateTime.UtcNow < end)
				System.Threading.Thread.Sleep(20);
			Host.WaitForIdleSync();
		}

		// Downloads a job through the related-assessment picker, keeping no history
		private static void Download(Activity activity, int iTask, int iAction = Resource.String.job_download)
		{
			TaskAction(activity, iTask, iAction);
			Activity picker = Host.CurrentActivity;
			Assert.IsType<ActivityRelatedAssessments>(picker);
			Host.RunOnMainSync(() => ((ViewGroup)picker.FindViewById<ListView>(Resource.Id.relatedAssessmentItem).GetChildAt(0)).FindViewById(Resource.Id.adapterCheckBox).PerformClick());
			Host.RunOnMainSync(() => picker.PerformOptionsItemSelected(picker.OptionsMenu.FindItem(Resource.Id.action_add_related)));
			Until(() => ListedTasks(activity)[iTask].DownloadState == TaskDetails.DownloadStatus.DOWNLOADED);
		}

		[Fact]
		public async Task LoginShowsTheJobsOrRefusesOrWorksOffline()
		{
			await NewPhoneAsync("assessor", "site-visit-1");
			Activity activity = StartApp();
			Assert.Equal(new[] { 1001, 1002 }, ListedTasks(activity).Select(t => t.Id));

			// Offline, the user stored on the phone logs in there
			int iPort = new Uri(Phone.Portal.Root).Port;
			Phone.Portal.Dispose();
			try
			{
				activity = StartApp();
				Assert.True(Toasted(Resource.String.offline_mode));
				Assert.Equal(2, ListedTasks(activity).Count);
			}
			finally
			{
				Phone.Portal = new Portal.PortalServer(iPort);
			}

			await NewPhoneAsync("assessor", "wrong");
			activity = StartApp();
			Assert.True(Toasted(Resource.String.login_refused));
			Assert.Empty(ListedTasks(activity));
		}

		[Fact]
		public async Task AnOutOfDateAppIsToldSo()
		{
			await NewPhoneAsync("assessor", "site-visit-1");
			StartApp();
			Assert.DoesNotContain(Dialog.Showing, d => d is AlertDialog a && a.Title == Phone.Context.GetString(Resource.String.version_outofdate_title));

			string sManifest = Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml");
			string sOriginal = File.ReadAllText(sManifest);
			try
			{
				File.WriteAllText(sManifest, sOriginal.Replace("android:versionName=\"1.0\"", "android:versionName=\"0.9\""));
				StartApp();
				Assert.Contains(Dialog.Showing, d => d is AlertDialog a && a.Title == Phone.Context.GetString(Resource.String.version_outofdate_title));
			}
			finally
			{
				File.WriteAllText(sManifest, sOriginal);
			}
		}

		[Fact]
		public async Task TheDiaryShowsTheWeeksTasksAndDaysOff()
		{
			await NewPhoneAsync("assessor", "site-visit-1");
			Activity activity = StartApp();
			Host.RunOnMainSync(() => activity.FindViewById<ViewPager>(Resource.Id.offsitePager).CurrentItem = 1);
			Host.WaitForIdleSync();

			View diary = activity.FindViewById(Resource.Id.gvDiaryPlanner);
			TextView task = Views(diary).OfType<TextView>().First(tv => tv.Text.Contains("Harbour View"));
			Assert.Contains(Texts(diary), s => s == Phone.Context.GetString(Resource.String.nonworkingday));
			Host.RunOnMainSync(() => task.PerformClick());
			Assert.Contains("Harbour View", ((AlertDialog)Dialog.Showing.Last()).Message);
		}

		[Fact]
		public async Task AJobIsDownloadedCancelledValidatedClearedAndUploaded()
		{
			await NewPhoneAsync("assessor", "site-visit-1");
			Activity activity = StartApp();

			// A tap on a running download cancels it
			TaskAction(activity, 0, Resource.String.job_download);
			Activity picker = Host.CurrentActivity;
			Host.RunOnMainSync(() => ((ViewGroup)picker.FindViewById<ListView>(Resource.Id.relatedAssessmentItem).GetChildAt(0)).FindViewById(Resource.Id.adapterCheckBox).PerformClick());
			Host.RunOnMainSync(() => picker.PerformOptionsItemSelected(picker.OptionsMenu.FindItem(Resource.Id.action_add_related)));
			// The download's steps run on the UI thread, so none runs between seeing its progress
			// and the tap
			Until(() =>
			{
				if (ListedTasks(activity)[0].ProgressPC <= 0)
					return false;
				activity.FindViewById<ListView>(Resource.Id.lvTasks).PerformItemClick(null, 0, 0);
				var dialog = (AlertDialog)Dialog.Showing.Last();
				dialog.PickItem(Array.IndexOf(dialog.Items, Phone.Context.GetString(Resource.String.job_canceldownload)));
				return true;
			});
			Assert.True(Toasted(Resource.String.job_cancelled));
			Assert.Equal(TaskDetails.DownloadStatus.NOTDOWNLOADED, DatabaseInterface.GetTaskById(1001).DownloadState);

			Download(activity, 0);
			Assert.True(Toasted(Resource.String.job_downloaded));
			Assert.Equal(TaskDetails.DownloadStatus.DOWNLOADED, ListedTasks(activity)[0].DownloadState);
			Host.RunOnMainSync(() => activity.FindViewById<Button>(Resource.Id.btnValidateAll).PerformClick());
			Host.WaitForIdleSync();
			Assert.Contains(Toast.Shown, t => t.Text.StartsWith(Phone.Context.GetString(CalbeRel.Resource.String.model_assessmentvalidated)));

			// A change on site reaches the portal, and comes back with the next download
			DatabaseInterface.InsertRecord(new Comment { AssessmentId = 101, CommentHtml = "<p>Seen from the roof</p>" });
			ViewUtility.SetUserPreference(ViewUtility.PREF_UPLOADCOMMENTS, Phone.Context, true);
			TaskAction(activity, 0, Resource.String.job_upload);
			Assert.True(Toasted(Resource.String.job_uploaded));

			TaskAction(activity, 0, Resource.String.job_delete);
			Host.RunOnMainSync(() => ((AlertDialog)Dialog.Showing.Last()).GetButton((int)DialogButtonType.Positive).PerformClick());
			Host.WaitForIdleSync();
			Assert.Equal(TaskDetails.DownloadStatus.NOTDOWNLOADED, ListedTasks(activity)[0].DownloadState);
			Assert.Empty(await DatabaseInterface.Database.Table<Comment>().ToListAsync());

			Download(activity, 0);
			Assert.Contains(await DatabaseInterface.Database.Table<Comment>().ToListAsync(), c => c.CommentHtml == "<p>Seen from the roof</p>");
		}

		[Fact]
		public async Task ADownloadedJobOpensOnSiteAtItsKeyInfo()
		{
			await NewPhoneAsync("assessor", "site-visit-1");
			Activity activity = StartApp();
			Download(activity, 0);
			TaskAction(activity, 0, Resource.String.job_open);

			Activity onSite = Host.CurrentActivity;
			Assert.IsType<TabActivityOnSite>(onSite);
			Assert.Equal(0, onSite.ActionBar.SelectedNavigationIndex);
			Assert.Equal(0, onSite.FindViewById<ViewPager>(Resource.Id.tabContainer).CurrentItem);
			Assert.Contains(Texts(onSite.FindViewById(Resource.Id.tabContainer)), s => s.Contains("Harbour View"));
			Assert.Equal(101, DorveMexController.Controllers.UserAccountController.GetCurrentAssessmentId());
		}

		[Fact]
		public async Task SettingsChangeTheThemeAndTheJobList()
		{
			await NewPhoneAsync("assessor", "site-visit-1");
			Activity activity = StartApp();
			Host.RunOnMainSync(() => activity.PerformOptionsItemSelected(activity.OptionsMenu.FindItem(Resource.Id.action_settings)));
			Host.WaitForIdleSync();
			Assert.IsType<ActivitySettings>(Host.CurrentActivity);

			ViewUtility.SetUserPreference(ViewUtility.PREF_SHOWASSESSMENTID, Phone.Context, true);
			ViewUtility.SetUserPreference(ViewUtility.PREF_COLOURSCHEME, Phone.Context, "1");
			Host.SendBackKey();
			Host.WaitForIdleSync();

			// The launcher came back anew, with the light theme
			Activity restarted = Host.CurrentActivity;
			Assert.NotSame(activity, restarted);
			var linen = new Android.Util.TypedValue();
			Assert.True(restarted.Theme.ResolveAttribute(Resource.Attribute.linenColour, linen, true));
			Assert.Equal(unchecked((int)0xFFFAF0E6), linen.Data);
			Assert.Contains(Texts(restarted.FindViewById(Resource.Id.lvTasks)), s => s.EndsWith("(101)"));
		}

		[Fact]
		public async Task RefreshDownloadsTheSharedTablesAgain()
		{
			await NewPhoneAsync("assessor", "site-visit-1");
			Activity activity = StartApp();
			await DatabaseInterface.Database.DeleteAllAsync<UserHour>();

			Host.RunOnMainSync(() => activity.PerformOptionsItemSelected(activity.OptionsMenu.FindItem(Resource.Id.action_refresh)));
			Host.WaitForIdleSync();
			Assert.True(await DatabaseInterface.Database.Table<UserHour>().CountAsync() > 0);
			Assert.Equal(2, ListedTasks(activity).Count);
		}
	}
}
