/*
 * Looks up the string resource of the chosen help screen and shows its text in an alert dialog,
 * under the common help title, with an OK button that only closes it.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace DorveMexView
{
    /// <summary>
    /// Shows the help text of a screen in a dialog.
    /// </summary>
    public static class HelpManager
    {
        /// <summary>
        /// Each value needs an entry in s_dictHelpText, because ShowDialog indexes the dictionary
        /// directly and a missing key throws KeyNotFoundException.
        /// </summary>
        public enum HelpDialog { ADDCONTROL, ADDOBSERVATION, ASSESSMENTSELECTION, COMMENTS, CONTROLS, DATATABLESMAIN, DATATABLESPAGE, DIARYPLANNER, FILES, HISTORICAL_OBSERVATIONS, OBSERVATIONS }

        private static readonly Dictionary<HelpDialog, int> s_dictHelpText = new Dictionary<HelpDialog, int>
        {
            { HelpDialog.ADDCONTROL, Resource.String.help_addcontrol },
            { HelpDialog.ADDOBSERVATION, Resource.String.help_addobservation },
            { HelpDialog.ASSESSMENTSELECTION, Resource.String.help_assessmentselection },
            { HelpDialog.COMMENTS, Resource.String.help_comments },
            { HelpDialog.CONTROLS, Resource.String.help_controls },
            { HelpDialog.DATATABLESMAIN, Resource.String.help_datatablesmain },
            { HelpDialog.DATATABLESPAGE, Resource.String.help_datatablespage },
            { HelpDialog.DIARYPLANNER, Resource.String.help_diaryplanner },
            { HelpDialog.FILES, Resource.String.help_files },
            { HelpDialog.HISTORICAL_OBSERVATIONS, Resource.String.help_historical_observations },
            { HelpDialog.OBSERVATIONS, Resource.String.help_observations }
        };

        public static void ShowDialog(Context context, HelpDialog dialog)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(context);
            builder.SetTitle(Resource.String.help_title);
            // The message is read through the context passed in, so it comes from that context's
            // resources.
            builder.SetMessage(context.GetString(s_dictHelpText[dialog]));
            // The empty handler is enough, since an AlertDialog dismisses itself when one of its
            // buttons is pressed.
            builder.SetPositiveButton(Resource.String.ok, (s, a) => { });
            builder.Show();
        }
    }
}
