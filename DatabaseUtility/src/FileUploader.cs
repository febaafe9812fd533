/*
 * Uploads a file to a URL by HTTP POST and keeps the server's reply as a UTF-8 string in
 * XmlStringReturned. The file is either an existing path or a temporary text file that the second
 * constructor writes from a JSON string, which the uploader later deletes. UploadFile retries on
 * WebException, reports each error through the message delegate, and reuses XmlHttpCommunicator's
 * static session cookie.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace DatabaseUtility
{
	public class FileUploader 
	{
		private class DerivedWebClient : WebClient
		{
			public DerivedWebClient( )
				: base( )
			{
			}

			/// <summary>
			/// Hooks WebClient's request creation so each request this client makes gets a 30000 ms
			/// timeout.
			/// </summary>
			protected override WebRequest GetWebRequest( Uri address )
			{
				WebRequest request = base.GetWebRequest( address );

				// defaulted to 30 seconds. If you want to go higher, set it to the double that is wanted.
				// i.e. 1.5 min == 90000, 2 min == 120000, 2.5 min == 150000
				request.Timeout = 30000;

				return request;
			}
		}

        #region private fields
        private string m_sUrl;
		private string m_sFilePath;
		/// <summary>
		/// True only once the second constructor has written its temporary file, which UploadFile
		/// then deletes.
		/// </summary>
		private bool m_bDeleteTempFile;
		#endregion

		#region public properties
		public string XmlStringReturned { get; private set; }
		#endregion

		#region ctor
		public FileUploader( string sUrl, string sFilePath )
		{
			this.XmlStringReturned = null;
			m_sUrl = sUrl;
			m_sFilePath = sFilePath;
			m_bDeleteTempFile = false;
		}
		public FileUploader( string sUrl, string sJsonString, int iUserId ) 
		{
			this.XmlStringReturned = null;
			m_sUrl = sUrl;
			m_bDeleteTempFile = false;
			string sFolderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			string dt = DateTime.Now.ToShortTimeString();
			m_sFilePath = sFolderPath + "/" + iUserId.ToString() + "_" + dt + ".txt";
			FileStream fs = null;
			try
			{
				using( fs = File.Create( m_sFilePath ) )
				{
					byte[] bTxt = Encoding.UTF8.GetBytes( sJsonString );
					fs.Write( bTxt, 0, bTxt.Length );
					fs.Close();
					m_bDeleteTempFile = true;
				}
			}
			catch
			{
				// A null path makes UploadFile report an error and return false without contacting
				// the server.
				m_sFilePath = null;
				if( fs != null )
				{
					fs.Close();
				}
			}
		}
		#endregion

		#region Public methods
		public bool UploadFile( Constants.OnMessageReturn delMessageReturn, int iNumRetries = 3 )
		{
			if( m_sFilePath == null )
			{
				delMessageReturn( AndroidContext.Instance.GetString( Resource.String.dbu_couldntuploadfile ) );
				return false;
			}

			// With the default of 3, attempts 0 and 1 add the retrying note to a WebException
			// message; attempt 2 does not.
			for( int i = 0; i < iNumRetries; i++ )
			{
				try
				{
					using DerivedWebClient client = new DerivedWebClient();
					client.Headers.Add( "Content-Type", "binary/octet-stream" );
					client.Headers.Add( HttpRequestHeader.Cookie, XmlHttpCommunicator.GetCookie() );

					byte[] result = client.UploadFile( m_sUrl, "POST", m_sFilePath );
					this.XmlStringReturned = Encoding.UTF8.GetString( result, 0, result.Length );

					if( m_bDeleteTempFile )
					{
						File.Delete( m_sFilePath );
					}

					// An HTML reply is treated as a missing URL and returns false, though the
					// reply is already stored and the temp file deleted.
					if( client.ResponseHeaders[ "Content-Type" ]?.StartsWith( "text/html" ) == true )
					{
						delMessageReturn( AndroidContext.Instance.GetString( Resource.String.dbu_urlnotfound ) + " - " + m_sUrl );
						return false;
					}
				}
				catch( WebException e )
				{
					string sMessage = e.Message + " " + AndroidContext.Instance.GetString( Resource.String.dbu_whileuploadingto ) + 
						" " + m_sUrl;
					if( i < ( iNumRetries - 1 ) )
					{
						sMessage = sMessage + ", "+AndroidContext.Instance.GetString( Resource.String.dbu_retrying );
					}
					delMessageReturn( sMessage );
					continue;
				}
				catch( Exception e )
				{
					delMessageReturn( e.Message );
					return false;
				}
				return true;
			}
			// Reached when every attempt threw a WebException, or when iNumRetries is zero or
			// less.
			if( m_bDeleteTempFile )
			{
				File.Delete( m_sFilePath );
			}
			return false;
		}
		#endregion // Public methods
	}
}
