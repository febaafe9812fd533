/*
 * Lists earlier negative observations as rows with a tick box, showing the linked control's code
 * and detail plus the problem and solution text. GetView binds each row and registers the adapter
 * itself as the tick box listener. OnCheckedChanged keeps mSelectedObservations in step, finding
 * the item through the position stored in the box's Tag. SaveSelectedIds copies the ticked items'
 * Ids into mAddedObservationIdList, which GetView uses to give those rows the linen background.
 * ResetSelection ends a round: it keeps or forgets the added Ids, then empties the selection and
 * redraws.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using CalbeRel;
using CustomUIElements;

namespace DorveMexView
{
    class AdapterHistoricObservation : ArrayAdapter<PreviousNegativeObservation>, CompoundButton.IOnCheckedChangeListener
    {
        /// <summary>
        /// Ticked items, compared with the element type's Equals. GetSelectedObservation hands out
        /// this same list, so ResetSelection also empties what a caller holds.
        /// </summary>
        private readonly List<PreviousNegativeObservation> mSelectedObservations;
        /// <summary>
        /// Ids saved by earlier rounds; it holds no duplicates because SaveSelectedIds checks
        /// before adding.
        /// </summary>
        private readonly List<int> mAddedObservationIdList;
        private readonly Context mContext;

        public AdapterHistoricObservation(Context context) : base(context, Resource.Layout.view_historic_observation_selection)
        {
            mSelectedObservations = new List<PreviousNegativeObservation>();
            mAddedObservationIdList = new List<int>();

            mContext = context;
            
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            PreviousNegativeObservation item = GetItem(position);

            View row = convertView;
            // A null or non-LinearLayout recycled view is replaced by a fresh inflation; otherwise
            // the row is reused and every field below is overwritten.
            if (!(convertView is LinearLayout))
            {
                LayoutInflater inflater = Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                row = inflater.Inflate(Resource.Layout.view_historic_observation_selection, parent, false);
            }

            if (item == null)
                return row;

            TextView article = row.FindViewById(Resource.Id.articleCell) as TextView;
            TextView detail = row.FindViewById(Resource.Id.detailCell) as TextView;
            TextView observationCell = row.FindViewById(Resource.Id.observationCell) as TextView;
            TextView solutionCell = row.FindViewById(Resource.Id.solutionCell) as TextView;
            TextView commentCell = row.FindViewById(Resource.Id.commentCell) as TextView;

            var imageView = row.FindViewById<View>(Resource.Id.commentCell_new);

            var tickBox = row.FindViewById(Resource.Id.tickBox) as CheckBox;
            // Tag is set before Checked is assigned further down. A reused row still has this
            // adapter as its listener, so that assignment may call OnCheckedChanged, which must
            // find the new item. The assigned value mirrors mSelectedObservations, so that call
            // leaves the list unchanged.
            tickBox.Tag = position;

            ReportControl linkControl = item.LinkReportControl;
            if (linkControl != null)
            {
                article.Text = linkControl.Code;//package from database
                detail.TextFormatted = HtmlText.FromHtml(linkControl.DetailHtml);
            }
            else
            {
                article.Text = "Control not in Assessment";//package from database
                detail.TextFormatted = HtmlText.FromHtml("");
            }

            commentCell.Visibility = ViewStates.Gone;
            imageView.Visibility = ViewStates.Gone;

            //Find the color for linen

            TypedValue typedValue = new TypedValue();

            Android.Content.Res.Resources.Theme theme = mContext.Theme;
            // Resolves the theme attribute with references followed, so Data holds the colour as a
            // packed ARGB int; the same TypedValue is refilled for the white colour below.
            theme.ResolveAttribute(Resource.Attribute.linenColour, typedValue, true);

            Android.Graphics.Color linenColour = new Android.Graphics.Color(typedValue.Data);

            theme.ResolveAttribute(Resource.Attribute.whiteColour, typedValue, true);
            Android.Graphics.Color whiteColour = new Android.Graphics.Color(typedValue.Data);

            // Ids saved by SaveSelectedIds get the linen background; all others are set back to
            // white, which a reused row needs.
            if (mAddedObservationIdList.Contains(item.Id))
            {
                //Colour the rows differently if previously added
                row.SetBackgroundColor(linenColour);
                observationCell.SetBackgroundColor(linenColour);
                solutionCell.SetBackgroundColor(linenColour);
            }
            else
            {
                //Colour the rows differently if previously added
                row.SetBackgroundColor(whiteColour);
                observationCell.SetBackgroundColor(whiteColour);
                solutionCell.SetBackgroundColor(whiteColour);
            }
           

            observationCell.TextFormatted = HtmlText.FromHtml(item.Problem);
            solutionCell.TextFormatted = HtmlText.FromHtml(item.Solution);
            
            if(mSelectedObservations.Contains(item))
            {
                tickBox.Checked = true;
            }
            else
            {
                tickBox.Checked = false;
            }
            tickBox.SetOnCheckedChangeListener(this);

            return row;
        }

        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            // Tag was set to the row position in GetView; the unboxing cast needs that int.
            int position = (int)buttonView.Tag;

            PreviousNegativeObservation item = GetItem(position);
            if (isChecked)
            {
                // Keeps an item from being listed twice when the same tick is reported again on
                // rebind; Remove on an absent item does nothing.
                if (!mSelectedObservations.Contains(item))
                {
                    mSelectedObservations.Add(item);
                }         
            }
            else
            {
               mSelectedObservations.Remove(item);
            }
        }

        public List<PreviousNegativeObservation> GetSelectedObservation()
        {
            return mSelectedObservations;
        }

		public void SaveSelectedIds()
        {
            foreach (var observation in mSelectedObservations)
            {
				if (!mAddedObservationIdList.Contains(observation.Id))
				{
					mAddedObservationIdList.Add(observation.Id);
				}
			}
        }

        /// <summary>
        /// With saveAdded true the current ticks are merged into the added Ids, so they stay linen;
        /// with false all added Ids are forgotten. Either way the ticks are cleared and
        /// NotifyDataSetChanged rebinds every row, so boxes and colours show the new state.
        /// </summary>
        public void ResetSelection(bool saveAdded)
        {
            if (saveAdded)
            {
                SaveSelectedIds();
            }
            else
            {
                mAddedObservationIdList.Clear();
            }

            mSelectedObservations.Clear();
            NotifyDataSetChanged();
        }          
    }
}
