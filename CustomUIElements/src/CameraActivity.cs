using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Widget;

using AndroidX.Core.Content;

using Java.IO;

using System;
using System.IO;

namespace CustomUIElements
{
    [Activity(Label = "CameraActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CameraActivity : Activity
    {
        /// <summary>
        /// Checked alongside PackageManager.FeatureCamera, so a device whose only camera is not the
        /// back-facing one still passes CheckCameraExists.
        /// </summary>
        const string FeatureCameraAny = "android.hardware.camera.any";

        /// <summary>
        /// Bundle keys. RECREATE_ALL_CAMERA is written as true on every save, so finding it in
        /// OnCreate means the activity is being restored rather than started fresh.
        /// </summary>
        const string RECREATE_ALL_CAMERA = "RecreateAllCamera";
        const string BUNDLE_PHOTO_PATH = "BundlePhotoPath";

        /// <summary>
        /// Request code matched in OnActivityResult; results with any other code are passed through
        /// unprocessed.
        /// </summary>
        const int PHOTOACTIVITYREQUESTCODE = 1;

        /// <summary>
        /// Intent extras the caller may set: EXTRA_SIZE is the target size handed to MediaAdapter
        /// (0 or absent means 800), and EXTRA_PATH is the folder for the photo.
        /// </summary>
        public const string EXTRA_SIZE = "Size";
        public const string EXTRA_PATH = "Path";

        string m_sPhotoPath;
        int m_iSize;

        Java.IO.File m_storageDir;

        public CameraActivity()
        {
            m_iSize = 0;
        }

        bool CheckCameraExists()
        {
            if (PackageManager.HasSystemFeature(PackageManager.FeatureCamera)
                                         || PackageManager.HasSystemFeature(FeatureCameraAny)) {
                return true;
            }

            return false;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activitycamera);

            m_iSize = Intent.GetIntExtra(EXTRA_SIZE, 0);

            // Photos go to the caller's folder (EXTRA_PATH) when given, else to the public pictures.
            string sPath = Intent.GetStringExtra(EXTRA_PATH);
            m_storageDir = sPath != null ? new Java.IO.File(sPath) : Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures);
            // Creates the folder and any missing parents; an existing folder is left as it is.
            Directory.CreateDirectory(m_storageDir.Path);

            // On restore the camera app has already been launched, so only the pending photo path
            // is recovered and the result will still arrive in OnActivityResult.
            if (bundle != null && bundle.GetBoolean(RECREATE_ALL_CAMERA)) {
                m_sPhotoPath = bundle.GetString(BUNDLE_PHOTO_PATH);
            } else {
                if (!CheckCameraExists()) {
                    Toast.MakeText(this, Resource.String.nocamera, ToastLength.Long).Show();
                    // Finishing without SetResult leaves the caller with the default canceled
                    // result.
                    Finish();
                } else {

                    StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
                    StrictMode.SetVmPolicy(builder.Build());

                    Intent intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);

                    // Also sets m_sPhotoPath as a side effect, which OnActivityResult and
                    // OnSaveInstanceState depend on.
                    Java.IO.File imageFile = CreateImageFile();

                    // The authority must match a FileProvider declared for this package whose
                    // paths cover m_storageDir, otherwise GetUriForFile throws.
                    string authority = PackageName + ".fileprovider";
                    Android.Net.Uri imageUri = FileProvider.GetUriForFile(this, authority, imageFile);

                    intent.PutExtra(Android.Provider.MediaStore.ExtraOutput, imageUri);

                    StartActivityForResult(intent, PHOTOACTIVITYREQUESTCODE);
                }
            }
        }

        Java.IO.File CreateImageFile()
        {

            // The name has one-second resolution, so two captures in the same second target the
            // same file and the later one overwrites it.
            DateTime now = System.DateTime.Now;

            string imageFileName = now.ToString("yyyyMMdd_HHmmss");
            Java.IO.File image = new Java.IO.File(m_storageDir.Path + Java.IO.File.Separator +
                        imageFileName + ".jpg");

            var uri = image.ToURI();

            // The path taken from the URI form is the decoded file-system path, later used
            // directly with FileStream and File.Delete.
            m_sPhotoPath = uri.Path;

            return image;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == PHOTOACTIVITYREQUESTCODE && resultCode == Result.Ok) {

                // Default size used when the caller gave no EXTRA_SIZE or passed 0.
                float fSize = 800;

                if (m_iSize != 0) {
                    fSize = m_iSize;
                }

                // mediaAdapter doubles as the success flag: each failure path below sets it to
                // null, and that selects the canceled result afterwards.
                MediaAdapter mediaAdapter = new MediaAdapter(this, m_sPhotoPath);

                using (var bitmap = mediaAdapter.GetThumbnailBitmap(fSize))
                {

                    if (bitmap == null)
                    {
                        Toast.MakeText(this, Resource.String.cantprocessimage, ToastLength.Long).Show();
                        mediaAdapter = null;
                    }
                    else
                    {
                        FileStream outStream = null;
                        try
                        {
                            // FileMode.Create truncates the captured original, so the file ends up
                            // holding the re-encoded bitmap at JPEG quality 90 in place of the
                            // camera's output.
                            outStream = new FileStream(m_sPhotoPath, FileMode.Create);
                            bitmap.Compress(Bitmap.CompressFormat.Jpeg, 90, outStream);

                        }
                        catch (System.Exception e)
                        {

                            Toast.MakeText(this, Resource.String.cantprocessimage, ToastLength.Short).Show();
                            Toast.MakeText(this, e.Message, ToastLength.Short).Show();

                            mediaAdapter = null;
                            // The truncated or partly written file is removed so no broken image
                            // is left at m_sPhotoPath.
                            System.IO.File.Delete(m_sPhotoPath);
                        }
                        finally
                        {
                            if (outStream != null)
                            {
                                outStream.Close();
                            }
                        }
                    }
                }

                if (mediaAdapter == null)
                {
                    SetResult(Result.Canceled, null);
                }
                else
                {
                    Java.IO.File photoFile = new Java.IO.File(m_sPhotoPath);

                    var contentUri = Android.Net.Uri.FromFile(photoFile);
                    GalleryAddPic(contentUri);

                    Intent intent = new Intent();
                    intent.SetData(contentUri);

                    SetResult(Result.Ok, intent);
                }
            } else {
                // Other request codes and a canceled or failed capture forward the camera's result
                // code unchanged; every branch ends in Finish.
                SetResult(resultCode);
            }

            Finish();
        }

        void GalleryAddPic(Android.Net.Uri uri)
        {
            Intent mediaScanIntent = new Intent("android.intent.action.MEDIA_SCANNER_SCAN_FILE", uri);
            this.SendBroadcast(mediaScanIntent);
        }

        public override void OnBackPressed()
        {
            SetResult(Result.Canceled);
            base.OnBackPressed();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutBoolean(RECREATE_ALL_CAMERA, true);
            outState.PutString(BUNDLE_PHOTO_PATH, m_sPhotoPath);
            base.OnSaveInstanceState(outState);

        }
    }
}
