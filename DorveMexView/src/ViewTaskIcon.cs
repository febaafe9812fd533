using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Orientation = Android.Widget.Orientation;
using Android.Runtime;
using CalbeRel;
using PL.DroidsOnRoids.Gif;

namespace DorveMexView
{
    /// <summary>
    /// View group for the task marker icon
    /// </summary>
    public class ViewTaskIcon : RelativeLayout
    {
        // View members
        private ImageView m_ivTaskIcon;
        /// <summary>
        /// Shows the download-state pin; the drawables may be animated GIFs, so a GifImageView is
        /// used.
        /// </summary>
        private GifImageView m_ivTaskStatus;
        private ProgressBar m_pbProcessing;
        // Task details
        private TaskDetails m_taskDetails;
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="context">The app context</param>
        public ViewTaskIcon(Context context) : base(context)
        {
            InitialiseContainer(context);
        }
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="context">The app context</param>
        /// <param name="attrs">The view attributes</param>
        public ViewTaskIcon(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitialiseContainer(context);
        }
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="context">The app context</param>
        /// <param name="attrs">The view attributes</param>
        /// <param name="defStyle">The view style</param>
        public ViewTaskIcon(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            InitialiseContainer(context);
        }
        /// <summary>
        /// Create the drawables for each task item
        /// </summary>
        private void InitialiseContainer(Context context)
        {
            // Create the inflater
            LayoutInflater inflater = Android.Runtime.Extensions.JavaCast<LayoutInflater>(Context.GetSystemService(Context.LayoutInflaterService));
            // Attaches the inflated layout directly to this layout, so the child views below are
            // found on this.
            inflater.Inflate(Resource.Layout.lyContainerTaskIcon, this, true);

            // Get the image view
            m_ivTaskIcon = FindViewById(Resource.Id.ivSiteIconTask) as ImageView;
            m_ivTaskStatus = FindViewById(Resource.Id.ivTaskStatus) as GifImageView;
            m_pbProcessing = FindViewById(Resource.Id.pbTaskProcessing) as ProgressBar;
        }

        /// <summary>Task details set property</summary>
        public TaskDetails TaskDetails
        {
            // Write-only; setting it redraws the icon immediately, so the view must be inflated
            // first, which every constructor ensures.
            set
            {
                m_taskDetails = value;
                UpdateTaskDetails();
            }
        }

        /// <summary>Update the content from the task details object</summary>
        public void UpdateTaskDetails()
        {
            // Task state (downloading, failed)
            switch (m_taskDetails.DownloadState)
            {
                // Out of date
                case TaskDetails.DownloadStatus.OUTOFDATE:
                    m_ivTaskStatus.SetImageResource(Resource.Drawable.downloadpin);
                    break;
                // Downloading
                case TaskDetails.DownloadStatus.DOWNLOADING:
                    m_ivTaskStatus.SetImageResource(Resource.Drawable.downloadingpin);
                    break;
                // Error
                case TaskDetails.DownloadStatus.UPLOADFAILED:
                    m_ivTaskStatus.SetImageResource(Resource.Drawable.downloaderrorpin);
                    break;
                // Completed
                case TaskDetails.DownloadStatus.DOWNLOADED:
                    m_ivTaskStatus.SetImageResource(Resource.Drawable.completedpin);
                    break;
                // Currently on site
                case TaskDetails.DownloadStatus.ONSITE:
                    m_ivTaskStatus.SetImageResource(Resource.Drawable.onsitepin);
                    break;
                default:
                    // States without their own pin, such as not downloaded, hide it; every other
                    // state is made visible again below, so recycled icons do not stay hidden.
                    m_ivTaskStatus.Visibility = ViewStates.Invisible;
                    break;
            }

            // Show/Hide pin depending on download status
            if (m_taskDetails.DownloadState != TaskDetails.DownloadStatus.NOTDOWNLOADED)
                m_ivTaskStatus.Visibility = ViewStates.Visible;

            // Show/Hide the processing bar depending on download status
            if (m_taskDetails.DownloadState == TaskDetails.DownloadStatus.NOTDOWNLOADED 
                || m_taskDetails.DownloadState == TaskDetails.DownloadStatus.OUTOFDATE 
                || m_taskDetails.DownloadState == TaskDetails.DownloadStatus.DOWNLOADING
                || m_taskDetails.DownloadState == TaskDetails.DownloadStatus.UPLOADFAILED)
            {
                // The processing bar is shown only for completed and on-site tasks and any other
                // state not listed here.
                m_pbProcessing.Visibility = ViewStates.Gone;
            }
            else
            {
                m_pbProcessing.Visibility = ViewStates.Visible;
            }
            // Set the resource icon
            if (DrawableMapping.TaskType.TryGetValue(m_taskDetails.TaskParentId, out int resourceId))
            {
                // Task types are looked up by parent id; unmapped types fall back to the users
                // icon.
                m_ivTaskIcon.SetImageResource(resourceId);
            }
            else
            {
                m_ivTaskIcon.SetImageResource(Resource.Drawable.users);
            }
        }
    }
}
