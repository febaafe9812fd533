/*
 * Holds the data for one action: an id, a title, an icon, and Selected and Enabled flags. Every
 * shorter constructor chains to the four-argument one and fills missing values with -1, null and
 * Enabled true. No constructor sets Selected, so it starts false.
 */
using Android.Graphics.Drawables;

namespace CustomUIElements
{
    public class ActionItem
	{
		public Drawable Icon {get; set;}
		public string Title {get; set;}
		public int ActionId { get; set; }

		public bool Selected {get;set;}

		public bool Enabled { get; set; }

		public ActionItem(int actionId, string title, Drawable icon, bool bEnabled) 
		{
			Title = title;
			Icon = icon;
			ActionId = actionId;
			Enabled = bEnabled;
		}

        public ActionItem(int actionId, string title, Drawable icon) : this(actionId, title, icon, true)
        {         
        }

        public ActionItem():this(-1,null,null)
		{
		}

		public ActionItem(int actionId, string title) : this(actionId, title, null)
        {
		}

		public ActionItem(Drawable icon) : this(-1, null, icon)
		{
		}

		public ActionItem(int actionId, Drawable icon) : this(actionId, null, icon)
		{
		}
	}
}
