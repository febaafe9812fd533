// Stand-in for Android.App.Dialog, AlertDialog and DatePickerDialog of Mono.Android. The dialogs
// showing are recorded for the device program to print and answer:
//   Dialog.Showing              the dialogs showing now, oldest first (a hidden one stays, IsHidden)
//   AlertDialog.Title, Message, View, Adapter, Items, CheckedItems  what one shows; the adapter
//                               gives its items' views
//   AlertDialog.GetButton((int)DialogButtonType.Positive).PerformClick()  presses a button
//   AlertDialog.PickItem(position)  taps an item: a multi-choice item toggles its check, a
//                               single-choice item is checked, a plain item is chosen
//   DatePickerDialog.SetDate(date)  turns its picker to a date, for the positive button to set
//   Dialog.Cancel()             the back key, when the dialog is cancelable
// A button press or a plain item's pick runs the handler the code gave, then dismisses the dialog,
// as on Android; checking items leaves it showing.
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

		// Hidden by Hide: still showing, but out of sight
		public bool IsHidden { get; private set; }

		public bool Cancelable { get; private set; } = true;

		public event EventHandler DismissEvent;

		public event EventHandler CancelEvent;

		// The view the dialog holds, attached to the window while it shows
		internal View ContentView { get; set; }

		public void SetCancelable(bool flag)
		{
			Cancelable = flag;
		}

		public void Show()
		{
			IsHidden = false;
			lock (Showing)
			{
				if (Showing.Contains(this))
				{
					return;
				}
				Showing.Add(this);
			}
			ContentView?.DispatchAttached(true);
		}

		public void Hide()
		{
			IsHidden = true;
		}

		public void Dismiss()
		{
			bool removed;
			lock (Showing)
			{
				removed = Showing.Remove(this);
			}
			if (removed)
			{
				ContentView?.DispatchAttached(false);
				DismissEvent?.Invoke(this, EventArgs.Empty);
			}
		}

		public void Cancel()
		{
			CancelEvent?.Invoke(this, EventArgs.Empty);
			Dismiss();
		}
	}

	public class AlertDialog : Dialog
	{
		private readonly Dictionary<int, Button> m_buttons = new Dictionary<int, Button>();
		private EventHandler<DialogClickEventArgs> m_onItemClick;
		private EventHandler<DialogMultiChoiceClickEventArgs> m_onMultiChoice;

		protected AlertDialog(Context context) : base(context)
		{
		}

		public string Title { get; private set; }

		public string Message { get; private set; }

		public View View
		{
			get { return ContentView; }
		}

		public IListAdapter Adapter { get; private set; }

		// The items of a plain, single- or multi-choice list, or null
		public string[] Items { get; private set; }

		// Which items are checked, for a single- or multi-choice list; null for others
		public bool[] CheckedItems { get; private set; }

		public bool IsMultiChoice
		{
			get { return m_onMultiChoice != null; }
		}

		// A button by DialogButtonType, or null when the dialog has none of that kind
		public Button GetButton(int whichButton)
		{
			return m_buttons.TryGetValue(whichButton, out Button button) ? button : null;
		}

		// As a tap on an item of the dialog's list
		public void PickItem(int position)
		{
			if (m_onMultiChoice != null)
			{
				CheckedItems[position] = !CheckedItems[position];
				m_onMultiChoice(this, new DialogMultiChoiceClickEventArgs(position, CheckedItems[position]));
				return;
			}
			if (CheckedItems != null)
			{
				Array.Clear(CheckedItems, 0, CheckedItems.Length);
				CheckedItems[position] = true;
				m_onItemClick?.Invoke(this, new DialogClickEventArgs(position));
				return;
			}
			m_onItemClick?.Invoke(this, new DialogClickEventArgs(position));
			Dismiss();
		}

		// A button that runs its handler, then dismisses the dialog
		internal void AddButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
		{
			var view = new Button(Context) { Text = text };
			view.Click += (sender, e) =>
			{
				handler?.Invoke(this, new DialogClickEventArgs(which));
				Dismiss();
			};
			m_buttons[which] = view;
		}

		public class Builder : Java.Lang.Object
		{
			private readonly Context m_context;
			private readonly List<Tuple<int, string, EventHandler<DialogClickEventArgs>>> m_buttons = new List<Tuple<int, string, EventHandler<DialogClickEventArgs>>>();
			private string m_title;
			private string m_message;
			private View m_view;
			private IListAdapter m_adapter;
			private string[] m_items;
			private bool[] m_checked;
			private bool m_cancelable = true;
			private EventHandler<DialogClickEventArgs> m_onItemClick;
			private EventHandler<DialogMultiChoiceClickEventArgs> m_onMultiChoice;

			public Builder(Context context)
			{
				m_context = context;
			}

			public Context Context
			{
				get { return m_context; }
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

			public Builder SetMessage(int messageId)
			{
				return SetMessage(m_context.Resources.GetString(messageId));
			}

			public Builder SetMessage(Java.Lang.ICharSequence message)
			{
				return SetMessage(message?.ToString());
			}

			public Builder SetView(View view)
			{
				m_view = view;
				return this;
			}

			public Builder SetCancelable(bool cancelable)
			{
				m_cancelable = cancelable;
				return this;
			}

			public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler)
			{
				m_adapter = adapter;
				m_onItemClick = handler;
				return this;
			}

			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
			{
				m_items = items;
				m_onItemClick = handler;
				return this;
			}

			public Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler)
			{
				return SetItems(m_context.Resources.GetStringArray(itemsId), handler);
			}

			public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
			{
				m_items = items;
				m_checked = new bool[items.Length];
				if (checkedItem >= 0 && checkedItem < items.Length)
				{
					m_checked[checkedItem] = true;
				}
				m_onItemClick = handler;
				return this;
			}

			// The dialog keeps its own checks; the array given is not changed, as in Xamarin
			public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler)
			{
				m_items = items;
				m_checked = checkedItems == null ? new bool[items.Length] : (bool[])checkedItems.Clone();
				m_onMultiChoice = handler;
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

			public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler)
			{
				return SetNeutralButton(m_context.Resources.GetString(textId), handler);
			}

			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				m_buttons.Add(Tuple.Create((int)DialogButtonType.Neutral, text, handler));
				return this;
			}

			public AlertDialog Create()
			{
				var dialog = new AlertDialog(m_context)
				{
					Title = m_title, Message = m_message, ContentView = m_view, Adapter = m_adapter, Items = m_items, CheckedItems = m_checked,
					m_onItemClick = m_onItemClick, m_onMultiChoice = m_onMultiChoice
				};
				dialog.SetCancelable(m_cancelable);
				foreach (Tuple<int, string, EventHandler<DialogClickEventArgs>> button in m_buttons)
				{
					dialog.AddButton(button.Item1, button.Item2, button.Item3);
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

	// A date to pick, month counted from 0; OK sets it, Cancel leaves it
	public class DatePickerDialog : AlertDialog
	{
		public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : this(context, 0, callBack, year, monthOfYear, dayOfMonth)
		{
		}

		public DatePickerDialog(Context context, int theme, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
		{
			DatePicker = new DatePicker(context);
			DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
			ContentView = DatePicker;
			DateSet += callBack;
			AddButton((int)DialogButtonType.Positive, "OK", (sender, e) => DateSet?.Invoke(this, new DateSetEventArgs(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth)));
			AddButton((int)DialogButtonType.Negative, "Cancel", null);
		}

		public event EventHandler<DateSetEventArgs> DateSet;

		public DatePicker DatePicker { get; }

		public void UpdateDate(int year, int month, int dayOfMonth)
		{
			DatePicker.UpdateDate(year, month, dayOfMonth);
		}

		// As a person turning the picker
		public void SetDate(DateTime date)
		{
			DatePicker.DateTime = date.Date;
		}

		public class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs(DatePicker view, int year, int monthOfYear, int dayOfMonth)
			{
				View = view;
				Year = year;
				MonthOfYear = monthOfYear;
				DayOfMonth = dayOfMonth;
			}

			public DatePicker View { get; }

			public int Year { get; }

			public int MonthOfYear { get; }

			public int DayOfMonth { get; }

			public DateTime Date
			{
				get { return new DateTime(Year, MonthOfYear + 1, DayOfMonth); }
			}
		}
	}
}
