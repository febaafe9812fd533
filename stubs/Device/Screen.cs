// The phone's screen as text: the top activity's class and title, its tabs and options menu, each
// visible view in tree order (indented, numbered #n so that a command can name it, with its id
// name, type and text or state), list and grid items as their adapters built them, then any
// dialog, popup, waiting camera or gallery, file opened in a viewer, the toasts shown since the
// last screen and any crash. Everything is read on the UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;

namespace Device
{
	public sealed class Screen
	{
		private readonly List<View> m_numbered = new List<View>();
		private readonly Dictionary<int, string> m_names = new Dictionary<int, string>();
		private int m_crashes;

		// The views numbered on the last screen, #1 first
		public IReadOnlyList<View> Numbered
		{
			get { return m_numbered; }
		}

		public string Render()
		{
			var text = new StringBuilder();
			Instrumentation.Instance.RunOnMainSync(() => RenderOnUiThread(text));
			while (Toast.Shown.TryDequeue(out Toast toast))
			{
				text.AppendLine("Toast: " + Quote(toast.Text));
			}
			while (Instrumentation.Instance.Opened.TryDequeue(out Android.Content.Intent opened))
			{
				text.AppendLine("Opened in a viewer: " + (opened.Data == null ? "(nothing)" : PathOf(opened.Data)) + (opened.Type != null ? " (" + opened.Type + ")" : ""));
			}
			Exception[] crashes = Instrumentation.Crashes.ToArray();
			for (; m_crashes < crashes.Length; m_crashes++)
			{
				text.AppendLine("!! The app crashed: " + crashes[m_crashes].GetType().Name + ": " + crashes[m_crashes].Message + " (details on stderr)");
			}
			return text.ToString();
		}

		private void RenderOnUiThread(StringBuilder text)
		{
			m_numbered.Clear();
			Activity activity = Instrumentation.Instance.CurrentActivity;
			if (activity == null)
			{
				text.AppendLine("== (no activity: the app has closed) ==");
			}
			else
			{
				ActionBar bar = activity.ActionBar;
				bool up = (bar.DisplayOptions & ActionBarDisplayOptions.HomeAsUp) != 0;
				text.AppendLine("== " + activity.GetType().Name + (bar.IsShowing ? " " + Quote(bar.Title ?? activity.Title) : "") + " ==");
				if (bar.NavigationMode == ActionBarNavigationMode.Tabs && bar.TabCount > 0)
				{
					text.AppendLine("Tabs: " + string.Join("  ", Enumerable.Range(0, bar.TabCount).Select(i => i + (bar.SelectedNavigationIndex == i ? " [" + bar.GetTabAt(i).Text + "]" : " " + bar.GetTabAt(i).Text))));
				}
				var menu = new List<string>();
				if (up)
				{
					menu.Add("up");
				}
				for (int i = 0; activity.OptionsMenu != null && i < activity.OptionsMenu.Size(); i++)
				{
					IMenuItem item = activity.OptionsMenu.GetItem(i);
					if (item.IsVisible)
					{
						menu.Add((NameOf(activity, item.ItemId) ?? "item" + i) + " " + Quote(item.TitleFormatted?.ToString()) + (item.IsEnabled ? "" : " (disabled)"));
					}
				}
				if (menu.Count > 0)
				{
					text.AppendLine("Menu: " + string.Join(" | ", menu));
				}
				WalkChildren((ViewGroup)activity.Window.DecorView, 1, text);
			}
			Dialog[] dialogs;
			lock (Dialog.Showing)
			{
				dialogs = Dialog.Showing.Where(d => !d.IsHidden).ToArray();
			}
			foreach (Dialog dialog in dialogs)
			{
				RenderDialog(dialog, text);
			}
			foreach (PopupWindow popup in PopupWindow.Showing.ToArray())
			{
				text.AppendLine("-- Popup --");
				List<View> items = PopupItems(popup);
				foreach (TextView title in Visible(popup.ContentView).OfType<TextView>().Where(t => t.Text.Length > 0 && !items.Any(i => Contains(i, t))))
				{
					text.AppendLine("  " + Quote(title.Text));
				}
				for (int i = 0; i < items.Count; i++)
				{
					text.AppendLine("  " + i + ": " + Summary(items[i], false) + (items[i].Enabled ? "" : " (disabled)"));
				}
				text.AppendLine("  (answer: popup <n>, or back)");
			}
			DeviceRequest request = Instrumentation.Instance.PendingRequest;
			if (request != null)
			{
				text.AppendLine(request.Kind == DeviceRequestKind.Camera
					? "-- The camera is waiting for a picture: camera <file> (or back) --"
					: "-- The gallery is waiting for a choice: gallery <file>" + (request.Intent.GetBooleanExtra(Android.Content.Intent.ExtraAllowMultiple, false) ? " [file...]" : "") + " (or back) --");
			}
		}

		private void RenderDialog(Dialog dialog, StringBuilder text)
		{
			var alert = dialog as AlertDialog;
			text.AppendLine("-- Dialog" + (alert?.Title != null ? " " + Quote(alert.Title) : "") + " --");
			if (alert?.Message != null)
			{
				foreach (string line in alert.Message.TrimEnd().Split('\n'))
				{
					text.AppendLine("  " + line);
				}
			}
			if (dialog is DatePickerDialog picker)
			{
				text.AppendLine("  Date: " + picker.DatePicker.DateTime.ToString("yyyy-MM-dd") + "  (answer: date <yyyy-mm-dd>)");
			}
			else if (alert?.View != null)
			{
				Walk(alert.View, 1, text);
			}
			if (alert?.Items != null)
			{
				for (int i = 0; i < alert.Items.Length; i++)
				{
					text.AppendLine("  " + i + ": " + (alert.CheckedItems != null ? (alert.CheckedItems[i] ? "[x] " : "[ ] ") : "") + alert.Items[i]);
				}
			}
			else if (alert?.Adapter != null)
			{
				for (int i = 0; i < alert.Adapter.Count; i++)
				{
					text.AppendLine("  " + i + ": " + Summary(alert.Adapter.GetView(i, null, null), false));
				}
			}
			var buttons = new List<string>();
			foreach ((string Name, DialogButtonKind Which) button in new[] { ("positive", DialogButtonKind.Positive), ("negative", DialogButtonKind.Negative), ("neutral", DialogButtonKind.Neutral) })
			{
				Button view = alert?.GetButton((int)button.Which);
				if (view != null)
				{
					buttons.Add(button.Name + " " + Quote(view.Text));
				}
			}
			if (buttons.Count > 0)
			{
				text.AppendLine("  Buttons: " + string.Join(" | ", buttons));
			}
		}

		private enum DialogButtonKind
		{
			Positive = -1,
			Negative = -2,
			Neutral = -3
		}

		// The views a person sees in a tree, in order: the visible ones, and of a pager only its page
		internal IEnumerable<View> Visible(View view)
		{
			if (view == null || view.Visibility != ViewStates.Visible)
			{
				yield break;
			}
			yield return view;
			if (view is ViewPager pager)
			{
				foreach (View inner in Visible(pager.CurrentPageView))
				{
					yield return inner;
				}
			}
			else if (view is ViewGroup group)
			{
				for (int i = 0; i < group.ChildCount; i++)
				{
					foreach (View inner in Visible(group.GetChildAt(i)))
					{
						yield return inner;
					}
				}
			}
		}

		// The tappable items of a popup: the outermost clickable views in it
		internal List<View> PopupItems(PopupWindow popup)
		{
			var items = new List<View>();
			foreach (View view in Visible(popup.ContentView))
			{
				if (view.Clickable && !items.Any(i => Contains(i, view)))
				{
					items.Add(view);
				}
			}
			return items;
		}

		private static bool Contains(View outer, View view)
		{
			return outer == view || (outer is ViewGroup group && Enumerable.Range(0, group.ChildCount).Any(i => Contains(group.GetChildAt(i), view)));
		}

		private void WalkChildren(ViewGroup group, int depth, StringBuilder text)
		{
			for (int i = 0; i < group.ChildCount; i++)
			{
				Walk(group.GetChildAt(i), depth, text);
			}
		}

		private void Walk(View view, int depth, StringBuilder text)
		{
			if (view == null || view.Visibility != ViewStates.Visible)
			{
				return;
			}
			string name = NameOf(view);
			switch (view)
			{
				case ViewPager pager:
					Line(text, depth, view, name, "ViewPager page " + pager.CurrentItem + " of " + (pager.Adapter?.Count ?? 0) + "  (page <n>)");
					Walk(pager.CurrentPageView, depth + 1, text);
					return;
				case Spinner spinner:
					Line(text, depth, view, name, "Spinner " + (spinner.SelectedItemPosition < 0 ? "(nothing)" : spinner.SelectedItemPosition + " " + Summary(spinner.SelectedView, false)) + "  {" + Options(spinner) + "}" + Disabled(view));
					return;
				case AbsListView list:
					int count = list.ChildCount;
					Line(text, depth, view, name, view.GetType().Name + " (" + count + (count == 1 ? " item)" : " items)") + Disabled(view));
					var expandable = list as ExpandableListView;
					for (int i = 0; i < count; i++)
					{
						string label = i.ToString();
						if (expandable?.ExpandableListAdapter != null)
						{
							long packed = expandable.GetExpandableListPosition(i);
							int child = ExpandableListView.GetPackedPositionChild(packed);
							label = ExpandableListView.GetPackedPositionGroup(packed) + (child >= 0 ? "." + child : expandable.IsGroupExpanded(ExpandableListView.GetPackedPositionGroup(packed)) ? " (open)" : " (closed)");
						}
						text.AppendLine(new string(' ', 2 * (depth + 1)) + label + ": " + Summary(list.GetChildAt(i), true));
					}
					return;
			}
			if (view.GetType().Name == "EditTextHtml" && view is ViewGroup html)
			{
				EditText inner = Visible(html).OfType<EditText>().FirstOrDefault();
				Line(text, depth, view, name, "EditTextHtml " + Quote(inner?.Text) + (inner != null && inner.Text.Length == 0 && inner.Hint != null ? " (hint: " + inner.Hint + ")" : "") + Disabled(inner ?? view));
				// Its sentence buttons, such as saving the text as a stock sentence
				Visible(html).OfType<Button>().Where(b => !(b is CompoundButton) && b.Text.Length > 0).ToList().ForEach(b => Line(text, depth + 1, b, NameOf(b), "Button " + Quote(b.Text) + Disabled(b)));
				return;
			}
			if (name == null && view.Clickable && view is ViewGroup tile && !(view.Parent is AdapterView))
			{
				int number = Number(view);
				text.AppendLine(new string(' ', 2 * depth) + "#" + number + " (tap) " + Summary(tile, true));
				return;
			}
			string shown = Describe(view, name);
			if (shown != null)
			{
				Line(text, depth, view, name, shown);
			}
			if (view is ViewGroup group)
			{
				WalkChildren(group, shown != null ? depth + 1 : depth, text);
			}
		}

		// A view's line, or null for a view a person would not tell apart (an unnamed layout)
		private string Describe(View view, string name)
		{
			string type = view.GetType().Name;
			switch (view)
			{
				case EditText edit:
					bool password = ((int)edit.InputType & (int)Android.Text.InputTypes.TextVariationPassword) != 0;
					return type + " " + Quote(password ? new string('*', edit.Text.Length) : edit.Text) + (edit.Text.Length == 0 && edit.Hint != null ? " (hint: " + edit.Hint + ")" : "") + Disabled(view);
				case CompoundButton check:
					return type + (check.Checked ? " [x]" : " [ ]") + (check.Text.Length > 0 ? " " + Quote(check.Text) : "") + Disabled(view);
				case Button button:
					return type + " " + Quote(button.Text) + Disabled(view);
				case TextView label:
					return name != null || label.Text.Length > 0 || view.Clickable ? type + " " + Quote(label.Text) + (label.Text.Length == 0 && label.Hint != null ? " (hint: " + label.Hint + ")" : "") + (view.Clickable ? " (tap)" : "") + Disabled(view) : null;
				case ImageView image:
					return name != null || view.Clickable ? type + " [" + (image.Drawable?.ToString() ?? "no picture") + "]" + (view.Clickable ? " (tap)" : "") + Disabled(view) : null;
				case ProgressBar progress:
					return type + (progress.Progress > 0 ? " " + progress.Progress + "/" + progress.Max : "");
				case ViewGroup _:
					return name != null && view.Clickable ? type + " (tap)" + Disabled(view) : null;
				default:
					return name != null && view.Clickable ? type + " (tap)" + Disabled(view) : null;
			}
		}

		// A row in a line: its texts, and its controls numbered
		private string Summary(View row, bool number)
		{
			var parts = new List<string>();
			View skipped = null;
			foreach (View view in Visible(row))
			{
				if (skipped != null && Contains(skipped, view))
				{
					continue;
				}
				string name = NameOf(view) ?? view.GetType().Name;
				string mark = null;
				string Mark() => mark ??= number ? "#" + Number(view) + " " : "";
				switch (view)
				{
					case Spinner spinner:
						parts.Add(Mark() + name + "<" + Summary(spinner.SelectedView, false) + ">");
						break;
					case EditText edit:
						parts.Add(Mark() + name + "=" + Quote(edit.Text));
						break;
					case CompoundButton check:
						parts.Add(Mark() + name + (check.Checked ? "[x]" : "[ ]") + (check.Text.Length > 0 ? " " + Quote(check.Text) : ""));
						break;
					case Button button:
						parts.Add(Mark() + name + " " + Quote(button.Text));
						break;
					case TextView label when label.Text.Length > 0:
						parts.Add((view.Clickable && view != row ? Mark() : "") + Quote(label.Text));
						break;
					case ImageView image when view.Clickable && view != row:
						parts.Add(Mark() + name + "[" + (image.Drawable?.ToString() ?? "") + "]");
						break;
				}
				if (view is Spinner)
				{
					skipped = view;
				}
			}
			return parts.Count == 0 ? (row is ImageView picture ? "[" + picture.Drawable + "]" : "(blank)") : string.Join("  ", parts);
		}

		// The items as the spinner's drop-down shows them
		private string Options(Spinner spinner)
		{
			var options = new List<string>();
			int count = spinner.Adapter?.Count ?? 0;
			for (int i = 0; i < count && i < 40; i++)
			{
				options.Add(i + ": " + Summary(spinner.Adapter.GetDropDownView(i, null, spinner), false).Trim('"'));
			}
			return string.Join(" | ", options) + (count > 40 ? " | ..." : "");
		}

		private void Line(StringBuilder text, int depth, View view, string name, string shown)
		{
			text.AppendLine(new string(' ', 2 * depth) + "#" + Number(view) + " " + (name != null ? name + " " : "") + shown);
		}

		private int Number(View view)
		{
			m_numbered.Add(view);
			return m_numbered.Count;
		}

		private static string Disabled(View view)
		{
			return view.Enabled ? "" : " enabled=false";
		}

		// A view's id name: the app's resource name, android:name for the framework's; null for none
		internal string NameOf(View view)
		{
			return view.Id == View.NoId || view.Id == 0 ? null : NameOf(view.Context, view.Id);
		}

		internal string NameOf(Android.Content.Context context, int id)
		{
			if (!m_names.TryGetValue(id, out string name))
			{
				FieldInfo framework = typeof(Android.Resource.Id).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == id);
				if (framework != null)
				{
					name = "android:" + framework.Name.ToLowerInvariant();
				}
				else if ((id >> 24) == 0x7f)
				{
					try
					{
						name = context.Resources.GetResourceEntryName(id);
					}
					catch (Exception)
					{
					}
				}
				m_names[id] = name;
			}
			return name;
		}

		internal static string PathOf(Android.Net.Uri uri)
		{
			return uri.Scheme == "content" && uri.Path.StartsWith("/root/") ? uri.Path.Substring(5) : uri.ToString();
		}

		internal static string Quote(string text)
		{
			if (text == null)
			{
				return "\"\"";
			}
			text = text.Replace("\r", "").Trim().Replace("\n", " / ");
			return "\"" + (text.Length > 120 ? text.Substring(0, 117) + "..." : text) + "\"";
		}
	}
}
