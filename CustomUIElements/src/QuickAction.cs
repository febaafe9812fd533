/*
 * Builds a popup window that lists ActionItem entries, each inflated as an icon-and-title view,
 * and raises Click with the chosen item when one is tapped. Items are appended to the mTrack view
 * group. In image-viewer mode, AddActionItemImage first opens new table rows so that each row
 * holds at most mMaximumNumPictures items, a count that SetImageSize derives from the screen
 * width. Show sizes the window, places it above or below the anchor with the arrow pointing at it,
 * and picks an animation style from the arrow position. The window, root view and window manager
 * come from the PopupWindows base class.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.Animations;
using Android.Views;
using Android.Widget;

using System;
using System.Collections.Generic;

namespace CustomUIElements
{

	/// <summary>
	/// QuickAction dialog, shows action list as icon and text.
	/// </summary>

	public class QuickAction : PopupWindows
	{

		private ImageView mArrowUp;
		private ImageView mArrowDown;
		private Animation mTrackAnim;
		private LayoutInflater inflater;
		private ViewGroup mTrack;
		private bool mAnimateTrack;
		/// <summary>
		/// Position of the next item within the current track. AddActionItem inserts at mChildPos +
		/// 1, and AddActionItemImage resets it for each table row.
		/// </summary>
		private int mChildPos;
		private int mAnimStyle;
		private TextView mtvTitle;
		private TableLayout mTableLayout;
		private int mTableRowCounter;
		/// <summary>
		/// Items per table row, set by SetImageSize; AddActionItemImage relies on it being set
		/// before the first image is added.
		/// </summary>
		private int mMaximumNumPictures;
		private float mImageSize;
		private readonly bool mIsImageViewer;
		private readonly bool mIsTileView;
		private readonly Context mContext;

		private List<ActionItem> mActionItemList = new List<ActionItem>();

		//animation styles
		public const int ANIM_GROW_FROM_LEFT = 1;
		public const int ANIM_GROW_FROM_RIGHT = 2;
		public const int ANIM_GROW_FROM_CENTER = 3;
		public const int ANIM_AUTO = 4;

		// Ids of the actions callers put in the popup
		public enum Action { AddPositiveObservation, AddNegativeObservation, Edit, Filter }

		public string Title{ get; set; }

        public int CustomInt { get; set; }

        public delegate void ItemClickEventHandler (object sender, ItemClickEventArgs e);

		public class ItemClickEventArgs : EventArgs
        {
            private readonly ActionItem m_action;

            public ItemClickEventArgs (ActionItem actionItem, int iCustomInt) 
            {
                m_action = actionItem;
                CustomInt = iCustomInt;
            }

			public ActionItem Action {
				get { return m_action; }
			}

            /// <summary>
            /// Copied from the popup's CustomInt at click time, so handlers receive whatever value
            /// was current then.
            /// </summary>
            public int CustomInt{ get; set; }
        }

		public event ItemClickEventHandler Click;
		protected virtual void OnClick (ItemClickEventArgs e)
        {
			if (Click != null) {
				Click (this, e);
			}
		}

        /// <summary>
        /// Derives from Java.Lang.Object so the managed class can implement the Java click listener
        /// interface.
        /// </summary>
        private class QAClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private ActionItem m_action;
            private QuickAction m_parent;

			public QAClickListener (QuickAction parent, ActionItem action) 
            {
                this.m_parent = parent;
                this.m_action = action;
            }

			public void OnClick (View v) 
            {
				m_parent.OnClick (new ItemClickEventArgs (m_action, m_parent.CustomInt));
				// Handlers run before the popup is dismissed.
				m_parent.Dismiss ();
			}
		}

		//create instance of quickaction
		public QuickAction (Context context, bool isImageViewer, bool isTileView) : base(context)
        {

			inflater = context.GetSystemService (Context.LayoutInflaterService) as LayoutInflater;

			// These must be assigned before SetRootViewId runs below, since it reads
			// mIsImageViewer and uses inflater.
			mIsImageViewer = isImageViewer;
			mIsTileView = isTileView;
			mTrackAnim = AnimationUtils.LoadAnimation (context, Resource.Animation.rail);

            if (isImageViewer) {
				SetRootViewId(Resource.Layout.quickactionimage);
            }else{
				SetRootViewId(Resource.Layout.quickaction);
            }

            mAnimStyle = ANIM_AUTO;
            mAnimateTrack = true;
            mChildPos = 0;
            mTableRowCounter = 0;
            mContext = context;
        }

        /**
         * Set image size for imageviewer 
		 */
		public void SetImageSize(float imageSize) 
        {
            mImageSize = imageSize;

            Point size = new Point ();
			mWindowManager.DefaultDisplay.GetSize (size);
			int width = size.X;
			int height = size.Y;

			// Scaled by width/height: for example, width 1080, height 1920 and imageSize 200 give
			// 112.5. mMaximumNumPictures uses the unscaled size instead: 1080 / 200 = 5.4,
			// truncated to 5.
			mImageSize = imageSize * ((float)width / (float)height);
            

			DisplayMetrics metrics = new DisplayMetrics ();
			mWindowManager.DefaultDisplay.GetMetrics (metrics);

			mMaximumNumPictures = (int)((float)width / imageSize);
        }

		public ActionItem GetActionItem (int index)
        {
			// The index follows insertion order; an out-of-range index throws
			// ArgumentOutOfRangeException.
			return mActionItemList [index];
		}

		public void SetRootViewId (int id) 
        {

			mRootView = inflater.Inflate (id, null) as ViewGroup;

            if (!mIsImageViewer) {
				mTrack = mRootView.FindViewById (Resource.Id.tracks) as ViewGroup;
			}

			mArrowDown = mRootView.FindViewById (Resource.Id.arrow_down) as ImageView;
			mArrowUp = mRootView.FindViewById (Resource.Id.arrow_up) as ImageView;

			mtvTitle = mRootView.FindViewById (Resource.Id.tvTitle) as TextView;
			if (mIsImageViewer) {
				mTableLayout = mRootView.FindViewById (Resource.Id.tltable_tracks) as TableLayout;
			}

			SetContentView (mRootView);
		}

		/**
		 * Animate track
		 * 
		 * @param mAnimateTrack flag to animate track
		 */
		public void AnimateTrack (bool mAnimateTrack)
        {
			this.mAnimateTrack = mAnimateTrack;
		}

		/**
		 * Set animation style 
		 * 
		 * @param mAnimStyle animation style, default is set to ANIM_AUTO 
		 */
		public void SetAnimStyle (int mAnimStyle) 
        {
			this.mAnimStyle = mAnimStyle;
		}

		/**
		 * Add action item 
		 * 
		 * @param action {@link ActionItem}
		 */
		public void AddActionItem (ActionItem action)
        {
			mActionItemList.Add (action);

			String title = action.Title;
			Drawable icon = action.Icon;

			View container = inflater.Inflate (Resource.Layout.actionitem, null);

			ImageView img = container.FindViewById (Resource.Id.iv_icon) as ImageView;
			TextView text = container.FindViewById (Resource.Id.tv_title) as TextView;

            if (icon != null) {
				img.SetImageDrawable (icon);
			} else {
				img.Visibility = ViewStates.Gone;
			}


			// Only the icon view receives the Enabled flag; the title view keeps its own state.
			img.Enabled = action.Enabled;

            if (title != null) {
				text.SetText (title, TextView.BufferType.Normal);
			} else {
				text.Visibility = ViewStates.Gone;
			}

			// SetOnClickListener also makes the view clickable, so the Clickable assignment below
			// must come after it for disabled items to stay unclickable.
			container.SetOnClickListener (new QAClickListener(this, action));
			container.Focusable = true;

            if (action.Enabled) {
				container.Clickable = true;
			} else {
				container.Clickable = false;
			}

			// The offset of one keeps the track's first child ahead of every item, and items stay
			// in the order they were added. mTrack must exist here, which in image-viewer mode
			// happens only after AddActionItemImage has opened a row.
			mTrack.AddView (container, mChildPos + 1);
			mChildPos++;

		}

		public void AddActionItemImage (ActionItem action) 
        {
            // Starts a new row on the first image and whenever the current row is full. For
            // example, with mMaximumNumPictures 3, items 1-3 share row one and item 4 opens row
            // two. If the maximum is 0, mChildPos never matches it after the first item, so
            // everything stays in one row.
            if (mTableRowCounter == 0 || mChildPos == mMaximumNumPictures) {

				TableRow tr = inflater.Inflate (Resource.Layout.tablerowimageviewer, null)
				as TableRow;
				mTableLayout.AddView (tr);
				mTrack = tr.FindViewById (Resource.Id.tracks) as ViewGroup;

				mChildPos = 0;
				mTableRowCounter++;
			}

			AddActionItem (action);
		}

		/**
		 * Show quickaction popup. Popup is automatically positioned, on top or bottom of anchor view.
		 * 
		 */
		public void Show (View anchor) 
        {

			if (Title == null) {
				mtvTitle.Visibility = ViewStates.Gone;
			} else {
				mtvTitle.Text = Title;
			}

			PreShow (mContext);

			// Default height, overridden below for image viewers on screens wider than 1280 px.
			mWindow.Height = 400;
			Point size = new Point ();
			mWindowManager.DefaultDisplay.GetSize (size);
			int width = size.X;
			int height = size.Y;

			DisplayMetrics metrics = new DisplayMetrics ();
			mWindowManager.DefaultDisplay.GetMetrics (metrics);

			// Width grows with the item count at 112 dp each: at density 2.0, three items give 3 *
			// 224 = 672 px.
			mWindow.Width = mActionItemList.Count * (int)(112d * metrics.Density);

			if (mIsImageViewer) {
				mWindow.Width = width;
				if (width > 1280) {
					mWindow.Height = 700;
				}
			}

			
			int [] location = new int[2];

			anchor.GetLocationOnScreen (location);

			Rect anchorRect = new Rect (location [0], location [1], location [0]
				+ anchor.Width, location [1] + anchor.Height);
			mRootView.Measure (ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

			int rootWidth = mRootView.MeasuredWidth;
			int rootHeight = mRootView.MeasuredHeight;

			int xPos;
			// By default the popup sits above the anchor and is centred horizontally on the
			// screen.
			int yPos = anchorRect.Top - rootHeight;

			//automatically get X coord of popup (top left)

			xPos = (width - rootWidth) / 2;
			int requestedX = anchorRect.CenterX();
			int topPos = anchor.Top;

			// In tile view the anchor's own Left, Right and Bottom, which are relative to its
			// parent rather than the screen, drive x, the arrow target and the above/below test.
			if (mIsTileView) 
            {
				xPos = anchor.Left;
				requestedX = anchor.Left + ((anchor.Right - anchor.Left) / 2);

				topPos = anchor.Bottom;
			}

			bool onTop = true;


			Rect windowVisibleDisplayFrame = new Rect ();
			mRootView.GetWindowVisibleDisplayFrame (windowVisibleDisplayFrame);

			// When there is not enough room above the anchor, the popup moves below it and the
			// arrow flips to point up.
			if (rootHeight > topPos) {
				yPos = anchorRect.Bottom;
				onTop = false;
			}
				
			// Keeps the bottom edge on screen: with yPos 1800, window height 400 and screen height
			// 1920, yPos becomes 1800 - 280 = 1520.
			if (yPos + mWindow.Height > height) 
            {
				yPos = yPos - (yPos + mWindow.Height - height);
			}

			if (mIsTileView) {
				// Tile view finally places the popup at the anchor's vertical middle, overriding
				// both earlier y results.
				yPos = anchor.Bottom - ((anchor.Bottom - anchor.Top) / 2);

				ShowArrow (onTop ? Resource.Id.arrow_down : Resource.Id.arrow_up, requestedX);
			} else {
				ShowArrow (onTop ? Resource.Id.arrow_down : Resource.Id.arrow_up, requestedX);
			}

			SetAnimationStyle (width, anchorRect.CenterX(), onTop);
			mWindow.ShowAtLocation (anchor, GravityFlags.NoGravity, xPos, yPos);

            if (mAnimateTrack) {
				mTrack.StartAnimation (mTrackAnim);
			}

			SetOnDismissListener (this);
		}

		public override void OnDismiss ()
        {
			base.OnDismiss ();

			// Forces a full garbage collection after every dismissal.
			System.GC.Collect ();
		}
		/**
		 * Set animation style
		 * 
		 * @param screenWidth screen width
		 * @param requestedX distance from left edge
		 * @param onTopw flag to indicate where the popup should be displayed. Set TRUE if displayed on top of anchor view
		 * 		  and vice versa
		 */

		private void SetAnimationStyle (int screenWidth, int requestedX, bool onTop) 
        {
            // The arrow's left edge is computed the same way ShowArrow does it, but here from the
            // anchor's screen centre.
            int arrowPos = requestedX - mArrowUp.MeasuredWidth / 2;

            switch (mAnimStyle) {

			case ANIM_GROW_FROM_LEFT:
				mWindow.AnimationStyle = (onTop ? Resource.Style.Animations_PopUpMenu_Left : Resource.Style.Animations_PopDownMenu_Left);
				break;

			case ANIM_GROW_FROM_RIGHT:
				mWindow.AnimationStyle = (onTop ? Resource.Style.Animations_PopUpMenu_Right : Resource.Style.Animations_PopDownMenu_Right);
				break;

			case ANIM_GROW_FROM_CENTER:
				mWindow.AnimationStyle = (onTop ? Resource.Style.Animations_PopUpMenu_Center : Resource.Style.Animations_PopDownMenu_Center);

				break;

			case ANIM_AUTO:
                // ANIM_AUTO splits the screen into quarters. With screenWidth 1080, an arrowPos up
                // to 270 grows from the left, 271 to 809 from the centre, and 810 or more from the
                // right.
                if (arrowPos <= screenWidth / 4) {
					mWindow.AnimationStyle = (onTop ? Resource.Style.Animations_PopUpMenu_Left : Resource.Style.Animations_PopDownMenu_Left);
				} else if (arrowPos > screenWidth / 4 && arrowPos < 3 * (screenWidth / 4)) {
					mWindow.AnimationStyle = (onTop ? Resource.Style.Animations_PopUpMenu_Center : Resource.Style.Animations_PopDownMenu_Center);

				} else {
					mWindow.AnimationStyle = (onTop ? Resource.Style.Animations_PopUpMenu_Right : Resource.Style.Animations_PopDownMenu_Right);
				}

				break;
			}
		}

		/**
		 * Show arrow
		 * @param whichArrow arrow type resource id
		 * @param requestedX distance from left screen
		 */
		private void ShowArrow (int whichArrow, int requestedX) 
        {

			View showArrow = (whichArrow == Resource.Id.arrow_up) ? mArrowUp : mArrowDown;
			View hideArrow = (whichArrow == Resource.Id.arrow_up) ? mArrowDown : mArrowUp;

			// The up arrow's width is used for whichever arrow is shown.
			int arrowWidth = mArrowUp.MeasuredWidth;

			showArrow.Visibility = ViewStates.Visible;

			ViewGroup.MarginLayoutParams param = (ViewGroup.MarginLayoutParams)showArrow.LayoutParameters;

			int conversion = 1;
			if (mIsTileView) {
				conversion = 2;
			}


			// Centres the arrow on requestedX, which is halved in tile view. For example,
			// requestedX 400 with a 40 px arrow gives a margin of 380, or 180 in tile view.
			param.LeftMargin = (requestedX / conversion) - (arrowWidth / 2);

			// Invisible rather than Gone, so the hidden arrow still takes up its space in the
			// layout.
			hideArrow.Visibility = ViewStates.Invisible;
		}
    }
}
