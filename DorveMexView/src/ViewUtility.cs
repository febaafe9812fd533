/*
 * Static helpers shared by the app's activities. They read and write default shared preferences,
 * pick the activity theme from the colour-scheme preference, choose slide animations and ask the
 * media scanner to rescan the app's picture folder. InitialiseAsync sets up the controllers, the
 * Android context of each library, the database and the icon mapping at start-up, in that order.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Android.Preferences;
using static DorveMexController.Controllers;
using Android.Content;
using Android.App;
using Java.IO;
using CustomUIElements;

namespace DorveMexView
{
    public class ViewUtility
    {
        // ATTRIBUTES

        public const int c_iThemeDark = 0;
        /// <summary>
        /// These values match the integer stored as a string under PREF_COLOURSCHEME, which
        /// SetTheme parses.
        /// </summary>
        public const int c_iThemeLight = 1;
        public const int c_iThemeLightDarkAction = 2;
        public const int c_iThemeTransparent = 3;

        public const string PREF_EXCLUDEDCONTROLS = "pref_excludedcontrols";
        public const string PREF_USEDCOMMENTS = "pref_usedcomments";
        public const string PREF_SYNCPERIOD = "pref_syncperiod";
        public const string PREF_COLOURSCHEME = "pref_colourscheme";

        public const string PREF_USERNAME = "pref_username";
        public const string PREF_PASSWORD = "pref_password";

        public const string PREF_SHOWASSESSMENTID = "pref_showassessmentid";
        public const string PREF_VERBOSEUPLOADMESSAGES = "pref_verboseuploadmessages";
        public const string PREF_VERBOSEDOWNLOADMESSAGES = "pref_verbosedownloadmessages";
        public const string PREF_ALTERNATIVEASSESSMENTICONS = "pref_alternativeassessmenticons";
        public const string PREF_UPLOADCOMMENTS = "pref_uploadcomments";

        public const string APP_PREF_SHOWOBSERVATIONCOUNT = "app_pref_showobservationcount";

        public enum TransitionDirection { TRANS_LEFT, TRANS_RIGHT, TRANS_UP, TRANS_DOWN };

        /// <summary>
        /// A CSS rgba colour for HTML text that matches the current theme; it is set only by
        /// SetTheme, and so by InitialiseActivity.
        /// </summary>
        public static string ThemeTextColourHtml
        {
            get;
            private set;
        }

        /// <summary>
        /// Must run before the activity inflates its layout, or the views use the default theme.
        /// </summary>
        public static void InitialiseActivity(Context context)
        {
            // Theme
            SetTheme(context);
        }

        public static void GetUserPreference(string sPrefName, Context context, out string sPref)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(context);

            // A key that has never been set reads as an empty string here, and as false in the
            // bool overload.
            sPref = prefs.GetString(sPrefName, "");
        }

        public static void GetUserPreference(string sPrefName, Context context, out bool bPref)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(context);

            bPref = prefs.GetBoolean(sPrefName, false);
        }

        public static void SetUserPreference(string sPrefName, Context context, string sPref)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(context);

            ISharedPreferencesEditor editor = prefs.Edit();

            editor.PutString(sPrefName, sPref);
            // Commit writes synchronously, so the value is stored before the method returns.
            editor.Commit();
        }

        public static void SetUserPreference(string sPrefName, Context context, bool bPref)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(context);

            ISharedPreferencesEditor editor = prefs.Edit();

            editor.PutBoolean(sPrefName, bPref);
            editor.Commit();
        }

        private static void SetTheme(Context context)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(context);

            // GET SETTINGS
            int iColourScheme = int.Parse(prefs.GetString(PREF_COLOURSCHEME, "0"));

            int theme;

            // Light themes get black text, while the dark and transparent themes get white text;
            // any number outside 0 to 3 falls back to dark.
            switch (iColourScheme)
            {
                case c_iThemeLight:
                    theme = Resource.Style.AppTheme_Light;
                    ThemeTextColourHtml = "rgba(0,0,0,1)";
                    break;
                case c_iThemeLightDarkAction:
                    theme = Resource.Style.AppTheme_Light_DarkActionBar;
                    ThemeTextColourHtml = "rgba(0,0,0,1)";
                    break;    
                case c_iThemeTransparent:
                    theme = Resource.Style.AppTheme_Transparent;
                    ThemeTextColourHtml = "rgba(255,255,255,1)";
                    break;
                case c_iThemeDark:
                default:
                    theme = Resource.Style.AppTheme_Dark;
                    ThemeTextColourHtml = "rgba(255,255,255,1)";
                    break;
            }

            context.SetTheme(theme);
        }

        public static void SetTransitionAnimation(TransitionDirection eTransDir, Activity act)
        {
            // Each direction pairs an enter and an exit animation, e.g. TRANS_UP slides the new
            // screen in from the bottom and the old one out through the top.
            switch (eTransDir)
            {
                case TransitionDirection.TRANS_LEFT:
                    act.OverridePendingTransition(Resource.Animation.slide_in_left, Resource.Animation.slide_out_left);
                    break;
                case TransitionDirection.TRANS_RIGHT:
                    act.OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_right);
                    break;
                case TransitionDirection.TRANS_UP:
                    act.OverridePendingTransition(Resource.Animation.slide_in_bottom, Resource.Animation.slide_out_top);
                    break;
                case TransitionDirection.TRANS_DOWN:
                    act.OverridePendingTransition(Resource.Animation.slide_in_top, Resource.Animation.slide_out_bottom);
                    break;
            }
        }

        public static void UpdateGallery(Context context)
        {
            // Get external path and scan
            File localFolder = context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
            // Rescans the app's external pictures folder so added or deleted files show up, or
            // disappear, in gallery apps.
            Android.Media.MediaScannerConnection.ScanFile(context, new string[] { localFolder.ToString() }, null, null);
        }

        public static async Task InitialiseAsync(Context applicationcontext, bool bFirstInitialisation = false)
        {
            // Initialise the database controller
            DorveMexController.Controllers.CreateControllers(applicationcontext);
            // Each library keeps its own context singleton, and all must be set before the
            // database is touched.
            DatabaseUtility.AndroidContext.Instance.SetContext(applicationcontext);
            DorveMexController.AndroidContext.Instance.SetContext(applicationcontext);
            CalbeRel.AndroidContext.Instance.SetContext(applicationcontext);

            // The first start builds the database, while later starts only reinitialise the
            // existing one.
            if (bFirstInitialisation)
            {
                // Build the database
                await UserAccountController.InitialiseDatabase();
            }
            else
            {
                UserAccountController.ReinitialiseDatabase();
            }

            // Initialise icon mapping
            DrawableMapping.Initialise();

            // Set flag for alternative icons
            GetUserPreference(PREF_ALTERNATIVEASSESSMENTICONS, applicationcontext, out bool bUseAlternative);
            DrawableMapping.SetAlternativeIcons(bUseAlternative);
        }

    }
}
