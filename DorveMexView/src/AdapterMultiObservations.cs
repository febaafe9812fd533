/*
 * Binds report observations to list rows. Each row shows the linked control's code and detail, the
 * solution, problem and previous priority, publish and verify checkboxes, an action-priority
 * spinner and an edit button. The checkboxes and the spinner write changes directly into the item
 * returned by GetItem, finding it through the row position stored in each view's Tag. The edit
 * button hands its item to the hosting context through IReportAdapterCallBack. The order of
 * mActionPriorities defines the spinner positions, both when a row is bound and when a selection
 * is read back.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using CustomUIElements;
using Java.Lang;
using CalbeRel;

namespace DorveMexView
{
    /*Adapter class to display the problem/solution/observations, used from the multi verified obs page*/
    public class AdapterMultiObservations : ArrayAdapter<ReportObservation>, AdapterView.IOnItemSelectedListener, View.IOnClickListener, CompoundButton.IOnCheckedChangeListener
    {
        private readonly Context mContext;
        private readonly IReportAdapterCallBack mReportAdapterCallBackListener;
        private readonly List<ReportActionPriority> mActionPriorities;

        /// <summary>
        /// The context must implement IReportAdapterCallBack, because the edit button reports
        /// through it.
        /// </summary>
        public AdapterMultiObservations(Context context, List<ReportActionPriority> actionPriorities) : base(
            context, Resource.Layout.listitem_multihistoric_added)
        {
            mContext = context;
            mActionPriorities = actionPriorities;
            try
            {
                mReportAdapterCallBackListener = (IReportAdapterCallBack)context;
            }
            catch (System.InvalidCastException e)
            {
                // A context that does not implement the interface fails here at construction, not
                // at the first button press, and the original cast error is kept as the inner
                // exception.
                throw new System.InvalidCastException("Activity must implement AdapterCallback.", e);
            }
        }

        /// <summary>
        /// The row id is the observation's own Id, so list ids follow observations rather than
        /// positions.
        /// </summary>
        public override long GetItemId(int position)
        {
            var observation = GetItem(position);
            return observation.Id;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var observation = GetItem(position);
            var convertViewHolder = convertView;

            // A recycled view is reused only if it is a LinearLayout. A null view, or a view of
            // any other type, gets a fresh inflate.
            if (!(convertView is LinearLayout))
            {
                var inflater = mContext.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                convertViewHolder = inflater.Inflate(Resource.Layout.listitem_multihistoric, parent, false);
            }

            var txtViewTitle = convertViewHolder.FindViewById(Resource.Id.multi_text) as TextView;
            var txtViewDetail = convertViewHolder.FindViewById(Resource.Id.multi_text_detail) as TextView;
            var txtViewSolution = convertViewHolder.FindViewById(Resource.Id.multi_text_solution) as TextView;
            var txtViewPrevPriority = convertViewHolder.FindViewById(Resource.Id.multi_text_prev_priority) as TextView;
            var txtViewPrevProblems = convertViewHolder.FindViewById(Resource.Id.multi_text_prev_problems) as TextView;
            var switchPublish = convertViewHolder.FindViewById(Resource.Id.multi_switch_publish) as CheckBox;
            var switchVerify = convertViewHolder.FindViewById(Resource.Id.multi_switch_verify) as CheckBox;
            var spinner = convertViewHolder.FindViewById(Resource.Id.multi_spinner_action) as Spinner;
            // A new spinner adapter is built on every bind and filled in mActionPriorities order,
            // so spinner position i always stands for mActionPriorities[i].
            var adapter = new ArrayAdapter<string>(mContext, Android.Resource.Layout.SimpleSpinnerItem);
            spinner.Adapter = adapter;
            SetupSpinner(adapter);
            // The row position is kept in the spinner's Tag so that OnItemSelected can find the
            // observation.
            spinner.Tag = position;
            spinner.OnItemSelectedListener = this;

            // If the observation's priority is not in the list, FindIndex gives -1 and the spinner
            // keeps its first item.
            var index = mActionPriorities.FindIndex(priority => priority.Id == observation.ActionPriorityId);
            if (index >= 0) spinner.SetSelection(index);

            var btnEdit = convertViewHolder.FindViewById(Resource.Id.multi_button_edit) as Button;
            // The edit button's Tag carries the row position read back in OnClick.
            btnEdit.Tag = position;
            btnEdit.SetOnClickListener(this);

            var control = observation.LinkReportControl;
            // Without a linked control, the row shows a placeholder title and an empty detail.
            if (control != null)
            {
                txtViewTitle.Text = control.Code;
                txtViewDetail.TextFormatted = HtmlText.FromHtml(control.DetailHtml);

            }
            else
            {
                txtViewTitle.Text = "Control not in Assessment";
                txtViewDetail.TextFormatted = HtmlText.FromHtml("");
            }

            txtViewSolution.TextFormatted = HtmlText.FromHtml(observation.Solution);
            txtViewPrevProblems.TextFormatted = HtmlText.FromHtml(observation.Problem);
            txtViewPrevPriority.Text = "Previous Priority: " + observation.PreviousPriorityName;
            // The tags are updated before Checked is set. On a recycled row the listener from the
            // earlier bind is still attached, so any callback fired by setting Checked reaches
            // this row's observation with its own value.
            switchPublish.Tag = ("publish" + position);
            switchVerify.Tag = ("verify" + position);
            // Publish is stored as an integer, where 1 means checked and any other value means
            // unchecked.
            switchPublish.Checked = observation.Publish == 1;
            switchVerify.Checked = observation.ControlVerified;
            switchPublish.SetOnCheckedChangeListener(this);
            switchVerify.SetOnCheckedChangeListener(this);

            return convertViewHolder;
        }

        private void SetupSpinner(ArrayAdapter<string> adapter)
        {
            foreach (var priority in mActionPriorities)
            {
                adapter.Add(priority.Name);
            }
        }

        //deals with the spinner
        public void OnItemSelected(AdapterView parent, View view, int position, long id)
        {
            // The parent is the row's spinner, and its Tag holds the int row position set in
            // GetView.
            int rowPosition = (int) parent.Tag;
            var reportObservation = GetItem(rowPosition);

            // The spinner position indexes mActionPriorities directly. For example, with
            // priorities [id 3 with 30 days, id 4 with 7 days], choosing position 1 sets
            // ActionPriorityId to 4 and ActionPeriod to 7.
            var actionPriority = mActionPriorities[position];
            reportObservation.ActionPeriod = actionPriority.PeriodDays;
            reportObservation.ActionPriorityId = actionPriority.Id;
        }

        public void OnNothingSelected(AdapterView parent)
        {
        }


        /*EDIT BUTTON*/
        public void OnClick(View view)
        {
            var position = (int)view.Tag;
            var observationSource = GetItem(position);
            
            mReportAdapterCallBackListener.ReportButtonPressed(observationSource);
        }

        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            var tag = (string) buttonView.Tag;
            // Any tag without "publish" is treated as a verify tag.
            if (tag.Contains("publish"))
            {
                // "publish" has seven characters, so a tag of "publish12" yields row 12. Likewise,
                // "verify" has six characters, so "verify3" yields row 3.
                var position = int.Parse(tag.Substring(7));
                var observation = GetItem(position);
                observation.Publish = isChecked ? 1 : 0;
            }
            else
            {
                var position = int.Parse(tag.Substring(6));
                var observation = GetItem(position);
                observation.ControlVerified = isChecked;
            }
        }
    }
}
