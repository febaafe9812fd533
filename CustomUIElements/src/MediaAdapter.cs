/*
 * Wraps one media file path, either resolved once from a file or content Uri or given directly,
 * and produces thumbnails, copies, resized copies and moves of it. The media type comes only from
 * the file extension and selects the thumbnail route: system video thumbnails, fixed drawable
 * icons for text and HTML, or a decode, scale and EXIF rotation for pictures. Bitmap decoding
 * happens under a lock, and decode failures become null results. ResizeFileAsync and MoveFile
 * replace the stored path on success, so later thumbnails and copies use the new file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.Database;
using Android.Provider;
using Android.Net;

namespace CustomUIElements
{
    public class MediaAdapter
    {
        /// <summary>
        /// NONE and MOVIE are aliases that share the values of UNKNOWN and VIDEO, so comparing with
        /// either name gives the same result.
        /// </summary>
        public enum MediaType
        {
            UNKNOWN,
            PICTURE,
            VIDEO,
            TEXT,
            HTML,
            NONE = UNKNOWN,
            MOVIE = VIDEO
        }
        private Context m_context;
        private string m_sPath;
        private ImageView m_imageView;
        /// <summary>
        /// Target edge length in pixels for picture thumbnails, chosen from the screen in
        /// InitialiseCommon.
        /// </summary>
        public float ThumbnailSize
        {
            get;
            set;
        }
		private Object THREADLOCK_DECODE = new Object(); // BitmapFactory not thread safe. Exceptions thrown 

        public MediaAdapter(Context context, Android.Net.Uri uri)
        {
            InitialiseCommon(context);
            // The path is fixed here. A scheme other than file or content leaves it null, and
            // every thumbnail request then returns null.
            m_sPath = GetFilePath(uri);
        }

        public MediaAdapter(Context context, string sPath)
        {
            InitialiseCommon(context);
            m_sPath = sPath;
        }

        private void InitialiseCommon(Context context)
        {
            m_context = context;
            // The context must be an Activity, since this cast throws for any other context.
            Display display = ((Activity)context).WindowManager.DefaultDisplay;
            Point size = new Point();
            display.GetSize(size);
            DisplayMetrics metrics = context.Resources.DisplayMetrics;
            // default is for a mdpi device
            ThumbnailSize = 180;

            // Only screens wider than 1200 pixels get larger thumbnails, and lower densities get
            // the largest. For example, 1440 wide at density 3.0 gives 220, 1280 wide at 2.0 gives
            // 290, and 1080 wide stays at 180.
            if (size.X > 1200)
            {
                ThumbnailSize = 220;
                if (metrics.Density <= 2.0f)
                {
                    ThumbnailSize = 290;
                }
            }
        }

        /// <summary>
        /// Builds the ImageView once and returns that same view afterwards, so a later call ignores
        /// its fallback drawable.
        /// </summary>
        public ImageView GetNewThumbnail(Drawable drawableImageIfFail)
        {
            if (m_imageView != null)
            {
                return m_imageView;
            }
            m_imageView = new ImageView(m_context);
            SetImageViewThumbnail(m_imageView, drawableImageIfFail);
            return m_imageView;
        }

        public Bitmap GetThumbnailBitmap()
        {
            return GetThumbnailBitmap(ThumbnailSize);
        }

        /// <summary>
        /// Returns null for a missing path, a missing file or an unrecognised extension. Video and
        /// icon results ignore fThumbnailSize.
        /// </summary>
        public Bitmap GetThumbnailBitmap(float fThumbnailSize)
        {
            if (m_sPath == null)
            {
                return null;
            }
            if (!File.Exists(m_sPath))
            {
                return null;
            }

            MediaType type = GetMediaType();
            if (type == MediaType.UNKNOWN)
            {
                return null;
            }

            if (type == MediaType.VIDEO)
            {
                return ThumbnailUtils.CreateVideoThumbnail(m_sPath, ThumbnailKind.MicroKind);
            }
            else if (type == MediaType.TEXT)
            {
                return BitmapFactory.DecodeResource(m_context.Resources, Resource.Drawable.notepad);
            }
            else if (type == MediaType.HTML)
            {
                return BitmapFactory.DecodeResource(m_context.Resources, Resource.Drawable.earth);
            }

            // Get the image's orientation
            ExifInterface exif = new ExifInterface(m_sPath);
            // A missing tag reads as 0, which falls to the no-rotation case in ScaleBitmap.
            int iOrientation = exif.GetAttributeInt(ExifInterface.TagOrientation, 0);

            lock (THREADLOCK_DECODE)
            {
                // Get the dimensions of the original bitmap
                BitmapFactory.Options opts = new BitmapFactory.Options();
                // Reads only the dimensions, without allocating pixels, to decide how to decode.
                opts.InJustDecodeBounds = true;
                BitmapFactory.DecodeFile(m_sPath, opts);
                int iOutHeight = opts.OutHeight;
                int iOutWidth = opts.OutWidth;

                // Sampling is used only when both sides exceed the target; a 4000 by 100 image
                // with target 180 is decoded at full size.
                if (iOutWidth > (int)fThumbnailSize && iOutHeight > (int)fThumbnailSize)
                {
                    return ScaleSampledBitmap(iOutWidth, iOutHeight, iOrientation, fThumbnailSize);
                }
                else
                {
                    return ScaleFullSizeBitmap(iOrientation, fThumbnailSize);
                }
            }
        }

        private Bitmap ScaleSampledBitmap(int iImageWidth, int iImageHeight, int iOrientation, float fThumbnailSize)
        {
            // Use InSampleSize doesn't take up as much memory
            BitmapFactory.Options opts = new BitmapFactory.Options();
            // Example: a 4000 by 3000 image with target 180 gives 17 for height and 22 for width,
            // so 17 is used. The decoder rounds that down to a power of two, 16, yielding about
            // 250 by 188, which ScaleBitmap then shrinks to 180 by 135.
            int sampleHeight = (int)Math.Round(((double)iImageHeight) / ((double)fThumbnailSize));
            int sampleWidth = (int)Math.Round(((double)iImageWidth) / ((double)fThumbnailSize));

            // Choose the smaller out of height or width, as we dont want the bitmap to be too small 
            opts.InSampleSize = sampleHeight < sampleWidth ? sampleHeight : sampleWidth;
            // Any exception while decoding yields null. The using block disposes the sampled
            // bitmap after ScaleBitmap has produced its own.
            try
            {
                using (Bitmap bmTemp = BitmapFactory.DecodeFile(m_sPath, opts))
                {
                    return ScaleBitmap(bmTemp, iOrientation, fThumbnailSize);
                }
            }
            catch (Exception) 
            {
                return null;
            }
        }

        /// <summary>
        /// Used for images no larger than the target in at least one side. Such images can be
        /// scaled up: a 100 by 50 picture with target 180 becomes 180 by 90.
        /// </summary>
        private Bitmap ScaleFullSizeBitmap(int iOrientation, float fThumbnailSize)
        {
            // Full sized image required
            try
            {
                using (Bitmap bmTemp = BitmapFactory.DecodeFile(m_sPath))
                {
                    return ScaleBitmap(bmTemp, iOrientation, fThumbnailSize);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private Bitmap ScaleBitmap(Bitmap bmpToScale, int iOrientation, float fThumbnailSize)
        {
            // A null decode is reported to the user with a toast naming the file, and then null is
            // returned.
            if (bmpToScale == null)
            {
                if (m_context != null)
                {
                    string sMsg = m_context.Resources.GetString(Resource.String.cantprocessimage) + ": " + m_sPath;
                    Toast.MakeText(m_context, sMsg, ToastLength.Long).Show();
                }
                return null;
            }
            Matrix matrix = new Matrix();

            // The smaller ratio fits the longer side to the target while keeping the aspect ratio.
            float fScale = Math.Min(fThumbnailSize / bmpToScale.Width, fThumbnailSize / bmpToScale.Height);
            matrix.PostScale(fScale, fScale);

            // Rotation is applied after scaling; CreateBitmap draws the result into a new bitmap
            // sized to the rotated bounds. EXIF values other than the three rotations, including
            // flips, leave the image unrotated.
            switch (iOrientation)
            {
                case (int)Android.Media.Orientation.Rotate90:
                    matrix.PostRotate(90);
                    break;

                case (int)Android.Media.Orientation.Rotate180:
                    matrix.PostRotate(180);
                    break;

                case (int)Android.Media.Orientation.Rotate270:
                    matrix.PostRotate(270);
                    break;

                default:
                    matrix.PostRotate(0);
                    break;
            }

            // An identity matrix means scale 1 and no rotation. A copy is returned, as the caller
            // disposes the bitmap given here, which may be a sampled decode smaller than the file.
            if (matrix.IsIdentity)
            {
                return bmpToScale.Copy(Bitmap.Config.Argb8888, false);
            }
            return Bitmap.CreateBitmap(bmpToScale, 0, 0, bmpToScale.Width, bmpToScale.Height, matrix, true);

        }

        /// <summary>
        /// Returns whether a real thumbnail was set. On failure the fallback drawable is shown if
        /// one is given; otherwise the view keeps its current image.
        /// </summary>
        public bool SetImageViewThumbnail(ImageView iv, Drawable drawableImageIfFail)
        {
            if (m_context == null)
            {
                return false;
            }
            Bitmap bitmap = GetThumbnailBitmap();
            if (bitmap == null)
            {
                if (drawableImageIfFail != null)
                {
                    iv.SetImageDrawable(drawableImageIfFail);
                }
                return false;
            }
            iv.SetImageBitmap(bitmap);
            return true;
        }

        private string GetFilePath(Android.Net.Uri uri)
        {
            if (uri.Scheme == "file")
            {
                return uri.Path;
            }
            else if (uri.Scheme == "content")
            {
                return GetRealPathFromURI(uri);
            }
            return null;
        }

        /// <summary>
        /// Resolves a content Uri to a file path in two queries. The first row's first column gives
        /// an id, which is then looked up in the MediaStore video or image table to read its Data
        /// column.
        /// </summary>
        private string GetRealPathFromURI(Android.Net.Uri contentUri)
        {
            ICursor cursor = null;
            try
            {
                ContentResolver cr;
                if (m_context != null)
                {
                    cr = m_context.ContentResolver;
                }
                else
                {
                    return null;
                }

                cursor = cr.Query(contentUri, null, null, null, null);
                if (cursor != null)
                {

                    //Note: documents providers Uri may be this form. Uri content: com.android.providers.media.documents/document/image:24720
                    //In this case cursor.moveToFirst will fail. This is precisely how the old failure / IAE occurred

                    cursor.MoveToFirst();
                    string documentOrVideoId = cursor.GetString(0);

                    // Document ids carry a prefix, as in image:24720, so only the second
                    // colon-separated part is kept, here 24720.
                    if (documentOrVideoId != null && documentOrVideoId.Contains(":"))
                    {
                        // /video:61782 combined with media_image case covers the previous failure case
                        documentOrVideoId = documentOrVideoId.Split(':')[1];
                    }
                    else if (documentOrVideoId == null)
                    {
                        // use last path segment of uri for documents
                        documentOrVideoId = contentUri.LastPathSegment;
                    }
                    cursor.Close();

                    // A video's id is looked up in the videos table, any other in the images table.
                    Android.Net.Uri mediaTable = contentUri.ToString().Contains("video") ? MediaStore.Video.Media.ExternalContentUri : MediaStore.Images.Media.ExternalContentUri;
                    cursor = cr.Query(mediaTable, null, "_id = ? ",
                                     new string[] { documentOrVideoId }, null);
                    cursor.MoveToFirst();
                    string path = cursor.GetString(cursor.GetColumnIndex(MediaStore.MediaColumns.Data));
                    cursor.Close();

                    return path;
                }
                else
                {
                    return contentUri.Path;
                }
            }
            catch (Android.Database.CursorIndexOutOfBoundsException)
            {
                // An empty result, where MoveToFirst finds no row, ends in this exception and
                // falls back to the Uri's own path.
                return contentUri.Path;
            }
            finally
            {
                // Closes the cursor that a failed read left open
                cursor?.Close();
            }

        }

        public string GetFilePath()
        {
            return m_sPath;
        }

        /// <summary>
        /// Decodes a full thumbnail at ThumbnailSize only to learn whether the file can be shown;
        /// the bitmap is then discarded.
        /// </summary>
        public bool Verify()
        {
            if (GetThumbnailBitmap() == null)
            {
                return false;
            }
            return true;
        }

        public MediaType GetMediaType()
        {
            return GetMediaType(m_sPath);
        }

        public static MediaType GetMediaType(string sFilePath)
        {
            if (sFilePath == null)
            {
                return MediaType.UNKNOWN;
            }
            // Only the lowercased extension is examined, so photo.JPG is a picture. A path without
            // an extension gives UNKNOWN.
            string sExtension = System.IO.Path.GetExtension(sFilePath).ToLower();
            switch (sExtension)
            {
                case ".jpg":
                case ".jpeg":
                case ".gif":
                case ".png":
                case ".bmp":
                    return MediaType.PICTURE;

                case ".3gp":
                case ".mp4":
                    return MediaType.VIDEO;

                case ".txt":
                    return MediaType.TEXT;

                case ".htm":
                case ".html":
                    return MediaType.HTML;

                default:
                    return MediaType.UNKNOWN;
            }
        }

        /// <summary>
        /// Non-pictures are copied unchanged; pictures are re-encoded as PNG (png files) or JPEG at
        /// quality 90 with the longer side at iSize.
        /// </summary>
        public async Task<bool> ResizeFileAsync(string sNewPath, int iSize)
        {
            bool bIsSuccess = true;
            string sNewFilename = GetNewFileName(sNewPath);
            // Non-pictures are copied on a worker thread. File.Copy does not overwrite, so an
            // existing target makes this return false. The picture branch below runs on the
            // calling thread.
            if (this.GetMediaType() != MediaType.PICTURE)
            {
                try
                {
                    await Task.Run(() =>
                    {
                        File.Copy(m_sPath, sNewFilename);
                    });
                    m_sPath = sNewFilename;
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }

            // iSize is passed as the thumbnail target, so the longer side of the saved image
            // becomes iSize, which enlarges smaller pictures.
            using (Bitmap bmp = GetThumbnailBitmap(iSize))
            {
                if (bmp == null)
                {
                    return false;
                }

                // Save the adapted image to new location
                FileStream fStream = null;
                try
                {
                    // FileMode.Create overwrites any existing file. If opening the stream throws,
                    // fStream stays null, so nothing is deleted and the stored path is unchanged.
                    fStream = new FileStream(sNewFilename, FileMode.Create);
                    bmp.Compress(sNewFilename.ToLower().EndsWith(".png") ? Bitmap.CompressFormat.Png : Bitmap.CompressFormat.Jpeg, 90, fStream);
                }
                catch // Catch memory exceptions
                {
                    bIsSuccess = false;
                }
                finally
                {
                    if (fStream != null)
                    {
                        fStream.Close();
                        if (!bIsSuccess)
                        {
                            // A partly written file is removed when encoding failed.
                            File.Delete(sNewFilename);
                        }
                        else
                        {
                            // The stored path is the file written, whose extension is the source's
                            // (jpg for a bmp) whatever the requested path's.
                            m_sPath = sNewFilename;
                        }
                    }
                }
            }
            return bIsSuccess;
        }

        /// <summary>
        /// Builds the target path from the requested directory and file name. Pictures keep the
        /// source's extension, except that bmp becomes jpg; for example, source a.BMP and request
        /// /x/out.png give /x/out.jpg.
        /// </summary>
        private string GetNewFileName(string sNewPath)
        {
            string path = System.IO.Path.GetDirectoryName(sNewPath);
            string filename = string.Empty;
            if (this.GetMediaType() == MediaType.PICTURE)
            {
                string extension = System.IO.Path.GetExtension(m_sPath).ToLower();
                if (extension.Equals(".bmp"))
                { // These are inefficient to save
                    extension = ".jpg";
                }
                filename = System.IO.Path.GetFileNameWithoutExtension(sNewPath) + extension;
            }
            else
            {
                filename = System.IO.Path.GetFileName(sNewPath);
            }
            return path + "/" + filename;
        }

        /// <summary>
        /// File.Move throws IOException when the target exists, which makes this return false;
        /// other exceptions propagate. The stored path changes only after a successful move.
        /// </summary>
        public bool MoveFile(string sNewPath)
        {
            try
            {
                File.Move(m_sPath, sNewPath);
                m_sPath = sNewPath;
            }
            catch (IOException)
            {
                return false;
            }
            return true;
        }
	}
}
