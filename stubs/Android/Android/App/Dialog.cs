// Stand-in for Android.App.Dialog and AlertDialog of Mono.Android. The dialogs showing are
// recorded for the device program to print and answer:
//   Dialog.Showing              the dialogs showing now, oldest first
//   AlertDialog.Title, Message, View, Adapter  what one shows; the adapter gives its items' views
//   AlertDialog.GetButton((int)DialogButtonType.Positive).PerformClick()  presses a button
//   AlertDialog.PickItem(position)  picks an item of the adapter
//   Dialog.Cancel()             the back key
// A press or a pick runs the handler the code gave, then dismisses the dialog, as on Android.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		public static readonly List<Dialog> Showing = new List<Dialog>();

		public Dialog(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public bool IsShowing
		{
			get { return Showing.Contains(this); }
		}

		public event EventHandler DismissEvent;

		// The view the dialog holds, attached to the window while it shows
		internal View ContentView { get; set; }

		public void Show()
		{
			if (!IsShowing)
			{
				Showing.Add(this);
				ContentView?.DispatchAttached(true);
			}
		}

		public void Dismiss()
		{
			if (Showing.Remove(this))
			{
				ContentView?.DispatchAttached(false);
				DismissEvent?.Invoke(this, EventArgs.Empty);
			}
		}

		public void Cancel()
		{
			Dismiss();
		}
	}

	public class AlertDialog : Dialog
	{
		private readonly Dictionary<int, Button> m_buttons = new Dictionary<int, Button>();
		private EventHandler<DialogClickEventArgs> m_onItemClick;

		private AlertDialog(Context context) : base(context)
		{
		}

		public string Title { get; private set; }

		public string Message { get; private set; }

		public View View
		{
			get { return ContentView; }
		}

		public IListAdapter Adapter { get; private set; }

		// A button by DialogButtonType, or null when the dialog has none of that kind
		public Button GetButton(int whichButton)
		{
			return m_buttons.TryGetValue(whichButton, out Button button) ? button : null;
		}

		// As a tap on an item of the dialog's list
		public void PickItem(int position)
		{
			m_onItemClick?.Invoke(this, new DialogClickEventArgs(position));
			Dismiss();
		}

		public class Builder : Java.Lang.Object
		{
			private readonly Context m_context;
			private readonly List<Tuple<int, string, EventHandler<DialogClickEventArgs>>> m_buttons = new List<Tuple<int, string, EventHandler<DialogClickEventArgs>>>();
			private string m_title;
			private string m_message;
			private View m_view;
			private IListAdapter m_adapter;
			private EventHandler<DialogClickEventArgs> m_onItemClick;

			public Builder(Context context)
			{
				m_context = context;
			}

			public Builder SetTitle(string title)
			{
				m_title = title;
				return this;
			}

			public Builder SetTitle(int titleId)
			{
				return SetTitle(m_context.Resources.GetString(titleId));
			}

			public Builder SetMessage(string message)
			{
				m_message = message;
				return this;
			}

			public Builder SetView(View view)
			{
				m_view = view;
				return this;
			}

			public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler)
			{
				m_adapter = adapter;
				m_onItemClick = handler;
				return this;
			}

			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
			{
				return SetPositiveButton(m_context.Resources.GetString(textId), handler);
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				m_buttons.Add(Tuple.Create((int)DialogButtonType.Positive, text, handler));
				return this;
			}

			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
			{
				return SetNegativeButton(m_context.Resources.GetString(textId), handler);
			}

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				m_buttons.Add(Tuple.Create((int)DialogButtonType.Negative, text, handler));
				return this;
			}

			public AlertDialog Create()
			{
				var dialog = new AlertDialog(m_context) { Title = m_title, Message = m_message, ContentView = m_view, Adapter = m_adapter, m_onItemClick = m_onItemClick };
				foreach (Tuple<int, string, EventHandler<DialogClickEventArgs>> button in m_buttons)
				{
					var view = new Button(m_context) { Text = button.Item2 };
					view.Click += (sender, e) =>
					{
						button.Item3?.Invoke(dialog, new DialogClickEventArgs(button.Item1));
						dialog.Dismiss();
					};
					dialog.m_buttons[button.Item1] = view;
				}
				return dialog;
			}

			public AlertDialog Show()
			{
				AlertDialog dialog = Create();
				dialog.Show();
				return dialog;
			}
		}
	}
}
