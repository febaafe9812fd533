// Stand-in for AndroidX.ViewPager.Widget.ViewPager and PagerAdapter of the AndroidX libraries: pages
// side by side, one showing (CurrentItem). The pager asks its adapter for the pages within
// OffscreenPageLimit of the current one (InstantiateItem between StartUpdate and FinishUpdate),
// lets go of the others (DestroyItem), and rebuilds on NotifyDataSetChanged the pages whose
// GetItemPosition is PositionNone. Turning to another page raises PageSelected. Each page's view
// is a child of the pager; the one showing is the one IsViewFromObject matches with CurrentItem.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace AndroidX.ViewPager.Widget
{
	/// <summary>
	/// Keeps the pager's pages as a list of positions and adapter objects, making those within the
	/// offscreen limit of the current page and letting go of the rest in one StartUpdate to
	/// FinishUpdate pass; it measures, lays out and scrolls nothing, unlike ViewPager.
	/// </summary>
	public class ViewPager : ViewGroup
	{
		private readonly List<ItemInfo> m_items = new List<ItemInfo>();
		private PagerAdapter m_adapter;
		private int m_current;
		private int m_offscreenLimit = 1;

		public ViewPager(Context context) : base(context)
		{
		}

		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public event EventHandler<PageSelectedEventArgs> PageSelected;

		public PagerAdapter Adapter
		{
			get { return m_adapter; }
			set
			{
				if (m_adapter != null)
				{
					m_adapter.Pager = null;
					m_adapter.StartUpdate(this);
					foreach (ItemInfo item in m_items)
					{
						m_adapter.DestroyItem(this, item.Position, item.Object);
					}
					m_adapter.FinishUpdate(this);
					m_items.Clear();
				}
				m_adapter = value;
				m_current = 0;
				if (value != null)
				{
					value.Pager = this;
					Populate();
				}
			}
		}

		public int CurrentItem
		{
			get { return m_current; }
			set { SetCurrentItem(value, true); }
		}

		public int OffscreenPageLimit
		{
			get { return m_offscreenLimit; }
			set
			{
				m_offscreenLimit = Math.Max(1, value);
				Populate();
			}
		}

		// The view of the page showing, or null
		public View CurrentPageView
		{
			get
			{
				ItemInfo item = m_items.FirstOrDefault(i => i.Position == m_current);
				for (int i = 0; item != null && i < ChildCount; i++)
				{
					if (m_adapter.IsViewFromObject(GetChildAt(i), item.Object))
					{
						return GetChildAt(i);
					}
				}
				return null;
			}
		}

		// As a swipe to that page, or a tap that turns to it
		public void SetCurrentItem(int item, bool smoothScroll)
		{
			if (m_adapter == null || m_adapter.Count <= 0)
			{
				return;
			}
			item = Math.Max(0, Math.Min(item, m_adapter.Count - 1));
			if (item == m_current && m_items.Count > 0)
			{
				return;
			}
			// smoothScroll is ignored and the page changes at once, where ViewPager scrolls to it
			// when smoothScroll is true.
			m_current = item;
			Populate();
			PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
		}

		internal void DataSetChanged()
		{
			bool changed = false;
			int newCurrent = m_current;
			m_adapter.StartUpdate(this);
			foreach (ItemInfo item in m_items.ToList())
			{
				int position = m_adapter.GetItemPosition(item.Object);
				if (position == PagerAdapter.PositionUnchanged)
				{
					continue;
				}
				changed = true;
				if (position == PagerAdapter.PositionNone)
				{
					m_items.Remove(item);
					m_adapter.DestroyItem(this, item.Position, item.Object);
					if (m_current == item.Position)
					{
						newCurrent = Math.Max(0, Math.Min(m_current, m_adapter.Count - 1));
					}
				}
				else if (item.Position != position)
				{
					if (item.Position == m_current)
					{
						newCurrent = position;
					}
					item.Position = position;
				}
			}
			m_adapter.FinishUpdate(this);
			if (changed || m_items.Count < Math.Min(m_adapter.Count, 1 + 2 * m_offscreenLimit))
			{
				m_current = newCurrent;
				Populate();
			}
		}

		// The pages within the limit made, the others let go
		private void Populate()
		{
			if (m_adapter == null)
			{
				return;
			}
			// Count is taken as it is now, with no check against the count at the last
			// NotifyDataSetChanged, unlike ViewPager, which throws IllegalStateException when the
			// adapter's count changed without that call.
			int count = m_adapter.Count;
			int first = Math.Max(0, m_current - m_offscreenLimit);
			int last = Math.Min(count - 1, m_current + m_offscreenLimit);
			m_adapter.StartUpdate(this);
			foreach (ItemInfo item in m_items.Where(i => i.Position < first || i.Position > last).ToList())
			{
				m_items.Remove(item);
				m_adapter.DestroyItem(this, item.Position, item.Object);
			}
			for (int position = first; position <= last; position++)
			{
				if (!m_items.Any(i => i.Position == position))
				{
					m_items.Add(new ItemInfo { Position = position, Object = m_adapter.InstantiateItem(this, position) });
				}
			}
			ItemInfo current = m_items.FirstOrDefault(i => i.Position == m_current);
			if (current != null)
			{
				m_adapter.SetPrimaryItem(this, m_current, current.Object);
			}
			m_adapter.FinishUpdate(this);
		}

		private sealed class ItemInfo
		{
			public int Position;
			public Java.Lang.Object Object;
		}

		public class PageSelectedEventArgs : EventArgs
		{
			public PageSelectedEventArgs(int position)
			{
				Position = position;
			}

			public int Position { get; }
		}
	}

	public abstract class PagerAdapter : Java.Lang.Object
	{
		public const int PositionUnchanged = -1;
		public const int PositionNone = -2;

		public abstract int Count { get; }

		internal ViewPager Pager { get; set; }

		public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);

		public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			throw new NotSupportedException("Required method instantiateItem was not overridden");
		}

		public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			throw new NotSupportedException("Required method destroyItem was not overridden");
		}

		public virtual void StartUpdate(ViewGroup container)
		{
		}

		public virtual void FinishUpdate(ViewGroup container)
		{
		}

		public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
		}

		public virtual int GetItemPosition(Java.Lang.Object @object)
		{
			return PositionUnchanged;
		}

		public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position)
		{
			return null;
		}

		public virtual void NotifyDataSetChanged()
		{
			Pager?.DataSetChanged();
		}
	}
}
