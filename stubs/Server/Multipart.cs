// Part of the stand-in for the maker's portal, which can't be had here: reading an uploaded file
using System;
using System.IO;
using System.Text;

namespace Portal
{
	// The first file part of a multipart/form-data body, as WebClient.UploadFile sends it: one part
	// named "file" with a filename. A body of any other type is taken as the file itself.
	public class Multipart
	{
		public string FileName { get; private set; }
		public byte[] Content { get; private set; }

		public static Multipart Parse(string sContentType, byte[] abBody)
		{
			Multipart part = new Multipart { FileName = string.Empty, Content = abBody };
			string sBoundary = GetParameter(sContentType, "boundary");
			if (sContentType == null || !sContentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) || sBoundary.Length == 0)
			{
				return part;
			}

			byte[] abDelimiter = Encoding.ASCII.GetBytes("--" + sBoundary);
			int iStart = IndexOf(abBody, abDelimiter, 0);
			while (iStart >= 0)
			{
				int iHeaders = iStart + abDelimiter.Length;
				if (iHeaders + 2 <= abBody.Length && abBody[iHeaders] == '-' && abBody[iHeaders + 1] == '-')
				{
					break;
				}
				int iHeadersEnd = IndexOf(abBody, Encoding.ASCII.GetBytes("\r\n\r\n"), iHeaders);
				if (iHeadersEnd < 0)
				{
					break;
				}
				string sHeaders = Encoding.UTF8.GetString(abBody, iHeaders, iHeadersEnd - iHeaders);
				int iContent = iHeadersEnd + 4;
				int iNext = IndexOf(abBody, Encoding.ASCII.GetBytes("\r\n--" + sBoundary), iContent);
				int iContentEnd = iNext < 0 ? abBody.Length : iNext;

				string sFileName = null;
				foreach (string sLine in sHeaders.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
				{
					if (sLine.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase) && sLine.IndexOf("filename=", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						sFileName = GetParameter(sLine, "filename");
					}
				}
				if (sFileName != null)
				{
					part.FileName = sFileName;
					part.Content = new byte[iContentEnd - iContent];
					Array.Copy(abBody, iContent, part.Content, 0, part.Content.Length);
					return part;
				}
				iStart = iNext < 0 ? -1 : iNext + 2;
			}
			part.Content = new byte[0];
			return part;
		}

		public string Text()
		{
			return Encoding.UTF8.GetString(Content).TrimStart('\uFEFF');
		}

		// The value of name=value or name="value" in a header such as a content type.
		private static string GetParameter(string sHeader, string sName)
		{
			if (sHeader == null)
			{
				return string.Empty;
			}
			foreach (string sPart in sHeader.Split(';'))
			{
				string sTrimmed = sPart.Trim();
				if (sTrimmed.StartsWith(sName + "=", StringComparison.OrdinalIgnoreCase))
				{
					return sTrimmed.Substring(sName.Length + 1).Trim().Trim('"');
				}
			}
			return string.Empty;
		}

		private static int IndexOf(byte[] abHaystack, byte[] abNeedle, int iFrom)
		{
			for (int i = Math.Max(iFrom, 0); i <= abHaystack.Length - abNeedle.Length; i++)
			{
				int j = 0;
				while (j < abNeedle.Length && abHaystack[i + j] == abNeedle[j])
				{
					j++;
				}
				if (j == abNeedle.Length)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
