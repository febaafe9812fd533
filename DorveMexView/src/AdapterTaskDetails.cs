using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using CalbeRel;
namespace DorveMexView
{
    /// <summary>
    /// Extending the array adapter
    /// </summary>
    internal class AdapterTaskDetails : ArrayAdapter<TaskDetails>
    {
        // Flag for showing full details
        public bool ShowFullDetails { get; set; }
        /// <summary>
        /// Standard constructor
        /// </summary>
        public AdapterTaskDetails(Context context) : base(context, Resource.Layout.lyTaskItem)
        {
            // When false, the date column is hidden.
            ShowFullDetails = false;
        }
        /// <summary>
        /// Extended from the array adapter class. Handles what each text item is going to split
        /// </summary>
        /// <param name="position">Which row we're on</param>
        /// <param name="convertView">The view we're converting to</param>
        /// <param name="parent">The parent view</param>
        /// <returns>The converted view</returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Get the task
            TaskDetails taskItem = GetItem(position);
            // Check if an existing view is being reused, otherwise inflate the view
            View v = convertView;
            // Try and cast v as the correct view, if the object is null then inflate a new object, otherwise it already exists
            if (convertView == null || !(convertView is RelativeLayout))
            {
                // Inflate (create and return) the view, the context is used to wrap the specific type of the view inflater, false means do not attach the view to its parent view group
                LayoutInflater inflater = Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                v = inflater.Inflate(Resource.Layout.lyTaskItem, parent, false);
            }

            // A null task still returns a row view so the list can draw the position.
            if (taskItem == null) return v;
            // Get the resources
            var txtRefNum = v.FindViewById(Resource.Id.tvTaskReferenceNumber) as TextView;
            var txtDate = v.FindViewById(Resource.Id.tvDate) as TextView;
            var txtTaskType = v.FindViewById(Resource.Id.tvTaskType) as TextView;
            var ivTaskIcon = v.FindViewById(Resource.Id.ivSiteIconTaskItem) as ViewTaskIcon;
            var pbDownload = v.FindViewById(Resource.Id.pbDownloadProgress) as ProgressBar;

            // Set the task icon
            ivTaskIcon.TaskDetails = taskItem;

            // Set the full details
            if (ShowFullDetails)
            {
                // Shown again, as a row recycled from the other branch has its date hidden.
                txtDate.Visibility = ViewStates.Visible;
                txtDate.Text = taskItem.StartDate.ToString("dd/MM/yyyy");
            } 
            else
            {
                txtDate.Visibility = ViewStates.Gone;
            }

            // Set the location and reference number
            string sPropertyName = taskItem.PropertyName;
            // Read from the user preferences on every row render; when set, the assessment id is
            // appended, e.g. "Site A (1234)".
            ViewUtility.GetUserPreference("pref_showassessmentid", Context, out bool bShowAssessmentId);
            if (bShowAssessmentId)
            {
                sPropertyName += " (" + taskItem.AssessmentId.ToString() + ")";
            }
            txtRefNum.Text = sPropertyName;

            // Set the type and colour
            TaskType ttType = taskItem.LinkTaskType;
            if (ttType is not null)
            {
                txtTaskType.Text = ttType.Name;
                // The colour resource is resolved to a packed colour int before building the
                // Color.
                Color typeColour = new(ContextCompat.GetColor(Context, GetTaskTypeColour(ttType.Id)));
                // Set the text colour to be the same as the rest of the colours
                txtTaskType.SetTextColor(typeColour);
            }
            else
            {
                // The text colour is left as is, so a recycled row keeps the previous row's task
                // type colour.
                txtTaskType.Text = "Unknown";
            }

            // Set the left item
            if (taskItem.DownloadState == TaskDetails.DownloadStatus.OUTOFDATE ||
                taskItem.DownloadState == TaskDetails.DownloadStatus.ONSITE)
            {
                // Out-of-date and on-site rows take the background colour of the status view,
                // which must be a ColorDrawable in the layout.
                var statusView = v.FindViewById(Resource.Id.llStatusView);
                var statusBackground = statusView.Background as ColorDrawable;
                v.SetBackgroundColor(statusBackground.Color);
            }
            else
            {
                v.SetBackgroundColor(Color.Transparent);
            }

            // Set the download progress
            if (taskItem.DownloadState == TaskDetails.DownloadStatus.DOWNLOADING ||
                taskItem.DownloadState == TaskDetails.DownloadStatus.ONSITE)
            {
                // The bar shows only for progress from 0 to 99; 100 or a negative value hides it.
                if (taskItem.ProgressPC >= 0 && taskItem.ProgressPC < 100)
                {
                    pbDownload.Visibility = ViewStates.Visible;
                    pbDownload.Progress = taskItem.ProgressPC;
                }
                else
                {
                    pbDownload.Visibility = ViewStates.Gone;
                }
            }
            else
                pbDownload.Visibility = ViewStates.Gone;

            // Return the constructed view
            return v;
        }

        /// <summary>
        /// Sets the colour for the banding on the left of the view 
        /// </summary>
        /// <param name="taskTypeId">The task type ID</param>
        /// <returns>The resource ID to assign to the view</returns>
        private int GetTaskTypeColour(int taskTypeId)
        {
            // Task type ids not listed below use the accent colour.
            int resId = Resource.Color.colorAccent; //Default
            switch (taskTypeId)
            {
                case 531: //SITE EMERGENCY RESPONSE
                    resId = Resource.Color.siteemergency;
                    break;
                case 328: //ON-SITE MEETING-FIRST
                case 329: //ON-SITE MEETING-IN PROGRESS
                case 330: //ON-SITE MEETING-FINAL
                    resId = Resource.Color.onsitemeeting;
                    break;
                case 350:
                    resId = Resource.Color.maintenance;
                    break;
                case 410: //AUDIT INSPECTION
                    resId = Resource.Color.internalaudit;
                    break;
                case 355: //High Risk Inspection
                    resId = Resource.Color.highrisk;
                    break;
            }
            return resId;
        }
    }
}
