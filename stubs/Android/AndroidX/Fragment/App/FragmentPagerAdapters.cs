// Stand-in for AndroidX.Fragment.App's FragmentStatePagerAdapter and FragmentPagerAdapter of the
// AndroidX libraries: pager pages that are fragments, added to the fragment manager with the pager
// as their container when the pager asks for them, in one transaction run when the pager's update
// ends. The state adapter removes a page it lets go of and keeps the others it has made; the plain
// one detaches it, to attach it again (found by its tag) when it is wanted.
using System.Collections.Generic;
using Android.Views;
using AndroidX.ViewPager.Widget;

namespace AndroidX.Fragment.App
{
	public abstract class FragmentStatePagerAdapter : PagerAdapter
	{
		private readonly FragmentManager m_manager;
		private readonly List<Fragment> m_fragments = new List<Fragment>();
		private FragmentTransaction m_transaction;

		protected FragmentStatePagerAdapter(FragmentManager fm)
		{
			m_manager = fm;
		}

		protected FragmentStatePagerAdapter(FragmentManager fm, int behavior) : this(fm)
		{
		}

		public abstract Fragment GetItem(int position);

		// The page made before, or a new one from GetItem, added when the update ends
		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			if (position < m_fragments.Count && m_fragments[position] != null)
			{
				return m_fragments[position];
			}
			m_transaction ??= m_manager.BeginTransaction();
			Fragment fragment = GetItem(position);
			while (m_fragments.Count <= position)
			{
				m_fragments.Add(null);
			}
			m_fragments[position] = fragment;
			m_transaction.Add(container.Id, fragment);
			return fragment;
		}

		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			var fragment = (Fragment)@object;
			m_transaction ??= m_manager.BeginTransaction();
			int index = m_fragments.IndexOf(fragment);
			if (index >= 0)
			{
				m_fragments[index] = null;
			}
			m_transaction.Remove(fragment);
		}

		public override void FinishUpdate(ViewGroup container)
		{
			FragmentTransaction transaction = m_transaction;
			m_transaction = null;
			transaction?.CommitNowAllowingStateLoss();
		}

		public override bool IsViewFromObject(View view, Java.Lang.Object @object)
		{
			return ((Fragment)@object).View == view;
		}
	}

	public abstract class FragmentPagerAdapter : PagerAdapter
	{
		private readonly FragmentManager m_manager;
		private FragmentTransaction m_transaction;

		protected FragmentPagerAdapter(FragmentManager fm)
		{
			m_manager = fm;
		}

		protected FragmentPagerAdapter(FragmentManager fm, int behavior) : this(fm)
		{
		}

		public abstract Fragment GetItem(int position);

		public virtual long GetItemId(int position)
		{
			return position;
		}

		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			m_transaction ??= m_manager.BeginTransaction();
			string name = "android:switcher:" + container.Id + ":" + GetItemId(position);
			Fragment fragment = m_manager.FindFragmentByTag(name);
			if (fragment != null)
			{
				m_transaction.Attach(fragment);
			}
			else
			{
				fragment = GetItem(position);
				m_transaction.Add(container.Id, fragment, name);
			}
			return fragment;
		}

		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			m_transaction ??= m_manager.BeginTransaction();
			m_transaction.Detach((Fragment)@object);
		}

		public override void FinishUpdate(ViewGroup container)
		{
			FragmentTransaction transaction = m_transaction;
			m_transaction = null;
			transaction?.CommitNowAllowingStateLoss();
		}

		public override bool IsViewFromObject(View view, Java.Lang.Object @object)
		{
			return ((Fragment)@object).View == view;
		}
	}
}
