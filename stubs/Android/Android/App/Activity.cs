// Stand-in for Android.App.Activity, ActivityAttribute and Result of Mono.Android. The activity
// host (Instrumentation) makes an activity from its Intent and takes it through the lifecycle
// calls as Android does: OnCreate, OnStart, OnResume and its options menu when it starts;
// OnPause and OnStop (saving its state) when another covers it; OnRestart, OnStart,
// OnActivityResult and OnResume when it shows again; OnPause, OnStop and OnDestroy when it
// finishes. StartActivity and Finish only ask the host, which does the work after the work in
// hand, as on Android; the result that SetResult left is taken when Finish is called. What an
// activity shows is read from its public members: Window.DecorView (its views), ActionBar (title
// and tabs), OptionsMenu, Title.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public class Activity : Context
	{
		private readonly Window m_window;
		private ActionBar m_actionBar;
		private Result m_resultCode = Result.Canceled;
		private Intent m_resultData;

		public Activity()
		{
			m_window = new Window(this);
			Title = GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? GetType().Name;
		}

		public Intent Intent { get; set; } = new Intent();

		public PackageManager PackageManager { get; } = new PackageManager();

		public Window Window
		{
			get { return m_window; }
		}

		public IWindowManager WindowManager
		{
			get { return (IWindowManager)GetSystemService(WindowService); }
		}

		public LayoutInflater LayoutInflater
		{
			get { return (LayoutInflater)GetSystemService(LayoutInflaterService); }
		}

		public MenuInflater MenuInflater
		{
			get { return new MenuInflater(this); }
		}

		public ActionBar ActionBar
		{
			get { return m_actionBar ??= new ActionBar(this); }
		}

		public string Title { get; set; }

		public View CurrentFocus
		{
			get { return m_window.CurrentFocus; }
		}

		// The options menu made by OnCreateOptionsMenu, null while there is none
		public IMenu OptionsMenu { get; private set; }

		public bool IsFinishing { get; private set; }

		public bool IsDestroyed
		{
			get { return State == ActivityState.Destroyed; }
		}

		public List<Intent> Broadcasts { get; } = new List<Intent>();

		internal ActivityState State { get; private set; }

		// Who started it for a result, with what request code; null and -1 otherwise
		internal Activity Caller { get; set; }

		internal int RequestCode { get; set; } = -1;

		// Results handed to it while it was hidden, taken when it shows again
		internal List<Action> PendingResults { get; } = new List<Action>();

		// The result taken when it finished
		internal Result FinishedResultCode { get; private set; } = Result.Canceled;

		internal Intent FinishedResultData { get; private set; }

		public void SetTitle(int titleId)
		{
			Title = GetString(titleId);
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnRestart()
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnSaveInstanceState(Bundle outState)
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual bool OnCreateOptionsMenu(IMenu menu)
		{
			return true;
		}

		public virtual bool OnPrepareOptionsMenu(IMenu menu)
		{
			return true;
		}

		public virtual bool OnOptionsItemSelected(IMenuItem item)
		{
			return false;
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public bool RequestWindowFeature(WindowFeatures featureId)
		{
			if (featureId == WindowFeatures.NoTitle)
			{
				ActionBar.Hide();
			}
			return true;
		}

		// The layout becomes the whole content of the activity's window
		public void SetContentView(int layoutResID)
		{
			ViewGroup content = (ViewGroup)m_window.DecorView;
			content.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, content);
		}

		public void SetContentView(View view)
		{
			ViewGroup content = (ViewGroup)m_window.DecorView;
			content.RemoveAllViews();
			content.AddView(view);
		}

		public View FindViewById(int id)
		{
			return m_window.DecorView.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return FindViewById(id).JavaCast<T>();
		}

		public void RunOnUiThread(Action action)
		{
			if (Looper.MainLooper.IsCurrentThread)
			{
				action();
			}
			else
			{
				Looper.MainLooper.Post(action, 0, this);
			}
		}

		public override void StartActivity(Intent intent)
		{
			Instrumentation.Instance.Launch(intent, this, -1);
		}

		public virtual void StartActivityForResult(Intent intent, int requestCode)
		{
			Instrumentation.Instance.Launch(intent, this, requestCode);
		}

		public void SetResult(Result resultCode)
		{
			SetResult(resultCode, null);
		}

		public void SetResult(Result resultCode, Intent data)
		{
			m_resultCode = resultCode;
			m_resultData = data;
		}

		// The host closes it after the work in hand; the result is the one set by now
		public void Finish()
		{
			if (IsFinishing)
			{
				return;
			}
			IsFinishing = true;
			FinishedResultCode = m_resultCode;
			FinishedResultData = m_resultData;
			Instrumentation.Instance.FinishActivity(this);
		}

		// The menu is made again after the work in hand
		public void InvalidateOptionsMenu()
		{
			Looper.MainLooper.Post(() =>
			{
				if (State == ActivityState.Resumed)
				{
					PerformCreateOptionsMenu();
				}
			}, 0, this);
		}

		// Animations are a renderer's; the two must name anim resources
		public void OverridePendingTransition(int enterAnim, int exitAnim)
		{
			if ((enterAnim != 0 && ResourceIdManager.GetName("anim", enterAnim) == null) || (exitAnim != 0 && ResourceIdManager.GetName("anim", exitAnim) == null))
			{
				throw new Android.Content.Res.Resources.NotFoundException("Animation resource not found");
			}
		}

		public void SendBroadcast(Intent intent)
		{
			Broadcasts.Add(intent);
		}

		// The lifecycle as the host drives it
		internal void PerformCreate(Bundle savedInstanceState)
		{
			m_window.DecorView.DispatchAttached(true);
			State = ActivityState.Created;
			OnCreate(savedInstanceState);
			DispatchState();
		}

		internal void PerformRestart()
		{
			OnRestart();
		}

		internal void PerformStart()
		{
			BeforeStart();
			State = ActivityState.Started;
			OnStart();
			DispatchState();
		}

		internal void PerformResume()
		{
			State = ActivityState.Resumed;
			OnResume();
			DispatchState();
			PerformCreateOptionsMenu();
		}

		internal void PerformPause()
		{
			State = ActivityState.Paused;
			DispatchState();
			OnPause();
		}

		internal void PerformStop()
		{
			if (!IsFinishing)
			{
				OnSaveInstanceState(new Bundle());
			}
			State = ActivityState.Stopped;
			DispatchState();
			OnStop();
		}

		internal void PerformDestroy()
		{
			State = ActivityState.Destroyed;
			DispatchState();
			OnDestroy();
			m_window.DecorView.DispatchAttached(false);
		}

		internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
		{
			OnActivityResult(requestCode, resultCode, data);
		}

		internal void PerformCreateOptionsMenu()
		{
			var menu = new Menu(this);
			bool show = OnCreateOptionsMenu(menu);
			show |= DispatchCreateOptionsMenu(menu);
			OptionsMenu = show && OnPrepareOptionsMenu(menu) ? menu : null;
		}

		// As a tap on an item of the options menu, or on the up button (Android.Resource.Id.Home)
		public bool PerformOptionsItemSelected(IMenuItem item)
		{
			return OnOptionsItemSelected(item) || DispatchOptionsItemSelected(item);
		}

		// An item for the up button, which no menu holds
		public IMenuItem HomeItem
		{
			get { return new MenuItem(this, 0, Android.Resource.Id.Home, 0) { Title = "Up" }; }
		}

		// For a host of fragments: run what was committed, tell the fragments the new state,
		// give them the menu
		internal virtual void BeforeStart()
		{
		}

		internal virtual void DispatchState()
		{
		}

		internal virtual bool DispatchCreateOptionsMenu(IMenu menu)
		{
			return false;
		}

		internal virtual bool DispatchOptionsItemSelected(IMenuItem item)
		{
			return false;
		}
	}

	internal enum ActivityState
	{
		Initialized,
		Created,
		Started,
		Resumed,
		Paused,
		Stopped,
		Destroyed
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1,
		FirstUser = 1
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }

		public bool MainLauncher { get; set; }

		public string Theme { get; set; }

		public string Icon { get; set; }

		public ScreenOrientation ScreenOrientation { get; set; }

		public SoftInput WindowSoftInputMode { get; set; }
	}
}
