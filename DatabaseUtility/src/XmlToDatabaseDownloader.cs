/*
 * Downloads an XML document through XmlHttpCommunicator and stores its records in SQLite, turning
 * XML nodes into row objects with delegates supplied by the caller. StartAsync and StartCheckAsync
 * first store the cancellation source and token that later steps read. They then run either
 * DoSteps, which inserts every element named by the tag, or DoDataTablesDownload, which needs
 * SetupDataTableArgs called beforehand for its delegates and tags. Both paths stop on a missing
 * document or a mobile_error element before inserting, retry failed inserts after a 2 s pause and
 * report progress through the message delegate.
 */
using Android.Content;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using static DatabaseUtility.XmlHttpCommunicator;
using static DatabaseUtility.Constants;
using SQLite;

namespace DatabaseUtility
{
    public class XmlToDatabaseDownloader
    {
        private string m_sURL;
        private OnMessageReturn m_delMessages;
        private CreateRecord m_delCreateRecord;
        private CreateAssessmentRecord m_delCreateAssRecord;
        private CreateDataTableNamesRecord m_delCreateDataTableNamesRecord;
        private CreateDataTablesFieldsRecord m_delCreateDataTablesFieldsRecord;
        private CreateDataTablesDataRecord m_delCreateDataTablesDataRecord;
        private readonly int m_iAssessmentId;
        /// <summary>
        /// Serves both as the retry count handed to XmlHttpCommunicator and as the insert try
        /// budget; DoSteps decrements this field itself, while DoDataTablesDownload copies it into
        /// a local counter for each step.
        /// </summary>
        private int m_iTriesRemaining;
        private bool m_isDataTablesDownload;
        private CancellationTokenSource m_cancellationTokenSource;
        /// <summary>
        /// Copied from the source by the Start methods; until then it is the default token, which
        /// is never cancelled.
        /// </summary>
        private CancellationToken m_cancellationToken;
        private SQLiteAsyncConnection m_dbConnASync;

        private string m_sTag;
        private string m_dataTableNamesTag;
        private string m_dataTablesFieldsTag;
        private string m_dataTablesDataTag;
        /// <summary>
        /// InitialiseCommon sets it to 0, and only a positive value is passed on, so 0 leaves the
        /// communicator's Timeout untouched.
        /// </summary>
        public int Timeout { get; set; }
        public bool VerboseMessages { get; set; }
        public int NumRecordsDownloaded { get; private set; }
        /// <summary>
        /// Only the first constructor sets it; when true, DoSteps hands the communicator no message
        /// delegate, while this class still sends its own messages.
        /// </summary>
        private readonly bool m_isRefreshing;


        /// <summary>
        /// For a plain download whose records come from CreateRecord; m_iAssessmentId stays 0, and
        /// that 0 is what the data-table delegates receive.
        /// </summary>
        public XmlToDatabaseDownloader(string sURL, OnMessageReturn delMessages, CreateRecord delCreateRecord, string sTag, SQLiteAsyncConnection dbConnASync, bool isDataTablesDownload, bool isRefreshing, int iNumRetries = 3)
        {
            InitialiseCommon(sURL, delMessages, sTag, dbConnASync, isDataTablesDownload, iNumRetries);

            m_delCreateRecord = delCreateRecord;
            m_isRefreshing = isRefreshing;
        }

        /// <summary>
        /// For records tied to an assessment: m_delCreateRecord stays null, so
        /// InsertRecordsFromXmlAsync falls back to this delegate and passes iAssessmentId with each
        /// node.
        /// </summary>
        public XmlToDatabaseDownloader(string sURL, OnMessageReturn delMessages, CreateAssessmentRecord delCreateAssRecord, int iAssessmentId, string sTag, SQLiteAsyncConnection dbConnASync, bool isDataTablesDownload, int iNumRetries = 3)
        {
            InitialiseCommon(sURL, delMessages, sTag, dbConnASync, isDataTablesDownload, iNumRetries);

            m_delCreateAssRecord = delCreateAssRecord;
            m_iAssessmentId = iAssessmentId;
        }

        /// <summary>
        /// Must be called before StartAsync on a data-tables instance, since the three delegates
        /// are invoked without a null check; the tags appear only in messages.
        /// </summary>
        public void SetupDataTableArgs(CreateDataTableNamesRecord createNamesRecord, CreateDataTablesFieldsRecord createFieldsRecord, CreateDataTablesDataRecord createDataRecord, string tableNameTag, string tableFieldTag, string tableDataTag)
        {
            m_delCreateDataTableNamesRecord = createNamesRecord;
            m_delCreateDataTablesFieldsRecord = createFieldsRecord;
            m_delCreateDataTablesDataRecord = createDataRecord;

            m_dataTableNamesTag = tableNameTag;
            m_dataTablesFieldsTag = tableFieldTag;
            m_dataTablesDataTag = tableDataTag;

        }

        private void InitialiseCommon(string sURL, OnMessageReturn delMessages, string sTag, SQLiteAsyncConnection dbConnASync, bool isDataTablesDownload, int iNumRetries)
        {
            // Throws before any field is set, so afterwards neither the URL nor the message
            // delegate is null.
            if (sURL == null || delMessages == null)
            {
                throw new InvalidOperationException();
            }

            m_sURL = sURL;
            m_delMessages = delMessages;
            m_delCreateRecord = null;
            m_delCreateAssRecord = null;
            m_iTriesRemaining = iNumRetries;
            m_dbConnASync = dbConnASync;
            m_cancellationTokenSource = null;
            m_sTag = sTag;
            Timeout = 0;
            VerboseMessages = true;
            NumRecordsDownloaded = 0;
            m_isDataTablesDownload = isDataTablesDownload;
        }

        public async Task<XmlHttpCommunicatorReturnArgs> StartCheckAsync(CancellationTokenSource source)
        {
            m_cancellationTokenSource = source;
            m_cancellationToken = source.Token;

            // Passing true fetches and validates the document without inserting anything.
            return await DoSteps(true);
        }

        public async Task<XmlHttpCommunicatorReturnArgs> StartAsync(CancellationTokenSource source)
        {

            m_cancellationTokenSource = source;
            m_cancellationToken = source.Token;

            if (m_isDataTablesDownload)
            {
                return await DoDataTablesDownload();
            }
            else
            {
                return await DoSteps(false);
            }
        }

        private void CheckCancellationToken()
        {
            // Throws OperationCanceledException; because it runs only between steps, an insert
            // already under way finishes before cancellation is seen.
            if (m_cancellationToken.IsCancellationRequested)
            {
                m_cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Inserts table names once, then each data_table's fields and then each of its rows,
        /// giving every step its own retry budget. NumRecordsDownloaded holds the running total of
        /// the inserts. A step that fails every try ends the download with code 1.
        /// </summary>
        public async Task<XmlHttpCommunicatorReturnArgs> DoDataTablesDownload()
        {
            XmlHttpCommunicator oCommunicator = new XmlHttpCommunicator(m_delMessages, m_sURL, m_iTriesRemaining);
            if (Timeout > 0)
            {
                oCommunicator.Timeout = Timeout;
            }

            var result = await oCommunicator.StartAsync(m_cancellationTokenSource, "Data Table DB Tables");
            CheckCancellationToken();

            if (result.Code != SUCCESS)
            {
                return result;
            }

            if (result.XmlDocumentRead == null)
            {
                return new XmlHttpCommunicatorReturnArgs(FAILURE, AndroidContext.Instance.GetString(Resource.String.dbu_couldntgetxmldocument) + " " + m_sURL, null);
            }

            // Any mobile_error element stops the run: its text is shown, logged as a warning and
            // returned as the failure message, and nothing is inserted.
            string sMobileError = XmlParser.GetFirstItemByTag(result.XmlDocumentRead, "mobile_error");
            if (sMobileError != null)
            {
                m_delMessages(sMobileError);
                Logger.Warning(sMobileError);
                return new XmlHttpCommunicatorReturnArgs(FAILURE, sMobileError, null);
            }

            // Example with the default budget of 3: a step that keeps throwing is tried three
            // times, with a retrying message and a 2 s pause after each of the first two failures,
            // and the third failure gives up.
            int numberOfTries = m_iTriesRemaining;
            XmlNodeList dataTableNamesList = result.XmlDocumentRead.GetElementsByTagName("table_name");
            XmlNodeList dataTablesList = result.XmlDocumentRead.GetElementsByTagName("data_table");

            while (numberOfTries > 0)
            {
                CheckCancellationToken();

                // With no table_name elements the loop breaks at once with tries left, so the
                // download carries on to the tables.
                if (dataTableNamesList != null && dataTableNamesList.Count > 0)
                {
                    try
                    {

                        Task<int> taskDownload = InsertDataTableNamesFromXmlAsync(dataTableNamesList);

                        if (taskDownload != null)
                        {
                            NumRecordsDownloaded += await taskDownload;
                        }

                        break;
                    }
                    catch (Exception)
                    {
                        // Any exception counts as a failed try, including one thrown by a record
                        // delegate.
                        numberOfTries--;
                    }
                    if (numberOfTries > 0)
                    {
                        m_delMessages(AndroidContext.Instance.GetString(Resource.String.dbu_couldntinsertrecords) + " " + m_dataTableNamesTag + ", " + AndroidContext.Instance.GetString(Resource.String.dbu_retrying) + ".");
                        Thread.Sleep(2000);
                    }
                }
                else
                {
                    break;
                }

            }
            // Also true when the budget starts at 0, in which case the step gives up without
            // trying.
            if (numberOfTries == 0)
            {
                return GiveUpInserting(m_dataTableNamesTag);
            }


            // Download data tables
            foreach (XmlNode node in dataTablesList)
            {
                numberOfTries = m_iTriesRemaining;

                XmlDocument dataTable = new XmlDocument();
                // Importing the node into its own document limits the Field and row lookups below
                // to this table; searching the whole response would return the elements of every
                // table.
                dataTable.AppendChild(dataTable.ImportNode(node, true));

                XmlNodeList dataTablesFieldsList = dataTable.GetElementsByTagName("Field");

                string tableName = XmlParser.GetFirstItemByTag(node, "name");
                string tableRefKey = XmlParser.GetFirstItemByTag(node, "key");

                // Each row is read as field_1 through field_N, where N is this table's Field
                // count.
                int numberOfFields = dataTablesFieldsList.Count;

                while (numberOfTries > 0)
                {
                    CheckCancellationToken();

                    if (dataTablesFieldsList != null && dataTablesFieldsList.Count > 0)
                    {
                        try
                        {

                            Task<int> taskDownload = InsertDataTableFieldsFromXmlAsync(dataTablesFieldsList, tableName, tableRefKey);

                            if (taskDownload != null)
                            {
                                NumRecordsDownloaded += await taskDownload;
                            }

                            break;
                        }
                        catch (Exception)
                        {
                            numberOfTries--;
                        }
                        if (numberOfTries > 0)
                        {
                            m_delMessages(AndroidContext.Instance.GetString(Resource.String.dbu_couldntinsertrecords) + " " + tableName + " DataTablesFields, " + AndroidContext.Instance.GetString(Resource.String.dbu_retrying) + ".");
                            Thread.Sleep(2000);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                // Table names and earlier tables stay inserted; this code removes nothing when it
                // gives up.
                if (numberOfTries == 0)
                {
                    return GiveUpInserting(tableName + " DataTablesFields");
                }

                XmlNodeList dataTablesDataList = dataTable.GetElementsByTagName("row");
                if (dataTablesDataList != null && dataTablesDataList.Count > 0)
                {
                    foreach (XmlNode dataTableDatum in dataTablesDataList)
                    {
                        // Every row gets a fresh budget, and one row that fails every try ends the
                        // whole download.
                        numberOfTries = m_iTriesRemaining;
                        while (numberOfTries > 0)
                        {
                            CheckCancellationToken();

                            try
                            {

                                Task<int> taskDownload = InsertDataTableDatumFromXmlAsync(dataTableDatum, tableName, numberOfFields);

                                if (taskDownload != null)
                                {
                                    NumRecordsDownloaded += await taskDownload;
                                }

                                break;
                            }
                            catch (Exception)
                            {
                                numberOfTries--;
                            }
                            if (numberOfTries > 0)
                            {
                                m_delMessages(AndroidContext.Instance.GetString(Resource.String.dbu_couldntinsertrecords) + " " + tableName + " DataTablesData, " + AndroidContext.Instance.GetString(Resource.String.dbu_retrying) + ".");
                                Thread.Sleep(2000);
                            }
                        }
                        if (numberOfTries == 0)
                        {
                            return GiveUpInserting(tableName + " DataTablesData");
                        }

                    }
                    
                }    
                
            }



            // The full response document is returned on success.
            return new XmlHttpCommunicatorReturnArgs(SUCCESS, null, result.XmlDocumentRead);
        }

        // Tells that sWhat could not be inserted, giving up, and returns the failure
        private XmlHttpCommunicatorReturnArgs GiveUpInserting(string sWhat)
        {
            m_delMessages(AndroidContext.Instance.GetString(Resource.String.dbu_couldntinsertrecords) + " " + sWhat + ", " + AndroidContext.Instance.GetString(Resource.String.dbu_givingup) + ".");
            return new XmlHttpCommunicatorReturnArgs(FAILURE, AndroidContext.Instance.GetString(Resource.String.dbu_couldntinsertrecords) + " " + sWhat, null);
        }

       public async Task<XmlHttpCommunicatorReturnArgs> DoSteps(bool isCheck)
        {
            OnMessageReturn delMsgReturn = null;
            // A refresh keeps the communicator quiet, while insert and finish messages below still
            // use m_delMessages.
            if (!m_isRefreshing)
                delMsgReturn = m_delMessages;

            XmlHttpCommunicator oCommunicator = new XmlHttpCommunicator(delMsgReturn, m_sURL, m_iTriesRemaining);
            if (Timeout > 0)
            {
                oCommunicator.Timeout = Timeout;
            }

            var result = await oCommunicator.StartAsync(m_cancellationTokenSource, m_sTag);
            CheckCancellationToken();

            if (result.Code != SUCCESS)
            {
                return result;
            }

            if (result.XmlDocumentRead == null)
            {
                return new XmlHttpCommunicatorReturnArgs(FAILURE, AndroidContext.Instance.GetString(Resource.String.dbu_couldntgetxmldocument) + " " + m_sURL, null);
            }

            string sMobileError = XmlParser.GetFirstItemByTag(result.XmlDocumentRead, "mobile_error");
            if (sMobileError != null)
            {
                m_delMessages(sMobileError);
                Logger.Warning(sMobileError);
                return new XmlHttpCommunicatorReturnArgs(FAILURE, sMobileError, null);
            }

            // A check run stops here, after the fetch and mobile_error test, and leaves
            // NumRecordsDownloaded unchanged.
            if (isCheck)
                return new XmlHttpCommunicatorReturnArgs(SUCCESS, null, result.XmlDocumentRead);

            // Retry code
            while (m_iTriesRemaining > 0)
            {
                CheckCancellationToken();

                try
                {

                    Task<int> taskDownload = InsertRecordsFromXmlAsync(result.XmlDocumentRead);

                    if (taskDownload != null)
                    {
                        // Assigned rather than added, so it holds only this call's insert count.
                        NumRecordsDownloaded = await taskDownload;
                    }

                    break;
                }
                catch (Exception)
                {
                    // Decrements the field itself, so a spent budget carries over to later calls
                    // on this instance.
                    m_iTriesRemaining--;
                }

                if (m_iTriesRemaining > 0)
                {
                    m_delMessages(AndroidContext.Instance.GetString(Resource.String.dbu_couldntinsertrecords) + " " + m_sTag + ", " + AndroidContext.Instance.GetString(Resource.String.dbu_retrying) + ".");
                    Thread.Sleep(2000);
                }
            }

            // Checked before the give-up test, so cancellation surfaces as an exception rather
            // than an insert failure.
            CheckCancellationToken();
            // Also true when the budget started at 0, which gives up without any insert.
            if (m_iTriesRemaining == 0)
            {
                return GiveUpInserting(m_sTag);
            }

            if (VerboseMessages)
            {
                m_delMessages(AndroidContext.Instance.GetString(Resource.String.dbu_finisheddownloading) + ": " + m_sTag);
            }

            return new XmlHttpCommunicatorReturnArgs(SUCCESS, null, result.XmlDocumentRead);
        }


        public async Task<int> InsertRecordsFromXmlAsync(XmlDocument xmlDoc, string changingTag = null)
        {
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName(m_sTag);

            // An empty list is reported and returns 0, which DoSteps treats as success.
            if (nodeList.Count == 0)
            {
                m_delMessages(AndroidContext.Instance.GetString(Resource.String.dbu_norecordsfound) + " " + m_sTag);
                return 0;
            }

            List<object> objects = new List<object>();

            // Convert each node to an object
            foreach (XmlNode childNode in nodeList)
            {
                object dbObject;

                // The constructors set exactly one of the two delegates; a null result from either
                // drops that node.
                if (m_delCreateRecord == null)
                {
                    dbObject = m_delCreateAssRecord(childNode, m_iAssessmentId);
                }
                else
                {
                    dbObject = m_delCreateRecord(childNode);
                }
                if (dbObject != null)
                    objects.Add(dbObject);
            }           

            // For these three tags each object is inserted alone, and when InsertAsync throws
            // SQLiteException, such as on a key conflict, the object is updated instead; the count
            // adds the rows reported by each call.
            if(m_sTag.Equals("SiteInformationStockSentence") || m_sTag.Equals("ReportObservationList") || m_sTag.Equals("DynamicObservation"))
            {
                int iCount = 0;
                foreach (var obItem in objects)
                {
                    try
                    {
                        iCount = iCount + await m_dbConnASync.InsertAsync(obItem);
                            
                    }
                    catch (SQLiteException)
                    {
                        iCount = iCount + await m_dbConnASync.UpdateAsync(obItem);
                    }
                }

                return iCount;
            }

            // Insert all objects into the database
            int recordsInserted = await m_dbConnASync.InsertAllAsync(objects);

            return recordsInserted;
        }

        /// <summary>
        /// Inserts node by node with the CreateRecord delegate and counts only inserts that report
        /// exactly one row; a node whose insert throws SQLiteException is skipped and the loop
        /// carries on.
        /// </summary>
        public async Task<int> InsertEachRecordFromXmlAsync(XmlDocument xmlDoc)
        {
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName(m_sTag);

            if (nodeList.Count == 0)
            {
                m_delMessages(AndroidContext.Instance.GetString( Resource.String.dbu_norecordsfound) + " " + m_sTag);
                return 0;
            }

            int count = 0;

            // Convert each node to an object then insert each on into the session DB
            foreach (XmlNode childNode in nodeList)
            {
                try
                {
                    object dbObject = m_delCreateRecord(childNode);
                    if (dbObject != null)
                    {
                        int rowsInserted = await m_dbConnASync.InsertAsync(dbObject);
                        if (rowsInserted == 1)
                        {
                            count++;
                        }
                    }
                }
                catch (SQLiteException)
                { }
            }

            return count;
        }

        /// <summary>
        /// Builds one object per table_name node with the names delegate and the assessment id,
        /// then inserts them in one call; an empty list is reported and returns 0.
        /// </summary>
        public async Task<int> InsertDataTableNamesFromXmlAsync(XmlNodeList dataTableNamesList)
        {
            if (dataTableNamesList.Count == 0)
            {
                m_delMessages(AndroidContext.Instance.GetString(Resource.String.dbu_norecordsfound) + " " + m_dataTableNamesTag);
                return 0;
            }

            List<object> objects = new List<object>();

            // Convert each node to an object
            foreach (XmlNode childNode in dataTableNamesList)
            {
                object dbObject;

                dbObject = m_delCreateDataTableNamesRecord(childNode, m_iAssessmentId);

                if (dbObject != null)
                    objects.Add(dbObject);
            }

            // Insert all objects into the database
            int recordsInserted = await m_dbConnASync.InsertAllAsync(objects);

            return recordsInserted;
        }

        /// <summary>
        /// Each Field node becomes one object carrying the assessment id, table name and key, all
        /// inserted in one call.
        /// </summary>
        public async Task<int> InsertDataTableFieldsFromXmlAsync(XmlNodeList dataTablesFieldsList, string tableName, string tableRefKey)
        {
            if (dataTablesFieldsList.Count == 0)
            {
                m_delMessages(AndroidContext.Instance.GetString(Resource.String.dbu_norecordsfound) + " " + tableName + " " + m_dataTablesFieldsTag);
                return 0;
            }

            List<object> objects = new List<object>();

            // Convert each node to an object
            foreach (XmlNode childNode in dataTablesFieldsList)
            {
                object dbObject;

                dbObject = m_delCreateDataTablesFieldsRecord(childNode, m_iAssessmentId, tableName, tableRefKey);

                if (dbObject != null)
                    objects.Add(dbObject);
            }

            // Insert all objects into the database
            int recordsInserted = await m_dbConnASync.InsertAllAsync(objects);

            return recordsInserted;
        }

        public async Task<int> InsertDataTableDatumFromXmlAsync(XmlNode dataTableDatum, string tableName, int numberOfFields)
        {
            // A row with no child nodes is reported and returns 0, which counts as success for
            // that row.
            if (!dataTableDatum.HasChildNodes)
            {
                m_delMessages(AndroidContext.Instance.GetString(Resource.String.dbu_norecordsfound) + " " + tableName + " " + m_dataTablesFieldsTag);
                return 0;
            }

            List<object> objects = new List<object>();

            object dbObject;
            int refKey;
            // TryParse leaves refKey at 0 when field_1 is missing or not an integer, and that 0 is
            // then passed for every field of the row.
            int.TryParse(XmlParser.GetFirstItemByTag(dataTableDatum, "field_1"), out refKey);

            // Convert each node to an object
            for (int i = 1; i <= numberOfFields; i++)
            {
                string value = XmlParser.GetFirstItemByTag(dataTableDatum, "field_" + i.ToString());
                dbObject = m_delCreateDataTablesDataRecord(value, i, refKey, m_iAssessmentId, tableName);

                if (dbObject != null)
                    objects.Add(dbObject);
            }

            // Insert all objects into the database
            int recordsInserted = await m_dbConnASync.InsertAllAsync(objects);

            return recordsInserted;
        }


    }
}
