/*
 * A composite LinearLayout that wraps an EditText with toggle buttons for bold, italic, subscript,
 * superscript, bullet lists and numbered lists, plus optional buttons that open dialogs of stored
 * spanned sentences. Styling is held as Android spans on the editable text. Toggle clicks apply or
 * cut spans over the selection. BeforeTextChanged records the cursor and length so that
 * AfterTextChanged can stretch the active styles over newly typed text. List items are plain-text
 * prefixes ("\t•\t", "\t1.\t") marked with a private ListItemSpan, and after each edit broken
 * prefixes are stripped and numbers rewritten under a re-entrancy flag. SetReportData must run
 * before the add-stock-sentence button is used, because its handler calls the stored delegate.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace CustomUIElements
{
    /// <summary>
    /// Every constructor ends in InitialiseContainer, so the child views exist and the handlers are
    /// wired before any public method can be called.
    /// </summary>
    public class EditTextHtml : LinearLayout
    {
        #region controls and fields
        private EditText m_etText;
        private ToggleButton m_btnBold;
        private ToggleButton m_btnItalic;
        private ToggleButton m_btnSubscript;
        private ToggleButton m_btnSuperscript;
        private ToggleButton m_btnBulletList;
        private ToggleButton m_btnNumberedList;
        /// <summary>
        /// Slot 0 and slot 1 line up with the same slots in m_lstSentences, m_adapSentence and
        /// m_sTitle.
        /// </summary>
        private readonly Button[] m_btnSentence = new Button[2];
        private Button m_btnAddToStockSentence;
        private Button m_btnInsertStockSentence;
        private LinearLayout m_widgetLayout;

        /// <summary>
        /// Slot 0 also feeds the insert-stock-sentence button, which opens the same dialog as the
        /// first sentence button.
        /// </summary>
        private readonly List<ISpanned>[] m_lstSentences = new List<ISpanned>[2];
        /// <summary>
        /// A new adapter is built each time a dialog opens; it is kept so that
        /// OnStockSentenceChosen reads the chosen item from the adapter that was actually shown.
        /// </summary>
        private readonly AdapterSentence[] m_adapSentence = new AdapterSentence[2];

        /// <summary>
        /// Used as dialog headings. SetInsertStockSentence overwrites slot 0, which is shared with
        /// the first sentence button.
        /// </summary>
        private readonly string[] m_sTitle = new string[2];

        /// <summary>
        /// Side output of GetBulletingTypeAtPos. It is set to 1 or 2 only when that method returns
        /// Number, and UpdateListItemNumbers reads it right after the call to know how many prefix
        /// characters to replace.
        /// </summary>
        private int m_iGetBulletingTypeNumberDigits;

        /// <summary>
        /// Re-entrancy guard: UpdateAllListItems edits the text, which raises AfterTextChanged
        /// again while the outer call is still running.
        /// </summary>
        private bool m_bDoingListOperation;
        /// <summary>
        /// Set while a stock sentence is being inserted, so that the after-change handler does not
        /// spread the toggled styles over text that already carries its own spans.
        /// </summary>
        private bool m_bAddingStockSentence;
        /// <summary>
        /// Both values are captured in OnBeforeTextChangedListener. The after-change handler uses
        /// the cursor position to find the typed range, and the span helpers compare the length to
        /// skip deletions.
        /// </summary>
        private int m_iBeforeChangeCursorPos;
        private int m_iBeforeChangeLength;
        /// <summary>
        /// Set only by the two-argument constructor, before InitialiseContainer picks the layout.
        /// When true, the stock sentence buttons are never looked up, so SetAddToStockSentence,
        /// SetInsertStockSentence and EnableInsertStockSentence need this flag to be false.
        /// </summary>
        private readonly bool m_isInDataTable;
        /// <summary>
        /// The dialog callback receives only the row index, so the index of the list that was shown
        /// is kept here.
        /// </summary>
        private int m_iLastButtonIndexClicked;

        private int m_iFieldId;

        /// <summary>
        /// Receives the field id and the editor's HTML when the add-stock-sentence button is
        /// clicked; it stays unset until SetReportData is called.
        /// </summary>
        private ValidateStockSentence m_delValidateStockSentence;
        #endregion

        /// <summary>
        /// Raised at the end of an outer after-change pass, after styling and list maintenance.
        /// Nested passes caused by list edits return before reaching it.
        /// </summary>
        public event AfterTextChangedHandler AfterTextChanged;

        #region Constructors
        public EditTextHtml(Context context)
            : base(context)
        {
            InitialiseContainer(context);
        }
        /// <summary>
        /// The data-table variant inflates a different layout and skips the stock sentence buttons.
        /// </summary>
        public EditTextHtml(Context context, bool isInDataTable)
            : base(context)
        {
            m_isInDataTable = isInDataTable;
            InitialiseContainer(context);
        }
        public EditTextHtml(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            InitialiseContainer(context);
        }
        public EditTextHtml(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            InitialiseContainer(context);
        }
        #endregion

        /// <summary>
        /// Stores both values for OnClickAddStockSentence, which passes them back through the
        /// delegate.
        /// </summary>
        public void SetReportData(int reportFieldId, ValidateStockSentence delValidateStockSentence)
        {
            m_iFieldId = reportFieldId;
            m_delValidateStockSentence = delValidateStockSentence;
        }

        /// <summary>
        /// Inflates the layout with attachToRoot set to true, so the children are added to this
        /// control and FindViewById can locate them. Optional buttons start hidden until the public
        /// setters reveal them.
        /// </summary>
        private void InitialiseContainer(Context context)
        {
            LayoutInflater layoutInflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
            if (m_isInDataTable)
            {
                layoutInflater.Inflate(Resource.Layout.data_tables_edittexthtml, this, true);
            }
            else
            {
                layoutInflater.Inflate(Resource.Layout.edittexthtml, this, true);
            }

            m_widgetLayout = FindViewById(Resource.Id.widget_layout) as LinearLayout;
            m_etText = FindViewById(Resource.Id.etText) as EditText;
            m_btnBold = FindViewById(Resource.Id.btnBold) as ToggleButton;
            m_btnItalic = FindViewById(Resource.Id.btnItalic) as ToggleButton;
            m_btnSubscript = FindViewById(Resource.Id.btnSubscript) as ToggleButton;
            m_btnSuperscript = FindViewById(Resource.Id.btnSuperscript) as ToggleButton;
            m_btnBulletList = FindViewById(Resource.Id.btnBulletList) as ToggleButton;
            m_btnNumberedList = FindViewById(Resource.Id.btnNumberedList) as ToggleButton;
            if (!m_isInDataTable)
            {
                m_btnAddToStockSentence = FindViewById(Resource.Id.btnAddStockSentence) as Button;
                m_btnAddToStockSentence.Visibility = ViewStates.Gone;
                m_btnInsertStockSentence = FindViewById(Resource.Id.btnInsertStockSentence) as Button;
                m_btnInsertStockSentence.Visibility = ViewStates.Gone;
            }
            m_btnSentence[0] = FindViewById(Resource.Id.btnSentenceList1) as Button;
            m_btnSentence[1] = FindViewById(Resource.Id.btnSentenceList2) as Button;
            // Sentence buttons stay hidden until SetSentenceTitle gives them a title, and stay
            // disabled until AddSentence puts at least one entry in their list.
            foreach (Button btn in m_btnSentence)
            {
                btn.Visibility = ViewStates.Gone;
                btn.Enabled = false;
            }

            m_btnBold.Click += OnClickBold;
            m_btnItalic.Click += OnClickItalic;
            m_btnSubscript.Click += OnClickSubscript;
            m_btnSuperscript.Click += OnClickSuperscript;
            m_btnBulletList.Click += OnClickBulletList;
            m_btnNumberedList.Click += OnClickNumberedList;
            m_btnSentence[0].Click += OnClickSentence1;
            m_btnSentence[1].Click += OnClickSentence2;
            if (!m_isInDataTable)
            {
                m_btnAddToStockSentence.Click += OnClickAddStockSentence;
                m_btnInsertStockSentence.Click += OnClickInsertStockSentence;
            }
            // KeyPress continues lists on Enter, the Before/After pair keeps styles and list
            // prefixes current, and Touch refreshes the toggles from the spans at the cursor.
            m_etText.KeyPress += OnKeyPress;
            m_etText.BeforeTextChanged += OnBeforeTextChangedListener;
            m_etText.AfterTextChanged += OnAfterTextChangedListener;
            m_etText.Touch += OnTouch;

            // Only the lists are created here; m_adapSentence is filled when a dialog is opened.
            m_lstSentences[0] = new List<ISpanned>();
            m_lstSentences[1] = new List<ISpanned>();
        }

        /// <summary>
        /// Passing true enables both sentence buttons whether or not AddSentence has put anything
        /// in their lists.
        /// </summary>
        public void EnableField(bool isEnabled)
        {
            m_etText.Enabled = isEnabled;
            m_btnBold.Enabled = isEnabled;
            m_btnItalic.Enabled = isEnabled;
            m_btnSubscript.Enabled = isEnabled;
            m_btnSuperscript.Enabled = isEnabled;
            m_btnBulletList.Enabled = isEnabled;
            m_btnNumberedList.Enabled = isEnabled;
            m_btnSentence[0].Enabled = isEnabled;
            m_btnSentence[1].Enabled = isEnabled;
            if (!m_isInDataTable)
            {
                m_btnAddToStockSentence.Enabled = isEnabled;
                m_btnInsertStockSentence.Enabled = isEnabled;
            }
        }

        public void SetSentenceTitle(string sTitle, int iIndex = 0)
        {
            // An index of 2 or more is ignored. An empty title returns early, leaving the button
            // hidden.
            if (iIndex < 2)
            {
                if (sTitle.Length == 0)
                {
                    return;
                }

                m_sTitle[iIndex] = sTitle;
                // The button shows only the first character (for example "Findings" shows "F"),
                // while the full title becomes the dialog heading.
                m_btnSentence[iIndex].Text = sTitle[0].ToString();
                m_btnSentence[iIndex].Visibility = ViewStates.Visible;
            }
        }

        public void SetAddToStockSentence()
        {
            m_btnAddToStockSentence.Visibility = ViewStates.Visible;
        }

        public void SetInsertStockSentence(string title)
        {
            // Replaces the dialog title used for slot 0. The button stays disabled until
            // EnableInsertStockSentence(true) is called.
            m_sTitle[0] = title;
            m_btnInsertStockSentence.Visibility = ViewStates.Visible;
            m_btnInsertStockSentence.Enabled = false;
        }

        public void EnableInsertStockSentence(bool enabled)
        {
            m_btnInsertStockSentence.Enabled = enabled;
        }

        public void AddSentence(ISpanned spanned, int iIndex = 0)
        {
            // Each added sentence enables its button. Entries are appended, so the dialog lists
            // them in the order they were added.
            if (iIndex < 2)
            {
                m_lstSentences[iIndex].Add(spanned);
                m_btnSentence[iIndex].Enabled = true;
            }
        }

        private void OnClickAddStockSentence(object sender, EventArgs e)
        {
            string sHtml = GetHtml();
            // An editor whose HTML is exactly "<p></p>" counts as empty, and nothing is sent to
            // the delegate.
            if (sHtml.Equals("<p></p>"))
            {
                return;
            }
            m_delValidateStockSentence(m_iFieldId, sHtml);
        }

        private void OnClickInsertStockSentence(object sender, EventArgs e)
        {
            // Opens list 0, the same list as the first sentence button.
            OnClickSentence(0);
        }

        private void OnClickSentence1(object sender, EventArgs e)
        {
            OnClickSentence(0);
        }

        private void OnClickSentence2(object sender, EventArgs e)
        {
            OnClickSentence(1);
        }

        /// <summary>
        /// The dialog and adapter are rebuilt on each click, so sentences added since the last
        /// opening appear. The cancel handler adds nothing beyond the dialog's own dismissal.
        /// </summary>
        private void OnClickSentence(int iIndex)
        {
            m_iLastButtonIndexClicked = iIndex;
            AlertDialog.Builder builder = new AlertDialog.Builder(Context);
            builder.SetTitle(m_sTitle[iIndex]);
            m_adapSentence[iIndex] = new AdapterSentence(Context, m_lstSentences[iIndex]);
            builder.SetAdapter(m_adapSentence[iIndex], OnStockSentenceChosen);
            builder.SetNegativeButton(Resource.String.cancel, (e, i) =>
            {
                return;
            });
            builder.Show();
        }

        private void OnStockSentenceChosen(object sender, DialogClickEventArgs e)
        {
            // e.Which is the tapped row. The copy keeps the text, but its character spans are
            // stripped and then re-added from the original as new instances at the same offsets,
            // so the editor does not hold the stored sentence's span objects.
            ISpanned spanned = m_adapSentence[m_iLastButtonIndexClicked].GetItem(e.Which);
            SpannableStringBuilder spb = new SpannableStringBuilder(spanned);
            foreach (Java.Lang.Object span in spb.GetSpans(0, spb.Length(), Java.Lang.Class.FromType(typeof(CharacterStyle))))
            {
                spb.RemoveSpan(span);
            }
            // Positions come from the original sentence; the copy has the same text, so the
            // offsets match.
            foreach (Java.Lang.Object span in spanned.GetSpans(0, spb.Length(), Java.Lang.Class.FromType(typeof(CharacterStyle))))
            {
                CharacterStyle charStyle = span as CharacterStyle;
                spb.SetSpan(CloneSpan(charStyle), spanned.GetSpanStart(charStyle), spanned.GetSpanEnd(charStyle), SpanTypes.ExclusiveExclusive);
            }

            // Replace overwrites the selection, or inserts at the caret when start equals end.
            int iStart = m_etText.SelectionStart;
            int iEnd = m_etText.SelectionEnd;
            // Replace raises the text-change callbacks before it returns, so the flag must be set
            // around it to stop the after-change handler from restyling the inserted text.
            m_bAddingStockSentence = true;
            m_etText.EditableText.Replace(iStart, iEnd, spb);
            m_bAddingStockSentence = false;
        }

        /// <summary>
        /// On finger-up the event is passed to the EditText first so the cursor moves, and only
        /// then are the toggles read from the new position. Marking it handled stops a second
        /// default pass. All other actions are left to default handling.
        /// </summary>
        private void OnTouch(object sender, View.TouchEventArgs e)
        {
            if (e.Event.Action == MotionEventActions.Up)
            {
                m_etText.OnTouchEvent(e.Event);
                e.Handled = true;
                UpdateButtonsByCursorPos();
                return;
            }
            e.Handled = false;
            return;
        }
        #region public methods
        public void SetTextAttributes(Context context, Color colour, Color backgroundColour, int style, int size)
        {
            m_etText.SetTextAppearance(style);
            m_etText.SetTextColor(colour);
            m_etText.SetTextSize(ComplexUnitType.Sp, size);
            m_etText.SetSingleLine(false);
            m_etText.SetMinLines(4);
            m_etText.SetHorizontallyScrolling(false);
            m_etText.SetPadding(2, 5, 2, 5);
            // The editor takes half of the screen width, for example 540 px on a 1080 px display.
            int iWidth = Resources.DisplayMetrics.WidthPixels;
            LayoutParams lp = new LinearLayout.LayoutParams(iWidth / 2, ViewGroup.LayoutParams.WrapContent);
            m_etText.LayoutParameters = lp;
        }
        /// <summary>
        /// no set text, as HTML is being fed in
        /// </summary>
        public void SetLayoutAttributes(Context context, LinearLayout.LayoutParams layoutParams)
        {
            m_widgetLayout.LayoutParameters = layoutParams;
            m_widgetLayout.SetPadding(5, 5, 5, 5);
        }

        /// <summary>
        /// The handlers are attached to the inner EditText, so they run alongside this control's
        /// own Before/After listeners. TextChanged fires between those two.
        /// </summary>
        public void SetEventHandlers(EventHandler<Android.Text.TextChangedEventArgs> eventHandlerTextChanged, EventHandler<FocusChangeEventArgs> eventHandlerFocusChanged)
        {
            m_etText.TextChanged += eventHandlerTextChanged;
            m_etText.FocusChange += eventHandlerFocusChanged;
        }


        #endregion

        #region  Event register Methods
        /// <summary>
        ///  updates the state of the toggle buttons based on the position of the cursor within the
        /// </summary>
        private void UpdateButtonsByCursorPos()
        {
            m_btnBold.Checked = false;
            m_btnItalic.Checked = false;
            m_btnSubscript.Checked = false;
            m_btnSuperscript.Checked = false;
            m_btnBulletList.Checked = false;
            m_btnNumberedList.Checked = false;

            int iSelectionStart = Android.Text.Selection.GetSelectionStart(m_etText.TextFormatted);
            Java.Lang.Object[] style = (m_etText.EditableText).GetSpans(iSelectionStart, iSelectionStart, Java.Lang.Class.FromType(typeof(CharacterStyle)));
            StyleSpan styleSpan;
            SubscriptSpan subSpan;
            SuperscriptSpan superSpan;

            for (int i = 0; i < style.Length; i++)
            {
                styleSpan = style[i] as StyleSpan;
                if (styleSpan != null && styleSpan.Style == TypefaceStyle.Bold)
                {
                    m_btnBold.Checked = true;
                }
                if (styleSpan != null && styleSpan.Style == TypefaceStyle.Italic)
                {
                    m_btnItalic.Checked = true;
                }
                subSpan = style[i] as SubscriptSpan;
                if (subSpan != null)
                {
                    m_btnSubscript.Checked = true;
                }
                superSpan = style[i] as SuperscriptSpan;
                if (superSpan != null)
                {
                    m_btnSuperscript.Checked = true;
                }
            }

            // updating the state of the list buttons
            HtmlTextBuilder.BulletingType bulletingType = GetStartOfLineBullet(iSelectionStart);
            if (bulletingType == HtmlTextBuilder.BulletingType.Bullet)
            {
                m_btnBulletList.Checked = true;
            }
            else if (bulletingType == HtmlTextBuilder.BulletingType.Number)
            {
                m_btnNumberedList.Checked = true;
            }
        }

        /// <summary>
        /// goes to the beginning of teh  line when a bullet
        /// </summary>
        private HtmlTextBuilder.BulletingType GetStartOfLineBullet(int iPtr)
        {
            IEditable ieEditable = m_etText.EditableText;
            if (ieEditable.Length() < 3)
            {
                return HtmlTextBuilder.BulletingType.None;
            }
            if (iPtr >= ieEditable.Length())
            {
                if (iPtr > 0)
                {
                    iPtr--;
                }
            }
            if (ieEditable.CharAt(iPtr) == '\n')
            {
                iPtr--;
            }
            while (iPtr > 0 && ieEditable.CharAt(iPtr) != '\n')
            {
                iPtr--;
            }
            // The walk stops on the previous '\n', so the pointer moves one past it to reach the
            // line's first character. At 0, the line already starts there.
            if (iPtr != 0)
            {
                iPtr++;
            }
            return GetBulletingTypeAtPos(iPtr);
        }

        /// <summary>
        /// rechecks whether the line at a given position is bulleted
        /// </summary>
        private HtmlTextBuilder.BulletingType GetBulletingTypeAtPos(int iPtr)
        {
            IEditable ieEditable = m_etText.EditableText;
            if (iPtr < ieEditable.Length() - 2 && ieEditable.CharAt(iPtr) == '\t' && ieEditable.CharAt(iPtr + 1) == '•' && ieEditable.CharAt(iPtr + 2) == '\t')
            {
                return HtmlTextBuilder.BulletingType.Bullet;
            }
            else if (iPtr < ieEditable.Length() - 3 && ieEditable.CharAt(iPtr) == '\t' && ieEditable.CharAt(iPtr + 2) == '.' && ieEditable.CharAt(iPtr + 3) == '\t')
            {
                m_iGetBulletingTypeNumberDigits = 1;
                return HtmlTextBuilder.BulletingType.Number;
            }
            int iDotPos;
            // A two-digit number prefix is "\t12.\t", five chars. iDotPos is assigned inside
            // the condition and points at the dot.
            if (iPtr < ieEditable.Length() - 4 && ieEditable.CharAt(iPtr) == '\t' && ieEditable.CharAt(iDotPos = iPtr + 3) == '.' && ieEditable.CharAt(iDotPos + 1) == '\t')
            {
                m_iGetBulletingTypeNumberDigits = 2;
                return HtmlTextBuilder.BulletingType.Number;
            }
            return HtmlTextBuilder.BulletingType.None;
        }

        private void OnClickNumberedList(object sender, EventArgs e)
        {
            m_btnBulletList.Checked = false;
            // ChangeList either removes any list found in the lines of the selection or applies
            // this type. Clearing the other toggle keeps only one list button checked.
            ChangeList(HtmlTextBuilder.BulletingType.Number);
        }

        private void OnClickBulletList(object sender, EventArgs e)
        {
            m_btnNumberedList.Checked = false;
            ChangeList(HtmlTextBuilder.BulletingType.Bullet);
        }

        private void OnKeyPress(object sender, View.KeyEventArgs e)
        {
            // The list type is read from SelectionStart - 1, on the line where Enter was pressed,
            // before the EditText processes the key. If that line was a list item, the line the
            // cursor lands on gets a prefix of the same type, and numbering is then corrected by
            // the after-change pass.
            if ((e.KeyCode == Keycode.Enter) && e.Event.Action == KeyEventActions.Up)
            {
                HtmlTextBuilder.BulletingType bulletingType = GetStartOfLineBullet(m_etText.SelectionStart - 1);
                m_etText.OnKeyUp(e.KeyCode, e.Event);
                if (bulletingType != HtmlTextBuilder.BulletingType.None)
                {
                    int iSelectionStart = m_etText.SelectionStart;
                    int iSelectionEnd = m_etText.SelectionEnd;
                    AdjustListSpanRange(ref iSelectionStart, ref iSelectionEnd, iSelectionStart, iSelectionEnd);
                    ApplyListSpan(bulletingType, iSelectionStart, iSelectionEnd);
                }
                // Enter key-up is marked handled because OnKeyUp has already been called on the
                // EditText. All other keys go to default handling.
                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }

        private void OnBeforeTextChangedListener(object sender, Android.Text.TextChangedEventArgs e)
        {
            m_iBeforeChangeCursorPos = m_etText.SelectionStart;
            m_iBeforeChangeLength = m_etText.Length();
        }

        /// <summary>
        /// herhe is where the character style has to be applied
        /// </summary>
        private void OnAfterTextChangedListener(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            int iBeforeChangeCursorPos = m_iBeforeChangeCursorPos;
            int iAfterChangeCursorPos = m_etText.SelectionStart;
            // Taking the min and max keeps the range ordered even when the cursor moved backwards.
            int iStart = iAfterChangeCursorPos < iBeforeChangeCursorPos ? iAfterChangeCursorPos : iBeforeChangeCursorPos;
            int iEnd = iAfterChangeCursorPos < iBeforeChangeCursorPos ? iBeforeChangeCursorPos : iAfterChangeCursorPos;

            // Styles run even in nested passes; only the list maintenance below is guarded against
            // re-entry.
            if (!m_bAddingStockSentence)
            {
                SplitApplyOrExtendSpan(iStart, iEnd, new StyleSpan(TypefaceStyle.Bold), m_btnBold.Checked);
                SplitApplyOrExtendSpan(iStart, iEnd, new StyleSpan(TypefaceStyle.Italic), m_btnItalic.Checked);
                SplitApplyOrExtendSpan(iStart, iEnd, new SubscriptSpan(), m_btnSubscript.Checked);
                SplitApplyOrExtendSpan(iStart, iEnd, new SuperscriptSpan(), m_btnSuperscript.Checked);
            }

            if (m_bDoingListOperation)
            {
                return;
            }
            m_bDoingListOperation = true;
            UpdateAllListItems();
            m_bDoingListOperation = false;
            // After ordinary one-character typing, the toggles stay as the user set them. Any
            // other cursor change re-reads them from the spans.
            if (iAfterChangeCursorPos != iBeforeChangeCursorPos + 1)
            {
                UpdateButtonsByCursorPos();
            }

            if (AfterTextChanged != null)
            {
                AfterTextChanged(this, e);
            }
        }

        /// <summary>
        /// applies, extends or removes a style over the changed range, splitting it where needed
        /// </summary>
        private void SplitApplyOrExtendSpan(int iStart, int iEnd, CharacterStyle style, bool bApplyingStyle)
        {
            IEditable ieEditable = m_etText.EditableText;
            if (m_iBeforeChangeLength > ieEditable.Length())
            {
                return;
            }
            Java.Lang.Object[] spans = ieEditable.GetSpans(iStart, iEnd, style.Class);
            CharacterStyle toModify = null;
            for (int i = 0; i < spans.Length; i++)
            {
                if (style is StyleSpan && spans[i] is StyleSpan)
                {
                    if ((style as StyleSpan).Style == (spans[i] as StyleSpan).Style)
                    {
                        toModify = spans[i] as CharacterStyle;
                    }
                }
                else
                {
                    toModify = spans[i] as CharacterStyle;
                }
            }
            // With no matching span, the range is styled only if the toggle is on.
            if (toModify == null)
            {
                if (bApplyingStyle)
                {
                    m_etText.EditableText.SetSpan(style, iStart, iEnd, SpanTypes.ExclusiveExclusive);
                }
            }
            else
            {
                int iSpanStart = ieEditable.GetSpanStart(toModify);
                int iSpanEnd = ieEditable.GetSpanEnd(toModify);
                if (iStart < iSpanStart)
                {
                    iSpanStart = iStart;
                }
                if (iEnd > iSpanEnd)
                {
                    iSpanEnd = iEnd;
                }
                // When applying, the old span is swapped for one covering the union; for example
                // bold 0..10 with typing at 10..11 becomes bold 0..11. When the toggle is off, the
                // range is cut out instead, so a character typed inside bold text with bold off
                // splits the span.
                if (bApplyingStyle)
                {
                    ieEditable.RemoveSpan(toModify);
                    ieEditable.SetSpan(style, iSpanStart, iSpanEnd, SpanTypes.ExclusiveExclusive);
                }
                else
                {
                    RemoveOrSplitSpan(toModify, iStart, iEnd);
                }
            }
        }

        /// <summary>
        /// applies a style, or extends the range of a style and avoids duplication of styles, and also merges styles separated by the length of the text now having grown
        /// should not be used to remove styles
        /// </summary>
        private void ApplyOrExtendSpan(int iStart, int iEnd, CharacterStyle style)
        {
            IEditable ieEditable = m_etText.EditableText;
            if (m_iBeforeChangeLength > ieEditable.Length())
            {
                return;
            }
            Java.Lang.Object[] spans = ieEditable.GetSpans(iStart, iEnd, style.Class);
            Java.Lang.Object toModify = null;
            for (int i = 0; i < spans.Length; i++)
            {
                if (style is StyleSpan && spans[i] is StyleSpan)
                {
                    if ((style as StyleSpan).Style == (spans[i] as StyleSpan).Style)
                    {
                        toModify = spans[i];
                    }
                }
                else
                {
                    toModify = spans[i];
                }
            }
            if (toModify == null)
            {
                m_etText.EditableText.SetSpan(style, iStart, iEnd, SpanTypes.ExclusiveExclusive);
            }
            else
            {
                int iSpanStart = ieEditable.GetSpanStart(toModify);
                int iSpanEnd = ieEditable.GetSpanEnd(toModify);
                if (iStart < iSpanStart)
                {
                    iSpanStart = iStart;
                }
                if (iEnd > iSpanEnd)
                {
                    iSpanEnd = iEnd;
                }
                ieEditable.RemoveSpan(toModify);
                ieEditable.SetSpan(style, iSpanStart, iSpanEnd, SpanTypes.ExclusiveExclusive);
            }
        }

        /// <summary>
        /// removes partial lists, if a list type was partially selected, there could be a mixture of lists on each line
        /// </summary>
        private void RemovePartialLists()
        {
            IEditable ieEditable = m_etText.EditableText;
            Java.Lang.Object[] aListItemSpans = ieEditable.GetSpans(0, ieEditable.Length(), Java.Lang.Class.FromType(typeof(ListItemSpan)));
            foreach (Java.Lang.Object span in aListItemSpans)
            {
                int iSpanStart = ieEditable.GetSpanStart(span);
                HtmlTextBuilder.BulletingType bulletingType = GetBulletingTypeAtPos(iSpanStart);
                if (bulletingType == HtmlTextBuilder.BulletingType.None)
                {
                    int iSpanEnd = ieEditable.GetSpanEnd(span);
                    ieEditable.RemoveSpan(span);
                    // This deletion raises a nested after-change pass, which skips list work
                    // because m_bDoingListOperation is set.
                    ieEditable.Replace(iSpanStart, iSpanEnd, "");
                }
            }
        }

        /// <summary>
        /// corrects the numbered lists so they don't contain gaps or out of order numbers after editing
        /// </summary>
        private void UpdateAllListItems()
        {
            // Broken prefixes go first so that renumbering sees only complete ones.
            RemovePartialLists();
            UpdateListItemNumbers();
        }

        /// <summary>
        /// Visits each line start in turn. Consecutive numbered lines get 1, 2, 3 and so on, and
        /// any other line, bulleted ones included, resets the count to 1. The replace length comes
        /// from the digit count just matched; for example, "\t9.\t" (4 characters) on the tenth
        /// item becomes "\t10.\t" (5 characters).
        /// </summary>
        private void UpdateListItemNumbers()
        {
            IEditable ieEditable = m_etText.EditableText;
            int iCurrentNumber = 1;
            for (int i = 0; i < ieEditable.Length(); i++)
            {
                HtmlTextBuilder.BulletingType bulletingType = GetBulletingTypeAtPos(i);
                if (bulletingType == HtmlTextBuilder.BulletingType.Number)
                {
                    ieEditable.Replace(i, m_iGetBulletingTypeNumberDigits + 3 + i, "\t" + iCurrentNumber++ + ".\t");
                }
                else
                {
                    iCurrentNumber = 1;
                }
                // Moves i onto the line's '\n', so the for loop's increment lands on the next
                // line's first character.
                while (i < ieEditable.Length() && ieEditable.CharAt(i) != '\n')
                {
                    i++;
                }
            }
        }

        private void OnClickSuperscript(object sender, EventArgs e)
        {
            // Subscript and superscript exclude each other: ChangeNonListSpan cuts the opposite
            // span out of the selection, and the opposite toggle is cleared here.
            ChangeNonListSpan(new SuperscriptSpan(), m_btnSuperscript);
            m_btnSubscript.Checked = false;
        }

        private void OnClickSubscript(object sender, EventArgs e)
        {
            ChangeNonListSpan(new SubscriptSpan(), m_btnSubscript);
            m_btnSuperscript.Checked = false;
        }

        private void OnClickItalic(object sender, EventArgs e)
        {
            ChangeNonListSpan(new StyleSpan(TypefaceStyle.Italic), m_btnItalic);
        }

        private void OnClickBold(object sender, EventArgs e)
        {
            ChangeNonListSpan(new StyleSpan(TypefaceStyle.Bold), m_btnBold);
        }

        /// <summary>
        /// Acts only on a non-empty selection. With just a caret, the toggle's new state is used
        /// only by the after-change handler for the next typed text. Same-kind spans, and an
        /// opposite sub/superscript, are cut out of the selection. Example: bold 0..6 with 2..4
        /// selected becomes bold 0..2 and 4..6, and the button is unchecked.
        /// </summary>
        private void ChangeNonListSpan(CharacterStyle style, ToggleButton btn)
        {
            int iSelectionStart = m_etText.SelectionStart;
            int iSelectionEnd = m_etText.SelectionEnd;
            if (iSelectionStart < iSelectionEnd)
            {
                IEditable ieEditable = m_etText.EditableText;
                Java.Lang.Object[] charStyleArray = ieEditable.GetSpans(iSelectionStart, iSelectionEnd, Java.Lang.Class.FromType(typeof(CharacterStyle)));
                bool removingStyle = false;
                for (int i = 0; i < charStyleArray.Length; i++)
                {
                    CharacterStyle charStyle = charStyleArray[i] as CharacterStyle;

                    if (charStyle != null)
                    {
                        StyleSpan styleSpan = charStyle as StyleSpan;
                        bool remove = false;

                        if (styleSpan != null)
                        {
                            StyleSpan requestedStyleSpan = style as StyleSpan;
                            if (requestedStyleSpan != null && styleSpan.Style == requestedStyleSpan.Style)
                            {
                                remove = true;
                                removingStyle = true;
                            }
                        }
                        else if ((charStyle is SubscriptSpan && style is SuperscriptSpan) || (charStyle is SuperscriptSpan && style is SubscriptSpan))
                        {
                            remove = true;
                        }
                        else if (charStyle.Class == style.Class)
                        {
                            remove = true;
                            removingStyle = true;
                        }
                        if (remove)
                        {
                            RemoveOrSplitSpan(charStyle, iSelectionStart, iSelectionEnd);
                        }
                    }
                }
                // If a same-kind span was found, the click counts as a removal and no new span is
                // set.
                if (!removingStyle)
                {
                    ieEditable.SetSpan(style, iSelectionStart, iSelectionEnd, SpanTypes.ExclusiveExclusive);
                    return;
                }
                else
                {
                    btn.Checked = false;
                    return;
                }
            }
        }

        /// <summary>
        /// removes styles, splitting them in two if needed
        /// </summary>
        private void RemoveOrSplitSpan(CharacterStyle charstyle, int iSelectionStart, int iSelectionEnd)
        {
            IEditable ieEditable = m_etText.EditableText;
            CharacterStyle spanBefore = null;
            CharacterStyle spanAfter = null;
            int iSpanStart = ieEditable.GetSpanStart(charstyle);
            int iSpanEnd = ieEditable.GetSpanEnd(charstyle);
            if (iSpanStart < iSelectionStart)
            {
                spanBefore = CloneSpan(charstyle);
            }
            if (iSpanEnd > iSelectionEnd)
            {
                spanAfter = CloneSpan(charstyle);
            }
            ieEditable.RemoveSpan(charstyle);
            if (spanBefore != null)
            {
                ieEditable.SetSpan(spanBefore, iSpanStart, iSelectionStart, SpanTypes.ExclusiveExclusive);
            }
            if (spanAfter != null)
            {
                ieEditable.SetSpan(spanAfter, iSelectionEnd, iSpanEnd, SpanTypes.ExclusiveExclusive);
            }
        }

        /// <summary>
        /// Returns a new instance of the same kind for bold, italic, subscript and superscript. Any
        /// other span, including other StyleSpan typefaces, gives null.
        /// </summary>
        private CharacterStyle CloneSpan(CharacterStyle charstyle)
        {
            if (charstyle is StyleSpan)
            {
                if ((charstyle as StyleSpan).Style == TypefaceStyle.Bold)
                {
                    return new StyleSpan(TypefaceStyle.Bold);
                }
                else if ((charstyle as StyleSpan).Style == TypefaceStyle.Italic)
                {
                    return new StyleSpan(TypefaceStyle.Italic);
                }
            }
            else if (charstyle is SuperscriptSpan)
            {
                return new SuperscriptSpan();
            }
            else if (charstyle is SubscriptSpan)
            {
                return new SubscriptSpan();
            }
            return null;
        }

        /// <summary>
        /// Orders the selection and widens it to line starts. If any prefix is removed, the click
        /// acts as an off-toggle and nothing is applied. So pressing Number on a bulleted line
        /// first removes the bullets, and a second press adds numbers.
        /// </summary>
        private void ChangeList(HtmlTextBuilder.BulletingType eType)
        {
            int iSelectionStart = m_etText.SelectionStart;
            int iSelectionEnd = m_etText.SelectionEnd;
            if (iSelectionStart > iSelectionEnd)
            {
                int iHolder = iSelectionEnd;
                iSelectionEnd = iSelectionStart;
                iSelectionStart = iHolder;
            }
            IEditable ieEditable = m_etText.EditableText;
            AdjustListSpanRange(ref iSelectionStart, ref iSelectionEnd, iSelectionStart, iSelectionEnd);
            bool bRemovedList = false;
            if (iSelectionStart <= iSelectionEnd)
            {
                bRemovedList = RemoveListSpan(iSelectionStart, iSelectionEnd);
            }
            if (bRemovedList)
            {
                m_btnBulletList.Checked = false;
                m_btnNumberedList.Checked = false;
                return;
            }
            ApplyListSpan(eType, iSelectionStart, iSelectionEnd);
        }

        /// <summary>
        ///  remove a list if the start and end selection range encompasses any part of it
        /// </summary>
        private bool RemoveListSpan(int iSelectionStart, int iSelectionEnd)
        {
            IEditable ieEditable = m_etText.EditableText;
            int iSelectionStartCopy = iSelectionStart;
            int iSelectionEndCopy = iSelectionEnd;
            Java.Lang.Object[] aListSpans = ieEditable.GetSpans(iSelectionStartCopy, iSelectionEndCopy, Java.Lang.Class.FromType(typeof(ListItemSpan)));
            foreach (Java.Lang.Object span in aListSpans)
            {
                ieEditable.RemoveSpan(span);
            }
            bool bRemoved = false;
            for (int i = iSelectionStartCopy; i < iSelectionEndCopy; i++)
            {
                if (i < ieEditable.Length() - 2 && ieEditable.CharAt(i) == '\t' && ieEditable.CharAt(i + 1) == '•' && ieEditable.CharAt(i + 2) == '\t')
                {
                    RemoveBullet(ieEditable, i, 3, ref iSelectionEndCopy, ref bRemoved);
                }
                else if (i < ieEditable.Length() - 3 && ieEditable.CharAt(i) == '\t' && ieEditable.CharAt(i + 2) == '.' && ieEditable.CharAt(i + 3) == '\t')
                {
                    RemoveBullet(ieEditable, i, 4, ref iSelectionEndCopy, ref bRemoved);
                }
                else if (i < ieEditable.Length() - 4 && ieEditable.CharAt(i) == '\t' && ieEditable.CharAt(i + 3) == '.' && ieEditable.CharAt(i + 4) == '\t')
                {
                    RemoveBullet(ieEditable, i, 5, ref iSelectionEndCopy, ref bRemoved);
                }
            }
            return bRemoved;
        }

        /// <summary>
        /// Deletes iCount characters at iPtr, shortens the caller's end to match, and records that
        /// something was removed.
        /// </summary>
        private void RemoveBullet(IEditable str, int iPtr, int iCount, ref int iSpanEnd, ref bool bRemoved)
        {
            str.Replace(iPtr, iPtr + iCount,"");
            iSpanEnd -= iCount;
            bRemoved = true;
        }

        /// <summary>
        /// expand the selection range for bulleting state a whole line
        /// </summary>
        private void AdjustListSpanRange(ref int iSpanStart, ref int iSpanEnd, int iSelectionStart, int iSelectionEnd)
        {
            IEditable curText = m_etText.EditableText;
            if (curText.Length() == 0)
            {
                return;
            }
            iSpanStart = iSelectionStart;
            iSpanEnd = iSelectionEnd;
            while (iSpanStart >= curText.Length())
            {
                iSpanStart--;
            }
            while (iSpanEnd >= curText.Length())
            {
                iSpanEnd--;
            }
            if (curText.CharAt(iSpanStart) == '\n' && iSelectionStart == iSelectionEnd && iSelectionStart < curText.Length())
            {
                iSpanStart--;
                iSpanEnd--;
            }
            while (iSpanStart > 0 && curText.CharAt(iSpanStart) != '\n')
            {
                iSpanStart--;
            }
            // Stepping back from a '\n' at 0 can leave -1, so the start is reset to 0.
            if (iSpanStart < 0)
            {
                iSpanStart = 0;
            }
        }

        /// <summary>
        /// Inserts a prefix at position 0 or just after each '\n' in the range, and marks it with a
        /// ListItemSpan. After each insert, both i and the end move forward by the prefix length,
        /// so the loop skips the new text and still reaches the original end.
        /// </summary>
        private void ApplyListSpan(HtmlTextBuilder.BulletingType eType, int iSelectionStart, int iSelectionEnd)
        {
            string toInsert;
            IEditable ieEditable = m_etText.EditableText;
            int iListStart = iSelectionStart;
            int iListEnd = iSelectionEnd;
            for (int i = iListStart; i <= iListEnd; i++)
            {
                if (i == 0 || ieEditable.CharAt(i) == '\n')
                {
                    if (eType == HtmlTextBuilder.BulletingType.Bullet)
                    {
                        toInsert = "\t\u2022\t";
                    }
                    else
                    {
                        // Every numbered item starts as "1."; UpdateListItemNumbers writes the
                        // real numbers during the after-change pass that the insert triggers.
                        toInsert = "\t1.\t";
                    }
                    int iPos = i + (i == 0 ? 0 : 1);
                    ieEditable.Insert(iPos, toInsert);
                    ieEditable.SetSpan(new ListItemSpan(), iPos, iPos + toInsert.Length, SpanTypes.ExclusiveExclusive);
                    i += toInsert.Length;
                    iListEnd += toInsert.Length;
                }
            }
        }
        #endregion

        /// <summary>
        /// Changes no drawing. It only marks prefix text so that RemoveListSpan and
        /// RemovePartialLists can find the prefixes by span type.
        /// </summary>
        private class ListItemSpan : CharacterStyle
        {
            public override void UpdateDrawState(TextPaint tp)
            {
            }
        }

        #region styling and text mutual control methods
        /// <summary>
        /// The conversion is done entirely by HtmlTextBuilder from the current editable text, spans
        /// and list prefixes included.
        /// </summary>
        public string GetHtml()
        {
            return HtmlTextBuilder.GetHtml(m_etText.EditableText);
        }

        public string Hint
        {
            get { return m_etText.Hint; }
            set { m_etText.Hint = value; }
        }

        /// <summary>
        /// The plain-text getter drops the spans; use TextFormatted to read or set the styled
        /// content.
        /// </summary>
        public string Text
        {
            get { return m_etText.Text; }
            set { m_etText.Text = value; }
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get { return m_etText.TextFormatted; }
            set { m_etText.TextFormatted = value; }
        }
        #endregion
        #region Structures
        /// <summary>
        /// The signature OnClickAddStockSentence calls with the field id from SetReportData and the
        /// editor's HTML.
        /// </summary>
        public delegate void ValidateStockSentence(int fieldId, string text);
        public delegate void AfterTextChangedHandler(object sender, Android.Text.AfterTextChangedEventArgs e);
        #endregion
    }
}
