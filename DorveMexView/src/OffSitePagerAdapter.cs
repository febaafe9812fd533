/*
 * Supplies the two pages of a view pager: position 0 gets a new jobs fragment and position 1 a new
 * diary fragment. Each new fragment is kept in a field for the getters. Returning PositionNone
 * makes the pager recreate its pages on every data-set change, which replaces the stored
 * references.
 */
using System;
using Android.Content;
using AndroidX.Fragment.App;
using Java.Lang;

namespace DorveMexView
{
    class OffSitePagerAdapter : FragmentStatePagerAdapter
    {
        private const int NUM_ITEMS = 2;

        private MainFragDiaryPlanner m_fragmentDiary;
        private MainFragManageJobs m_fragmentJobs;

        public OffSitePagerAdapter(FragmentManager fragman)
            :base(fragman)
        {
        }

        public override int GetItemPosition(Java.Lang.Object @object)
        {
            return PositionNone;
        }

        public override Fragment GetItem(int iPosition)
        {
            switch (iPosition)
            {
                case 0:
                    m_fragmentJobs = new MainFragManageJobs();
                    return m_fragmentJobs;
                case 1:
                    m_fragmentDiary = new MainFragDiaryPlanner();
                    return m_fragmentDiary;
            }
            // Count of 2 keeps the pager from requesting positions other than 0 and 1.
            return null;
        }

        /// <summary>
        /// Null until GetItem has been called for position 1.
        /// </summary>
        public MainFragDiaryPlanner GetDiaryFragment()
        {
            return m_fragmentDiary;
        }

        public MainFragManageJobs GetJobsFragment()
        {
            return m_fragmentJobs;
        }

        public override int Count
        {
            get { return NUM_ITEMS; }
        }
    }
}
