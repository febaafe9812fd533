using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using CalbeRel;
using DorveMexView;
using Xunit;
using Resource = DorveMexView.Resource;

namespace Tests
{
	// Runs the app as the device does: started from its launcher activity against the portal's
	// replacement, and driven through its views
	public static class App
	{
		public static Instrumentation Host
		{
			get { return Instrumentation.Instance; }
		}

		// A new phone whose settings hold these credentials
		public static async Task NewPhoneAsync(string sUsername, string sPassword)
		{
			await Phone.StartAsync();
			ViewUtility.SetUserPreference(ViewUtility.PREF_USERNAME, Phone.Context, sUsername);
			ViewUtility.SetUserPreference(ViewUtility.PREF_PASSWORD, Phone.Context, sPassword);
		}

		public static Activity StartApp()
		{
			while (Toast.Shown.TryDequeue(out _))
			{
			}
			Dialog.Showing.Clear();
			Activity activity = Host.StartActivitySync(new Intent(Phone.Context, typeof(ActivityTask)));
			// The login ends with its progress hidden, and the jobs page built again
			Until(() => activity.FindViewById(Resource.Id.pbLoggingIn).Visibility == ViewStates.Gone);
			return activity;
		}

		public static IEnumerable<View> Views(View view)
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

		public static IEnumerable<string> Texts(View view)
		{
			return Views(view).OfType<TextView>().Select(tv => tv.Text);
		}

		public static bool Toasted(int iText)
		{
			return Toast.Shown.Any(t => t.Text == Phone.Context.GetString(iText));
		}

		public static List<TaskDetails> ListedTasks(Activity activity)
		{
			var adapter = (ArrayAdapter<TaskDetails>)activity.FindViewById<ListView>(Resource.Id.lvTasks).Adapter;
			return Enumerable.Range(0, adapter.Count).Select(adapter.GetItem).ToList();
		}

		// Taps a job in the list and picks one of the actions it offers
		public static void TaskAction(Activity activity, int iTask, int iAction)
		{
			string sAction = Phone.Context.GetString(iAction);
			AlertDialog dialog = null;
			// The list, and the job's state that decides the actions, may still be settling
			Until(() =>
			{
				ListView lvTasks = activity.FindViewById<ListView>(Resource.Id.lvTasks);
				if (lvTasks?.Adapter == null || lvTasks.Adapter.Count <= iTask)
					return false;
				dialog?.Dismiss();
				lvTasks.PerformItemClick(null, iTask, iTask);
				dialog = Dialog.Showing.LastOrDefault() as AlertDialog;
				return dialog?.Items?.Contains(sAction) == true;
			});
			Host.RunOnMainSync(() => dialog.PickItem(Array.IndexOf(dialog.Items, sAction)));
			Host.WaitForIdleSync();
		}

		// Waits for work that runs off the UI thread, such as a download
		public static void Until(Func<bool> condition)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(120);
			while (!Host.RunOnMainSync(condition) && DateTime.UtcNow < end)
				System.Threading.Thread.Sleep(20);
			Host.WaitForIdleSync();
		}

		// Downloads a job through the related-assessment picker, keeping no history
		public static void Download(Activity activity, int iTask, int iAction = Resource.String.job_download)
		{
			TaskAction(activity, iTask, iAction);
			Activity picker = Host.CurrentActivity;
			Assert.IsType<ActivityRelatedAssessments>(picker);
			Host.RunOnMainSync(() => ((ViewGroup)picker.FindViewById<ListView>(Resource.Id.relatedAssessmentItem).GetChildAt(0)).FindViewById(Resource.Id.adapterCheckBox).PerformClick());
			Host.RunOnMainSync(() => picker.PerformOptionsItemSelected(picker.OptionsMenu.FindItem(Resource.Id.action_add_related)));
			Until(() => ListedTasks(activity)[iTask].DownloadState == TaskDetails.DownloadStatus.DOWNLOADED);
			Assert.Equal(TaskDetails.DownloadStatus.DOWNLOADED, Host.RunOnMainSync(() => ListedTasks(activity)[iTask].DownloadState));
		}

		// A new phone with the first job downloaded and opened on site
		public static async Task<Activity> OpenOnSiteAsync()
		{
			await NewPhoneAsync("assessor", "site-visit-1");
			Activity activity = StartApp();
			Download(activity, 0);
			TaskAction(activity, 0, Resource.String.job_open);
			return Host.CurrentActivity;
		}
	}
}
