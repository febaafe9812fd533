/*
 * Shows the current assessment's files in a grid and lets the user open, delete or add them. The
 * list is loaded asynchronously when the view is created and reloaded whenever the AssessmentFile
 * table reports a change, through the observer registered in OnCreateView and removed in
 * OnDestroyView. Tapping a tile stores that file in m_assfileLastClicked and opens a menu whose
 * handler works on that stored file. Camera and gallery picks come back through OnActivityResult,
 * which records each accepted file in the database and then rebuilds the grid.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using CustomUIElements;
using DatabaseUtility;
using CalbeRel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static DorveMexController.Controllers;

namespace DorveMexView
{
	public class MainFragFiles : AndroidX.Fragment.App.Fragment, DatabaseUtility.ITableObserver
	{
		// ATTRIBUTES

		private AdapterFiles m_adapFiles;
		/// <summary>
		/// The file whose menu was opened last; OnClickFile reads it because the menu's click event
		/// carries only the chosen action.
		/// </summary>
		private AssessmentFile m_assfileLastClicked;
		/// <summary>
		/// Request codes that OnActivityResult uses to tell camera results from gallery picks.
		/// </summary>
		private const int REQ_CODE_PICK_MEDIA = 1;
		private const int REQ_CODE_GALLERY = 2;
		private GridView m_gvFiles;

        // METHODS
		
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.fragmentFiles, container, false);

            m_gvFiles = view.FindViewById<GridView>(Resource.Id.FilesView);
            var btnCamera = view.FindViewById<ImageView>(Resource.Id.btnCamera);
            var btnGallery = view.FindViewById<ImageView>(Resource.Id.btnGallery);

            btnCamera.Click += OnClickPhoto;
            btnGallery.Click += OnClickGallery;

			// Setup the grid view
			m_adapFiles = new AdapterFiles(this.Activity);

			Display display = Activity.WindowManager.DefaultDisplay;
            Point size = new Point();
            display.GetSize(size);
            int width = size.X;

			// Divides the screen width evenly among the columns, e.g. 1080 px over 3 columns gives
			// 360 px tiles; a column count of zero or less, as with auto-fit, falls back to four
			// columns.
			if (m_gvFiles.NumColumns > 0)
			{
				m_adapFiles.TileSize = width / m_gvFiles.NumColumns;
			}
			else
			{
				m_adapFiles.TileSize = width / 4;
			}

            m_gvFiles.Adapter = m_adapFiles;
            m_gvFiles.ItemClick += OnItemClick;

            // Setup help
            ImageView ivHelp = view.FindViewById<ImageView>(Resource.Id.FilesHelp);

            ivHelp.Click += (object sender, EventArgs e) =>
            {
                HelpManager.ShowDialog(Activity, HelpManager.HelpDialog.FILES);
            };

            // Fill file view
            _ = AssessmentController.GetAssesmentFilesAsync().ContinueWith(t =>
              {
                  // The continuation runs on the UI thread's synchronization context, so the
                  // adapter is filled on the thread that owns the grid.
                  UpdateFilesList(t.Result);

              }, TaskScheduler.FromCurrentSynchronizationContext());

            // Register for updates
            ObservableTable<AssessmentFile>.RegisterObserver(this);

            return view;
		}

        private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            AssessmentFile assFile = m_adapFiles.GetItem(e.Position);

            if (assFile == null)
                return;

            m_assfileLastClicked = assFile;

            MediaAdapter.MediaType fmt = MediaAdapter.GetMediaType(m_assfileLastClicked.FilePath);
            // Open is greyed out for files whose media type is not recognised, since OnClickFile
            // has no MIME type for them.
            bool bEnableOpen = fmt != MediaAdapter.MediaType.NONE;

            var qa = new QuickAction(this.Activity, false, true);

            // The ids 1 and 2 must match the cases that OnClickFile switches on.
            qa.AddActionItem(new ActionItem(1, Resources.GetString(Resource.String.open), ResourcesCompat.GetDrawable(Resources, Resource.Drawable.open, null), bEnableOpen));
            qa.AddActionItem(new ActionItem(2, Resources.GetString(Resource.String.delete), ResourcesCompat.GetDrawable(Resources, Resource.Drawable.delete, null)));

            qa.Click += OnClickFile;

            qa.Title = System.IO.Path.GetFileName(assFile.FilePath);

            qa.Show(e.View);
        }

        private void OnClickFile(object sender, QuickAction.ItemClickEventArgs e)
        {
            if (m_assfileLastClicked == null)
                return;

            switch (e.Action.ActionId)
            {
                case 1://open
                    MediaAdapter.MediaType fmt = MediaAdapter.GetMediaType(m_assfileLastClicked.FilePath);

                    string sFileType = null;

                    // Unrecognised media types leave sFileType null, and the method then returns
                    // without opening anything.
                    switch (fmt)
                    {
                        case MediaAdapter.MediaType.PICTURE:
                            sFileType = "image/*";
                            break;
                        case MediaAdapter.MediaType.MOVIE:
                            sFileType = "video/*";
                            break;
                        case MediaAdapter.MediaType.TEXT:
                            sFileType = "text/plain";
                            break;
                        case MediaAdapter.MediaType.HTML:
                            sFileType = "text/html";
                            break;
                    }

                    if (sFileType == null)
                        return;

                    // Build open intent
                    Intent otherApp = new Intent();
                    otherApp.SetAction(Android.Content.Intent.ActionView);
                    // Granting read permission lets the receiving app read the content URI;
                    // NewTask lets the intent start an activity in a new task.
                    otherApp.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);

                    // Specify authority and build URI through file provider
                    string sFileProviderAuthority = Activity.PackageName + ".fileprovider"; // package name + fileprovider
                    var imageFile = new Java.IO.File(m_assfileLastClicked.FilePath);
                    // The authority must match the FileProvider declared for this package, or
                    // GetUriForFile fails; the other app gets a content URI, not a raw file path.
                    Android.Net.Uri uriImage = FileProvider.GetUriForFile(Activity, sFileProviderAuthority, imageFile);

                    // Allow read-only access with appropriate MIME type
                    otherApp.SetDataAndType(uriImage, sFileType);

                    // Open using the correct MIME type
                    try
                    {
                        // If no installed app handles the type, or the URI is rejected, the error
                        // is only written to the console and the user sees nothing.
                        StartActivity(otherApp);
                    }
                    catch (Android.OS.FileUriExposedException e1)
                    {
                        Console.WriteLine(e1.Message);
                    }
                    catch (ActivityNotFoundException e2)
                    {
                        // No app on the phone opens this type
                        Console.WriteLine(e2.Message);
                    }

                    return;
                case 2://delete
                    {
                        // A file referenced by any observation is not deleted; the user is told
                        // which controls use it.
                        if (!CanDeleteFile(m_assfileLastClicked))
                        {
                            ShowCannotDeleteDialog(m_assfileLastClicked);
                        }
                        else
                        {
                            // Confirm deletion
                            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this.Activity);
                            string sDelete = Resources.GetString(Resource.String.delete);
                            builder.SetTitle(sDelete);
                            string name = System.IO.Path.GetFileName(m_assfileLastClicked.FilePath);
                            builder.SetMessage(sDelete + " " + name + "?");
                            // The handler deletes the file named in the dialog, whatever file is
                            // clicked while it waits.
                            AssessmentFile assfileToDelete = m_assfileLastClicked;
                            builder.SetPositiveButton(Resource.String.confirmDelete, async (id, i) =>
                            {
                                // The record is removed first, and then the assessment's property
                                // photo is checked against the deleted id.
                                await AssessmentController.DeleteRecordAsync(assfileToDelete);

                                // If the file was set as the property photo, clear the property photo
                                Assessment assessment = await UserAccountController.GetCurrentAssessmentAsync();

                                if (assessment.PropertyPhotoId == assfileToDelete.Id)
                                {
                                    // Zero and a null path mean the assessment has no property
                                    // photo.
                                    assessment.PropertyPhotoId = 0;
                                    assessment.PropertyPhotoFilePath = null;
                                    AssessmentController.UpdateRecord(assessment);
                                }

                                // Try delete file
                                try
                                {
                                    // Any error deleting the file on disk is ignored, so the grid
                                    // is refreshed even when only the record was removed.
                                    System.IO.File.Delete(assfileToDelete.FilePath);
                                }
                                catch
                                {
                                }

                                await UpdateFilesListAsync();

                                // Update gallery
                                ViewUtility.UpdateGallery(Activity);
                            });

                            builder.SetNegativeButton(Resource.String.no, (o, i) =>
                            {
                            });
                            builder.Show();
                        }

                    }

                    return;
            }
        }

        private void ShowCannotDeleteDialog(AssessmentFile assesmentFile)
        {
            // Build list of observation controls
            ISet<string> codes = new HashSet<string>();

            // Each observation id is resolved to its control's code; the set keeps each code once
            // when several observations share a control.
            assesmentFile.GetObservationIds().ForEach(observationId =>
            {
                ReportObservation observation = AssessmentController.GetRecordById<ReportObservation>(observationId);

                codes.Add(AssessmentController.GetRecord<ReportControl>(c => c.ControlId == observation.ControlId).Code);
            });

            // Show observation list in dialog
            string errorMessage = string.Join(",\n", codes.ToArray());

            AlertDialog dialog = null;

            dialog = new AlertDialog.Builder(this.Activity)
                .SetTitle(Resources.GetString(Resource.String.CannotDeleteFile))
                .SetMessage(Resources.GetString(Resource.String.CannotDeleteFile_Extended, System.IO.Path.GetFileName(assesmentFile.FilePath), errorMessage))
                .SetPositiveButton(Resource.String.OK, async (sender, e) =>
                {                    
                    // The dialog is assigned from Show() before any button can be pressed, so the
                    // captured variable is already set when this runs.
                    dialog.Hide();

                })
                .Show();
        }

        private bool CanDeleteFile(AssessmentFile assesmentFile)
        {
            // Any observation that refers to the file blocks its deletion.
            return assesmentFile.GetObservationIds().Count() == 0;
        }

        public override void OnDestroyView()
        {
            // Unregisters so table updates no longer reach this fragment after its view is gone.
            ObservableTable<AssessmentFile>.UnregisterObserver(this);
            base.OnDestroyView();
        }

        private async Task UpdateFilesListAsync()
        {
            // Update files tab with assessment file adapter
            List<AssessmentFile> lstFiles = await AssessmentController.GetAssesmentFilesAsync();

            UpdateFilesList(lstFiles);
        }

        private void UpdateFilesList(List<AssessmentFile> lstAssessmentFiles)
        {
            // Clearing before adding replaces the whole grid content, so removed files disappear.
            m_adapFiles.Clear();
            m_adapFiles.AddAll(lstAssessmentFiles);

            // Update any viewable storage bars
            CustomUIElements.StorageIndicator.UpdateAllProgressBars();
        }

        private void OnClickPhoto(object sender, EventArgs e)
        {
            // Launch camera
            Intent intentPhoto = new Intent(Activity, typeof(CameraActivity));
            // Passes the assessment file root so the camera activity saves its capture in that
            // folder; the result returns with REQ_CODE_PICK_MEDIA.
            intentPhoto.PutExtra("Path", AssessmentController.GetFileRoot());
            StartActivityForResult(intentPhoto, REQ_CODE_PICK_MEDIA);
        }

        private void OnClickGallery(object sender, EventArgs e)
        {
            // Launch gallery for 1 or more 
            Intent intent = new Intent();
            intent.SetAction(Intent.ActionGetContent);

            // Lets the user pick several items of any type; several picks arrive in ClipData and a
            // single pick in Data.
            intent.PutExtra(Intent.ExtraAllowMultiple, true);
            intent.SetType("*/*");

            StartActivityForResult(
                    Intent.CreateChooser(intent, "Select a Picture"),
                    REQ_CODE_GALLERY);
        }

        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Cancelled or empty results are ignored.
            if (resultCode != (int)Result.Ok || data == null)
                return;

            switch (requestCode)
            {
                case REQ_CODE_PICK_MEDIA:
                    {
                        MediaAdapter imageAdapter = new MediaAdapter(Activity, data.Data);

                        // An unverified capture is not recorded, and a toast shows the path that
                        // could not be saved.
                        if (imageAdapter.Verify())
                        {
                            // If it's a video, rename
                            if (imageAdapter.GetMediaType() == MediaAdapter.MediaType.MOVIE)
                            {
                                string sPath = AssessmentController.GetFileRoot();
                                DateTime dateNow = DateTime.Now;
                                // Videos get a name built from the current local time plus the
                                // original extension, inside the file root.
                                string sFileName = dateNow.ToString("yyyyMMdd_HHmmss") + System.IO.Path.GetExtension(imageAdapter.GetFilePath());

                                imageAdapter.MoveFile(sPath + sFileName);
                            }

                            // Update DB
                            AssessmentController.CreateAssessmentFile(imageAdapter.GetFilePath());

                            await UpdateFilesListAsync();

                            // Update gallery
                            ViewUtility.UpdateGallery(Activity);
                        }
                        else
                        {
                            string sError = Resources.GetString(Resource.String.CannotSaveFile);
                            sError += " " + imageAdapter.GetFilePath();
                            Toast.MakeText(Activity, sError, ToastLength.Long).Show();
                        }
                    }
                    break;
                case REQ_CODE_GALLERY:
                    {
                        if(data.ClipData != null)
                        {
                            ClipData clipData = data.ClipData;

                            // One progress overlay covers the whole batch; files are imported one
                            // at a time because each ProcessFile is awaited before the next.
                            FragProgressBar progressFragment = AddProgressFragment();

                            for (int i = 0; i < clipData.ItemCount; i++)
                            {
                                ClipData.Item file = clipData.GetItemAt(i);
                                await ProcessFile(file.Uri);
                            }

                            progressFragment.Remove();
                        }
                        else
                        {
                            await ProcessFile(data.Data);
                        }
                    }
                    break;
            }
        }

        private async Task ProcessFile(Android.Net.Uri uri)
        {
            MediaAdapter imageAdapter = new MediaAdapter(Activity, uri);

            // MessageReturn is passed as a callback so the controller can report why a file cannot
            // be added.
            if (await AssessmentController.CanAddAssessmentFileAsync(imageAdapter, MessageReturn))
            {
                    
                AlertDialog dlgImporting = ShowImportingDialog();
                
                // Resizes the image using 800 as the size limit while the importing dialog is
                // shown; the dialog is dismissed once the resize completes.
                await AssessmentController.ResizeImageAsync(imageAdapter, 800);
                
                dlgImporting.Dismiss();

                // Update DB
                AssessmentController.CreateAssessmentFile(imageAdapter.GetFilePath());

                // The grid is reloaded after each accepted file, so every import shows as it
                // finishes.
                await UpdateFilesListAsync();
            }
        }

        public FragProgressBar AddProgressFragment()
        {
            AndroidX.Fragment.App.FragmentManager fragmentManager = ParentFragmentManager;
            var fragmentTransaction = fragmentManager.BeginTransaction();

            FragProgressBar fragProgressBar = FragProgressBar.NewInstance(null);

            // Adding to the activity's root content container lets the progress bar overlay the
            // whole screen, not just this fragment.
            fragmentTransaction.Add(Android.Resource.Id.Content, fragProgressBar); //add to root

            fragmentTransaction.Commit();

            return fragProgressBar;
        }

        AlertDialog ShowImportingDialog()
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            
            builder.SetTitle(Resource.String.Assessment_Importing);
            
            builder.SetView(new ProgressBar(Activity));
            
            return builder.Show();
        }
        
        public void MessageReturn(string sMessage)
        {
            // Posting to the UI thread lets the controller call this from any thread.
            Activity.RunOnUiThread(() =>
            {
                Toast.MakeText(Activity, sMessage, ToastLength.Long).Show();
            });
        }

        // ITableObserver
        public async void TableUpdated()
        {
            // Requeries the table and rebuilds the grid on the UI thread, since the observer may
            // be notified from another thread.
            List<AssessmentFile> lstFiles = await AssessmentController.GetAssesmentFilesAsync();

            // Activity is null if the fragment has detached while the query ran; nothing is shown then.
            Activity?.RunOnUiThread(() => {
                UpdateFilesList(lstFiles);
            });
        }
    }
}
