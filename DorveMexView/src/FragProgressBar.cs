/*
 * Shows a progress indicator with an optional text label. NewInstance creates the fragment and
 * stores the label. OnCreateView inflates the layout and shows the label if one was set. Remove
 * takes the fragment off its fragment manager and asks the hosting activity to rebuild its options
 * menu.
 */
using Android.OS;
using Android.Views;
using Android.Widget;

namespace DorveMexView
{
    public class FragProgressBar : AndroidX.Fragment.App.Fragment
    {
        private string mProgressLabel;

        public static FragProgressBar NewInstance(string label)
        {
            FragProgressBar spinnerBarFragment = new FragProgressBar();
            // The label is kept in a field, not in the arguments bundle. If the system recreates
            // the fragment through its default constructor, the label is null and the layout's own
            // text stays.
            spinnerBarFragment.mProgressLabel = label;
            return spinnerBarFragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // With this set, the fragment takes part in building the activity's options menu.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_progressbar, container, false);
            if (mProgressLabel != null)
            {
                var label = view.FindViewById(Resource.Id.progress_bar_text) as TextView;
                label.Text = mProgressLabel;
            }

            return view;
        }

        public void Remove()
        {
            // Commit schedules the removal instead of running it at once. The menu is then
            // invalidated so that the activity redraws it.
            ParentFragmentManager.BeginTransaction().Remove(this).Commit();
            // Activity is null once the fragment is detached, and in that case there is no menu to
            // refresh.
            if (Activity != null)
            {
                Activity.InvalidateOptionsMenu();
            }
        }
    }
}
