/*
 * Shows external storage use as a progress bar with a text label of used and total gigabytes. Each
 * indicator joins a static list when attached to a window and leaves it when detached, so
 * UpdateAllProgressBars refreshes only the indicators currently on screen. The constructor starts
 * a first refresh on a background thread.
 */
using System.Collections.Generic;

namespace CustomUIElements
{
    public class StorageIndicator : TextProgressBar
    {
        private static List<StorageIndicator> s_lstIndicators = new List<StorageIndicator>();

        public static void UpdateAllProgressBars()
        {
            foreach (StorageIndicator i in s_lstIndicators)
            {
                i.RefreshProgressBar();
            }
        }

        public StorageIndicator(Android.Content.Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            System.Threading.Thread thread = new System.Threading.Thread(RefreshProgressBar);           
            thread.Start();
        }

        public void RefreshProgressBar()
        {
            System.Threading.Thread.Sleep(100); // This is a must when this constructor is recalled - otherwise the memory don't update immediately when app is uninstalled. 
            string path = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            Android.OS.StatFs stat = new Android.OS.StatFs(path);
            // Max is the total block count and Progress is the count of blocks not available, so
            // the bar fills in proportion to the used space.
            Max = (int)stat.BlockCountLong;
            Progress = (int)(stat.BlockCountLong - stat.AvailableBlocksLong);                     

            // Block counts become bytes through the block size. For example, 1000 used blocks of
            // 4096 bytes give 4,096,000 bytes.
            long lMax = Max * stat.BlockSizeLong;
            long lUsed = Progress * stat.BlockSizeLong;

            Text = ConvertToGigabytes(lUsed) + " / " + ConvertToGigabytes(lMax) + " used";
            // PostInvalidate queues a redraw from any thread, including the thread the constructor
            // starts.
            this.PostInvalidate();
        }

        private string ConvertToGigabytes(long lBytes)
        {
            double dBytes = (double)lBytes;           
            // Dividing by 1024 three times turns 4,294,967,296 bytes into 4.0, which N1 formats
            // with one decimal place.
            double dGigs = dBytes / 1024 / 1024 / 1024;         
            return dGigs.ToString("N1") + " GB";
        }

        protected override void OnAttachedToWindow()
        {
            s_lstIndicators.Add(this);
            base.OnAttachedToWindow();          
        }

        protected override void OnDetachedFromWindow()
        {
            s_lstIndicators.Remove(this);           
            base.OnDetachedFromWindow();         
        }
    }
}
