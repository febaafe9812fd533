// Stand-in for Android.App.ActionBar and ActionBarNavigationMode of Mono.Android: an activity's
// title bar, with its up button and, in tabs mode, its tabs. Selecting a tab tells it TabSelected
// (the one before TabUnselected), or TabReselected when it was already selected; a tab added or
// selected before tabs mode is selected when the mode is set, as on Android.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
	public class ActionBar : Java.Lang.Object
	{
		private readonly Context m_context;
		private readonly List<Tab> m_tabs = new List<Tab>();
		private ActionBarNavigationMode m_mode;
		private Tab m_selected;
		private int m_savedTab = -1;

		internal ActionBar(Context context)
		{
			m_context = context;
		}

		// Null shows the activity's title
		public string Title { get; set; }

		public string Subtitle { get; set; }

		public bool IsShowing { get; private set; } = true;

		public ActionBarDisplayOptions DisplayOptions { get; set; } = ActionBarDisplayOptions.ShowTitle;

		// 56 dp
		public int Height
		{
			// This stub always gives 56 dp times the screen density, while Android gives the bar's
			// actual height, which depends on its theme and the device.
			get { return (int)(56 * m_context.Resources.DisplayMetrics.Density); }
		}

		public ActionBarNavigationMode NavigationMode
		{
			get { return m_mode; }
			set
			{
				m_mode = value;
				if (value == ActionBarNavigationMode.Tabs && m_savedTab >= 0 && m_savedTab < m_tabs.Count)
				{
					int saved = m_savedTab;
					m_savedTab = -1;
					SelectTab(m_tabs[saved]);
				}
			}
		}

		public int TabCount
		{
			get { return m_tabs.Count; }
		}

		public Tab SelectedTab
		{
			get { return m_mode == ActionBarNavigationMode.Tabs ? m_selected : null; }
		}

		public int SelectedNavigationIndex
		{
			get { return m_mode == ActionBarNavigationMode.Tabs && m_selected != null ? m_selected.Position : -1; }
		}

		public void SetTitle(int resId)
		{
			Title = m_context.Resources.GetString(resId);
		}

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
		{
			DisplayOptions = showHomeAsUp ? DisplayOptions | ActionBarDisplayOptions.HomeAsUp : DisplayOptions & ~ActionBarDisplayOptions.HomeAsUp;
		}

		/// <summary>
		/// Ignores the flag in this stub, while on Android it turns on or off whether the home
		/// button at the bar's corner reacts to taps.
		/// </summary>
		public void SetHomeButtonEnabled(bool enabled)
		{
		}

		public void Show()
		{
			IsShowing = true;
		}

		public void Hide()
		{
			IsShowing = false;
		}

		public Tab NewTab()
		{
			return new Tab(this);
		}

		// The first tab added is selected
		public void AddTab(Tab tab)
		{
			AddTab(tab, m_tabs.Count == 0);
		}

		public void AddTab(Tab tab, bool setSelected)
		{
			tab.Position = m_tabs.Count;
			m_tabs.Add(tab);
			if (setSelected)
			{
				SelectTab(tab);
			}
		}

		public void RemoveAllTabs()
		{
			m_tabs.Clear();
			m_selected = null;
		}

		public Tab GetTabAt(int index)
		{
			return m_tabs[index];
		}

		public void SetSelectedNavigationItem(int position)
		{
			if (m_mode == ActionBarNavigationMode.Tabs)
			{
				SelectTab(m_tabs[position]);
			}
		}

		// As a tap on a tab
		public void SelectTab(Tab tab)
		{
			if (m_mode != ActionBarNavigationMode.Tabs)
			{
				m_savedTab = tab?.Position ?? -1;
				return;
			}
			if (m_selected == tab)
			{
				tab?.Raise(Tab.Kind.Reselected);
				return;
			}
			Tab old = m_selected;
			m_selected = tab;
			old?.Raise(Tab.Kind.Unselected);
			tab?.Raise(Tab.Kind.Selected);
		}

		public class Tab : Java.Lang.Object
		{
			private readonly ActionBar m_bar;

			internal Tab(ActionBar bar)
			{
				m_bar = bar;
			}

			public event EventHandler<TabEventArgs> TabSelected;

			public event EventHandler<TabEventArgs> TabReselected;

			public event EventHandler<TabEventArgs> TabUnselected;

			public string Text { get; private set; }

			public int Position { get; internal set; } = -1;

			public Java.Lang.Object Tag { get; set; }

			public Tab SetText(string text)
			{
				Text = text;
				return this;
			}

			public Tab SetText(int resId)
			{
				return SetText(m_bar.m_context.Resources.GetString(resId));
			}

			public void Select()
			{
				m_bar.SelectTab(this);
			}

			internal void Raise(Kind kind)
			{
				EventHandler<TabEventArgs> handler = kind == Kind.Selected ? TabSelected : kind == Kind.Reselected ? TabReselected : TabUnselected;
				handler?.Invoke(this, new TabEventArgs());
			}

			internal enum Kind
			{
				Selected,
				Reselected,
				Unselected
			}
		}

		public class TabEventArgs : EventArgs
		{
		}
	}

	[Flags]
	public enum ActionBarDisplayOptions
	{
		UseLogo = 1,
		ShowHome = 2,
		HomeAsUp = 4,
		ShowTitle = 8,
		ShowCustom = 16
	}

	public enum ActionBarNavigationMode
	{
		Standard = 0,
		List = 1,
		Tabs = 2
	}
}
