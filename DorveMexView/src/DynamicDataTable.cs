/*
 * Builds an Android TableLayout for one assessment's data table from the local database rows, and
 * writes new rows and edited values back to those rows. UpdateTable reads the field definitions to
 * draw a header. It then reads every stored value joined to its field and passes each row's slice
 * of items to AddDataRows. ClearTable empties the layout first, because UpdateTable only appends.
 * CreateNewDataRow inserts one item per field, links them through a shared RawId and gives them
 * RowId -1 to mark them as created on the device. UpdateDatabase saves one edited value and stamps
 * the row's modified fields, and the date helpers convert between the stored text format and
 * DateTime.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

using DatabaseUtility;

using CalbeRel;

using DataTablesCompleteData = CalbeRel.JointDataTable.DataTablesCompleteData;


namespace DorveMexView
{
    partial class DynamicDataTable
    {
        /// <summary>
        /// Appends a header row, one row per stored table row and a blank margin row to
        /// tableLayout; nothing already in the layout is removed. tableName arrives wrapped in
        /// single quotes, e.g. "'Previous Fires'", and the quotes are trimmed before querying.
        /// deleteMode adds a Delete column, and addRowToList is passed on to every drawn row.
        /// Returns true once drawing ends, including after a caught SQLException.
        /// </summary>
        public static async Task<bool> UpdateTable(Context context, int assessmentId, string tableName, TableLayout tableLayout, TextView noDataMessage, Boolean deleteMode, Constants.AddRowIdToList addRowToList)
        {
            //Table Header
            TableRow headerRow = new TableRow(context);
            // Width 0 with weight 1 lets the header row take its width from the layout weight
            // rather than from its content.
            TableLayout.LayoutParams headerLayoutParams = new TableLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1.0f);
            headerRow.LayoutParameters = headerLayoutParams;

            if (tableName.Equals("'Water Systems'"))
            {
                Console.WriteLine(tableName);
            }
            var database = DatabaseInterface.CreateDBConnection();

            var user = DatabaseInterface.GetUser();
            // A current user is required because it is passed to every drawn row; without one the
            // method throws before anything is added to the layout.
            if (user == null)
            {
                throw new NullReferenceException("Can't find the current User");
            }
            string tableNameValue = tableName.Trim('\'');
            // The number of field definitions is the number of items each stored row has, and the
            // loop below uses it to cut the joined data into rows.
            var dataTablesFieldsList = await database.QueryAsync<DataTablesFields>("SELECT * FROM DataTablesFields WHERE AssessmentId = " + assessmentId + " AND TableName = ?", tableNameValue);

            int fieldsInRow = dataTablesFieldsList.Count;
            int columnCount = 0;

            foreach (DataTablesFields field in dataTablesFieldsList)
            {
                // Only fields with Column 1 get a header label, and each label is placed at layout
                // column Order - 1, so Order 1 goes to column 0.
                if (field.Column == 1)
                {
                    TextView label = new TextView(context);
                    label.SetText(field.DisplayName, TextView.BufferType.Normal);
                    AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(label, Android.Resource.Style.TextAppearanceMedium);
                    // In the affected persons table every header except the one with Order 1 uses
                    // 12 sp text. The resource string is wrapped in quotes for the comparison
                    // because tableName still carries its quotes.
                    if (tableName.Equals("'" + context.GetString(Resource.String.affected_persons_table) + "'") && field.Order != 1)
                    {
                        label.SetTextSize(ComplexUnitType.Sp, 12);
                    } else {
                        label.SetTextSize(ComplexUnitType.Sp, 14);
                    }

                    label.SetTextColor(Android.Graphics.Color.Rgb(0, 0, 0));
                    label.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
                    TableRow.LayoutParams layoutParams = new TableRow.LayoutParams(field.Order - 1)
                    {
                        Width = ViewGroup.LayoutParams.MatchParent,
                        Height = ViewGroup.LayoutParams.MatchParent,
                    };
                    label.LayoutParameters = layoutParams;
                    label.SetPadding(2, 10, 2, 10);

                    label.Gravity = GravityFlags.Center;
                    label.SetMinLines(2);

                    // Caps the label at 30 dp in pixels, so long names wrap; the two-line minimum
                    // above keeps every header at least two lines tall.
                    label.SetMaxWidth(ConvertDpToPixel(30, context));

                    label.SetBackgroundResource(Resource.Drawable.datatables_header_table_cell_border);
                    headerRow.AddView(label);

                    // Records the layout column of the last header drawn, which decides where the
                    // Delete column goes. If the last header has Order 4, columnCount is 3 and the
                    // Delete label lands in column 4.
                    columnCount = field.Order - 1;
                }
            }

            if (deleteMode)
            {
                columnCount++;
                TextView label = new TextView(context);
                label.SetText("Delete", TextView.BufferType.Normal);
                AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(label, Android.Resource.Style.TextAppearanceMedium);
                label.SetTextSize(ComplexUnitType.Sp, 12);
                label.SetTextColor(Android.Graphics.Color.Rgb(0, 0, 0));
                label.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
                TableRow.LayoutParams layoutParams = new TableRow.LayoutParams(columnCount)
                {
                    Width = ViewGroup.LayoutParams.MatchParent,
                    Height = ViewGroup.LayoutParams.MatchParent,
                };
                label.LayoutParameters = layoutParams;
                label.SetPadding(2, 10, 2, 10);

                label.Gravity = GravityFlags.Center;
                label.SetMinLines(2);

                label.SetMaxWidth(ConvertDpToPixel(7, context));

                label.SetBackgroundResource(Resource.Drawable.datatables_header_table_cell_border_delete);

                headerRow.AddView(label);
            }

            tableLayout.AddView(headerRow);


            // Fetches every non-deleted value of this table with its field definition, one item
            // per field per row, a row's items together: downloaded rows by id, then the rows
            // added here in the order they were added.
            List<DataTablesCompleteData> dataTablesDataList = await database.QueryAsync<DataTablesCompleteData>("SELECT * FROM DataTablesData AS data " +
                "INNER JOIN DataTablesFields AS field ON (data.FieldId = field.FieldId) " +
                "WHERE data.TableName = ? AND data.AssessmentId = " + assessmentId + " AND field.TableName = ?"
                + " AND field.AssessmentId = " + assessmentId + " AND data.isDeleted = 0 ORDER BY data.RowId = -1, data.RowId, data.RawId", tableNameValue, tableNameValue);

            if (dataTablesDataList == null || dataTablesDataList.Count == 0)
            {
                // Invisible rather than Gone keeps the message's space in the layout.
                noDataMessage.Visibility = ViewStates.Visible;
            }
            else
            {
                noDataMessage.Visibility = ViewStates.Invisible;
            }

            try
            {
                // Each step takes fieldsInRow consecutive items as one row, so the join must give
                // every row exactly one item per field. With 5 fields and 15 items, rows start at
                // 0, 5 and 10.
                for (int i = 0; i < dataTablesDataList.Count; i += fieldsInRow)
                {
                    TableRow row = AddDataRows(dataTablesDataList.GetRange(i, fieldsInRow), context, user, deleteMode, addRowToList);
                    tableLayout.AddView(row);
                }
            }
            catch (SQLException sqlException)
            {
                // A database error while building rows is shown as a short toast; rows already
                // added stay, and the margin row is still appended.
                Toast.MakeText(context, sqlException.Message, ToastLength.Short).Show();
            }

            TableRow margin = AddMarginTableRow(context);

            tableLayout.AddView(margin);

            return true;
        }

        /// <summary>
        /// Builds a spacer row. The row's layout height is 20 px, and its single white label asks
        /// for 40 px and the full width, starting at column 0.
        /// </summary>
        public static TableRow AddMarginTableRow(Context context)
        {
            TableRow tableRow = new TableRow(context);
            TableLayout.LayoutParams layoutParams = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 20);
            tableRow.LayoutParameters = layoutParams;

            TextView label = new TextView(context);
            TableRow.LayoutParams textLayoutParams = new TableRow.LayoutParams(0)
            {
                Width = ViewGroup.LayoutParams.MatchParent,
                Height = 40,
            };
            label.LayoutParameters = textLayoutParams;
            label.SetBackgroundColor(Android.Graphics.Color.Rgb(255, 255, 255));

            tableRow.AddView(label);

            return tableRow;
        }

        /// <summary>
        /// Inserts one item per field of the table to form a new row and returns true; an insert
        /// that reports 0 rows is reported only by a toast. Every item gets RowId -1, which
        /// UpdateTable's query sorts after downloaded rows and the delete logic uses to tell rows
        /// made on the device apart.
        /// </summary>
        public static async Task<bool> CreateNewDataRow(Context context, int assessmentId, string tableName, TableLayout tableLayout)
        {
            var database = DatabaseInterface.CreateDBConnection();

            var newDataTableRowList = new List<DataTablesData>();

            User user = DatabaseInterface.GetUser();

            var dataTablesFieldsList = await database.QueryAsync<DataTablesFields>("SELECT * FROM DataTablesFields WHERE AssessmentId = " + assessmentId + " AND TableName = ?", tableName.Trim('\''));

            int increment = 0;
            int newRawId = 0;

            foreach (DataTablesFields dataField in dataTablesFieldsList)
            {
                DataTablesData newDataItem = new DataTablesData();

                newDataItem.FieldId = dataField.FieldId;
                newDataItem.AssessmentId = assessmentId;
                // Drops the first and last character, the surrounding quotes: "'Site Compliance'"
                // becomes "Site Compliance".
                newDataItem.TableName = tableName.Remove(tableName.Length - 1, 1).Remove(0, 1);
                newDataItem.RowId = -1;
                // Is 0 for the first item; once that item is inserted, newRawId takes its
                // generated id and every later item is inserted with it.
                newDataItem.RawId = newRawId;
                newDataItem.isDeleted = false;

                // The default value depends on the field type; a type not listed here leaves Value
                // as constructed.
                switch (dataField.FieldType)
                {
                    case "string":
                    case "int":
                    case "textarea":
                        // Bookkeeping fields are filled from the row, the assessment and the user:
                        // id becomes "-1", reference becomes "#R-" plus the assessment id, e.g.
                        // "#R-42", and creator and modifier fields take the current user. Other
                        // int fields start at "0" and other text fields at an empty string.
                        if (dataField.FieldName.Equals("id"))
                        {
                            newDataItem.Value = newDataItem.RowId.ToString();
                        }
                        else if (dataField.FieldName.Equals("assessment_id"))
                        {
                            newDataItem.Value = assessmentId.ToString();
                        }
                        else if (dataField.FieldName.Equals("reference"))
                        {
                            newDataItem.Value = "#R-" + assessmentId.ToString();
                        }
                        else if (dataField.FieldName.Equals("created_by_id"))
                        {
                            newDataItem.Value = user.Id.ToString();
                        }
                        else if (dataField.FieldName.Equals("created_by_name"))
                        {
                            newDataItem.Value = user.Name;
                        }
                        else if (dataField.FieldName.Equals("modified_by_id"))
                        {
                            newDataItem.Value = user.Id.ToString();
                        }
                        else if (dataField.FieldName.Equals("modified_by_name"))
                        {
                            newDataItem.Value = user.Name;
                        }
                        else if (dataField.FieldType.Equals("int"))
                        {
                            newDataItem.Value = "0";
                        }
                        else
                        {
                            newDataItem.Value = "";
                        }

                        break;

                    case "dropdown":
                        System.Xml.XmlDocument dropdownOptionsXmlDoc = new System.Xml.XmlDocument();
                        // Options holds XML, and the default value is the key of the first option
                        // element.
                        dropdownOptionsXmlDoc.LoadXml(dataField.Options);

                        System.Xml.XmlNodeList dropdownOptionsList = dropdownOptionsXmlDoc.GetElementsByTagName("option");
                        System.Xml.XmlNode defaultDropdownOption = dropdownOptionsList[0];

                        newDataItem.Value = XmlParser.GetFirstItemByTag(defaultDropdownOption, "key");
                        break;

                    case "datetime":
                        if (dataField.FieldName.Equals("created_date") || dataField.FieldName.Equals("modified_date"))
                        {
                            // Creation and modification dates get the current local time in the
                            // stored text format. Other datetime fields get the all-zero
                            // placeholder, which ConvertDateFromDatabase turns back into the
                            // default DateTime.
                            newDataItem.Value = ConvertDateToString(DateTime.Now);
                        }
                        else
                        {
                            newDataItem.Value = "0000-00-00 00:00:00";
                        }

                        break;

                    case "checkbox":
                        newDataItem.Value = "0";
                        break;

                    case "radio":
                        System.Xml.XmlDocument radioOptionsXmlDoc = new System.Xml.XmlDocument();
                        radioOptionsXmlDoc.LoadXml(dataField.Options);

                        System.Xml.XmlNodeList radioOptionsList = radioOptionsXmlDoc.GetElementsByTagName("option");
                        System.Xml.XmlNode defaultRadioOption = radioOptionsList[0];

                        newDataItem.Value = XmlParser.GetFirstItemByTag(defaultRadioOption, "key");
                        break;
                }

                int result = await database.InsertAsync(newDataItem);
                if (result == 0)
                {
                    Toast.MakeText(context, "Could not insert into table DataTablesData", ToastLength.Short).Show();
                }

                // The first field's id becomes the RawId of the whole row
                if (increment == 0)
                {
                    // The first item was stored with RawId 0 and is updated to carry its own
                    // generated id, so UniqueId must be filled in by InsertAsync. With UniqueId
                    // 57, every item of the row ends up with RawId 57.
                    newRawId = (int)newDataItem.UniqueId;
                    newDataItem.RawId = newRawId;
                    DatabaseInterface.UpdateRecord(newDataItem);
                }
                increment++;

                newDataTableRowList.Add(newDataItem);
            }

            return true;
        }

        /// <summary>
        /// Removes every child view, header included, so that a following UpdateTable call rebuilds
        /// the table from scratch.
        /// </summary>
        public static async void ClearTable(Context context, TableLayout tableLayout)
        {
            tableLayout.RemoveAllViewsInLayout();
        }

        /// <summary>
        /// Walks one row's joined items. The item whose _id equals uniqueId gets newValue, and the
        /// row's modified_by_id, modified_by_name and modified_date items get the current user and
        /// time. Returns false at the first reload that doesn't find exactly one record, or at the
        /// first update that changes nothing; otherwise returns true.
        /// </summary>
        private static async Task<bool> UpdateDatabase(User user, List<DataTablesCompleteData> dataList, long uniqueId, string newValue)
        {
            string modifiedDate = ConvertDateToString(DateTime.Now);

            var database = DatabaseInterface.CreateDBConnection();

            foreach (DataTablesCompleteData completeDataField in dataList)
            {

                // The edited item is matched by _id first, so a modified_* field that is itself
                // edited gets newValue rather than the stamp.
                if (completeDataField._id == uniqueId)
                {
                    // Each item is reloaded by _id so that the update writes the stored record
                    // rather than the joined object.
                    var dataField = await database.QueryAsync<DataTablesData>("SELECT * FROM DataTablesData WHERE _id = " + uniqueId);

                    if (dataField.Count == 1)
                    {
                        dataField[0].Value = newValue;

                        int result = DatabaseInterface.UpdateRecord(dataField[0]);

                        if (result == 0)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (completeDataField.FieldName.Equals("modified_by_id"))
                {
                    var dataField = await database.QueryAsync<DataTablesData>("SELECT * FROM DataTablesData WHERE _id = " + completeDataField._id);

                    if (dataField.Count == 1)
                    {
                        dataField[0].Value = user.Id.ToString();

                        int result = DatabaseInterface.UpdateRecord(dataField[0]);

                        if (result == 0)
                        {
                            return false;
                        }
                    }
                }
                else if (completeDataField.FieldName.Equals("modified_by_name"))
                {
                    var dataField = await database.QueryAsync<DataTablesData>("SELECT * FROM DataTablesData WHERE _id = " + completeDataField._id);

                    if (dataField.Count == 1)
                    {
                        dataField[0].Value = user.Name;

                        int result = DatabaseInterface.UpdateRecord(dataField[0]);

                        if (result == 0)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (completeDataField.FieldName.Equals("modified_date"))
                {
                    var dataField = await database.QueryAsync<DataTablesData>("SELECT * FROM DataTablesData WHERE _id = " + completeDataField._id);

                    if (dataField.Count == 1)
                    {
                        dataField[0].Value = modifiedDate;

                        int result = DatabaseInterface.UpdateRecord(dataField[0]);

                        if (result == 0)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static DateTime ConvertDateFromDatabase(string databaseTime)
        {
            // The all-zero placeholder written for unset dates maps to the default DateTime, which
            // is year 1, January 1, at midnight.
            if (databaseTime.Equals("0000-00-00 00:00:00"))
            {
                return new DateTime();
            }

            // Any other text must match the pattern exactly; otherwise ParseExact throws
            // FormatException.
            return DateTime.ParseExact(databaseTime, "yyyy-MM-dd HH:mm:ss", new CultureInfo("en-GB"));
        }

        public static DateTime ConvertLogicDateFromDatabase(string databaseTime)
        {
            // Date-only form, e.g. "2021-03-09"; no placeholder check is made here.
            return DateTime.ParseExact(databaseTime, "yyyy-MM-dd", new CultureInfo("en-GB"));
        }

        public static string ConvertDateToString(DateTime dateTime)
        {
            // Writes the same pattern that ConvertDateFromDatabase parses, with 24-hour time and
            // the invariant culture, so the stored text doesn't depend on device settings.
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string ConvertDateToDisplayString(DateTime dateTime)
        {
            // No culture is given, so the device's current culture applies, and the "/" in the
            // pattern becomes that culture's date separator.
            return dateTime.ToString("dd/MM/yyyy");
        }

        public static int ConvertDpToPixel(float dp, Context context)
        {
            Resources resources = context.Resources;
            DisplayMetrics metrics = resources.DisplayMetrics;
            // ReSharper disable once PossibleLossOfFraction
            var pixel = dp * ((int)metrics.DensityDpi / 160f);
            return (int)pixel;
        }

    }
}
