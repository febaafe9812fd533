// Stand-in for Android.Widget's adapter views of Mono.Android: AdapterView, AbsListView, ListView,
// GridView, ExpandableListView and Spinner. A list or grid holds a view of every item, made by its
// adapter whenever the adapter is set or says its data changed: nothing scrolls out of sight here,
// so every item is a child, in order (for an expandable list, each group and, when it is
// expanded, its children). A tap on an item is PerformItemClick. A spinner shows its selected
// item; SetSelection raises ItemSelected at once, and a selection the spinner makes itself (the
// first item, when items come) is announced after the work in hand, as Android's layout pass does.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public abstract class AdapterView : ViewGroup
	{
		public const int InvalidPosition = -1;

		private View m_emptyView;

		protected AdapterView(Context context) : base(context)
		{
		}

		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;

		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		public event EventHandler<NothingSelectedEventArgs> NothingSelected;

		public IOnItemClickListener OnItemClickListener { get; set; }

		public IOnItemSelectedListener OnItemSelectedListener { get; set; }

		// The adapter, whatever its kind
		internal abstract IAdapter RawAdapter { get; }

		public virtual int Count
		{
			get { return RawAdapter?.Count ?? 0; }
		}

		public virtual int SelectedItemPosition
		{
			get { return InvalidPosition; }
		}

		public Java.Lang.Object SelectedItem
		{
			get { return SelectedItemPosition < 0 ? null : GetItemAtPosition(SelectedItemPosition); }
		}

		public int FirstVisiblePosition
		{
			get { return 0; }
		}

		public int LastVisiblePosition
		{
			get { return ChildCount - 1; }
		}

		// Shown instead of this view while the adapter is empty
		public View EmptyView
		{
			get { return m_emptyView; }
			set
			{
				m_emptyView = value;
				UpdateEmptyStatus();
			}
		}

		public Java.Lang.Object GetItemAtPosition(int position)
		{
			return RawAdapter == null || position < 0 ? null : RawAdapter.GetItem(position);
		}

		public long GetItemIdAtPosition(int position)
		{
			return RawAdapter == null || position < 0 ? long.MinValue : RawAdapter.GetItemId(position);
		}

		// The position of the item that view is, or is in
		public int GetPositionForView(View view)
		{
			for (View v = view; v != null; v = v.ParentView)
			{
				if (v.ParentView == this)
				{
					return IndexOfChild(v) + FirstVisiblePosition;
				}
			}
			return InvalidPosition;
		}

		// As a tap on an item: false when nothing listens
		public virtual bool PerformItemClick(View view, int position, long id)
		{
			if (OnItemClickListener == null && ItemClick == null)
			{
				return false;
			}
			OnItemClickListener?.OnItemClick(this, view, position, id);
			ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
			return true;
		}

		public bool PerformItemLongClick(View view, int position, long id)
		{
			var args = new ItemLongClickEventArgs(true, this, view, position, id);
			ItemLongClick?.Invoke(this, args);
			return ItemLongClick != null && args.Handled;
		}

		internal void FireItemSelected(View view, int position, long id)
		{
			OnItemSelectedListener?.OnItemSelected(this, view, position, id);
			ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, id));
		}

		internal void FireNothingSelected()
		{
			OnItemSelectedListener?.OnNothingSelected(this);
			NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this));
		}

		internal virtual bool AdapterEmpty
		{
			get { return RawAdapter == null || RawAdapter.IsEmpty; }
		}

		internal void UpdateEmptyStatus()
		{
			bool empty = AdapterEmpty;
			if (m_emptyView != null)
			{
				m_emptyView.Visibility = empty ? ViewStates.Visible : ViewStates.Gone;
				Visibility = empty ? ViewStates.Gone : ViewStates.Visible;
			}
		}

		// The adapter's data changed
		internal virtual void OnDataChanged()
		{
			UpdateEmptyStatus();
		}

		internal sealed class Observer : DataSetObserver
		{
			private readonly AdapterView m_view;

			public Observer(AdapterView view)
			{
				m_view = view;
			}

			public override void OnChanged()
			{
				m_view.OnDataChanged();
			}

			public override void OnInvalidated()
			{
				m_view.OnDataChanged();
			}
		}

		public interface IOnItemClickListener
		{
			void OnItemClick(AdapterView parent, View view, int position, long id);
		}

		public interface IOnItemSelectedListener
		{
			void OnItemSelected(AdapterView parent, View view, int position, long id);

			void OnNothingSelected(AdapterView parent);
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }

			public View View { get; }

			public int Position { get; }

			public long Id { get; }
		}

		public class ItemLongClickEventArgs : ItemClickEventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
			{
				Handled = handled;
			}

			public bool Handled { get; set; }
		}

		public class ItemSelectedEventArgs : ItemClickEventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
			{
			}
		}

		public class NothingSelectedEventArgs : EventArgs
		{
			public NothingSelectedEventArgs(AdapterView parent)
			{
				Parent = parent;
			}

			public AdapterView Parent { get; }
		}
	}

	public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
	{
		private T m_adapter;
		private Observer m_observer;

		protected AdapterView(Context context) : base(context)
		{
		}

		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public virtual T Adapter
		{
			get { return m_adapter; }
			set
			{
				if (m_observer != null)
				{
					m_adapter?.UnregisterDataSetObserver(m_observer);
				}
				m_adapter = value;
				m_adapter?.RegisterDataSetObserver(m_observer ??= new Observer(this));
				OnAdapterSet();
				OnDataChanged();
			}
		}

		internal override IAdapter RawAdapter
		{
			get { return m_adapter; }
		}

		internal virtual void OnAdapterSet()
		{
		}
	}

	public abstract class AbsListView : AdapterView<IListAdapter>
	{
		private int m_savedPosition;

		protected AbsListView(Context context) : base(context)
		{
		}

		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected AbsListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public bool ScrollingCacheEnabled { get; set; } = true;

		// The item at the top; every item shows here, so this only remembers it
		public virtual void SetSelection(int position)
		{
			m_savedPosition = position;
		}

		public IParcelable OnSaveInstanceState()
		{
			// Android saves an AbsListView.SavedState. Here a Bundle holds only the remembered
			// position. Restoring from anything but a Bundle gives position 0, where Android's
			// cast would fail.
			var state = new Bundle();
			state.PutInt("position", m_savedPosition);
			return state;
		}

		public void OnRestoreInstanceState(IParcelable state)
		{
			m_savedPosition = (state as Bundle)?.GetInt("position") ?? 0;
		}

		internal override void OnDataChanged()
		{
			LayoutChildren();
			base.OnDataChanged();
		}

		// A view of every item, made afresh
		internal virtual void LayoutChildren()
		{
			RemoveAllViews();
			IListAdapter adapter = Adapter;
			for (int i = 0; adapter != null && i < adapter.Count; i++)
			{
				// convertView is always null here, so the adapter builds every item view anew;
				// Android passes recycled views.
				AddView(adapter.GetView(i, null, this));
			}
		}

		internal override ViewGroup.LayoutParams NewLayoutParams(int width, int height)
		{
			return new LayoutParams(width, height);
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}
		}
	}

	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context)
		{
		}

		public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public void SetSelectionFromTop(int position, int y)
		{
			SetSelection(position);
		}
	}

	public class GridView : AbsListView
	{
		public GridView(Context context) : base(context)
		{
		}

		public GridView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
		{
		}

		// android:numColumns: a number, or auto_fit (-1)
		public GridView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			string columns = attrs?.GetAttributeValue(LayoutInflater.AndroidNamespace, "numColumns");
			NumColumns = columns == null ? 1 : int.TryParse(columns, out int n) ? n : -1;
		}

		public int NumColumns { get; set; } = 1;
	}

	public class ExpandableListView : ListView
	{
		private const long PackedPositionValueNull = 0x00000000FFFFFFFFL;

		private readonly HashSet<int> m_expanded = new HashSet<int>();
		private readonly List<long> m_rows = new List<long>();
		private IExpandableListAdapter m_expandableAdapter;
		private Observer m_observer;

		public ExpandableListView(Context context) : base(context)
		{
		}

		public ExpandableListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ExpandableListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public event EventHandler<ChildClickEventArgs> ChildClick;

		public event EventHandler<GroupClickEventArgs> GroupClick;

		public IExpandableListAdapter ExpandableListAdapter
		{
			get { return m_expandableAdapter; }
		}

		public override int Count
		{
			get { return m_expandableAdapter == null ? base.Count : m_rows.Count; }
		}

		internal override bool AdapterEmpty
		{
			get { return m_expandableAdapter == null ? base.AdapterEmpty : m_expandableAdapter.IsEmpty; }
		}

		/// <summary>
		/// Only this sets the expandable adapter. The inherited Adapter setter still works here as
		/// on a ListView, while Android's ExpandableListView throws when given a plain list
		/// adapter.
		/// </summary>
		public void SetAdapter(IExpandableListAdapter adapter)
		{
			if (m_observer != null)
			{
				m_expandableAdapter?.UnregisterDataSetObserver(m_observer);
			}
			m_expandableAdapter = adapter;
			m_expanded.Clear();
			adapter?.RegisterDataSetObserver(m_observer ??= new Observer(this));
			OnDataChanged();
		}

		public bool IsGroupExpanded(int groupPosition)
		{
			return m_expanded.Contains(groupPosition);
		}

		public bool ExpandGroup(int groupPosition)
		{
			// No group expand or collapse event is raised here, unlike Android's
			// ExpandableListView.
			bool changed = m_expanded.Add(groupPosition);
			LayoutChildren();
			return changed;
		}

		public bool CollapseGroup(int groupPosition)
		{
			bool changed = m_expanded.Remove(groupPosition);
			LayoutChildren();
			return changed;
		}

		public static long GetPackedPositionForGroup(int groupPosition)
		{
			return ((groupPosition & 0x7FFFFFFFL) << 32) | 0xFFFFFFFFL;
		}

		public static long GetPackedPositionForChild(int groupPosition, int childPosition)
		{
			return unchecked((long)0x8000000000000000UL) | ((groupPosition & 0x7FFFFFFFL) << 32) | (childPosition & 0xFFFFFFFFL);
		}

		// Group 0's packed position has the value of "none", so a position is read by its bits
		public static int GetPackedPositionGroup(long packedPosition)
		{
			// Android returns -1 for the none value; here it gives 0, the same as group 0.
			return (int)((packedPosition >> 32) & 0x7FFFFFFF);
		}

		// -1 for a group
		public static int GetPackedPositionChild(long packedPosition)
		{
			return packedPosition == PackedPositionValueNull || packedPosition >= 0 ? -1 : (int)(packedPosition & 0xFFFFFFFF);
		}

		// The row of a group or child, -1 when it is not showing
		public int GetFlatListPosition(long packedPosition)
		{
			return m_rows.IndexOf(packedPosition);
		}

		public long GetExpandableListPosition(int flatListPosition)
		{
			return flatListPosition >= 0 && flatListPosition < m_rows.Count ? m_rows[flatListPosition] : PackedPositionValueNull;
		}

		internal override void LayoutChildren()
		{
			if (m_expandableAdapter == null)
			{
				base.LayoutChildren();
				return;
			}
			RemoveAllViews();
			m_rows.Clear();
			for (int group = 0; group < m_expandableAdapter.GroupCount; group++)
			{
				bool expanded = m_expanded.Contains(group);
				m_rows.Add(GetPackedPositionForGroup(group));
				AddView(m_expandableAdapter.GetGroupView(group, expanded, null, this));
				int children = expanded ? m_expandableAdapter.GetChildrenCount(group) : 0;
				for (int child = 0; child < children; child++)
				{
					m_rows.Add(GetPackedPositionForChild(group, child));
					AddView(m_expandableAdapter.GetChildView(group, child, child == children - 1, null, this));
				}
			}
		}

		// A tap on a group expands or collapses it, unless GroupClick handles it; a tap on a child
		// is a ChildClick
		public override bool PerformItemClick(View view, int position, long id)
		{
			if (m_expandableAdapter == null)
			{
				return base.PerformItemClick(view, position, id);
			}
			if (position < 0 || position >= m_rows.Count)
			{
				return false;
			}
			long packed = m_rows[position];
			int group = GetPackedPositionGroup(packed);
			int child = GetPackedPositionChild(packed);
			if (child < 0)
			{
				var args = new GroupClickEventArgs(true, this, view, group, m_expandableAdapter.GetGroupId(group));
				GroupClick?.Invoke(this, args);
				if (GroupClick == null || !args.Handled)
				{
					if (IsGroupExpanded(group))
					{
						CollapseGroup(group);
					}
					else
					{
						ExpandGroup(group);
					}
				}
				return true;
			}
			var childArgs = new ChildClickEventArgs(true, this, view, group, child, m_expandableAdapter.GetChildId(group, child));
			ChildClick?.Invoke(this, childArgs);
			return ChildClick != null && childArgs.Handled;
		}

		public class ChildClickEventArgs : EventArgs
		{
			public ChildClickEventArgs(bool handled, ExpandableListView parent, View clickedView, int groupPosition, int childPosition, long id)
			{
				Handled = handled;
				Parent = parent;
				ClickedView = clickedView;
				GroupPosition = groupPosition;
				ChildPosition = childPosition;
				Id = id;
			}

			public bool Handled { get; set; }

			public ExpandableListView Parent { get; }

			public View ClickedView { get; }

			public int GroupPosition { get; }

			public int ChildPosition { get; }

			public long Id { get; }
		}

		public class GroupClickEventArgs : EventArgs
		{
			public GroupClickEventArgs(bool handled, ExpandableListView parent, View clickedView, int groupPosition, long id)
			{
				Handled = handled;
				Parent = parent;
				ClickedView = clickedView;
				GroupPosition = groupPosition;
				Id = id;
			}

			public bool Handled { get; set; }

			public ExpandableListView Parent { get; }

			public View ClickedView { get; }

			public int GroupPosition { get; }

			public long Id { get; }
		}
	}

	public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
	{
		protected AbsSpinner(Context context) : base(context)
		{
		}

		protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	/// <summary>
	/// No dropdown opens here. PerformClick is View's and only calls click handlers, so a tap never
	/// offers the items; Android's Spinner shows its popup or dialog. The selection changes only
	/// through SetSelection or a data change.
	/// </summary>
	public class Spinner : AbsSpinner
	{
		private int m_selected = InvalidPosition;
		private int m_announced = InvalidPosition;
		private bool m_checkPosted;

		public Spinner(Context context) : base(context)
		{
		}

		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public string Prompt { get; set; }

		public override int SelectedItemPosition
		{
			get { return m_selected; }
		}

		// The view of the selected item
		public View SelectedView
		{
			get { return GetChildAt(0); }
		}

		public void SetSelection(int position)
		{
			SetSelection(position, false);
		}

		// A position outside the items leaves the selection as it is
		public void SetSelection(int position, bool animate)
		{
			if (position < 0 || position >= Count)
			{
				return;
			}
			if (position != m_selected)
			{
				m_selected = position;
				LayoutSelected();
			}
			CheckSelectionChanged();
		}

		internal override void OnAdapterSet()
		{
			m_selected = InvalidPosition;
		}

		// The first item is selected when items come, the last when the selected one went
		internal override void OnDataChanged()
		{
			int count = Count;
			m_selected = count == 0 ? InvalidPosition : m_selected < 0 ? 0 : Math.Min(m_selected, count - 1);
			LayoutSelected();
			base.OnDataChanged();
			if (!m_checkPosted)
			{
				m_checkPosted = true;
				Looper.MainLooper.Post(() =>
				{
					m_checkPosted = false;
					CheckSelectionChanged();
				}, 0, this);
			}
		}

		private void LayoutSelected()
		{
			RemoveAllViews();
			if (m_selected >= 0)
			{
				AddView(Adapter.GetView(m_selected, null, this));
			}
		}

		private void CheckSelectionChanged()
		{
			if (m_selected != m_announced)
			{
				m_announced = m_selected;
				if (m_selected >= 0)
				{
					FireItemSelected(SelectedView, m_selected, Adapter.GetItemId(m_selected));
				}
				else
				{
					FireNothingSelected();
				}
			}
		}
	}
}
