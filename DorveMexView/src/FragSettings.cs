/*
 * Shows a preference screen loaded from an XML resource. When the colour-scheme preference
 * changes, it finishes the hosting activity and starts it again with the same intent, so the
 * screen is rebuilt.
 */
using Android.App;
using Android.OS;
using Android.Preferences;

namespace DorveMexView
{
    public class FragSettings : PreferenceFragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            AddPreferencesFromResource(Resource.Xml.preferences);

            Preference prefColourScheme = FindPreference("pref_colourscheme");
            // Without a preference under this key in the resource, no handler is attached.
            if (prefColourScheme != null)
            {
                prefColourScheme.PreferenceChange += ColourPrefChanged;
            }
        }

        private void ColourPrefChanged(object sender, Preference.PreferenceChangeEventArgs e)
        {
            Activity.Finish();
            StartActivity(Activity.Intent);
        }
    }
}
