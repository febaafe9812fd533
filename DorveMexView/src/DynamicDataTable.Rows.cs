using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

using Android.App;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;

using CustomUIElements;
using DatabaseUtility;

using CalbeRel;

using DataTablesCompleteData = CalbeRel.JointDataTable.DataTablesCompleteData;


namespace DorveMexView
{
    partial class DynamicDataTable
    {
        /// <summary>
        /// Bookkeeping fields: CreateNewDataRow fills them and UpdateDatabase stamps the modified
        /// ones, so they are shown but not edited.
        /// </summary>
        private static readonly HashSet<string> s_readOnlyFieldNames = new HashSet<string>
        {
            "id", "assessment_id", "reference", "created_by_id", "created_by_name", "created_date",
            "modified_by_id", "modified_by_name", "modified_date"
        };

        /// <summary>
        /// The last edit queued for saving. Each edit is written after the one before it, so the
        /// last value entered is the one kept.
        /// </summary>
        private static Task s_lastSave = Task.CompletedTask;

        /// <summary>
        /// Builds the TableRow of one stored row from its items, one per field. Each item with
        /// Column == 1 gets an editor for its field type at layout column Order - 1, under its
        /// header, and every edit is saved at once. In delete mode a tick box follows in the next
        /// column; ticking or unticking it passes the row's RowId and RawId to addRowToList.
        /// </summary>
        private static TableRow AddDataRows(List<DataTablesCompleteData> rowItems, Context context, User user, bool deleteMode, Constants.AddRowIdToList addRowToList)
        {
            TableRow row = new TableRow(context);
            row.LayoutParameters = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            // A TableRow places its children left to right, so the cells are added in column order
            int columnCount = 0;
            foreach (DataTablesCompleteData item in rowItems.Where(i => i.Column == 1).OrderBy(i => i.Order))
            {
                View cell = CreateDataCell(item, rowItems, context, user);
                cell.LayoutParameters = new TableRow.LayoutParams(item.Order - 1)
                {
                    Width = ViewGroup.LayoutParams.MatchParent,
                    Height = ViewGroup.LayoutParams.MatchParent,
                };
                cell.SetPadding(2, 10, 2, 10);
                row.AddView(cell);

                columnCount = item.Order - 1;
            }

            if (deleteMode && rowItems.Count > 0)
            {
                // Every item of a row holds the row's RowId (-1 for a local row) and RawId
                DataTablesCompleteData rowItem = rowItems[0];

                CheckBox cbDelete = new CheckBox(context);
                cbDelete.LayoutParameters = new TableRow.LayoutParams(columnCount + 1)
                {
                    Width = ViewGroup.LayoutParams.MatchParent,
                    Height = ViewGroup.LayoutParams.MatchParent,
                };
                cbDelete.Gravity = GravityFlags.Center;
                cbDelete.CheckedChange += (sender, e) =>
                {
                    addRowToList(rowItem.RowId, rowItem.RawId, e.IsChecked);
                };
                row.AddView(cbDelete);
            }

            return row;
        }

        /// <summary>
        /// Makes the view showing one item's value: text boxes for int, string and textarea, a
        /// spinner for dropdown and radio buttons for radio (showing each option's value, storing
        /// its key), a date that opens a picker for datetime and a tick box ("1" or "0") for
        /// checkbox.
        /// </summary>
        private static View CreateDataCell(DataTablesCompleteData item, List<DataTablesCompleteData> rowItems, Context context, User user)
        {
            if (s_readOnlyFieldNames.Contains(item.FieldName))
            {
                TextView tvValue = new TextView(context);
                tvValue.Text = item.FieldType == "datetime" ? GetDisplayDate(item.Value) : item.Value;
                return tvValue;
            }

            switch (item.FieldType)
            {
                case "int":
                case "string":
                    EditText etValue = new EditText(context);
                    etValue.Text = item.Value;
                    if (item.FieldType == "int")
                    {
                        etValue.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagSigned;
                    }
                    else
                    {
                        etValue.InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences;
                    }
                    // A missing max_length is stored as -1, an unreadable one as 0
                    if (item.MaxLength > 0)
                    {
                        etValue.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(item.MaxLength) });
                    }
                    etValue.AfterTextChanged += (sender, e) =>
                    {
                        SaveDataCell(context, user, rowItems, item, etValue.Text);
                    };
                    return etValue;

                case "textarea":
                    EditTextHtml ethValue = new EditTextHtml(context, true);
                    ethValue.TextFormatted = HtmlText.FromHtml(item.Value ?? string.Empty);
                    ethValue.AfterTextChanged += (sender, e) =>
                    {
                        SaveDataCell(context, user, rowItems, item, ethValue.GetHtml());
                    };
                    return ethValue;

                case "dropdown":
                    List<KeyValuePair<string, string>> dropdownOptions = ReadOptions(item.Options);
                    Spinner spValue = new Spinner(context);
                    ArrayAdapter<string> adapter = new ArrayAdapter<string>(context, Android.Resource.Layout.SimpleSpinnerItem,
                        dropdownOptions.Select(option => option.Value).ToList());
                    spValue.Adapter = adapter;
                    int iSelected = dropdownOptions.FindIndex(option => option.Key == item.Value);
                    if (iSelected >= 0)
                    {
                        spValue.SetSelection(iSelected);
                    }
                    spValue.ItemSelected += (sender, e) =>
                    {
                        SaveDataCell(context, user, rowItems, item, dropdownOptions[e.Position].Key);
                    };
                    return spValue;

                case "radio":
                    RadioGroup rgValue = new RadioGroup(context);
                    rgValue.Orientation = Orientation.Horizontal;
                    foreach (KeyValuePair<string, string> option in ReadOptions(item.Options))
                    {
                        RadioButton rbOption = new RadioButton(context);
                        rbOption.Text = option.Value;
                        rbOption.Checked = option.Key == item.Value;
                        rbOption.Click += (sender, e) =>
                        {
                            SaveDataCell(context, user, rowItems, item, option.Key);
                        };
                        rgValue.AddView(rbOption);
                    }
                    return rgValue;

                case "datetime":
                    TextView tvDate = new TextView(context);
                    tvDate.Text = GetDisplayDate(item.Value);
                    tvDate.SetHint(Resource.String.select_date);
                    tvDate.Clickable = true;
                    tvDate.Click += (sender, e) =>
                    {
                        // An unset date opens the picker on today
                        DateTime date = ReadDate(item.Value) ?? DateTime.Now;
                        DatePickerDialog dialog = new DatePickerDialog(context, (s, args) =>
                        {
                            tvDate.Text = ConvertDateToDisplayString(args.Date);
                            SaveDataCell(context, user, rowItems, item, ConvertDateToString(args.Date));
                        }, date.Year, date.Month - 1, date.Day);
                        dialog.Show();
                    };
                    return tvDate;

                case "checkbox":
                    CheckBox cbValue = new CheckBox(context);
                    cbValue.Checked = item.Value == "1";
                    cbValue.Click += (sender, e) =>
                    {
                        SaveDataCell(context, user, rowItems, item, cbValue.Checked ? "1" : "0");
                    };
                    return cbValue;

                default:
                    TextView tvOther = new TextView(context);
                    tvOther.Text = item.Value;
                    return tvOther;
            }
        }

        /// <summary>
        /// Saves an edited value unless it is the value already held, which also ignores the
        /// selection events a spinner raises for the value it was given.
        /// </summary>
        private static void SaveDataCell(Context context, User user, List<DataTablesCompleteData> rowItems, DataTablesCompleteData item, string newValue)
        {
            if (newValue == item.Value)
            {
                return;
            }

            item.Value = newValue;
            s_lastSave = SaveAfterAsync(s_lastSave, context, user, rowItems, item._id, newValue);
        }

        private static async Task SaveAfterAsync(Task previousSave, Context context, User user, List<DataTablesCompleteData> rowItems, long uniqueId, string newValue)
        {
            await previousSave;

            string sError = null;
            try
            {
                if (!await UpdateDatabase(user, rowItems, uniqueId, newValue))
                {
                    sError = "Could not update table DataTablesData";
                }
            }
            catch (Exception exception)
            {
                // Caught so that later edits are still saved after this one
                sError = exception.Message;
            }

            if (sError != null)
            {
                Toast.MakeText(context, sError, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// The options of a dropdown or radio field, read from the field's XML kept in Options: each
        /// "option" element's key is the stored value, and its value the text shown.
        /// </summary>
        private static List<KeyValuePair<string, string>> ReadOptions(string optionsXml)
        {
            List<KeyValuePair<string, string>> options = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(optionsXml))
            {
                return options;
            }

            XmlDocument optionsXmlDoc = new XmlDocument();
            optionsXmlDoc.LoadXml(optionsXml);
            foreach (XmlNode optionNode in optionsXmlDoc.GetElementsByTagName("option"))
            {
                string key = XmlParser.GetFirstItemByTag(optionNode, "key");
                string value = XmlParser.GetFirstItemByTag(optionNode, "value") ?? key;
                options.Add(new KeyValuePair<string, string>(key, value));
            }

            return options;
        }

        /// <summary>
        /// Reads a stored date; the zero-date marker, an empty value or an unreadable one gives
        /// null.
        /// </summary>
        private static DateTime? ReadDate(string databaseTime)
        {
            try
            {
                DateTime date = ConvertDateFromDatabase(databaseTime ?? string.Empty);
                return date == new DateTime() ? (DateTime?)null : date;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static string GetDisplayDate(string databaseTime)
        {
            DateTime? date = ReadDate(databaseTime);
            return date.HasValue ? ConvertDateToDisplayString(date.Value) : string.Empty;
        }
    }
}
