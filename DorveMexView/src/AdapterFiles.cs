using Android.Content;
using Android.Views;
using Android.Widget;
using CustomUIElements;
using CalbeRel;

namespace DorveMexView
{
    /// <summary>
    /// Grid adapter for the assessment's files: each tile shows the file's thumbnail, TileSize
    /// pixels square, above its file name.
    /// </summary>
    class AdapterFiles : ArrayAdapter<AssessmentFile>
    {
        /// <summary>Default constructor</summary>
        /// <param name="context">The activity showing the grid; thumbnails are made with it</param>
        public AdapterFiles(Context context) : base(context, Resource.Layout.adapter_files)
        {
        }

        /// <summary>
        /// Width and height of a thumbnail in pixels, set by the grid's owner from the screen width
        /// and the number of columns.
        /// </summary>
        public int TileSize { get; set; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            AssessmentFile file = GetItem(position);

            View tileView = convertView;
            if (tileView == null)
            {
                LayoutInflater inflater = Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                tileView = inflater.Inflate(Resource.Layout.adapter_files, parent, false);
            }

            ImageView ivThumbnail = tileView.FindViewById(Resource.Id.ivFileThumbnail) as ImageView;
            TextView tvFileName = tileView.FindViewById(Resource.Id.tvFileName) as TextView;

            // The tile layout's root is a LinearLayout
            ivThumbnail.LayoutParameters = new LinearLayout.LayoutParams(TileSize, TileSize);

            // A recycled tile keeps its old picture unless it is cleared; a file that gives no
            // thumbnail (missing, or of an unknown type) then shows an empty tile
            ivThumbnail.SetImageDrawable(null);
            MediaAdapter mediaAdapter = new MediaAdapter(Context, file.FilePath);
            mediaAdapter.ThumbnailSize = TileSize;
            mediaAdapter.SetImageViewThumbnail(ivThumbnail, null);

            tvFileName.Text = System.IO.Path.GetFileName(file.FilePath);

            return tileView;
        }
    }
}
