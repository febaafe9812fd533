/*
 * Starts the app: OnCreate initialises the shared utilities, builds the off-site pager, runs the
 * version check and then logs in. The login tries the portal first, and its callbacks are moved
 * onto the UI thread; any failure except an unrecognised user falls back to a login against the
 * user stored on the phone. Either kind of success goes through LoggedIn, which marks the activity
 * as logged in and rebuilds the pages. The settings screen is opened with REQUEST_SETTINGS, both
 * when no username is stored and from the menu. On return, a changed colour scheme restarts the
 * activity; otherwise a login still pending is retried or the pages are rebuilt.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using CalbeRel;
using DatabaseUtility;
using static DorveMexController.Controllers;

namespace DorveMexView
{
    /// <summary>
    /// The app's start: sets the app up, checks its version, logs the user in with the stored
    /// credentials (locally when the portal can't be reached) and shows the off-site pages, the
    /// jobs list and the diary.
    /// </summary>
    [Activity(Label = "DorveMex", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityTask : FragmentActivity
    {
        /// <summary>
        /// Request codes; REQUEST_SELECT_RELATED_ASSESSMENT shares MainFragObservations' switch
        /// with its codes 1 and 2.
        /// </summary>
        public const int REQUEST_SELECT_RELATED_ASSESSMENT = 3;
        /// <summary>
        /// Only this activity's OnActivityResult acts on this code.
        /// </summary>
        private const int REQUEST_SETTINGS = 4;

        private OffSitePagerAdapter m_pagerAdapter;
        private ProgressBar m_pbLoggingIn;
        private TextView m_tvLoginStatus;
        /// <summary>
        /// The scheme in force when the screen was built, compared with the stored one when
        /// settings close.
        /// </summary>
        private string m_sColourScheme;
        /// <summary>
        /// Set only by LoggedIn; it decides whether closing the settings retries the login or just
        /// rebuilds the pages.
        /// </summary>
        private bool m_bLoggedIn;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ViewUtility.InitialiseActivity(this);
            ViewUtility.GetUserPreference(ViewUtility.PREF_COLOURSCHEME, this, out m_sColourScheme);
            SetContentView(Resource.Layout.activity_task);
            m_pbLoggingIn = FindViewById<ProgressBar>(Resource.Id.pbLoggingIn);
            m_tvLoginStatus = FindViewById<TextView>(Resource.Id.tvLoginStatus);

            // The pager is created only after this initialisation has finished.
            await ViewUtility.InitialiseAsync(ApplicationContext, true);

            m_pagerAdapter = new OffSitePagerAdapter(SupportFragmentManager);
            FindViewById<ViewPager>(Resource.Id.offsitePager).Adapter = m_pagerAdapter;

            // An out-of-date app is told so, and goes on to log in
            string sVersion = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
            // A check that cannot be made reports its messages through OnVersionCheckReturn; a
            // false result only shows the dialog below.
            if (!await UserAccountController.VersionCheck(sVersion, OnVersionCheckReturn))
            {
                new AlertDialog.Builder(this)
                    .SetTitle(Resource.String.version_outofdate_title)
                    .SetMessage(GetString(Resource.String.version_outofdate) + " " + URLConsts.GOOGLE_PLAY_URL)
                    .SetPositiveButton(Resource.String.ok, (s, a) => { })
                    .Show();
            }

            LoginAsync();
        }

        /// <summary>
        /// Logs in with the username and password kept in the settings. A user whose data would be
        /// wiped by this login is asked first.
        /// </summary>
        private async void LoginAsync()
        {
            ViewUtility.GetUserPreference(ViewUtility.PREF_USERNAME, this, out string sUsername);
            ViewUtility.GetUserPreference(ViewUtility.PREF_PASSWORD, this, out string sPassword);
            // With no username stored, the settings open instead; their result comes back to
            // OnActivityResult, which calls LoginAsync again because m_bLoggedIn is still false.
            if (sUsername.Length == 0)
            {
                Toast.MakeText(this, Resource.String.login_entercredentials, ToastLength.Long).Show();
                StartActivityForResult(new Intent(this, typeof(ActivitySettings)), REQUEST_SETTINGS);
                return;
            }

            ShowProgress(GetString(Resource.String.login_loggingin));
            // Whether the user already has data on the phone is passed to the network login as its
            // force flag.
            bool bForce = await UserAccountController.UserDataExists(sUsername, sPassword);
            await UserAccountController.NetworkLoginAsync(sUsername, sPassword, OnLoginReturn, bForce, this);
        }

        private void OnLoginReturn(int iCode, object oData)
        {
            // The controller may call back from another thread, and views may only be changed on
            // the UI thread.
            RunOnUiThread(() =>
            {
                switch (iCode)
                {
                    case Constants.SUCCESS:
                        LoggedIn();
                        break;
                    case Constants.MSG:
                        m_tvLoginStatus.Text = oData as string;
                        break;
                    case Constants.FAILURE:
                        // Only the unrecognised-user message stops here; any other failure data,
                        // including non-string data, goes on to the local login.
                        if (oData as string == DorveMexController.UserAccountController.USERNOTRECOGNISED)
                        {
                            ShowProgress(null);
                            Toast.MakeText(this, Resource.String.login_refused, ToastLength.Long).Show();
                        }
                        else
                        {
                            // The portal can't be reached: the stored user may log in on the phone
                            ViewUtility.GetUserPreference(ViewUtility.PREF_USERNAME, this, out string sUsername);
                            ViewUtility.GetUserPreference(ViewUtility.PREF_PASSWORD, this, out string sPassword);
                            // Uses the stored credentials again rather than keeping them from
                            // LoginAsync, because this callback has no access to them.
                            UserAccountController.LocalLogin(sUsername, sPassword, OnLocalLoginReturn);
                        }
                        break;
                    case Constants.CANCELLED:
                        ShowProgress(null);
                        Toast.MakeText(this, Resource.String.login_notchanged, ToastLength.Long).Show();
                        break;
                }
            });
        }

        // Messages of a version check that could not be made
        private void OnVersionCheckReturn(int iCode, object oData)
        {
            // Shows whatever text comes with any code; non-string data gives null.
            RunOnUiThread(() => m_tvLoginStatus.Text = oData as string);
        }

        private void OnLocalLoginReturn(int iCode, object oData)
        {
            if (iCode == Constants.SUCCESS)
            {
                Toast.MakeText(this, Resource.String.offline_mode, ToastLength.Long).Show();
                LoggedIn();
            }
            else
            {
                ShowProgress(null);
                // With no user stored, nothing on the phone can log in while the portal is down
                Toast.MakeText(this, oData as string == DorveMexController.UserAccountController.USERNOTRECOGNISED ? Resource.String.login_refused : Resource.String.error_network_connection_down, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Shared end of a network or local login.
        /// </summary>
        private void LoggedIn()
        {
            m_bLoggedIn = true;
            ShowProgress(null);
            // The pages are built again from the tasks just synced
            m_pagerAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Null hides the bar and clears the status, so ShowProgress(null) ends every login or
        /// refresh path; any other text shows the bar with that text.
        /// </summary>
        private void ShowProgress(string sStatus)
        {
            m_pbLoggingIn.Visibility = sStatus == null ? ViewStates.Gone : ViewStates.Visible;
            m_tvLoginStatus.Text = sStatus ?? "";
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.activity_task, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_settings:
                    StartActivityForResult(new Intent(this, typeof(ActivitySettings)), REQUEST_SETTINGS);
                    return true;
                case Resource.Id.action_refresh:
                    RefreshAsync();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Downloads the shared tables again; the tasks kept on the phone stay.
        /// </summary>
        private async void RefreshAsync()
        {
            User user = UserAccountController.GetUser();
            // A local login has no portal session, so the shared tables cannot be downloaded.
            if (user == null || UserAccountController.isLocalLogin())
            {
                Toast.MakeText(this, Resource.String.offline_mode, ToastLength.Short).Show();
                return;
            }
            ShowProgress(GetString(Resource.String.refresh_refreshing));
            // Each progress message from the sync is moved to the UI thread for the status line.
            await DatabaseInterface.SyncStaticTablesAsync(s => RunOnUiThread(() => m_tvLoginStatus.Text = s), new CancellationTokenSource(), user.Id, true);
            ShowProgress(null);
            // The pages are rebuilt so they read the refreshed tables.
            m_pagerAdapter.NotifyDataSetChanged();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // The base call passes results on to fragments that started activities themselves,
            // such as the jobs page with code 3, so it runs before the filter below.
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode != REQUEST_SETTINGS)
                return;

            // A new colour scheme needs the screen built again with its theme
            ViewUtility.GetUserPreference(ViewUtility.PREF_COLOURSCHEME, this, out string sColourScheme);
            if (sColourScheme != m_sColourScheme)
            {
                // Finishing and starting the same intent creates a new instance, whose OnCreate
                // reads the new scheme and logs in again.
                Finish();
                StartActivity(Intent);
            }
            else if (!m_bLoggedIn)
            {
                LoginAsync();
            }
            else
            {
                // Settings may have changed what the pages show, so they are rebuilt even when
                // already logged in.
                m_pagerAdapter.NotifyDataSetChanged();
            }
        }
    }

    /// <summary>
    /// Hosts the settings.
    /// </summary>
    [Activity(Label = "Settings")]
    public class ActivitySettings : FragmentActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewUtility.InitialiseActivity(this);
            SetContentView(Resource.Layout.activity_settings);
            // Replace rather than Add, so a FragSettings restored by the system is not stacked
            // under a new one.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.settingsContainer, new FragSettings()).Commit();
        }
    }
}
