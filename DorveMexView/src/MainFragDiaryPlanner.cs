/*
 * Shows a scrollable week-by-week calendar with one tile per day, and places each task on every
 * day it spans. OnCreateView sizes the tiles from the screen width, attaches the adapter, starts
 * FillDiaryAsync and registers for TaskDetails table changes. TableUpdated reruns the fill on the
 * UI thread whenever tasks change. After a fill, the view scrolls to today's tile. Each scroll
 * recomputes the month header from the tile views that AdapterDiaryDay recorded while drawing.
 * Registration in OnCreateView must be matched by the unregister in OnDestroyView.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using CustomUIElements;
using DatabaseUtility;
using static DorveMexController.Controllers;
using CalbeRel;

namespace DorveMexView
{
    /// <summary>
    /// Acts as a TaskDetails table observer through TableUpdated, so the diary is rebuilt from the
    /// table each time it changes.
    /// </summary>
    public class MainFragDiaryPlanner : AndroidX.Fragment.App.Fragment, ITableObserver
    {

        /// <summary>
        /// Display area for diary.
        /// </summary>
        private ScrollViewWithEvents m_svDiary;
        private GridViewLinearLayout m_gvDiary;
        private AdapterDiaryDay m_adapDiaryDay;

        private TextView m_tvMonths;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            View rootView = inflater.Inflate(Resource.Layout.fragmentdiaryplanner, container, false);

            m_tvMonths = rootView.FindViewById<TextView>(Resource.Id.textViewMonthsDisplayed);

            m_svDiary = rootView.FindViewById<ScrollViewWithEvents>(Resource.Id.svDiaryPlanner);
            m_gvDiary = rootView.FindViewById<GridViewLinearLayout>(Resource.Id.gvDiaryPlanner);
            m_adapDiaryDay = new AdapterDiaryDay(Activity);
            var display = Activity.WindowManager.DefaultDisplay;
            Point size = new Point();
            display.GetSize(size);
            // Tile width is the screen width split across the grid's columns, for example 1080 px
            // over 7 columns gives 154 px. A grid reporting no positive column count is treated as
            // a seven-day week.
            if (m_gvDiary.NumColumns > 0)
                m_adapDiaryDay.TileSize = size.X / m_gvDiary.NumColumns;
            else
                m_adapDiaryDay.TileSize = size.X / 7;
            m_gvDiary.Adapter = m_adapDiaryDay;

            m_svDiary.ScrollChanged += OnScrollViewDrag;

            ImageView ivHelp = rootView.FindViewById(Resource.Id.imageViewHelp) as ImageView;
            ivHelp.Click += (sender, e) =>
            {
                HelpManager.ShowDialog(Activity, HelpManager.HelpDialog.DIARYPLANNER);
            };

            // The fill is async void and not awaited, so the view is returned and the observer is
            // registered while the load is still running.
            FillDiaryAsync();
            // Rebuilt when tasks change; balanced by the unregister in OnDestroyView
            ObservableTable<TaskDetails>.RegisterObserver(this);

            return rootView;
        }

        public override void OnDestroyView()
        {
            ObservableTable<TaskDetails>.UnregisterObserver(this);
            base.OnDestroyView();
        }

        private async void FillDiaryAsync()
        {
            // Emptied first because TableUpdated can run this again on a diary that is already
            // filled.
            m_adapDiaryDay.Clear();

            // Get all the task details for every task connected to the current User.
            var currentUserTasks = await SymetroTasksController.GetAllRecordsFromTableAsync<TaskDetails>();

            // These sentinels mean "no task seen". The range checks below test for them so that an
            // empty task list still gets a default range.
            DateTime dtFirstDate = DateTime.MaxValue;
            DateTime dtLastDate = DateTime.MinValue;
            // Only start dates set the range, so a task that ends after the latest start can run
            // past the last tile.
            await Task.Run(() =>
            {
                foreach (TaskDetails td in currentUserTasks)
                {
                    if (td.StartDate < dtFirstDate)
                        dtFirstDate = td.StartDate;
                    if (td.StartDate > dtLastDate)
                        dtLastDate = td.StartDate;
                }
            });

            // If the earliest start is more than four months back, or there are no tasks, the
            // range starts exactly four months ago. Otherwise it starts one month before the
            // earliest start.
            if (dtFirstDate < DateTime.Now.AddMonths(-4) || dtFirstDate == DateTime.MaxValue)
                dtFirstDate = DateTime.Now.AddMonths(-4);
            else
                dtFirstDate = dtFirstDate.AddMonths(-1);
            // Mirrors the start rule: the range ends four months ahead when the latest start is
            // later than that or there are no tasks, and otherwise one month after the latest
            // start.
            if (dtLastDate > DateTime.Now.AddMonths(4) || dtLastDate == DateTime.MinValue)
                dtLastDate = DateTime.Now.AddMonths(4);
            else
                dtLastDate = dtLastDate.AddMonths(1);

            // Steps back one day at a time to a Monday, so the first grid row starts on a Monday.
            // A Wednesday moves back two days, and a Monday does not move.
            for (; dtFirstDate.DayOfWeek != DayOfWeek.Monday; dtFirstDate = dtFirstDate.AddDays(-1))
            {
            }
            // Steps forward to a Monday. Because the day loop stops before that Monday, the last
            // tile is a Sunday and the grid holds whole weeks.
            for (; dtLastDate.DayOfWeek != DayOfWeek.Monday; dtLastDate = dtLastDate.AddDays(1))
            {
            }

            List<DiaryDay> lstDD = new List<DiaryDay>();
            await Task.Run(() =>
            {
                for (DateTime dt = new DateTime(dtFirstDate.Year, dtFirstDate.Month, dtFirstDate.Day, 12, 0, 0); dt < dtLastDate.Date; dt = dt.AddDays(1))
                {
                    DiaryDay dd = new DiaryDay(dt);
                    
                    // Add the user's Tasks to the DiaryDay the task occurs on.
                    foreach (TaskDetails td in currentUserTasks)
                    {
                        // The task's start is truncated to midnight of its start day.
                        DateTime dtStart = new DateTime(td.StartDate.Year, td.StartDate.Month, td.StartDate.Day, 0, 0, 0);
                        DateTime dtEnd;
                        // An end at exactly midnight on a different day and month pair counts as
                        // exclusive. A task from 09:00 on the 3rd to 00:00 on the 5th covers the
                        // 3rd and 4th, with dtEnd set to 23:59:59 on the 4th. A midnight end on
                        // the same day keeps that day.
                        if ((td.StartDate.Day != td.EndDate.Day || td.StartDate.Month != td.EndDate.Month) && td.EndDate.Hour == 0 && td.EndDate.Minute == 0 && td.EndDate.Second == 0)
                        {
                            DateTime endDate = td.EndDate.AddDays(-1);
                            dtEnd = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);
                        }
                        else
                            dtEnd = new DateTime(td.EndDate.Year, td.EndDate.Month, td.EndDate.Day, 23, 59, 59);
                        if (dt > dtStart && dt < dtEnd)
                            dd.TasksOnDay.Add(td);
                    }
                    // Null means a working day. GetView adds a label only when this is not null.
                    dd.NonWorkingDay = UserAccountController.GetNonWorkingDayString(dt.DayOfWeek);
                    lstDD.Add(dd);
                } // for      
            });

            m_adapDiaryDay.AddAll(lstDD);

            // The custom grid is told to rebuild after the whole list has been added in one batch.
            m_gvDiary.UpdateDataSet();
            // The one-second pause happens off the UI thread. It gives the grid time to create
            // tile views, because ViewToday is set only inside GetView.
            await Task.Run(() => { Java.Lang.Thread.Sleep(1000); });
            // The page may have closed meanwhile, leaving no screen to scroll
            if (Activity == null)
                return;
            ScrollToToday();
        }

        /// <summary>
        /// Scroll the Diary Planner View so that the current date is center of the screen.
        /// </summary>
        private void ScrollToToday()
        {
            // ViewToday stays null when today's tile has not been drawn. In that case only the
            // header is refreshed.
            if (m_adapDiaryDay.ViewToday != null)
            {
                int[] vLoc = new int[2];
                m_adapDiaryDay.ViewToday.GetLocationOnScreen(vLoc);

                Display display = null;
                if (Activity != null)
                {
                    display = Activity.WindowManager.DefaultDisplay;
                }

                if(display == null)
                {
                    return;
                }

                Point size = new Point();
                display.GetSize(size);
                // ScrollBy is relative. A tile at screen y 1900 on a 1920 px high display scrolls
                // by 1900 − 960 = 940, which brings the tile to about mid-screen.
                m_svDiary.ScrollBy(0, vLoc[1] - size.Y / 2);
            }
            UpdateMonthsText();
        }

        private void OnScrollViewDrag(int iLeft, int iTop)
        {
            // Every scroll change recomputes which months are on screen.
            UpdateMonthsText();
        }

        private void UpdateMonthsText()
        {
            var display = Activity.WindowManager.DefaultDisplay;
            Point size = new Point();
            display.GetSize(size);
            // The visible band runs from the action bar height plus the scroll view's top down to
            // the full display height. The adapter maps that band to the first and last dates
            // whose tiles straddle its edges.
            m_adapDiaryDay.GetFirstLastVisibleDate(Activity.ActionBar.Height + m_svDiary.Top, size.Y, out DateTime first, out DateTime last);
            // The header shows one month and year when the first and last months match, two month
            // names with one year when the years match, and otherwise both months with their
            // years.
            if (first.Month == last.Month)
                m_tvMonths.Text = first.ToString("MMMM yyyy");
            else if (first.Year == last.Year)
                m_tvMonths.Text = first.ToString("MMMM") + " - " + last.ToString("MMMM yyyy");
            else
                m_tvMonths.Text = first.ToString("MMMM yyyy") + " - " + last.ToString("MMMM yyyy");

        }        

        /// <summary>
        /// The callback can arrive on a download thread, so the rebuild is posted to the UI thread.
        /// Nothing is rebuilt once Activity is null.
        /// </summary>
        public void TableUpdated()
        {
            // Tasks change on the threads that download them
            Activity?.RunOnUiThread(FillDiaryAsync);
        }
    }

    /// <summary>
    /// Builds one tile per DiaryDay and records each tile view by its date, so that screen
    /// positions can later be mapped back to dates.
    /// </summary>
    class AdapterDiaryDay : ArrayAdapter<DiaryDay>
    {
        /// <summary>
        /// Keyed by each day's noon DateTime. Redrawing a date replaces its earlier view.
        /// </summary>
        private Dictionary<DateTime, View> m_dictViews;
        public View ViewToday { get; private set; }
        /// <summary>
        /// Starts at 150 px until the fragment sets a width from the screen.
        /// </summary>
        public int TileSize { private get; set; }

        private Context m_context;
        public AdapterDiaryDay(Context context) : base(context, Resource.Layout.listitembasictext)
        {
            TileSize = 150;
            m_context = context;

            m_dictViews = new Dictionary<DateTime, View>();
        }

        /// <summary>
        /// convertView is ignored, so every call inflates a new tile.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {            
            DiaryDay item = GetItem(position);            

            LayoutInflater inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
            LinearLayout llView = (LinearLayout)inflater.Inflate(Resource.Layout.listitembasictext, parent, false);
            // The width is fixed at TileSize and the height wraps its content, so a tile grows
            // with the number of tasks on it.
            llView.LayoutParameters = new AbsListView.LayoutParams(TileSize, AbsListView.LayoutParams.WrapContent);

            // A missing item gives an empty tile that is not recorded in m_dictViews.
            if (item == null)
                return llView;

            // Shade the background colour of alternate months to make it easier to visualise the diary. 
            if (item.Date.Month % 2 == 0)
            {
                llView.SetBackgroundColor(Color.Argb(60, 96, 96, 160));
            }
            // If today, link this view to its location, so that we can scroll the diary to today.
            if (item.Date.Day == DateTime.Now.Day && item.Date.Month == DateTime.Now.Month && item.Date.Year == DateTime.Now.Year)
            {
                // Today's colour replaces the month shading, and the tile is kept for
                // ScrollToToday.
                llView.SetBackgroundColor(Color.Argb(128, 255, 255, 64));
                ViewToday = llView;
            }
            m_dictViews[item.Date] = llView;

            TextView tvDayNumber = llView.FindViewById<TextView>(Resource.Id.textViewListItem);
            // The first of a month shows the day with a short month name; other days show only the
            // number.
            tvDayNumber.Text = (item.Date.Day == 1 ? item.Date.ToString("d MMM") : item.Date.Day.ToString());

            if (item.NonWorkingDay != null)
            {
                // Non-working labels are always drawn with the hatched background.
                llView.AddView(CreateTextView(item.NonWorkingDay, Color.Rgb(230, 230, 184), true));
            }

            foreach (TaskDetails task in item.TasksOnDay)
            {                
                TaskType tasktype = task.LinkTaskType;
                if (tasktype == null)                
                    continue;
                // Tasks whose status is TaskStatusMobile.lstAMRetReady and that are chargeable are
                // not drawn.
                if (task.TaskStatus == TaskStatusMobile.lstAMRetReady && task.IsChargeable)
                    continue;

                string sDisplayText = tasktype.Name;
                // The client, property and town are appended only when all three are present and
                // the type name is not "Write Up"; otherwise a line break is appended.
                if (task.ClientCompanyName != null && task.PropertyName != null && task.PropertyTown != null && !sDisplayText.Equals("Write Up"))
                    sDisplayText += " (" + task.ClientCompanyName + " - " + task.PropertyName + " - " + task.PropertyTown + ")";
                else
                    sDisplayText += System.Environment.NewLine;

                // TaskColour must be a string that Color.ParseColor accepts. Tentative tasks get
                // the hatched background.
                TextView tv = CreateTextView(sDisplayText, Color.ParseColor(task.TaskColour), task.IsTentative);              
                tv.Click += (object sender, EventArgs e) =>
                {
                    AlertDialog.Builder dlg = new AlertDialog.Builder(m_context);
                    ISpanned msg;

                    string address = ConstructAddress(task);
                    string quoteContact = ConstructQuoteContact(task);

                    string sPropertyOwner = task.PropertyOwner;
                    string sManagerAgent = task.ClientCompanyName;
                    // Full details are shown when either the owner or the client company is set;
                    // otherwise the dialog shows only the bold type name.
                    if (task.PropertyOwner != null || task.ClientCompanyName != null)
                    {
                        string startTime = null;
                        string details = null;
                        if (task.JobStartTime != null)
                        {
                            startTime = "<br><b>Job Start Time: </b>" + task.JobStartTime;
                        }
                        if (task.JobDetail != null)
                        {
                            details = "<br><b>Job Detail: </b>" + task.JobDetail;
                        }
                        // Unset start time or detail strings add nothing, because concatenating
                        // null in C# yields an empty string.
                        msg = Html.FromHtml("<b>" + tasktype.Name + " (" + task.ClientCompanyName + " - " + task.PropertyName + " - " + task.PropertyTown + ")<br>Property Owner: </b>" + task.PropertyOwner + "<br><b>Manager / Agent: </b>" + task.ClientCompanyName + "<br><b>Property Details: </b>" + address + "<br><b>Quote Contact: </b>" + quoteContact + startTime + details, FromHtmlOptions.ModeLegacy);
                    }
                    else
                    {
                        msg = Html.FromHtml("<b>" + tasktype.Name + "</b>", FromHtmlOptions.ModeLegacy);
                    }                    

                    dlg.SetMessage(msg);

                    dlg.SetTitle("Task Details");
                    dlg.SetCancelable(true);

                    // The button has no action of its own; pressing it just closes the dialog.
                    dlg.SetPositiveButton("Close", (by, id) =>
                    {
                    });

                    dlg.Show();

                    
                };

                llView.AddView(tv);
            }

            return llView;
        }

        private String ConstructAddress(TaskDetails task)
        {
            string sPropAddress = task.PropertyName + ", ";
            if(task.PropertyAddress1 != null && !task.PropertyAddress1.Equals(task.PropertyName))
            {
                sPropAddress += task.PropertyAddress1 + ", ";
            }
            if(task.PropertyAddress2 != null && !task.PropertyAddress2.Equals(task.PropertyAddress1))
            {
                sPropAddress += task.PropertyAddress2 + ", ";
            }
            if(task.PropertyTown != null)
            {
                sPropAddress += task.PropertyTown + ", ";
            }
            if(task.PropertyCountry != null)
            {
                sPropAddress += task.PropertyCountry + ", ";
            }
            sPropAddress += task.PropertyPostcode;

            return sPropAddress;
        }

        /// <summary>
        /// Joins the contact fields with HTML line breaks, with the mobile last and no break after
        /// it. It returns an empty string when every field is null.
        /// </summary>
        private String ConstructQuoteContact(TaskDetails task)
        {
            string qContact = "";
            if (task.ClientEmployeeName != null)
            {
                qContact += task.ClientEmployeeName + "<br>";
            }
            if (task.ClientEmployeeEmail != null)
            {
                qContact += task.ClientEmployeeEmail + "<br>";
            }
            if (task.ClientEmployeePhone != null)
            {
                qContact += task.ClientEmployeePhone + "<br>";
            }
            if (task.ClientEmployeeMobile != null)
            {
                qContact += task.ClientEmployeeMobile;
            }

            return qContact;
        }

        /// <summary>
        /// A shaded view gets a 20×20 tile filled with the colour and crossed by a diagonal line in
        /// its inverse, repeated in both directions to form stripes. For example, a fill of (200,
        /// 50, 0) gets a line of (55, 205, 255).
        /// </summary>
        private TextView CreateTextView(string sText, Color colour, bool bShaded)
        {
            TextView tv = new TextView(Context);
            if (bShaded)
            {
                BitmapDrawable bmpDrawable = null;
                using (Bitmap bmp = Bitmap.CreateBitmap(20, 20, Bitmap.Config.Rgb565))
                {
                    Canvas canvas = new Canvas(bmp);
                    Paint paint = new Paint();
                    paint.Color = colour;
                    canvas.DrawPaint(paint);
                    Paint dark = new Paint();
                    dark.Color = Color.Rgb(255 - colour.R, 255 - colour.G, 255 - colour.B);
                    canvas.DrawLine(0, 20, 20, 0, dark);
                    bmpDrawable = new BitmapDrawable(Context.Resources, bmp);
                    bmpDrawable.TileModeX = Shader.TileMode.Repeat;
                    bmpDrawable.TileModeY = Shader.TileMode.Repeat;
                }
                tv.Background = bmpDrawable;
            }
            else
            {
                tv.SetBackgroundColor(colour);
            }
            // Text is white, with 3 px side padding, full width and a 3 px gap below each entry.
            tv.SetTextColor(Color.White);
            tv.SetPadding(3, 0, 3, 0);
            LinearLayout.LayoutParams l = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            l.BottomMargin = 3;
            tv.LayoutParameters = l;
            tv.Text = sText;
            return tv;
        }

        /// <summary>
        /// Scans every recorded tile. The first date is the earliest tile spanning iTop, and the
        /// last date is the latest tile spanning iBottom; a tile at y 250 and 154 px high spans
        /// 300. When no tile spans an edge, the earliest or latest recorded date is used. With no
        /// tiles at all, MaxValue and MinValue are returned.
        /// </summary>
        public void GetFirstLastVisibleDate(int iTop, int iBottom, out DateTime dateFirst, out DateTime dateLast)
        {
            dateFirst = DateTime.MaxValue;
            dateLast = DateTime.MinValue;
            DateTime dateAllFirst = DateTime.MaxValue;
            DateTime dateAllLast = DateTime.MinValue;
            int[] loc = new int[2];
            foreach (var kvp in m_dictViews)
            {
                DateTime dt = kvp.Key;
                View v = kvp.Value;
                if (dt < dateAllFirst)
                    dateAllFirst = dt;
                if (dt > dateAllLast)
                    dateAllLast = dt;
                v.GetLocationOnScreen(loc);
                if (loc[1] <= iTop && loc[1] + v.Height > iTop && dt < dateFirst)
                    dateFirst = dt;
                if (loc[1] <= iBottom && loc[1] + v.Height > iBottom && dt > dateLast)
                    dateLast = dt;                
            }
            if (dateFirst == DateTime.MaxValue)
                dateFirst = dateAllFirst;
            if (dateLast == DateTime.MinValue)
                dateLast = dateAllLast;
        }
    }

    /// <summary>
    /// Holds one tile's data. The fill loop sets Date to noon, and NonWorkingDay stays null on
    /// working days.
    /// </summary>
    class DiaryDay
    {
        public DateTime Date { get; set; }
        public List<TaskDetails> TasksOnDay { get; set; }
        public string NonWorkingDay { get; set; }
        public DiaryDay(DateTime date)
        {
            Date = date;
            TasksOnDay = new List<TaskDetails>();
        }
    }

    /// <summary>
    /// A ScrollView that passes each scroll change on as an event. The constructor taking a Java
    /// reference lets the runtime wrap instances created on the Java side.
    /// </summary>
    class ScrollViewWithEvents : ScrollView
    {

        public ScrollViewWithEvents(Context context)
            : base(context)
        {

        }
        public ScrollViewWithEvents(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {

        }
        public ScrollViewWithEvents(Context context, IAttributeSet attrs, int iDefStyle)
            : base(context, attrs, iDefStyle)
        {

        }

        public ScrollViewWithEvents(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {

        }

        public delegate void ScrollChangedDelegate(int left, int top);
        public event ScrollChangedDelegate ScrollChanged;

        /// <summary>
        /// The base handler runs first, then subscribers get the new left and top offsets; the old
        /// offsets are dropped.
        /// </summary>
        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            base.OnScrollChanged(l, t, oldl, oldt);
            if (ScrollChanged != null)
                ScrollChanged(l, t);
        }
    }
}
