// Part of the stand-in for the maker's portal, which can't be had here: the XML replies it writes
using System.Security;
using System.Text;

namespace Portal
{
	// Builds <response>…records…<Session><valid>1|0</valid></Session></response>, with the
	// Session element last and holding nothing but valid.
	public class Reply
	{
		private readonly StringBuilder m_text = new StringBuilder();

		public Reply Open(string sName)
		{
			m_text.Append('<').Append(sName).Append('>');
			return this;
		}

		public Reply Close(string sName)
		{
			m_text.Append("</").Append(sName).Append('>');
			return this;
		}

		public Reply Element(string sName, object value)
		{
			return Open(sName).Text(value).Close(sName);
		}

		public Reply Text(object value)
		{
			m_text.Append(SecurityElement.Escape(value == null ? string.Empty : value.ToString()));
			return this;
		}

		// One element for each column, named as the column.
		public Reply Fields(Row row, params string[] asColumns)
		{
			foreach (string sColumn in asColumns)
			{
				Element(sColumn, row.Get(sColumn));
			}
			return this;
		}

		// A whole record: <sTag>columns</sTag>.
		public Reply Record(string sTag, Row row, params string[] asColumns)
		{
			return Open(sTag).Fields(row, asColumns).Close(sTag);
		}

		public string Finish(bool bValidSession)
		{
			return "<response>" + m_text + "<Session><valid>" + (bValidSession ? "1" : "0") + "</valid></Session></response>";
		}

		public static string Invalid()
		{
			return new Reply().Finish(false);
		}
	}
}
