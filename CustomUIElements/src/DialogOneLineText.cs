/*
 * Shows a one-line HTML-capable text prompt in an AlertDialog and reports the entered HTML through
 * the ClickOK event. Three static fields shared by all instances let the text survive the dialog
 * being torn down without OK or Cancel. OnDismiss saves the text and sets IsGone, while the button
 * handlers clear IsOpened, so NeedsReopen is true only after a dismissal that no button caused. A
 * dialog created while IsOpened is still true restores Text instead of the initial value.
 */
using Android.App;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using System;
using Android.Content;

namespace CustomUIElements
{

    public class DialogOneLineText : DialogFragment
    {

        public delegate void OnOKClick(string sTextHtml);

        public event OnOKClick ClickOK;

        string m_sTitle;

        EditTextHtml m_editTextHtml;

        string m_sInitialTextHtml;

        public static bool IsOpened;
        public static bool IsGone;
        public static string Text;

        public static bool NeedsReopen()
        {
            if (IsOpened && IsGone) {
                return true;
            }
            return false;
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            // Runs for every close, including after OK or Cancel, so Text always holds the latest
            // entry.
            Text = m_editTextHtml.GetHtml();
            IsGone = true;

            base.OnDismiss(dialog);
        }

        public DialogOneLineText(string sTitle)
        {
            m_sTitle = sTitle;
            m_sInitialTextHtml = null;
        }

        public DialogOneLineText(string sTitle, string sInitialTextHtml)
        {
            m_sTitle = sTitle;
            m_sInitialTextHtml = sInitialTextHtml;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {

            var builder = new AlertDialog.Builder(Activity);

            builder.SetTitle(m_sTitle);

            var view = Activity.LayoutInflater.Inflate(Resource.Layout.layoutonelineedittext, null);

            m_editTextHtml = view.FindViewById(Resource.Id.editTextOneLine) as EditTextHtml;

            // IsOpened still being true means the previous instance went away without OK or
            // Cancel, so its saved Text takes priority over m_sInitialTextHtml.
            if (IsOpened) {
                m_editTextHtml.TextFormatted = HtmlText.FromHtml(Text);
            } else {
                if (m_sInitialTextHtml != null) {
                    m_editTextHtml.TextFormatted = HtmlText.FromHtml(m_sInitialTextHtml);
                }
            }

            IsOpened = true;
            IsGone = false;

            builder.SetView(view);

            builder.SetPositiveButton(Resource.String.ok, OnOK);
            builder.SetNegativeButton(Resource.String.cancel, OnCancel);

            return builder.Create();
        }

        public void OnOK(object sender, EventArgs e)
        {
            IsOpened = false;

            if (ClickOK != null) {
                ClickOK(m_editTextHtml.GetHtml());
            }
        }

        public void OnCancel(object sender, EventArgs e)
        {
            IsOpened = false;
        }

    }

}
