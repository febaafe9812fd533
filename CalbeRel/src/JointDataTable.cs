/*
 * Exports all data tables of one assessment as a single JSON string. For each DataTableNames row
 * it counts the table's field definitions and joins DataTablesData with DataTablesFields on
 * FieldId. It then slices the sorted joined records into rows of that many fields. The result maps
 * each table's Key to an object of rows keyed by row id, and each row maps field names to values
 * plus a deleted flag of 1 or 0.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Threading.Tasks;
using Android.Runtime;
using System.Json;
using DatabaseUtility;



namespace CalbeRel
{
    public class JointDataTable
    {
        /// <summary>
        /// Receives the joined query's columns by name. It therefore carries both the value columns
        /// of DataTablesData and the definition columns of DataTablesFields.
        /// </summary>
        public class DataTablesCompleteData : ObservableTable<DataTablesCompleteData>
        {           
            public long _id { get; set; }
            public int FieldId { get; set; }
            public string Value { get; set; }
            public int AssessmentId { get; set; }
            public int RowId { get; set; }
            public int RawId { get; set; }
            public string TableName { get; set; }

            // Fields from the DataTablesFields table
            public string TableReferenceKey { get; set; }
            public string FieldType { get; set; }
            public string FieldName { get; set; }
            public int Column { get; set; }
            public int Order { get; set; }
            public string Options { get; set; }
            public bool isDeleted { get; set; }
            public int MaxLength { get; set; }


        }

        public static async Task<string> GetJsonStringAllDataTablesAsync(SQLiteAsyncConnection dbConnection, int assessmentId)
        {
            JsonObject jsonRoot = new JsonObject();

            List<DataTableNames> tableNames = await dbConnection.QueryAsync<DataTableNames>("SELECT * FROM DataTableNames WHERE AssessmentId = ?", assessmentId);

            foreach (DataTableNames name in tableNames)
            {
                JsonObject jsonDataTable = new JsonObject();
                // fieldsInRow is the number of values one row must contribute. The slicing below
                // assumes every row has exactly one data record per field definition.
                int fieldsInRow = await dbConnection.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM DataTablesFields " +
                                                                             "WHERE AssessmentId = ? AND TableName = ?", assessmentId, name.TableName);

                // The grouping below needs each row's fields together, which the ORDER BY gives.
                List<DataTablesCompleteData> dataAndFieldsMatched = await dbConnection.QueryAsync<DataTablesCompleteData>("SELECT * FROM DataTablesData AS data INNER JOIN " +
                                                                                                                           "DataTablesFields AS field ON (data.FieldId = field.FieldId) " +
                                                                                                                           "WHERE data.TableName = ? AND " +
                                                                                                                           "data.AssessmentId = ? AND field.TableName = ? AND " +
                                                                                                                           "field.AssessmentId = ? ORDER BY data.RowId, data.RawId", name.TableName, assessmentId, name.TableName, assessmentId);
                // With 3 fields and 6 joined records, i takes 0 and 3, giving two rows built from
                // records 0 to 2 and records 3 to 5.
                for (int i = 0; i < dataAndFieldsMatched.Count; i += fieldsInRow)
                {
                    long dataUniqueId = 0;
                    JsonObject jsonRowData = new JsonObject();
                    for (int j = 0; j < fieldsInRow; j++)
                    {
                        // The row key comes from the first record of the chunk: its RowId, or the
                        // negated RawId when RowId is -1. For example, RowId -1 with RawId 7
                        // becomes key -7.
                        if (j == 0)
                        {
                            long tempRowId = dataAndFieldsMatched[i+j].RowId;
                            if (tempRowId != -1)
                            {
                                dataUniqueId = tempRowId;
                            } 
                            else
                            {
                                dataUniqueId = (dataAndFieldsMatched[i + j].RawId * -1);
                            }
                        }

                        // Populates json rows
                        jsonRowData.Add(dataAndFieldsMatched[i + j].FieldName, dataAndFieldsMatched[i + j].Value);

                        
                    }                  
						// The deleted flag is also taken from the chunk's first record only.
						jsonRowData.Add("deleted", dataAndFieldsMatched[i].isDeleted ? 1 : 0);
                    jsonDataTable.Add(dataUniqueId.ToString(), jsonRowData);
                }

                // Each table's rows are stored under its Key rather than its TableName.
                jsonRoot.Add(name.Key, jsonDataTable);
            }

            return jsonRoot.ToString();
        }

    }
}
