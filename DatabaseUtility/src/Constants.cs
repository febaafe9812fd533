/*
 * Holds the delegate signatures shared by the download and upload code, and the integer result
 * codes passed through OnDataReturn. SymetroServerInterface.eOperation maps its names onto these
 * same numbers.
 */
using System.Xml;

namespace DatabaseUtility
{
	public static class Constants
	{
		#region delegates
		public delegate void OnMessageReturn(string sMessage);
		public delegate void OnDataReturn(int iCode, object oData);

		// Builds one record from its XML element for XmlToDatabaseDownloader
		public delegate object CreateRecord(XmlNode node);
		public delegate object CreateAssessmentRecord(XmlNode node, int iAssessmentId);
		public delegate object CreateDataTableNamesRecord(XmlNode node, int assessmentId);
		public delegate object CreateDataTablesFieldsRecord(XmlNode node, int assessmentId, string tableName, string tableRefKey);
		public delegate object CreateDataTablesDataRecord(string value, int fieldId, long rowId, int assessmentId, string tableName);

		public delegate void AddRowIdToList(long rowId, long rawId, bool addRow);
		#endregion // delegates

		#region result codes
		// 0, 1, 2 and 4 are the codes XmlHttpCommunicator returns
		public const int SUCCESS = 0;
		public const int NETWORK_DOWN = 1;
		/// <summary>
		/// FAILURE and NETWORK_DOWN share the value 1, so a code of 1 matches either name.
		/// </summary>
		public const int FAILURE = 1;
		public const int BAD_RESULT = 2;
		public const int UNKNOWN_RESPONSE = 3;
		public const int INVALID_CREDENTIALS = 4;
		public const int CANCELLED = 5;
		/// <summary>
		/// MSG carries progress text rather than a result; TaskUploader sends its status messages
		/// with it.
		/// </summary>
		public const int MSG = 6;
		public const int NORESYNC = 7;
		#endregion // result codes
	}
}
