// Stand-in for Android.App.Instrumentation of Mono.Android, here the activity host: it makes and
// runs the app's activities on the UI thread (Looper.MainLooper) as the system does, keeps their
// back stack, hands results back, and plays the phone's own apps: an intent for the camera
// (MediaStore.ActionImageCapture) or the gallery (ACTION_GET_CONTENT, ACTION_PICK, also through a
// chooser) waits in PendingRequest until a person answers it with a file, and one for a viewer
// (ACTION_VIEW) is put in Opened. A test or the device program drives it from its own thread:
//   Instrumentation.Instance.StartActivitySync(intent)  starts an activity, as the launcher does,
//                               and waits for the UI thread to settle; returns the activity
//   RunOnMainSync(action)       runs code on the UI thread (taps, typing, picks) and waits for it
//   WaitForIdleSync()           lets the UI thread settle: runs what is queued until nothing is,
//                               waiting a while for background work that posts back
//   CurrentActivity, Activities the back stack, top last
//   SendBackKey()               the back key: closes the top dialog or popup, or the request, or
//                               goes back from the top activity
//   AnswerCamera(file), AnswerGallery(files), CancelRequest()  the person's answer to the camera
//                               or gallery
//   Crashes                     exceptions that escaped work on the UI thread
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Widget;

namespace Android.App
{
	public class Instrumentation : Java.Lang.Object
	{
		private readonly List<Activity> m_stack = new List<Activity>();

		public static Instrumentation Instance { get; } = new Instrumentation();

		// Every exception that escaped work on the UI thread, oldest first
		public static ConcurrentQueue<Exception> Crashes { get; } = new ConcurrentQueue<Exception>();

		// Intents handed to a viewer app (ACTION_VIEW), oldest first; take them off as they are shown
		public ConcurrentQueue<Intent> Opened { get; } = new ConcurrentQueue<Intent>();

		// The camera or gallery waiting for a person's answer, or null
		public DeviceRequest PendingRequest { get; private set; }

		public IReadOnlyList<Activity> Activities
		{
			get
			{
				lock (m_stack)
				{
					return m_stack.ToArray();
				}
			}
		}

		// The activity on top, or null when the app has closed
		public Activity CurrentActivity
		{
			get
			{
				lock (m_stack)
				{
					return m_stack.LastOrDefault();
				}
			}
		}

		// Makes the activity the intent names and runs it to the top, then waits for the UI thread
		public Activity StartActivitySync(Intent intent)
		{
			Activity started = null;
			RunOnMain(() => { started = Start(intent, null, -1); });
			WaitForIdleSync();
			return started;
		}

		public void RunOnMainSync(Action action)
		{
			RunOnMain(action);
		}

		public T RunOnMainSync<T>(Func<T> function)
		{
			T result = default;
			RunOnMain(() => { result = function(); });
			return result;
		}

		private static void RunOnMain(Action action)
		{
			Looper looper = Looper.MainLooper;
			if (looper.IsCurrentThread)
			{
				action();
				return;
			}
			looper.SynchronizationContext.Send(state => action(), null);
		}

		public bool WaitForIdleSync()
		{
			return WaitForIdleSync(TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(60));
		}

		// Idle: nothing queued or running on the UI thread, no async method begun there unfinished,
		// nothing due soon, no background work queued, for a short while. An async method may wait
		// for a person (an open dialog) or for long work: after quiet with nothing run on the UI
		// thread, or after at most max, this gives up and answers false.
		public bool WaitForIdleSync(TimeSpan quiet, TimeSpan max)
		{
			Looper looper = Looper.MainLooper;
			if (looper.IsCurrentThread)
			{
				throw new InvalidOperationException("WaitForIdleSync can't be called on the UI thread");
			}
			DateTime end = DateTime.UtcNow + max;
			DateTime idleSince = DateTime.MaxValue;
			while (DateTime.UtcNow < end)
			{
				bool idle = looper.IsIdle(TimeSpan.FromMilliseconds(500), true) && ThreadPool.PendingWorkItemCount == 0;
				if (idle)
				{
					idleSince = idleSince == DateTime.MaxValue ? DateTime.UtcNow : idleSince;
					if (DateTime.UtcNow - idleSince > TimeSpan.FromMilliseconds(60))
					{
						return true;
					}
				}
				else
				{
					idleSince = DateTime.MaxValue;
					if (looper.IsIdle(TimeSpan.FromMilliseconds(500), false) && DateTime.UtcNow - looper.LastActivity > quiet)
					{
						return false;
					}
				}
				Thread.Sleep(10);
			}
			return false;
		}

		// The back key, on the UI thread
		public void SendBackKey()
		{
			RunOnMainSync(() =>
			{
				Dialog dialog;
				lock (Dialog.Showing)
				{
					dialog = Dialog.Showing.LastOrDefault(d => !d.IsHidden);
				}
				if (dialog != null)
				{
					if (dialog.Cancelable)
					{
						dialog.Cancel();
					}
					return;
				}
				if (PopupWindow.Showing.Count > 0)
				{
					PopupWindow.Showing.Last().Dismiss();
					return;
				}
				if (PendingRequest != null)
				{
					Answer(Result.Canceled, null);
					return;
				}
				CurrentActivity?.OnBackPressed();
			});
		}

		// The camera's picture is the file given: copied to where the app asked (EXTRA_OUTPUT)
		public void AnswerCamera(string file)
		{
			RunOnMainSync(() =>
			{
				DeviceRequest request = PendingRequest;
				if (request == null || request.Kind != DeviceRequestKind.Camera)
				{
					throw new InvalidOperationException("The camera is not waiting");
				}
				var output = request.Intent.GetParcelableExtra(MediaStore.ExtraOutput) as Android.Net.Uri;
				string path = output == null ? null : PathOf(output);
				if (path != null)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					File.Copy(file, path, true);
				}
				Answer(Result.Ok, path == null ? new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(file))) : new Intent());
			});
		}

		// The files picked: one as the result's Uri, several as its ClipData when the app allows
		// several
		public void AnswerGallery(params string[] files)
		{
			RunOnMainSync(() =>
			{
				DeviceRequest request = PendingRequest;
				if (request == null || request.Kind != DeviceRequestKind.Gallery)
				{
					throw new InvalidOperationException("The gallery is not waiting");
				}
				List<Android.Net.Uri> uris = files.Select(f => Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(f)))).ToList();
				var data = new Intent();
				if (uris.Count > 1 && request.Intent.GetBooleanExtra(Intent.ExtraAllowMultiple, false))
				{
					var clip = new ClipData("files", new[] { request.Intent.Type ?? "*/*" }, new ClipData.Item(uris[0]));
					uris.Skip(1).ToList().ForEach(uri => clip.AddItem(new ClipData.Item(uri)));
					data.ClipData = clip;
				}
				else
				{
					data.SetData(uris.FirstOrDefault());
				}
				Answer(Result.Ok, data);
			});
		}

		public void CancelRequest()
		{
			RunOnMainSync(() =>
			{
				if (PendingRequest != null)
				{
					Answer(Result.Canceled, null);
				}
			});
		}

		// A file: Uri's path, or the file a FileProvider Uri (content://authority/root/path) names
		internal static string PathOf(Android.Net.Uri uri)
		{
			if (uri.Scheme == "content" && uri.Path.StartsWith("/root/"))
			{
				return uri.Path.Substring(5);
			}
			return uri.Scheme == "file" || uri.Scheme == null ? uri.Path : null;
		}

		internal static void ReportCrash(Exception e)
		{
			Crashes.Enqueue(e);
			Console.Error.WriteLine("FATAL EXCEPTION: main\n" + e);
		}

		// StartActivity and StartActivityForResult: checked now, done after the work in hand
		internal void Launch(Intent intent, Activity caller, int requestCode)
		{
			Intent target = Unwrap(intent);
			if (target.ComponentType == null && KindOf(target) == null && target.Action != Intent.ActionView)
			{
				throw new ActivityNotFoundException("No Activity found to handle " + intent);
			}
			Looper.MainLooper.Post(() => Start(target, caller, requestCode), 0, this);
		}

		// Finish: after the work in hand
		internal void FinishActivity(Activity activity)
		{
			Looper.MainLooper.Post(() => Close(activity), 0, this);
		}

		private static Intent Unwrap(Intent intent)
		{
			return intent.Action == Intent.ActionChooser && intent.GetParcelableExtra(Intent.ExtraIntent) is Intent target ? target : intent;
		}

		private static DeviceRequestKind? KindOf(Intent intent)
		{
			switch (intent.Action)
			{
				case MediaStore.ActionImageCapture:
					return DeviceRequestKind.Camera;
				case Intent.ActionGetContent:
				case Intent.ActionPick:
					return DeviceRequestKind.Gallery;
				default:
					return null;
			}
		}

		private Activity Start(Intent intent, Activity caller, int requestCode)
		{
			if (intent.ComponentType == null)
			{
				DeviceRequestKind? kind = KindOf(intent);
				if (kind == null)
				{
					Opened.Enqueue(intent);
					if (requestCode >= 0)
					{
						caller?.PerformActivityResult(requestCode, Result.Canceled, null);
					}
					return null;
				}
				PendingRequest = new DeviceRequest(kind.Value, intent, caller, requestCode);
				Activity covered = CurrentActivity;
				covered?.PerformPause();
				covered?.PerformStop();
				return null;
			}
			var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
			activity.Intent = new Intent(intent);
			activity.Caller = requestCode >= 0 ? caller : null;
			activity.RequestCode = requestCode;
			Activity previous = CurrentActivity;
			if (previous != null && previous.State == ActivityState.Resumed)
			{
				previous.PerformPause();
			}
			lock (m_stack)
			{
				m_stack.Add(activity);
			}
			try
			{
				activity.PerformCreate(null);
				activity.PerformStart();
				activity.PerformResume();
			}
			catch (Exception e)
			{
				ReportCrash(e);
				lock (m_stack)
				{
					m_stack.Remove(activity);
				}
				previous?.PerformResume();
				return activity;
			}
			if (previous != null && previous.State == ActivityState.Paused)
			{
				previous.PerformStop();
			}
			return activity;
		}

		private void Close(Activity activity)
		{
			if (activity.IsDestroyed)
			{
				return;
			}
			bool wasTop = CurrentActivity == activity;
			if (activity.State == ActivityState.Resumed)
			{
				activity.PerformPause();
			}
			lock (m_stack)
			{
				m_stack.Remove(activity);
			}
			HandResult(activity.Caller, activity.RequestCode, activity.FinishedResultCode, activity.FinishedResultData);
			if (wasTop)
			{
				Looper.MainLooper.Post(ShowTop, 0, this);
			}
			if (activity.State != ActivityState.Stopped)
			{
				activity.PerformStop();
			}
			activity.PerformDestroy();
			// Windows it leaves showing go with it
			lock (Dialog.Showing)
			{
				Dialog.Showing.Where(d => d.Context == activity).ToList().ForEach(d => Dialog.Showing.Remove(d));
			}
			PopupWindow.Showing.RemoveAll(p => p.Context == activity);
		}

		private void Answer(Result resultCode, Intent data)
		{
			DeviceRequest request = PendingRequest;
			PendingRequest = null;
			if (request.RequestCode >= 0)
			{
				HandResult(request.Caller, request.RequestCode, resultCode, data);
			}
			ShowTop();
		}

		// As on Android, a result waits with its caller until the caller shows again
		private static void HandResult(Activity caller, int requestCode, Result resultCode, Intent data)
		{
			if (caller != null && !caller.IsDestroyed)
			{
				caller.PendingResults.Add(() => caller.PerformActivityResult(requestCode, resultCode, data));
			}
		}

		// The activity on top shows again, if it is hidden, taking the results that wait for it
		// just before it resumes
		private void ShowTop()
		{
			Activity shown = CurrentActivity;
			if (shown == null || shown.IsFinishing)
			{
				return;
			}
			bool hidden = shown.State != ActivityState.Resumed;
			if (hidden)
			{
				shown.PerformRestart();
				shown.PerformStart();
			}
			List<Action> results = shown.PendingResults.ToList();
			shown.PendingResults.Clear();
			results.ForEach(result => result());
			if (hidden && !shown.IsFinishing)
			{
				shown.PerformResume();
			}
		}
	}

	public enum DeviceRequestKind
	{
		Camera,
		Gallery
	}

	// The camera or the gallery, asked by an activity, waiting for a person
	public sealed class DeviceRequest
	{
		internal DeviceRequest(DeviceRequestKind kind, Intent intent, Activity caller, int requestCode)
		{
			Kind = kind;
			Intent = intent;
			Caller = caller;
			RequestCode = requestCode;
		}

		public DeviceRequestKind Kind { get; }

		public Intent Intent { get; }

		public Activity Caller { get; }

		public int RequestCode { get; }
	}
}

namespace Android.Content
{
	public class ActivityNotFoundException : Exception
	{
		public ActivityNotFoundException(string message) : base(message)
		{
		}
	}
}
