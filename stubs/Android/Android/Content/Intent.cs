// Stand-in for Android.Content.Intent, IDialogInterface, DialogClickEventArgs and
// DialogButtonType of Mono.Android: an intent carries an action, a data Uri and extras (strings,
// ints, bools and parcelables such as a Uri) by name.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
	public class Intent : Java.Lang.Object
	{
		private readonly Dictionary<string, object> m_extras = new Dictionary<string, object>();

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri) : this(action)
		{
			Data = uri;
		}

		public string Action { get; set; }

		public Android.Net.Uri Data { get; set; }

		public Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			return this;
		}

		public Intent PutExtra(string name, string value)
		{
			m_extras[name] = value;
			return this;
		}

		public Intent PutExtra(string name, int value)
		{
			m_extras[name] = value;
			return this;
		}

		public Intent PutExtra(string name, bool value)
		{
			m_extras[name] = value;
			return this;
		}

		public Intent PutExtra(string name, IParcelable value)
		{
			m_extras[name] = value;
			return this;
		}

		public string GetStringExtra(string name)
		{
			return m_extras.TryGetValue(name, out object value) ? value as string : null;
		}

		public int GetIntExtra(string name, int defaultValue)
		{
			return m_extras.TryGetValue(name, out object value) && value is int i ? i : defaultValue;
		}

		public bool GetBooleanExtra(string name, bool defaultValue)
		{
			return m_extras.TryGetValue(name, out object value) && value is bool b ? b : defaultValue;
		}

		public Java.Lang.Object GetParcelableExtra(string name)
		{
			return m_extras.TryGetValue(name, out object value) ? value as Java.Lang.Object : null;
		}
	}

	public interface IDialogInterface
	{
		void Cancel();

		void Dismiss();
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		// A button (DialogButtonType) or the position of a list item
		public int Which { get; }
	}

	public enum DialogButtonType
	{
		Positive = -1,
		Negative = -2
	}
}
