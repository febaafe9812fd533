// Stand-in for AndroidX.Fragment.App's Fragment, FragmentActivity, FragmentManager and
// FragmentTransaction of the AndroidX libraries. A committed transaction runs after the work in
// hand (CommitNow at once, and all waiting ones when the activity starts), adding, replacing,
// removing, hiding, attaching or detaching fragments; each fragment is then taken to its host's
// state through the lifecycle calls Android makes: OnAttach, OnCreate, OnCreateView (its view put
// into the container whose id it was added with, found in the activity's views, or in the parent
// fragment's for a child manager), OnViewCreated, OnActivityCreated, OnStart, OnResume, and back
// down OnPause, OnStop, OnDestroyView (its view taken out), OnDestroy, OnDetach. A fragment's
// StartActivityForResult comes back to its own OnActivityResult through its activity's, as
// Android routes it (the request code's upper 16 bits name the fragment).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
	public class Fragment : Java.Lang.Object
	{
		internal const int Initializing = 0, Attached = 1, Created = 2, ViewCreated = 3, ActivityCreated = 4, Started = 5, Resumed = 6;

		private FragmentManager m_childManager;

		// The activity the fragment was added to, null before and after
		public FragmentActivity Activity { get; internal set; }

		public Context Context
		{
			get { return Activity; }
		}

		public Resources Resources
		{
			get { return RequireContext().Resources; }
		}

		public LayoutInflater LayoutInflater
		{
			// The activity's own inflater is returned. AndroidX gives each fragment a copy of it
			// whose factory also inflates fragment tags into the child manager.
			get { return RequireActivity().LayoutInflater; }
		}

		public FragmentManager ParentFragmentManager
		{
			get { return FragmentManager ?? throw new InvalidOperationException("Fragment " + this + " not associated with a fragment manager."); }
		}

		public FragmentManager FragmentManager { get; internal set; }

		public FragmentManager ChildFragmentManager
		{
			get { return m_childManager ??= new FragmentManager(this); }
		}

		public Fragment ParentFragment
		{
			get { return FragmentManager?.Parent; }
		}

		public View View { get; internal set; }

		// The id of its container, or 0
		public int Id { get; internal set; }

		public string Tag { get; internal set; }

		public Bundle Arguments { get; set; }

		public bool HasOptionsMenu { get; set; }

		public bool IsAdded
		{
			get { return Activity != null && Added; }
		}

		public bool IsDetached { get; internal set; }

		public bool IsHidden { get; internal set; }

		public bool IsRemoving { get; internal set; }

		public bool IsResumed
		{
			get { return State >= Resumed; }
		}

		public bool IsVisible
		{
			get { return IsAdded && !IsHidden && View != null && View.IsShown; }
		}

		internal int State { get; set; }

		internal bool Added { get; set; }

		internal FragmentManager ChildManagerIfAny
		{
			get { return m_childManager; }
		}

		public FragmentActivity RequireActivity()
		{
			return Activity ?? throw new InvalidOperationException("Fragment " + this + " not attached to an activity.");
		}

		public Context RequireContext()
		{
			return Activity ?? throw new InvalidOperationException("Fragment " + this + " not attached to a context.");
		}

		public View RequireView()
		{
			return View ?? throw new InvalidOperationException("Fragment " + this + " did not return a View from onCreateView() or this was called before onCreateView().");
		}

		public string GetString(int resId)
		{
			return Resources.GetString(resId);
		}

		public string GetString(int resId, params Java.Lang.Object[] formatArgs)
		{
			return Resources.GetString(resId, formatArgs);
		}

		public void StartActivity(Intent intent)
		{
			RequireActivity().StartActivity(intent);
		}

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			RequireActivity().StartActivityFromFragment(this, intent, requestCode);
		}

		public virtual void OnAttach(Context context)
		{
		}

		public virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return null;
		}

		public virtual void OnViewCreated(View view, Bundle savedInstanceState)
		{
		}

		public virtual void OnActivityCreated(Bundle savedInstanceState)
		{
		}

		public virtual void OnStart()
		{
		}

		public virtual void OnResume()
		{
		}

		public virtual void OnPause()
		{
		}

		public virtual void OnStop()
		{
		}

		public virtual void OnDestroyView()
		{
		}

		public virtual void OnDestroy()
		{
		}

		public virtual void OnDetach()
		{
		}

		public virtual void OnHiddenChanged(bool hidden)
		{
		}

		public virtual void OnSaveInstanceState(Bundle outState)
		{
		}

		public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
		}

		public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
		}

		public virtual bool OnOptionsItemSelected(IMenuItem item)
		{
			return false;
		}

		public override string ToString()
		{
			return GetType().Name + (Id != 0 ? " id=0x" + Id.ToString("x") : "") + (Tag != null ? " tag=" + Tag : "");
		}
	}

	public class FragmentActivity : Activity
	{
		private readonly List<Fragment> m_resultFragments = new List<Fragment>();
		private FragmentManager m_fragments;

		public FragmentManager SupportFragmentManager
		{
			get { return m_fragments ??= new FragmentManager(this); }
		}

		// A fragment's request, its code marked with the fragment in the upper 16 bits
		internal void StartActivityFromFragment(Fragment fragment, Intent intent, int requestCode)
		{
			if (requestCode == -1)
			{
				StartActivityForResult(intent, -1);
				return;
			}
			if ((requestCode & unchecked((int)0xffff0000)) != 0)
			{
				throw new ArgumentException("Can only use lower 16 bits for requestCode");
			}
			int index = m_resultFragments.IndexOf(fragment);
			if (index < 0)
			{
				index = m_resultFragments.Count;
				m_resultFragments.Add(fragment);
			}
			StartActivityForResult(intent, ((index + 1) << 16) + requestCode);
		}

		// A result for a fragment goes to it; the rest to the activity
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			int index = (requestCode >> 16) - 1;
			if (index >= 0 && index < m_resultFragments.Count)
			{
				m_resultFragments[index].OnActivityResult(requestCode & 0xffff, (int)resultCode, data);
				return;
			}
			base.OnActivityResult(requestCode, resultCode, data);
		}

		// A fragment added to the back stack is taken off first
		public override void OnBackPressed()
		{
			if (!SupportFragmentManager.PopBackStackImmediate())
			{
				base.OnBackPressed();
			}
		}

		internal override void BeforeStart()
		{
			SupportFragmentManager.ExecutePendingTransactions();
		}

		internal override void DispatchState()
		{
			SupportFragmentManager.MoveToState(FragmentManager.StateFor(State));
		}

		internal override bool DispatchCreateOptionsMenu(IMenu menu)
		{
			bool show = false;
			foreach (Fragment fragment in SupportFragmentManager.AllAdded())
			{
				if (fragment.HasOptionsMenu && !fragment.IsHidden && fragment.State >= Fragment.Created)
				{
					fragment.OnCreateOptionsMenu(menu, MenuInflater);
					show = true;
				}
			}
			return show;
		}

		internal override bool DispatchOptionsItemSelected(IMenuItem item)
		{
			return SupportFragmentManager.AllAdded().Any(f => f.HasOptionsMenu && !f.IsHidden && f.OnOptionsItemSelected(item));
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		private readonly List<Fragment> m_added = new List<Fragment>();
		private readonly List<Fragment> m_active = new List<Fragment>();
		private readonly List<FragmentTransaction> m_pending = new List<FragmentTransaction>();
		private readonly List<FragmentTransaction> m_backStack = new List<FragmentTransaction>();
		private int m_state;
		private bool m_executing;

		internal FragmentManager(FragmentActivity host)
		{
			m_host = host;
		}

		internal FragmentManager(Fragment parent)
		{
			Parent = parent;
			m_state = parent.State;
		}

		private readonly FragmentActivity m_host;

		// The activity, this manager's own or its parent fragment's
		internal FragmentActivity Host
		{
			get { return Parent != null ? Parent.Activity : m_host; }
		}

		internal Fragment Parent { get; }

		public IList<Fragment> Fragments
		{
			get { return m_added.ToList(); }
		}

		public int BackStackEntryCount
		{
			get { return m_backStack.Count; }
		}

		public FragmentTransaction BeginTransaction()
		{
			return new FragmentTransaction(this);
		}

		// The fragment last added with that container id, or whose id it is
		public Fragment FindFragmentById(int id)
		{
			return m_added.LastOrDefault(f => f.Id == id) ?? m_active.LastOrDefault(f => f.Id == id);
		}

		public Fragment FindFragmentByTag(string tag)
		{
			return m_added.LastOrDefault(f => f.Tag == tag) ?? m_active.LastOrDefault(f => f.Tag == tag);
		}

		// Runs the committed transactions now; true when there were some
		public bool ExecutePendingTransactions()
		{
			bool any = false;
			// A call made while a transaction is running returns false and runs nothing. AndroidX
			// instead throws IllegalStateException because its manager is already executing
			// transactions.
			while (!m_executing)
			{
				FragmentTransaction next;
				lock (m_pending)
				{
					if (m_pending.Count == 0)
					{
						break;
					}
					next = m_pending[0];
					m_pending.RemoveAt(0);
				}
				Execute(next);
				any = true;
			}
			return any;
		}

		public void PopBackStack()
		{
			Looper.MainLooper.Post(() => PopBackStackImmediate(), 0, this);
		}

		public bool PopBackStackImmediate()
		{
			ExecutePendingTransactions();
			if (m_backStack.Count == 0)
			{
				return false;
			}
			FragmentTransaction last = m_backStack[m_backStack.Count - 1];
			m_backStack.RemoveAt(m_backStack.Count - 1);
			last.Reverse();
			return true;
		}

		// The fragments added here and, below them, their children
		internal IEnumerable<Fragment> AllAdded()
		{
			foreach (Fragment fragment in m_added.ToList())
			{
				yield return fragment;
				if (fragment.ChildManagerIfAny != null)
				{
					foreach (Fragment child in fragment.ChildManagerIfAny.AllAdded())
					{
						yield return child;
					}
				}
			}
		}

		internal static int StateFor(ActivityState state)
		{
			switch (state)
			{
				case ActivityState.Created:
					return Fragment.Created;
				case ActivityState.Started:
				case ActivityState.Paused:
					return Fragment.Started;
				case ActivityState.Resumed:
					return Fragment.Resumed;
				case ActivityState.Stopped:
					return Fragment.ActivityCreated;
				default:
					return Fragment.Initializing;
			}
		}

		internal void Enqueue(FragmentTransaction transaction)
		{
			lock (m_pending)
			{
				m_pending.Add(transaction);
			}
			Looper.MainLooper.Post(() => ExecutePendingTransactions(), 0, this);
		}

		internal void ExecuteNow(FragmentTransaction transaction)
		{
			ExecutePendingTransactions();
			Execute(transaction);
		}

		private void Execute(FragmentTransaction transaction)
		{
			m_executing = true;
			try
			{
				transaction.Run();
				if (transaction.AddedToBackStack)
				{
					m_backStack.Add(transaction);
				}
			}
			finally
			{
				m_executing = false;
			}
		}

		internal void Add(Fragment fragment)
		{
			if (m_added.Contains(fragment))
			{
				throw new InvalidOperationException("Fragment already added: " + fragment);
			}
			m_added.Add(fragment);
			if (!m_active.Contains(fragment))
			{
				m_active.Add(fragment);
			}
			fragment.Added = true;
			fragment.IsRemoving = false;
			fragment.IsDetached = false;
			MoveFragment(fragment, m_state);
		}

		internal void Remove(Fragment fragment)
		{
			fragment.IsRemoving = true;
			m_added.Remove(fragment);
			m_active.Remove(fragment);
			fragment.Added = false;
			MoveFragment(fragment, Fragment.Initializing);
		}

		internal void Detach(Fragment fragment)
		{
			fragment.IsDetached = true;
			m_added.Remove(fragment);
			fragment.Added = false;
			MoveFragment(fragment, Math.Min(m_state, Fragment.Created));
		}

		internal void Attach(Fragment fragment)
		{
			fragment.IsDetached = false;
			if (!m_added.Contains(fragment))
			{
				m_added.Add(fragment);
			}
			fragment.Added = true;
			MoveFragment(fragment, m_state);
		}

		internal void SetHidden(Fragment fragment, bool hidden)
		{
			if (fragment.IsHidden != hidden)
			{
				fragment.IsHidden = hidden;
				if (fragment.View != null)
				{
					fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
				}
				fragment.OnHiddenChanged(hidden);
			}
		}

		internal IEnumerable<Fragment> InContainer(int containerId)
		{
			return m_added.Where(f => f.Id == containerId).ToList();
		}

		internal void MoveToState(int state)
		{
			m_state = state;
			foreach (Fragment fragment in m_added.ToList())
			{
				MoveFragment(fragment, fragment.IsDetached ? Math.Min(state, Fragment.Created) : state);
			}
		}

		private ViewGroup Container(Fragment fragment)
		{
			if (fragment.Id == 0)
			{
				return null;
			}
			View root = Parent != null ? Parent.View : Host?.Window.DecorView;
			return root?.FindViewById(fragment.Id) as ViewGroup ?? throw new ArgumentException("No view found for id 0x" + fragment.Id.ToString("x") + " (" + (Android.Runtime.ResourceIdManager.GetName("id", fragment.Id) ?? "unknown") + ") for fragment " + fragment);
		}

		/// <summary>
		/// Every lifecycle call below gets a null Bundle, and this manager never calls
		/// OnSaveInstanceState, so no state carries over to a recreated fragment. AndroidX passes a
		/// recreated fragment the state it saved.
		/// </summary>
		private void MoveFragment(Fragment f, int target)
		{
			while (f.State < target)
			{
				switch (f.State)
				{
					case Fragment.Initializing:
						f.FragmentManager = this;
						f.Activity = Host;
						f.State = Fragment.Attached;
						f.OnAttach(Host);
						break;
					case Fragment.Attached:
						f.State = Fragment.Created;
						f.OnCreate(null);
						f.ChildManagerIfAny?.MoveToState(Fragment.Created);
						break;
					case Fragment.Created:
						ViewGroup container = Container(f);
						f.State = Fragment.ViewCreated;
						f.View = f.OnCreateView(Host.LayoutInflater, container, null);
						if (f.View != null)
						{
							if (f.IsHidden)
							{
								f.View.Visibility = ViewStates.Gone;
							}
							container?.AddView(f.View);
							f.OnViewCreated(f.View, null);
						}
						break;
					case Fragment.ViewCreated:
						f.State = Fragment.ActivityCreated;
						f.OnActivityCreated(null);
						f.ChildManagerIfAny?.MoveToState(Fragment.ActivityCreated);
						break;
					case Fragment.ActivityCreated:
						f.State = Fragment.Started;
						f.ChildManagerIfAny?.ExecutePendingTransactions();
						f.OnStart();
						f.ChildManagerIfAny?.MoveToState(Fragment.Started);
						break;
					case Fragment.Started:
						f.State = Fragment.Resumed;
						f.OnResume();
						f.ChildManagerIfAny?.MoveToState(Fragment.Resumed);
						break;
				}
			}
			while (f.State > target)
			{
				switch (f.State)
				{
					case Fragment.Resumed:
						f.ChildManagerIfAny?.MoveToState(Fragment.Started);
						f.OnPause();
						f.State = Fragment.Started;
						break;
					case Fragment.Started:
						f.ChildManagerIfAny?.MoveToState(Fragment.ActivityCreated);
						f.OnStop();
						f.State = Fragment.ActivityCreated;
						break;
					case Fragment.ActivityCreated:
					case Fragment.ViewCreated:
						f.ChildManagerIfAny?.MoveToState(Fragment.Created);
						f.OnDestroyView();
						if (f.View != null)
						{
							f.View.ClearFocus();
							(f.View.Parent as ViewGroup)?.RemoveView(f.View);
						}
						f.View = null;
						f.State = Fragment.Created;
						break;
					case Fragment.Created:
						f.ChildManagerIfAny?.MoveToState(Fragment.Initializing);
						f.OnDestroy();
						f.State = Fragment.Attached;
						break;
					case Fragment.Attached:
						f.OnDetach();
						f.State = Fragment.Initializing;
						f.Activity = null;
						f.FragmentManager = null;
						break;
				}
			}
		}
	}

	// The changes to make, in order; run once committed
	public class FragmentTransaction : Java.Lang.Object
	{
		private readonly FragmentManager m_manager;
		private readonly List<Op> m_ops = new List<Op>();
		private bool m_committed;

		internal FragmentTransaction(FragmentManager manager)
		{
			m_manager = manager;
		}

		internal bool AddedToBackStack { get; private set; }

		public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);
		public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);
		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => With(OpKind.Add, fragment, containerViewId, tag);
		public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
		public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => With(OpKind.Replace, fragment, containerViewId, tag);
		public FragmentTransaction Remove(Fragment fragment) => With(OpKind.Remove, fragment, 0, null);
		public FragmentTransaction Hide(Fragment fragment) => With(OpKind.Hide, fragment, 0, null);
		public FragmentTransaction Show(Fragment fragment) => With(OpKind.Show, fragment, 0, null);
		public FragmentTransaction Detach(Fragment fragment) => With(OpKind.Detach, fragment, 0, null);
		public FragmentTransaction Attach(Fragment fragment) => With(OpKind.Attach, fragment, 0, null);

		/// <summary>
		/// The name is ignored. AndroidX keeps it on the back stack entry.
		/// </summary>
		public FragmentTransaction AddToBackStack(string name)
		{
			AddedToBackStack = true;
			return this;
		}

		// Runs after the work in hand; returns its back stack entry's number, or -1
		public int Commit()
		{
			Committed();
			m_manager.Enqueue(this);
			return AddedToBackStack ? m_manager.BackStackEntryCount : -1;
		}

		/// <summary>
		/// This is the same as Commit, since Commit here never refuses a commit made after the
		/// state is saved. In AndroidX, Commit throws IllegalStateException in that case, and only
		/// this call goes ahead.
		/// </summary>
		public int CommitAllowingStateLoss()
		{
			return Commit();
		}

		public void CommitNow()
		{
			if (AddedToBackStack)
			{
				throw new InvalidOperationException("This transaction is already being added to the back stack");
			}
			Committed();
			m_manager.ExecuteNow(this);
		}

		public void CommitNowAllowingStateLoss()
		{
			CommitNow();
		}

		private void Committed()
		{
			if (m_committed)
			{
				throw new InvalidOperationException("commit already called");
			}
			m_committed = true;
		}

		private FragmentTransaction With(OpKind kind, Fragment fragment, int containerViewId, string tag)
		{
			if (fragment == null)
			{
				throw new ArgumentNullException(nameof(fragment));
			}
			m_ops.Add(new Op { Kind = kind, Fragment = fragment, ContainerId = containerViewId, Tag = tag });
			return this;
		}

		internal void Run()
		{
			foreach (Op op in m_ops)
			{
				switch (op.Kind)
				{
					case OpKind.Replace:
						op.Removed = m_manager.InContainer(op.ContainerId).Where(f => f != op.Fragment).ToList();
						op.Removed.ForEach(m_manager.Remove);
						goto case OpKind.Add;
					case OpKind.Add:
						op.Fragment.Id = op.ContainerId;
						op.Fragment.Tag = op.Tag ?? op.Fragment.Tag;
						m_manager.Add(op.Fragment);
						break;
					case OpKind.Remove:
						op.ContainerId = op.Fragment.Id;
						m_manager.Remove(op.Fragment);
						break;
					case OpKind.Hide:
						m_manager.SetHidden(op.Fragment, true);
						break;
					case OpKind.Show:
						m_manager.SetHidden(op.Fragment, false);
						break;
					case OpKind.Detach:
						m_manager.Detach(op.Fragment);
						break;
					case OpKind.Attach:
						m_manager.Attach(op.Fragment);
						break;
				}
			}
		}

		// Undone, last change first, when the back stack is popped
		internal void Reverse()
		{
			foreach (Op op in Enumerable.Reverse(m_ops))
			{
				switch (op.Kind)
				{
					case OpKind.Add:
					case OpKind.Replace:
						m_manager.Remove(op.Fragment);
						op.Removed?.ForEach(f => m_manager.Add(f));
						break;
					case OpKind.Remove:
						op.Fragment.Id = op.ContainerId;
						m_manager.Add(op.Fragment);
						break;
					case OpKind.Hide:
						m_manager.SetHidden(op.Fragment, false);
						break;
					case OpKind.Show:
						m_manager.SetHidden(op.Fragment, true);
						break;
					case OpKind.Detach:
						m_manager.Attach(op.Fragment);
						break;
					case OpKind.Attach:
						m_manager.Detach(op.Fragment);
						break;
				}
			}
		}

		private enum OpKind
		{
			Add,
			Replace,
			Remove,
			Hide,
			Show,
			Detach,
			Attach
		}

		private sealed class Op
		{
			public OpKind Kind;
			public Fragment Fragment;
			public int ContainerId;
			public string Tag;
			public List<Fragment> Removed;
		}
	}

	// A fragment that shows a dialog (OnCreateDialog) while it is started; dismissing the dialog,
	// by a button or Dismiss(), calls OnDismiss and removes the fragment. The dialog is then in
	// Android.App.Dialog.Showing for the device program.
	public class DialogFragment : Fragment
	{
		private bool m_dismissed;

		public Dialog Dialog { get; private set; }

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			return new Dialog(Activity);
		}

		public virtual void OnDismiss(IDialogInterface dialog)
		{
			if (!m_dismissed)
			{
				m_dismissed = true;
				if (FragmentManager != null)
				{
					ParentFragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
				}
			}
		}

		public void Show(FragmentManager manager, string tag)
		{
			m_dismissed = false;
			manager.BeginTransaction().Add(this, tag).Commit();
		}

		public void ShowNow(FragmentManager manager, string tag)
		{
			m_dismissed = false;
			manager.BeginTransaction().Add(this, tag).CommitNow();
		}

		public void Dismiss()
		{
			if (Dialog != null)
			{
				Dialog.Dismiss();
			}
			else
			{
				OnDismiss(null);
			}
		}

		/// <summary>
		/// The dialog is made here, after OnCreateView, so Dialog is still null inside
		/// OnCreateView. AndroidX makes it before the view, when the fragment's layout inflater is
		/// first requested.
		/// </summary>
		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
			Dialog = OnCreateDialog(savedInstanceState);
			Dialog.DismissEvent += (sender, e) => OnDismiss((IDialogInterface)sender);
			if (View != null)
			{
				Dialog.ContentView = View;
			}
		}

		public override void OnStart()
		{
			base.OnStart();
			Dialog?.Show();
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			if (Dialog != null)
			{
				m_dismissed = true;
				Dialog.Dismiss();
				Dialog = null;
			}
		}
	}
}
