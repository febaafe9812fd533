// Stand-in for Android.Widget's adapters of Mono.Android: IAdapter, IListAdapter, ISpinnerAdapter,
// BaseAdapter, BaseAdapter<T>, ArrayAdapter and ArrayAdapter<T>, the expandable-list adapters and
// SimpleExpandableListAdapter. An adapter tells the views that show it (its DataSetObservers) when
// its data changes; an ArrayAdapter does so on every change unless told not to.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
	public interface IAdapter
	{
		int Count { get; }

		bool IsEmpty { get; }

		bool HasStableIds { get; }

		Java.Lang.Object GetItem(int position);

		long GetItemId(int position);

		View GetView(int position, View convertView, ViewGroup parent);

		void RegisterDataSetObserver(DataSetObserver observer);

		void UnregisterDataSetObserver(DataSetObserver observer);
	}

	public interface IListAdapter : IAdapter
	{
		bool AreAllItemsEnabled();

		bool IsEnabled(int position);
	}

	public interface ISpinnerAdapter : IAdapter
	{
		View GetDropDownView(int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		private readonly List<DataSetObserver> m_observers = new List<DataSetObserver>();

		public abstract int Count { get; }

		public virtual bool IsEmpty
		{
			get { return Count == 0; }
		}

		public virtual bool HasStableIds
		{
			get { return false; }
		}

		public abstract Java.Lang.Object GetItem(int position);

		public abstract long GetItemId(int position);

		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public virtual View GetDropDownView(int position, View convertView, ViewGroup parent)
		{
			return GetView(position, convertView, parent);
		}

		public virtual bool AreAllItemsEnabled()
		{
			return true;
		}

		public virtual bool IsEnabled(int position)
		{
			return true;
		}

		public void RegisterDataSetObserver(DataSetObserver observer)
		{
			m_observers.Add(observer);
		}

		public void UnregisterDataSetObserver(DataSetObserver observer)
		{
			m_observers.Remove(observer);
		}

		public virtual void NotifyDataSetChanged()
		{
			foreach (DataSetObserver observer in m_observers.ToArray())
			{
				observer.OnChanged();
			}
		}

		public virtual void NotifyDataSetInvalidated()
		{
			foreach (DataSetObserver observer in m_observers.ToArray())
			{
				observer.OnInvalidated();
			}
		}
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }

		public override Java.Lang.Object GetItem(int position)
		{
			return Java.Lang.Object.Wrap(this[position]);
		}
	}

	// Items shown by a layout whose root is a TextView, or that holds one by id, unless GetView is
	// overridden
	public class ArrayAdapter : BaseAdapter
	{
		private readonly int m_resource;
		private readonly int m_fieldId;
		private int m_dropDownResource;
		private bool m_notifyOnChange = true;

		internal ArrayAdapter(Context context, int resource, int textViewResourceId, IEnumerable<object> objects)
		{
			Context = context;
			m_resource = m_dropDownResource = resource;
			m_fieldId = textViewResourceId;
			Items = new List<object>(objects ?? Enumerable.Empty<object>());
		}

		internal List<object> Items { get; }

		public Context Context { get; }

		public override int Count
		{
			get { return Items.Count; }
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return Java.Lang.Object.Wrap(Items[position]);
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public void SetNotifyOnChange(bool notifyOnChange)
		{
			m_notifyOnChange = notifyOnChange;
		}

		public void SetDropDownViewResource(int resource)
		{
			m_dropDownResource = resource;
		}

		public override void NotifyDataSetChanged()
		{
			base.NotifyDataSetChanged();
			m_notifyOnChange = true;
		}

		internal void Changed()
		{
			if (m_notifyOnChange)
			{
				NotifyDataSetChanged();
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			return ViewFor(position, convertView, parent, m_resource);
		}

		public override View GetDropDownView(int position, View convertView, ViewGroup parent)
		{
			return ViewFor(position, convertView, parent, m_dropDownResource);
		}

		private View ViewFor(int position, View convertView, ViewGroup parent, int resource)
		{
			View view = convertView ?? ((LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService)).Inflate(resource, parent, false);
			// Android throws a Java exception here: an IllegalStateException when the view is not
			// a TextView, and a RuntimeException when it cannot find the field id. This stub
			// throws InvalidOperationException in both cases.
			var text = (m_fieldId == 0 ? view : view.FindViewById(m_fieldId)) as TextView ?? throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
			object item = Items[position];
			if (item is Java.Lang.ICharSequence sequence)
			{
				text.TextFormatted = sequence;
			}
			else
			{
				text.Text = item?.ToString();
			}
			return view;
		}
	}

	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter(Context context, int resource) : base(context, resource, 0, null)
		{
		}

		public ArrayAdapter(Context context, int resource, int textViewResourceId) : base(context, resource, textViewResourceId, null)
		{
		}

		public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, 0, objects.Cast<object>())
		{
		}

		public ArrayAdapter(Context context, int resource, T[] objects) : base(context, resource, 0, objects.Cast<object>())
		{
		}

		public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, objects.Cast<object>())
		{
		}

		public new T GetItem(int position)
		{
			return (T)Items[position];
		}

		public int GetPosition(T item)
		{
			return Items.IndexOf(item);
		}

		public void Add(T @object)
		{
			Items.Add(@object);
			Changed();
		}

		public void AddAll(ICollection<T> collection)
		{
			Items.AddRange(collection.Cast<object>());
			Changed();
		}

		public void AddAll(params T[] items)
		{
			Items.AddRange(items.Cast<object>());
			Changed();
		}

		public void Insert(T @object, int index)
		{
			Items.Insert(index, @object);
			Changed();
		}

		public void Remove(T @object)
		{
			Items.Remove(@object);
			Changed();
		}

		public void Clear()
		{
			Items.Clear();
			Changed();
		}

		public void Sort(IComparer<T> comparator)
		{
			List<T> sorted = Items.Cast<T>().OrderBy(item => item, comparator).ToList();
			Items.Clear();
			Items.AddRange(sorted.Cast<object>());
			Changed();
		}
	}

	public interface IExpandableListAdapter
	{
		int GroupCount { get; }

		bool HasStableIds { get; }

		bool IsEmpty { get; }

		int GetChildrenCount(int groupPosition);

		Java.Lang.Object GetGroup(int groupPosition);

		Java.Lang.Object GetChild(int groupPosition, int childPosition);

		long GetGroupId(int groupPosition);

		long GetChildId(int groupPosition, int childPosition);

		View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);

		View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);

		bool IsChildSelectable(int groupPosition, int childPosition);

		void RegisterDataSetObserver(DataSetObserver observer);

		void UnregisterDataSetObserver(DataSetObserver observer);
	}

	public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
	{
		private readonly List<DataSetObserver> m_observers = new List<DataSetObserver>();

		public abstract int GroupCount { get; }

		public abstract bool HasStableIds { get; }

		public virtual bool IsEmpty
		{
			get { return GroupCount == 0; }
		}

		public abstract int GetChildrenCount(int groupPosition);

		public abstract Java.Lang.Object GetGroup(int groupPosition);

		public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);

		public abstract long GetGroupId(int groupPosition);

		public abstract long GetChildId(int groupPosition, int childPosition);

		public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);

		public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);

		public abstract bool IsChildSelectable(int groupPosition, int childPosition);

		public void RegisterDataSetObserver(DataSetObserver observer)
		{
			m_observers.Add(observer);
		}

		public void UnregisterDataSetObserver(DataSetObserver observer)
		{
			m_observers.Remove(observer);
		}

		public void NotifyDataSetChanged()
		{
			foreach (DataSetObserver observer in m_observers.ToArray())
			{
				observer.OnChanged();
			}
		}
	}

	// Groups and children given as maps; each row's views named by the "to" ids show the values
	// named by the "from" keys
	public class SimpleExpandableListAdapter : BaseExpandableListAdapter
	{
		private readonly Context m_context;
		private readonly IList<IDictionary<string, object>> m_groupData;
		private readonly int m_groupLayout;
		private readonly string[] m_groupFrom;
		private readonly int[] m_groupTo;
		private readonly IList<IList<IDictionary<string, object>>> m_childData;
		private readonly int m_childLayout;
		private readonly string[] m_childFrom;
		private readonly int[] m_childTo;

		public SimpleExpandableListAdapter(Context context, IList<IDictionary<string, object>> groupData, int groupLayout, string[] groupFrom, int[] groupTo,
			IList<IList<IDictionary<string, object>>> childData, int childLayout, string[] childFrom, int[] childTo)
		{
			m_context = context;
			m_groupData = groupData;
			m_groupLayout = groupLayout;
			m_groupFrom = groupFrom;
			m_groupTo = groupTo;
			m_childData = childData;
			m_childLayout = childLayout;
			m_childFrom = childFrom;
			m_childTo = childTo;
		}

		public override int GroupCount => m_groupData.Count;
		public override bool HasStableIds => true;
		public override int GetChildrenCount(int groupPosition) => m_childData[groupPosition].Count;
		public override Java.Lang.Object GetGroup(int groupPosition) => AsJava(m_groupData[groupPosition]);
		public override Java.Lang.Object GetChild(int groupPosition, int childPosition) => AsJava(m_childData[groupPosition][childPosition]);
		public override long GetGroupId(int groupPosition) => groupPosition;
		public override long GetChildId(int groupPosition, int childPosition) => childPosition;
		public override bool IsChildSelectable(int groupPosition, int childPosition) => true;

		public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
		{
			return Bind(convertView ?? Inflate(m_groupLayout, parent), m_groupData[groupPosition], m_groupFrom, m_groupTo);
		}

		public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
		{
			return Bind(convertView ?? Inflate(m_childLayout, parent), m_childData[groupPosition][childPosition], m_childFrom, m_childTo);
		}

		private View Inflate(int layout, ViewGroup parent)
		{
			return ((LayoutInflater)m_context.GetSystemService(Context.LayoutInflaterService)).Inflate(layout, parent, false);
		}

		private static View Bind(View view, IDictionary<string, object> data, string[] from, int[] to)
		{
			// Android casts each view found by a "to" id to TextView and each value to String, so
			// other view or value types throw there. Android also reads from[i] for every id. This
			// stub skips views that are not TextViews, shows any value's ToString, and stops at
			// the shorter of the two arrays.
			for (int i = 0; i < to.Length && i < from.Length; i++)
			{
				if (view.FindViewById(to[i]) is TextView text)
				{
					text.Text = data.TryGetValue(from[i], out object value) ? value?.ToString() ?? "" : "";
				}
			}
			return view;
		}

		private static Java.Lang.Object AsJava(IDictionary<string, object> data)
		{
			return data as Java.Lang.Object ?? new JavaDictionary<string, object>(data);
		}
	}
}
