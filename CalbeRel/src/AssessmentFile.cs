/*
 * Represents a file attached to an assessment, stored as a database row keyed by Id, with its
 * linked observations kept as a comma-separated id string. A record is built either from an XML
 * node, which supplies the Id from its documentation element and looks up the observation list, or
 * by CreateNew, which assigns a negative key not yet in the table. DownloadFileAsync fetches the
 * file and saves its local path, which VerifyDownloaded and DeleteFile then use. Equality and
 * hashing depend only on Id.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Xml;
using System.Xml.Serialization;
using SQLite;
using DatabaseUtility;
using System.Json;

namespace CalbeRel
{
    public class AssessmentFile : ObservableTable<AssessmentFile>
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int AssessmentId { get; set; }
        public string FilePath { get; set; }
        public string ObservationsList { get; set; }

        public static Object CreateRecord(XmlNode node, int iAssessmentId)
        {
            AssessmentFile file = new AssessmentFile();
            // int.Parse throws when the tag text is not an integer, so a malformed node stops the
            // record from being created.
            file.Id = int.Parse(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "documentation"));
            file.AssessmentId = iAssessmentId;
            file.ObservationsList = ReportObservation.ObservationsByFile(file.Id);
            return file;
        }

        public static string XmlTag()
        {
            return "Note";
        }

        public void DeleteFile()
        {
            try
            {
                // Any exception from the delete, including one for a null or invalid path, is
                // discarded, so the caller gets no signal if the file remains.
                System.IO.File.Delete(FilePath);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Counts down from zero across all CreateNew calls for the life of the process, so every
        /// record made here gets a negative Id.
        /// </summary>
        private static int s_iPKNew = 0;

        public async System.Threading.Tasks.Task<bool> DownloadFileAsync(Constants.OnMessageReturn delMessageReturn, bool bVerboseDownload)
        {
            string sPath = await DatabaseInterface.DownloadFileAsync(AssessmentId, Id, delMessageReturn, bVerboseDownload);
            // A null path means no file was produced, so FilePath and the stored row keep their
            // old values.
            if (sPath == null)
                return false;
            FilePath = sPath;
            // Saving the row keeps the new local path across restarts, where VerifyDownloaded
            // checks it.
            DatabaseInterface.UpdateRecord(this);
            return true;
        }

        public bool VerifyDownloaded()
        {
            return System.IO.File.Exists(FilePath);
        }

        public static AssessmentFile CreateNew()
        {
            User user = DatabaseInterface.GetUser();
            // A missing user, or an ActiveAssessmentID of 0, means no assessment is active, so no
            // record is made.
            if ((user == null) || (user.ActiveAssessmentID == 0))
                return null;
            return CreateNew(user.ActiveAssessmentID);
        }

        public static AssessmentFile CreateNew(int iAssessmentId)
        {
            AssessmentFile file;
            do {
                s_iPKNew--;
                // The lookup is waited on synchronously; starting from 0, the first candidate is
                // -1, then -2, and so on.
                file = DatabaseInterface.Database.FindAsync<AssessmentFile>(s_iPKNew).Result;
            } while (file != null);  // continue to decrement until we find a key not in use
            AssessmentFile item = new AssessmentFile();
            item.Id = s_iPKNew;
            item.AssessmentId = iAssessmentId;
            return item;
        }

        public List<int> GetObservationIds()
        {
            if (string.IsNullOrEmpty(ObservationsList))
                return new List<int>();
            // Each part is converted with Convert.ToInt32, so "3,7" gives [3, 7], while an empty
            // part as in "3,,7" throws a FormatException.
            return ObservationsList.Split(',').Select(id => Convert.ToInt32(id)).ToList();
        }

        public void AddObservationId(int id)
        {
            List<int> idsList = GetObservationIds();
            // Duplicates are not checked, so adding 7 to "3,7" gives "3,7,7".
            idsList.Add(id);
            ObservationsList = string.Join(",", idsList.Select(_id => _id.ToString()).ToArray());
        }

        public void RemoveObservationId(int id)
        {
            List<int> idsList = GetObservationIds();
            // List.Remove drops only the first match: removing 7 from "7,7" leaves "7", and
            // removing the last id leaves an empty string, which GetObservationIds reads as no
            // ids.
            idsList.Remove(id);
            ObservationsList = string.Join(",", idsList.Select(_id => _id.ToString()).ToArray());
        }

        public override bool Equals(object obj)
        {
            if (obj is AssessmentFile == false)
                return false;
            return this.Id == ((AssessmentFile)obj).Id;
        }

        public override int GetHashCode()
        {
            // Hashing on Id alone matches Equals, so two instances with the same Id land in the
            // same bucket.
            return this.Id;
        }
    }
}
