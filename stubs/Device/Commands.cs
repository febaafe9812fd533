// The person's commands, each done on the UI thread as a touch would do it; the UI thread is then
// let settle. A view is named by its id name (the first visible one), by name@k (the one in item k
// of a list or grid), or by #n (its number on the last screen).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;

namespace Device
{
	public sealed class Commands
	{
		public const string Help = @"Commands (a view is an id name, name@k for the one in item k of a list, or #n from the screen):
  tap <view>                 tap a view (a list item's view taps the item)
  longtap <view>             long-press a view
  type <view> <text>         replace the text of a field
  keys <view> <text>         type at the field's cursor, key by key (\n is the Enter key)
  check <view> / uncheck <view>   tick or untick a check box, radio or toggle button
  pick <view> <n>            choose item n of a spinner, list or grid (g or g.c in an expandable list)
  menu <item>                choose an options-menu item by id name, or up
  tab <n>                    select action-bar tab n
  page <n>                   turn the pager to page n
  button positive|negative|neutral   press a dialog's button
  item <n>                   tap item n of a dialog's list
  date <yyyy-mm-dd>          answer a date picker
  popup <n>                  tap item n of a popup
  back                       the back key
  camera <file>              give the waiting camera a picture
  gallery <file> [file...]   choose files in the waiting gallery
  wait <seconds>             let time pass
  screen                     print the screen again
  help                       this list
  quit                       end (as does the end of the input)";

		private readonly Screen m_screen;

		public Commands(Screen screen)
		{
			m_screen = screen;
		}

		// Whether the screen is printed after the command
		public bool ShowsScreen(string line)
		{
			string verb = line.Split(' ')[0];
			return verb != "help" && !m_failed;
		}

		private bool m_failed;

		// Does the command; returns a message for the person, or null
		public string Run(string line)
		{
			m_failed = false;
			string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			string verb = words[0].ToLowerInvariant();
			string rest = words.Length > 1 ? words[1].Trim() : "";
			try
			{
				string message;
				switch (verb)
				{
					case "help":
						return Help;
					case "screen":
						return null;
					case "wait":
						if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
						{
							return Fail("wait needs a number of seconds.");
						}
						Thread.Sleep(TimeSpan.FromSeconds(seconds));
						Instrumentation.Instance.WaitForIdleSync();
						return null;
					case "back":
						Instrumentation.Instance.SendBackKey();
						break;
					case "camera":
						message = Camera(rest);
						if (message != null)
						{
							return Fail(message);
						}
						break;
					case "gallery":
						message = Gallery(rest);
						if (message != null)
						{
							return Fail(message);
						}
						break;
					default:
						message = Instrumentation.Instance.RunOnMainSync(() => OnUiThread(verb, rest));
						if (message != null)
						{
							return Fail(message);
						}
						break;
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				Instrumentation.Instance.WaitForIdleSync();
				return "!! The app crashed: " + e.GetType().Name + ": " + e.Message + " (details on stderr)";
			}
			Instrumentation.Instance.WaitForIdleSync();
			return null;
		}

		private string Fail(string message)
		{
			m_failed = true;
			return message;
		}

		private static string Camera(string file)
		{
			DeviceRequest request = Instrumentation.Instance.PendingRequest;
			if (request == null || request.Kind != DeviceRequestKind.Camera)
			{
				return "The camera is not waiting for a picture.";
			}
			if (!File.Exists(file))
			{
				return "No file " + file + ".";
			}
			Instrumentation.Instance.AnswerCamera(file);
			return null;
		}

		private static string Gallery(string files)
		{
			DeviceRequest request = Instrumentation.Instance.PendingRequest;
			if (request == null || request.Kind != DeviceRequestKind.Gallery)
			{
				return "The gallery is not waiting for a choice.";
			}
			string[] names = files.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			string missing = names.FirstOrDefault(f => !File.Exists(f));
			if (names.Length == 0 || missing != null)
			{
				return names.Length == 0 ? "gallery needs a file." : "No file " + missing + ".";
			}
			Instrumentation.Instance.AnswerGallery(names);
			return null;
		}

		// On the UI thread: null when done, else what went wrong
		private string OnUiThread(string verb, string rest)
		{
			string[] args = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			Activity activity = Instrumentation.Instance.CurrentActivity;
			switch (verb)
			{
				case "tap":
				case "longtap":
				{
					View view = Find(rest, out string error);
					if (view == null)
					{
						return error;
					}
					if (!view.Enabled)
					{
						return rest + " is disabled: a tap does nothing.";
					}
					bool done = verb == "tap" ? view.PerformClick() : view.PerformLongClick();
					if (!done && ItemOf(view, out AdapterView list, out View row))
					{
						int position = list.GetPositionForView(row);
						done = verb == "tap" ? list.PerformItemClick(row, position, list.GetItemIdAtPosition(position)) : list.PerformItemLongClick(row, position, list.GetItemIdAtPosition(position));
					}
					return done ? null : "Nothing happens on a " + verb + " on " + rest + ".";
				}
				case "type":
				{
					if (args.Length < 1)
					{
						return "type needs a view and a text.";
					}
					View view = Find(args[0], out string error);
					if (view == null)
					{
						return error;
					}
					EditText edit = view as EditText ?? m_screen.Visible(view).OfType<EditText>().FirstOrDefault();
					if (edit == null)
					{
						return args[0] + " is not a field to type in.";
					}
					if (!edit.Enabled)
					{
						return args[0] + " is disabled.";
					}
					edit.RequestFocus();
					edit.Text = args.Length > 1 ? args[1] : "";
					return null;
				}
				case "keys":
				{
					View view = args.Length < 2 ? null : Find(args[0], out _);
					EditText edit = view as EditText ?? (view == null ? null : m_screen.Visible(view).OfType<EditText>().FirstOrDefault());
					if (edit == null || !edit.Enabled)
					{
						return args.Length < 2 ? "keys needs a view and a text." : args[0] + " is not a field to type in.";
					}
					edit.RequestFocus();
					if (edit.SelectionStart < 0)
					{
						edit.SetSelection(edit.Text.Length, edit.Text.Length);
					}
					string[] lines = args[1].Split("\\n");
					for (int i = 0; i < lines.Length; i++)
					{
						if (i > 0)
						{
							edit.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Enter));
							edit.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Enter));
						}
						foreach (char key in lines[i])
						{
							edit.EditableText.Replace(edit.SelectionStart, edit.SelectionEnd, key.ToString());
						}
					}
					return null;
				}
				case "check":
				case "uncheck":
				{
					View view = Find(rest, out string error);
					if (view == null)
					{
						return error;
					}
					if (!(view is CompoundButton button))
					{
						return rest + " is not a check box, radio or toggle button.";
					}
					if (!button.Enabled)
					{
						return rest + " is disabled.";
					}
					if (button.Checked == (verb == "check"))
					{
						return rest + " is already " + verb + "ed.";
					}
					if (verb == "uncheck" && button is RadioButton)
					{
						return "A radio button is unchecked by checking another.";
					}
					button.PerformClick();
					return null;
				}
				case "pick":
					return Pick(args);
				case "menu":
				{
					if (activity == null)
					{
						return "No activity is showing.";
					}
					IMenuItem item = rest == "up" || rest == "home" ? activity.HomeItem : null;
					for (int i = 0; item == null && activity.OptionsMenu != null && i < activity.OptionsMenu.Size(); i++)
					{
						IMenuItem candidate = activity.OptionsMenu.GetItem(i);
						if (m_screen.NameOf(activity, candidate.ItemId) == rest && candidate.IsVisible)
						{
							item = candidate;
						}
					}
					if (item == null)
					{
						return "No menu item " + rest + ".";
					}
					if (!item.IsEnabled)
					{
						return "The menu item " + rest + " is disabled.";
					}
					activity.PerformOptionsItemSelected(item);
					return null;
				}
				case "tab":
				{
					ActionBar bar = activity?.ActionBar;
					if (bar == null || bar.NavigationMode != ActionBarNavigationMode.Tabs || !int.TryParse(rest, out int tab) || tab < 0 || tab >= bar.TabCount)
					{
						return "No tab " + rest + ".";
					}
					bar.SelectTab(bar.GetTabAt(tab));
					return null;
				}
				case "page":
				{
					ViewPager pager = activity == null ? null : m_screen.Visible(activity.Window.DecorView).OfType<ViewPager>().FirstOrDefault();
					if (pager == null || pager.Adapter == null || !int.TryParse(rest, out int page) || page < 0 || page >= pager.Adapter.Count)
					{
						return pager == null ? "No pager on the screen." : "No page " + rest + ".";
					}
					pager.SetCurrentItem(page, true);
					return null;
				}
				case "button":
				{
					AlertDialog dialog = TopDialog() as AlertDialog;
					int which = rest == "positive" ? -1 : rest == "negative" ? -2 : rest == "neutral" ? -3 : 0;
					Button button = which == 0 ? null : dialog?.GetButton(which);
					if (button == null)
					{
						return dialog == null ? "No dialog is showing." : "The dialog has no " + rest + " button.";
					}
					button.PerformClick();
					return null;
				}
				case "item":
				{
					AlertDialog dialog = TopDialog() as AlertDialog;
					int count = dialog?.Items?.Length ?? dialog?.Adapter?.Count ?? 0;
					if (dialog == null || !int.TryParse(rest, out int item) || item < 0 || item >= count)
					{
						return dialog == null ? "No dialog is showing." : "The dialog has no item " + rest + ".";
					}
					dialog.PickItem(item);
					return null;
				}
				case "date":
				{
					if (!(TopDialog() is DatePickerDialog picker))
					{
						return "No date picker is showing.";
					}
					if (!DateTime.TryParseExact(rest, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
					{
						return "date needs yyyy-mm-dd.";
					}
					picker.SetDate(date);
					picker.GetButton(-1).PerformClick();
					return null;
				}
				case "popup":
				{
					PopupWindow popup = PopupWindow.Showing.LastOrDefault();
					List<View> items = popup == null ? new List<View>() : m_screen.PopupItems(popup);
					if (popup == null || !int.TryParse(rest, out int item) || item < 0 || item >= items.Count)
					{
						return popup == null ? "No popup is showing." : "The popup has no item " + rest + ".";
					}
					if (!items[item].Enabled)
					{
						return "That item is disabled.";
					}
					items[item].PerformClick();
					return null;
				}
				default:
					return "Unknown command " + verb + ". Type help for the commands.";
			}
		}

		private string Pick(string[] args)
		{
			if (args.Length < 2)
			{
				return "pick needs a view and a position.";
			}
			View view = Find(args[0], out string error);
			if (view == null)
			{
				return error;
			}
			if (!view.Enabled)
			{
				return args[0] + " is disabled.";
			}
			string[] parts = args[1].Split('.');
			if (!int.TryParse(parts[0], out int position) || (parts.Length > 1 && !int.TryParse(parts[1], out _)))
			{
				return "No position " + args[1] + ".";
			}
			switch (view)
			{
				case Spinner spinner:
					if (position < 0 || position >= spinner.Count)
					{
						return args[0] + " has no item " + position + ".";
					}
					spinner.SetSelection(position);
					return null;
				case ExpandableListView expandable when expandable.ExpandableListAdapter != null:
					IExpandableListAdapter adapter = expandable.ExpandableListAdapter;
					if (position < 0 || position >= adapter.GroupCount)
					{
						return args[0] + " has no group " + position + ".";
					}
					long packed = ExpandableListView.GetPackedPositionForGroup(position);
					if (parts.Length > 1)
					{
						int child = int.Parse(parts[1]);
						if (child < 0 || child >= adapter.GetChildrenCount(position))
						{
							return "Group " + position + " has no child " + child + ".";
						}
						if (!expandable.IsGroupExpanded(position))
						{
							expandable.ExpandGroup(position);
						}
						packed = ExpandableListView.GetPackedPositionForChild(position, child);
					}
					int flat = expandable.GetFlatListPosition(packed);
					return expandable.PerformItemClick(expandable.GetChildAt(flat), flat, 0) ? null : "Nothing happens on a tap on that item.";
				case AdapterView list:
					if (position < 0 || position >= list.ChildCount)
					{
						return args[0] + " has no item " + position + ".";
					}
					return list.PerformItemClick(list.GetChildAt(position), position, list.GetItemIdAtPosition(position)) ? null : "Nothing happens on a tap on an item of " + args[0] + ".";
				default:
					return args[0] + " is not a spinner, list or grid.";
			}
		}

		private static Dialog TopDialog()
		{
			lock (Dialog.Showing)
			{
				return Dialog.Showing.LastOrDefault(d => !d.IsHidden);
			}
		}

		// The item of a list or grid that a view is in
		private static bool ItemOf(View view, out AdapterView list, out View row)
		{
			for (View v = view; v != null; v = v.Parent as View)
			{
				if (v.Parent is AdapterView adapterView)
				{
					list = adapterView;
					row = v;
					return true;
				}
			}
			list = null;
			row = null;
			return false;
		}

		// #n, name@k or name, looked for in the top dialog, then the popups, then the activity
		private View Find(string spec, out string error)
		{
			error = null;
			if (spec.StartsWith("#"))
			{
				if (int.TryParse(spec.Substring(1), out int n) && n >= 1 && n <= m_screen.Numbered.Count)
				{
					return m_screen.Numbered[n - 1];
				}
				error = "No view " + spec + " on the last screen.";
				return null;
			}
			string name = spec;
			int item = -1;
			int at = spec.LastIndexOf('@');
			if (at > 0 && int.TryParse(spec.Substring(at + 1), out item))
			{
				name = spec.Substring(0, at);
			}
			foreach (View root in Roots())
			{
				foreach (View view in m_screen.Visible(root))
				{
					if (m_screen.NameOf(view) != name)
					{
						continue;
					}
					if (item < 0)
					{
						return view;
					}
					if (ItemOf(view, out AdapterView list, out View row) && list.GetPositionForView(row) == item)
					{
						return view;
					}
				}
			}
			error = "No view " + spec + " on the screen.";
			return null;
		}

		private static IEnumerable<View> Roots()
		{
			Dialog dialog = TopDialog();
			if (dialog is AlertDialog alert && alert.View != null)
			{
				yield return alert.View;
			}
			foreach (PopupWindow popup in PopupWindow.Showing.ToArray().Reverse())
			{
				yield return popup.ContentView;
			}
			Activity activity = Instrumentation.Instance.CurrentActivity;
			if (activity != null)
			{
				yield return activity.Window.DecorView;
			}
		}
	}
}
