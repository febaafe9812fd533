using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content.Resources;
using CustomUIElements;
using DatabaseUtility;
using static DorveMexController.Controllers;
using CalbeRel;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace DorveMexView
{
	/// <summary>
	/// Key info page. It listens for changes to ReportControl and Assessment so that it can refresh
	/// the verified count and the property photo.
	/// </summary>
	public class MainFragKeyInfo : Fragment, ITableObserver
    {
		TextView m_tvAddress;
		TextView m_tvClientDetails;
		TextView m_tvContactDetails;
		TextView m_tvControlsVerified;
		ImageView m_ivCompanyLogo;
		ProgressBar m_pbControlsVerified;
		StretchedImageView m_ivPhoto;
		TextView m_tvPropertyName;
		FrameLayout m_frameBuildingPhoto;

		const int REQ_CODE_PICK_MEDIA = 1;
		const int REQ_CODE_GALLERY = 2;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = inflater.Inflate(Resource.Layout.FragKeyInfo, container, false);

			m_frameBuildingPhoto = v.FindViewById<FrameLayout>(Resource.Id.frameKeyInfoPhoto);

			// Initialise the imageview with a Resource File to begin with

			m_ivPhoto = new StretchedImageView(Activity);
			// Width is 0 and height is match parent.
			m_ivPhoto.LayoutParameters = new ViewGroup.LayoutParams(0, ViewGroup.LayoutParams.MatchParent);
			m_frameBuildingPhoto.AddView(m_ivPhoto);

			m_tvAddress = v.FindViewById(Resource.Id.tvKeyInfoAddress) as TextView;
			m_tvClientDetails = v.FindViewById(Resource.Id.tvKeyInfoClient) as TextView;
			m_tvContactDetails = v.FindViewById(Resource.Id.tvKeyInfoEmployees) as TextView;
			m_tvControlsVerified = v.FindViewById(Resource.Id.tvKeyInfoControlProgress) as TextView;
			m_ivCompanyLogo = v.FindViewById(Resource.Id.ivKeyInfoLogo) as ImageView;
			m_pbControlsVerified = v.FindViewById(Resource.Id.pbKeyInfoProgress) as ProgressBar;

			FillAssessmentDetails();
			UpdateProgressControlsFound();
			// Both registrations in this method are undone in OnDestroyView, which stops callbacks
			// reaching views that have been destroyed.
			ObservableTable<ReportControl>.RegisterObserver(this);

			m_ivPhoto.Click += OnClickTakePhoto;

			m_tvPropertyName = v.FindViewById(Resource.Id.tvKeyInfoPropertyName) as TextView;
			UpdateAssessmentName();
			UpdatePropertyPhoto();

			ImageView ivBuildingPhotoCamera = v.FindViewById<ImageView>(Resource.Id.ivPropertyPhotoCamera);
			ImageView ivGalleryPhoto = v.FindViewById<ImageView>(Resource.Id.ivPropertyPhotoGallery);
			ivBuildingPhotoCamera.Click += OnClickTakePhoto;
			ivGalleryPhoto.Click += OnClickGalleryPicture;

			ObservableTable<Assessment>.RegisterObserver(this);

			return v;
		}

		private async void FillAssessmentDetails()
		{
			var assessment = await UserAccountController.GetCurrentAssessmentAsync();

			m_tvAddress.Text = GetTextLine(assessment.Address1) + GetTextLine(assessment.Address2) + GetTextLine(assessment.Town)
										+ GetTextLine(assessment.County) + GetTextLine(assessment.Postcode) + GetTextLine(assessment.Country);
            string riskWiseId;
            // A RiskWise id of 0 is shown as the no-id string rather than as 0.
            if (assessment.RiskWiseId == 0)
			{
                riskWiseId = Resources.GetString(Resource.String.no_id);
            }
			else
			{
                riskWiseId = assessment.RiskWiseId.ToString();
            }

            m_tvClientDetails.Text = GetTextLine(Resources.GetString(Resource.String.keyinfo_company) + ": " + assessment.CompanyName)
															+ GetTextLine(Resources.GetString(Resource.String.keyinfo_riskwiseid) + ": " + riskWiseId) + "\n"
															+ GetTextLine(assessment.FirstName + " " + assessment.LastName)
															+ GetTextLine(assessment.JobTitle);

			String sTelephone = GetTextLine(assessment.Telephone);
			String sMobile = GetTextLine(assessment.MobilePhone);

			// The tel/mobile values are placed inside HTML, so each ends with its newline plus a
			// br tag. An empty value contributes nothing.
			String sContactDetails = (sTelephone == "" ? "" : sTelephone + "<br />") +
									 (sMobile == "" ? "" : sMobile + "<br />") +
									 GetEmailAddress(assessment.Email);

			// LinkMovementMethod makes the mailto link tappable.
			m_tvContactDetails.TextFormatted = Html.FromHtml(sContactDetails, FromHtmlOptions.ModeLegacy);
			m_tvContactDetails.MovementMethod = LinkMovementMethod.Instance;

			//If a company logo has been set then display that on the assessment picker
			if (assessment.CompanyLogoId > 0)
			{
				// Generate the adapter for the PropertyPhoto so we can get the filepath, 
				// then we use the decodavailablesize and use the exact thumbnail size as required.
				MediaAdapter imageadapter = new MediaAdapter(Activity, assessment.CompanyLogoFilePath);

				imageadapter.ThumbnailSize = 300;
				// When thumbnail loading fails the default logo drawable is passed in, and a toast
				// reports the file path.
				bool bSuccess = imageadapter.SetImageViewThumbnail(m_ivCompanyLogo, ResourcesCompat.GetDrawable(Resources, Resource.Drawable.LogoDorveMex, null));

				if (!bSuccess)
				{
					string sMessage = Resources.GetString(Resource.String.failedto_copy) + " " + assessment.CompanyLogoFilePath;
					Toast.MakeText(Activity, sMessage, ToastLength.Short).Show();
				}
			}
		}

		private string GetEmailAddress(string email)
		{
			// Null or empty input gives an empty string, so no empty link is rendered.
			if (email == null || email.Length == 0) return ("");

			String sContactDetails = "<a href=\"mailto:" + email + "\">" +
										email + "</a>";
			return (sContactDetails);
		}

		private void MessageReturn(string sMessage)
		{
			Activity.RunOnUiThread(() =>
			{
				Toast.MakeText(Activity, sMessage, ToastLength.Long).Show();
			});
		}

		/// <summary>
		/// Null or empty input gives "" rather than a blank line, so missing address parts leave no
		/// gaps.
		/// </summary>
		private string GetTextLine(string sText)
		{
			if (sText == null || sText.Length == 0) return ("");
			return (sText + "\n");
		}

		public override void OnDestroyView()
		{
			ObservableTable<ReportControl>.UnregisterObserver(this);
			ObservableTable<Assessment>.UnregisterObserver(this);
			base.OnDestroyView();
		}

		private async void UpdateProgressControlsFound()
		{
			m_pbControlsVerified.Visibility = ViewStates.Gone;
			m_tvControlsVerified.Text = "...";
			// Index 0 holds the verified count and index 1 the total. The bar stays hidden until
			// both are known.
			int[] aiprogressints = await AssessmentController.GetControlsVerifiedAsync();
			m_tvControlsVerified.Text = "(" + aiprogressints[0].ToString() + "/" + aiprogressints[1].ToString() + ")";
			m_pbControlsVerified.Max = aiprogressints[1];
			m_pbControlsVerified.Progress = aiprogressints[0];
			m_pbControlsVerified.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Observer callbacks may arrive off the UI thread, so the progress and photo updates are
		/// posted to it.
		/// </summary>
		public void TableUpdated()
		{
			Activity.RunOnUiThread(UpdateProgressControlsFound);
			Activity.RunOnUiThread(UpdatePropertyPhoto);
		}

		private async void UpdatePropertyPhoto()
		{
			var assCurrent = await UserAccountController.GetCurrentAssessmentAsync();

			// The id alone is not relied on. The file must also exist on disk.
			if (assCurrent.PropertyPhotoId != 0 && System.IO.File.Exists(assCurrent.PropertyPhotoFilePath))
			{
				// Generate the adapter for the PropertyPhoto so we can get the filepath, 
				// then we use the decodavailablesize and use the exact thumbnail size as required.
				MediaAdapter imageadapter = new MediaAdapter(Activity, assCurrent.PropertyPhotoFilePath);

				imageadapter.ThumbnailSize = 300;
				imageadapter.SetImageViewThumbnail(m_ivPhoto, null);
			}
			else
			{
				// Get default image
				Drawable defaultimage = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.LogoPRILAZA, null);
				m_ivPhoto.SetImageDrawable(defaultimage);
				// The change is made to the object just fetched, and nothing here saves it.
				assCurrent.PropertyPhotoId = 0;
			}
		}

		private async void UpdateAssessmentName()
		{
			// Update the property name
			var assCurrent = await UserAccountController.GetCurrentAssessmentAsync();
			m_tvPropertyName.Text = assCurrent.PropertyName;
		}

		private void OnClickGalleryPicture(object sender, System.EventArgs e)
		{
			Intent intent = new Intent(Intent.ActionGetContent);
			intent.SetFlags(ActivityFlags.GrantWriteUriPermission | ActivityFlags.GrantReadUriPermission);
			intent.SetType("image/*");
			StartActivityForResult(intent, REQ_CODE_GALLERY);
		}

		private void OnClickTakePhoto(object sender, System.EventArgs e)
		{
			// We need to pass the path to the CameraActivity so we know where to store the image taken.
			// When onActivityResult is called, we know we are (on paper) returning from this, so we can continue
			// with the database operations and return to the aforementioned. This should just intent to the camera, and not MediaMasterActivity.
			Intent intentmediamaster = new Intent(Activity, typeof(CameraActivity));
			// The camera activity stores the image under the assessment file root.
			intentmediamaster.PutExtra("Path", AssessmentController.GetFileRoot());
			StartActivityForResult(intentmediamaster, REQ_CODE_PICK_MEDIA);
			ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_UP, Activity);
		}

		// Override onactivityresult to check what we return with from the Data intent object and to update the buildingphoto
		// field in our current assessment.
		public async override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// if the intent was empty from the CameraActivity or we didnt take a photo
			if (resultCode != (int)Result.Ok || data == null) return;

			if (requestCode == REQ_CODE_PICK_MEDIA)
			{
				MediaAdapter imageAdapter = new MediaAdapter(Activity, data.Data);
				if (imageAdapter.Verify())
				{
					var assessmentFile = AssessmentController.CreateAssessmentFile(imageAdapter.GetFilePath());

					imageAdapter.SetImageViewThumbnail(m_ivPhoto, null);

					// Update the value stored in the assessment property photo
					await AssessmentController.UpdatePropertyPhotoAsync(imageAdapter.GetFilePath(), assessmentFile.Id);
				}
			}

			// Browse for existed image from gallery
			else if (requestCode == REQ_CODE_GALLERY)
			{
				MediaAdapter imageAdapter = new MediaAdapter(Activity, data.Data);

				// If the picked image is already an assessment file it is reused rather than added
				// a second time.
				AssessmentFile assfileFound = await AssessmentController.GetAssessmentFileAsync(imageAdapter);
				if (assfileFound != null)
				{
					// Images are resized to 800 before being shown or stored, both for existing
					// gallery files and for new ones.
					await AssessmentController.ResizeImageAsync(imageAdapter, 800);
					imageAdapter.SetImageViewThumbnail(m_ivPhoto, null);

					// Update the value stored in the assessment property photo
					await AssessmentController.UpdatePropertyPhotoAsync(imageAdapter.GetFilePath(), assfileFound.Id);
                }
                else if (await AssessmentController.CanAddAssessmentFileAsync(imageAdapter, MessageReturn))
                {
					await AssessmentController.ResizeImageAsync(imageAdapter, 800);
					var assessmentFile = AssessmentController.CreateAssessmentFile(imageAdapter.GetFilePath());

                    imageAdapter.SetImageViewThumbnail(m_ivPhoto, null);

                    // Update the value stored in the assessment property photo
                    await AssessmentController.UpdatePropertyPhotoAsync(imageAdapter.GetFilePath(), assessmentFile.Id);
                }
            }
        }
    }
}
