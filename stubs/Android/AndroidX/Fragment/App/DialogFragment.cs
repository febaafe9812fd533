// Stand-in for AndroidX.Fragment.App's Fragment, DialogFragment, FragmentActivity and
// FragmentManager of the AndroidX libraries: a dialog fragment shown through an activity's
// fragment manager makes its dialog (OnCreateDialog) and shows it; dismissing the dialog, by a
// button or Dismiss(), calls OnDismiss. The dialog is then in Android.App.Dialog.Showing for the
// device program.
using Android.App;
using Android.Content;
using Android.OS;

namespace AndroidX.Fragment.App
{
	public class Fragment : Java.Lang.Object
	{
		// The activity the fragment was added to, null before
		public FragmentActivity Activity { get; internal set; }
	}

	public class DialogFragment : Fragment
	{
		private Dialog m_dialog;

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			return new Dialog(Activity);
		}

		public virtual void OnDismiss(IDialogInterface dialog)
		{
			m_dialog = null;
		}

		public void Show(FragmentManager manager, string tag)
		{
			Activity = manager.Host;
			m_dialog = OnCreateDialog(null);
			m_dialog.DismissEvent += (sender, e) => OnDismiss((IDialogInterface)sender);
			m_dialog.Show();
		}

		public void Dismiss()
		{
			m_dialog?.Dismiss();
		}
	}

	public class FragmentActivity : Activity
	{
		public FragmentManager SupportFragmentManager
		{
			get { return new FragmentManager(this); }
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		internal FragmentManager(FragmentActivity host)
		{
			Host = host;
		}

		internal FragmentActivity Host { get; }
	}
}
