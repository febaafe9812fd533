// Stand-in for Android.App.Activity, ActivityAttribute and Result of Mono.Android. The device
// program plays the system's part through the Perform and Dispatch calls, and reads what the
// activity did from its public properties:
//   Intent                      the intent it was started with (set before PerformCreate)
//   PerformCreate(bundle)       creates it: OnCreate
//   PerformSaveInstanceState(b) OnSaveInstanceState, before it is made again from b
//   OnBackPressed()             the back key
//   StartedIntent, StartedRequestCode  the last StartActivityForResult, for the device to answer
//   DispatchActivityResult(requestCode, resultCode, data)  the answer: OnActivityResult
//   ResultCode, ResultData, IsFinishing  what SetResult and Finish left for its caller
//   Broadcasts                  the intents it sent with SendBroadcast
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public class Activity : Context
	{
		private readonly LinearLayout m_content;

		public Activity()
		{
			m_content = new LinearLayout(this) { Orientation = Orientation.Vertical };
		}

		public Intent Intent { get; set; } = new Intent();

		public PackageManager PackageManager { get; } = new PackageManager();

		public IWindowManager WindowManager
		{
			get { return (IWindowManager)GetSystemService(WindowService); }
		}

		public LayoutInflater LayoutInflater
		{
			get { return (LayoutInflater)GetSystemService(LayoutInflaterService); }
		}

		public Intent StartedIntent { get; private set; }

		public int StartedRequestCode { get; private set; }

		public Result ResultCode { get; private set; } = Result.Canceled;

		public Intent ResultData { get; private set; }

		public bool IsFinishing { get; private set; }

		public List<Intent> Broadcasts { get; } = new List<Intent>();

		public void PerformCreate(Bundle savedInstanceState)
		{
			OnCreate(savedInstanceState);
		}

		public void PerformSaveInstanceState(Bundle outState)
		{
			OnSaveInstanceState(outState);
		}

		public void DispatchActivityResult(int requestCode, Result resultCode, Intent data)
		{
			OnActivityResult(requestCode, resultCode, data);
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnSaveInstanceState(Bundle outState)
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		// The layout becomes the whole content of the activity's window, shown at once
		public void SetContentView(int layoutResID)
		{
			m_content.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, m_content);
			m_content.DispatchAttached(true);
		}

		public View FindViewById(int id)
		{
			return m_content.FindViewById(id);
		}

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			StartedIntent = intent;
			StartedRequestCode = requestCode;
		}

		public void SetResult(Result resultCode)
		{
			SetResult(resultCode, null);
		}

		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		public void Finish()
		{
			IsFinishing = true;
			m_content.DispatchAttached(false);
		}

		public void SendBroadcast(Intent intent)
		{
			Broadcasts.Add(intent);
		}
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }

		public ScreenOrientation ScreenOrientation { get; set; }
	}
}
