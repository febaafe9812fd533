// Stand-in for Android.Widget's adapters and adapter views of Mono.Android: IListAdapter,
// BaseAdapter, ArrayAdapter<T>, AdapterView and GridView. A GridView asks its adapter for a view
// of every item as soon as it is given the adapter.
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public interface IListAdapter
	{
		int Count { get; }

		View GetView(int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		public abstract int Count { get; }

		public abstract View GetView(int position, View convertView, ViewGroup parent);
	}

	// Items shown by a layout whose root is a TextView, unless GetView is overridden
	public class ArrayAdapter<T> : BaseAdapter
	{
		private readonly int m_resource;
		private readonly List<T> m_items;

		public ArrayAdapter(Context context, int resource) : this(context, resource, new List<T>())
		{
		}

		public ArrayAdapter(Context context, int resource, IList<T> objects)
		{
			Context = context;
			m_resource = resource;
			m_items = new List<T>(objects);
		}

		public ArrayAdapter(Context context, int resource, T[] objects) : this(context, resource, (IList<T>)objects)
		{
		}

		public Context Context { get; }

		public override int Count
		{
			get { return m_items.Count; }
		}

		public T GetItem(int position)
		{
			return m_items[position];
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView ?? ((LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService)).Inflate(m_resource, parent, false);
			((TextView)view).Text = m_items[position]?.ToString();
			return view;
		}
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context)
		{
		}

		protected AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public class ItemClickEventArgs : System.EventArgs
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
	}

	public class GridView : AdapterView
	{
		private IListAdapter m_adapter;

		public GridView(Context context) : base(context)
		{
		}

		public GridView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
		{
		}

		public GridView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public int NumColumns { get; set; } = 1;

		// Every item's view is made at once: nothing scrolls out of sight here
		public IListAdapter Adapter
		{
			get { return m_adapter; }
			set
			{
				m_adapter = value;
				RemoveAllViews();
				for (int i = 0; value != null && i < value.Count; i++)
				{
					AddView(value.GetView(i, null, this));
				}
			}
		}
	}
}
