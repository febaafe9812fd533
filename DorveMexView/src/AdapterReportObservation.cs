using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using CustomUIElements;
using CalbeRel;
using System.Collections.Generic;

namespace DorveMexView
{
    /// <summary>
    /// An list adapter for ListView to hold observations
    /// </summary>
    public class AdapterReportObservation : ArrayAdapter<ReportObservation>
    {
        /// <summary>
        /// When false, the separator and selection checkbox in each row are hidden.
        /// </summary>
        private readonly bool m_isHistoric;
        /// <summary>
        /// Create the Audit report list adapter
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="isHistoric">Whether the observations are historic</param>
        public AdapterReportObservation(Context context, bool isHistoric) : base(context, Resource.Layout.lv_observation)
        {
            m_isHistoric = isHistoric;
        }
        /// <summary>
        /// Create the Audit report list adapter using an existing list
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="items">The existing list</param>
        public AdapterReportObservation(Context context, IList<ReportObservation> items) : base(context, Resource.Layout.lv_observation, items)
        {

        }

        /// <summary>
        /// Override the get view method
        /// </summary>
        /// <param name="position">The location of the list to get the view for</param>
        /// <param name="convertView">The view being converted</param>
        /// <param name="parent">The parent view</param>
        /// <returns>The converted view (inflated if it doesn't yet exist and populated)</returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Get the observation
            ReportObservation obs = GetItem(position);
            // Check if an existing view is being reused, otherwise inflate the view
            View v = convertView;
            // Try and cast v as the correct view, if the object is null then inflate a new object, otherwise it already exists
            if (!(convertView is LinearLayout))
            {
                // Inflate (create and return) the view, the context is used to wrap the specific type of the view inflater, false means do not attach the view to its parent view group
                LayoutInflater inflater = Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                // Any recycled view that is not a LinearLayout, including null, is replaced by a
                // fresh inflation.
                v = inflater.Inflate(Resource.Layout.lv_observation, parent, false);
            }

            // A null item still returns an inflated row, as ListView requires a view for every
            // position.
            if (obs == null) return v;
            // Get the resources
            var txtObservationCode = v.FindViewById(Resource.Id.tvObsCode) as TextView;
            var txtAssessment = v.FindViewById(Resource.Id.tvObsDetail) as TextView;
            var txtPositiveProblem = v.FindViewById(Resource.Id.tvPositiveProblem) as TextView;
            var txtPositiveSolution = v.FindViewById(Resource.Id.tvPositiveSolution) as TextView;
            var txtOtherContributingFactor = v.FindViewById(Resource.Id.tvOtherContributingFactor) as TextView;
            var llNSeparatorProblem = v.FindViewById(Resource.Id.vNegativeProblemSepLeft);
            var llNSeparatorSolution = v.FindViewById(Resource.Id.vNSepLeft);
            var llNSeparatorOther = v.FindViewById(Resource.Id.vNSepLeftOther);
            var llPSeparator = v.FindViewById(Resource.Id.vPSepLeft);
            var lyCriticalDetail = v.FindViewById(Resource.Id.lyCriticalItemDetail) as LinearLayout;
            var lyObservation = v.FindViewById(Resource.Id.lyHistoricObservation) as LinearLayout;
            var cbSelectObs = v.FindViewById(Resource.Id.cbSelectObservation) as CheckBox;
            // Set text
            var linkControl = obs.LinkReportControl;
            // Without a linked control, code and detail are left empty.
            if (!(linkControl is null))
            {
                txtObservationCode.Text = linkControl.Code;
                txtAssessment.TextFormatted = HtmlText.FromHtml(linkControl.DetailHtml);
            }
            else
            {
                txtObservationCode.Text = "";
                txtAssessment.Text = "";
            }
            // Set styles for positive or negative observations
            if (obs.Type == "Positive")
            {
                // Set colours and sizes
                lyCriticalDetail.Visibility = ViewStates.Gone;
                // Every visibility is set explicitly in both branches because recycled views keep
                // the state of the previous row.
                llNSeparatorProblem.Visibility = ViewStates.Gone;
                lyObservation.Visibility = ViewStates.Gone;
                llNSeparatorSolution.Visibility = ViewStates.Gone;

                txtOtherContributingFactor.Visibility = ViewStates.Visible;
                llNSeparatorOther.Visibility = ViewStates.Visible;

                // The row background copies the colour set on this text view in the layout, so
                // that background must be a ColorDrawable.
                var otherBackground = txtOtherContributingFactor.Background as ColorDrawable;
                v.SetBackgroundColor(otherBackground.Color);

                txtOtherContributingFactor.TextFormatted = HtmlText.FromHtml(obs.Comments);
            }
            else
            {
                lyCriticalDetail.Visibility = ViewStates.Visible;
                llNSeparatorProblem.Visibility = ViewStates.Visible;
                lyObservation.Visibility = ViewStates.Visible;
                llNSeparatorSolution.Visibility = ViewStates.Visible;

                txtOtherContributingFactor.Visibility = ViewStates.Gone;
                llNSeparatorOther.Visibility = ViewStates.Gone;

                var problemBackground = txtPositiveProblem.Background as ColorDrawable;
                v.SetBackgroundColor(problemBackground.Color);

                txtPositiveProblem.TextFormatted = HtmlText.FromHtml(obs.Problem);
                txtPositiveSolution.TextFormatted = HtmlText.FromHtml(obs.Solution);
            }
            // Hide the extra fields for normal use
            if (!m_isHistoric)
            {
                // Hidden only when not historic; historic rows rely on the layout's default
                // visibility.
                llPSeparator.Visibility = ViewStates.Gone;
                cbSelectObs.Visibility = ViewStates.Gone;
            }
            // Return the constructed view
            return v;
        }
    }
}
