using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace DatabaseUtility
{
	public class XmlHttpCommunicator
	{
		private static object THREADLOCK_WEBREQUEST = new object();

		#region private fields - Static/Instance
		private static Random s_random = new Random();

		// Returned when HttpWebRequest is created, used to keep Session binded to same IpAddress as PHP code
		private static string s_sSessionId;
		// Gets filled when the HttpWebRequest is made
		private static string s_sServerId;
		private string m_sURL;

		private int m_iTriesRemaining;

		// This member is the callback method originally passed to this Ctor delegating input messages to the UI
		private Constants.OnMessageReturn m_delMessages;

		private bool m_bLoggingIn;
		#endregion // Private fields

		#region public fields

		public const string PHPSESSID_NAME = "s2Secure";

		public string XmlErrorMessage { get; private set; }
		#endregion // Public fields

		#region public properties

		public string PostParameters
		{
			private get;
			set;
		}
		public int Timeout
		{
			private get;
			set;
		}
		#endregion // Public properties

		#region ctor

		public XmlHttpCommunicator(Constants.OnMessageReturn delMessageReturn, string sURL, int iNumTries = 3)
		{
			m_delMessages = delMessageReturn;
			m_iTriesRemaining = iNumTries;
			this.PostParameters = null;

			// defaulted to 30 seconds. If you want to go higher, set it to the double that is wanted.
			// i.e. 1.5 min == 90000, 2 min == 120000, 2.5 min == 150000
			this.Timeout = 30000;

			m_sURL = sURL;
		}
		#endregion // ctor

		#region Start()
		public Task<XmlHttpCommunicatorReturnArgs> StartAsync(CancellationTokenSource source)
		{
			return StartAsync(source, "Unused");
		}

		public async Task<XmlHttpCommunicatorReturnArgs> StartAsync(CancellationTokenSource source, string sTableName)
		{
			source.Token.ThrowIfCancellationRequested();

			// Clear out the session stuff - log back in
			if( sTableName == "User" )
			{
				m_bLoggingIn = true;
			}
			else
			{
				m_bLoggingIn = false;
			}
			
			return await Task.Run( () =>
			{
				int iErrorCode = Constants.SUCCESS;
				XmlDocument xmlDoc = null;
				while( m_iTriesRemaining > 0 )
				{
					iErrorCode = GetXmlDocument(source, out xmlDoc );
					source.Token.ThrowIfCancellationRequested();

					if( iErrorCode == Constants.INVALID_CREDENTIALS && m_bLoggingIn ) // Invalid Login
					{
						iErrorCode = Constants.SUCCESS;
					}

					if( xmlDoc != null )
					{
						break;
					}

					m_iTriesRemaining--;
					if( iErrorCode == Constants.NETWORK_DOWN || iErrorCode == Constants.INVALID_CREDENTIALS ) // 1 means there is no internet connection - 4 means invalid login
					{
						// No point in sending a retry message - end immediately
						return new XmlHttpCommunicatorReturnArgs( iErrorCode, XmlErrorMessage, null );
					}

					string sMessage = XmlErrorMessage + " (" + sTableName + ")";
					if( m_iTriesRemaining > 0 )
					{
						sMessage = sMessage + ", " + AndroidContext.Instance.GetString( Resource.String.dbu_retrying );
						Thread.Sleep( 2000 );
					}
					if( m_delMessages != null )
					{
						m_delMessages( sMessage );
					}
				}

				source.Token.ThrowIfCancellationRequested();

				if( m_iTriesRemaining == 0 )
				{
					return new XmlHttpCommunicatorReturnArgs( Constants.FAILURE, AndroidContext.Instance.GetString( Resource.String.dbu_couldntgetxmldocument ) + " " + m_sURL, null );
				}

				if( XmlErrorMessage == null )
				{
					XmlErrorMessage = XmlParser.GetFirstItemByTag( xmlDoc, "message" );
				}
				return new XmlHttpCommunicatorReturnArgs( iErrorCode, XmlErrorMessage, xmlDoc );
			});
		}
		#endregion // Start()

		#region GetXmlDocument()
		private int GetXmlDocument(CancellationTokenSource source, out XmlDocument xmlDoc)
		{
			// Create non xml Info
			string sPost = null;
			XmlErrorMessage = null;
			StreamReader sr = null;
			WebResponse resp = null;
			try
			{
				// Build the WebRequest
				HttpWebRequest httpWebReqest = WebRequest.Create( m_sURL ) as HttpWebRequest;
				httpWebReqest.Timeout = this.Timeout;
				httpWebReqest.ContentType = "application/x-www-form-urlencoded";
				httpWebReqest.Method = "POST";

				CookieContainer cookContainer = null;
				if( m_bLoggingIn )
				{
					// If doing a new login - fill cookies from the WebRequest
					cookContainer = new CookieContainer();
					httpWebReqest.CookieContainer = cookContainer;
				}
				else
				{
					// Not a new login - send login information so server connects to this session
					httpWebReqest.Headers.Add( HttpRequestHeader.Cookie, GetCookie() );
				}

				byte[] btPost = null;
				if( this.PostParameters != null )
				{
					sPost = null;

					sPost = "data=" + PostParameters;

					btPost = Encoding.UTF8.GetBytes( sPost );
					httpWebReqest.ContentLength = btPost.Length;
				}

				// Only a server certificate that checks out is accepted, and only for this request
				httpWebReqest.ServerCertificateValidationCallback = ( sender, certificate, chain, sslPolicyErrors ) => { return sslPolicyErrors == SslPolicyErrors.None; };

				// Lock is needed here - for some reason gets stack overflow if this is called too much
				// Most likely in GetResponse - only happened when our ion sql queries occupied too many threads
				// Blocks any other calls from issuing a web request - which are otherwise thread safe
				lock(THREADLOCK_WEBREQUEST)
				{
					using Stream postDataStream = httpWebReqest.GetRequestStream();
					if( btPost != null )
					{
						postDataStream.Write( btPost, 0, btPost.Length );
					}
					postDataStream.Close();

					resp = httpWebReqest.GetResponse();

					if( source.IsCancellationRequested )
					{
						resp.Close();
						source.Token.ThrowIfCancellationRequested();
					}
				}

				if( resp.ContentType.StartsWith( "text/html" ) )
				{
					resp.Close();
					XmlErrorMessage = AndroidContext.Instance.GetString( Resource.String.dbu_urlnotfound ) + " - " + m_sURL;
					xmlDoc = null;
					return Constants.NETWORK_DOWN;
				}
				#region parse Cookies
				if( cookContainer != null )
				{
					// If connecting for the first time - read in Cookies need to connect to this session from server
					CookieCollection cookResponseCookies = cookContainer.GetCookies( httpWebReqest.RequestUri );
					foreach( Cookie cookie in cookResponseCookies )
					{
						switch( cookie.Name )
						{
							case "SERVERID":
								s_sServerId = cookie.Value;
								break;
							case PHPSESSID_NAME:
								// Keeps the session alive between the client and the server
								s_sSessionId = cookie.Value;
								break;
						}
					}
				}
				#endregion

				#region make the XmlDoc
				if( resp == null )
				{
					XmlErrorMessage = AndroidContext.Instance.GetString( Resource.String.dbu_noresponsefrom ) + m_sURL;
					xmlDoc = null;
					return Constants.NETWORK_DOWN;
				}

				using( sr = new StreamReader( resp.GetResponseStream() ) )
				{
					string sResponse = sr.ReadToEnd().Trim();
					sr.Close();
					resp.Close();

					xmlDoc = new XmlDocument();
					if( sResponse != null )
					{
						xmlDoc.LoadXml( sResponse );

						XmlElement session = XmlParser.GetFirstElementByTag( xmlDoc, "Session" );
						string sValidSession = XmlParser.GetFirstItemByTag( session, "valid" );

						if (sValidSession == "1")
						{
							return Constants.SUCCESS;
						}
						else
						{
							return Constants.INVALID_CREDENTIALS;
						}
					}
					else
					{
						httpWebReqest.Abort();
					}
				}
				#endregion // make the XmlDoc - End
			}
			catch( WebException e )
			{
				CloseStreams( sr, resp );
				if( e.Status == WebExceptionStatus.ConnectFailure )
				{
					// the Web site is down or unavailable.
					XmlErrorMessage = AndroidContext.Instance.GetString( Resource.String.dbu_connectionfailure );
					xmlDoc = null;
					return Constants.NETWORK_DOWN;
				}
				if( e.Status == WebExceptionStatus.NameResolutionFailure )
				{
					// no internet connection.
					XmlErrorMessage = AndroidContext.Instance.GetString( Resource.String.dbu_couldntresolvewebaddress ) + m_sURL;
					xmlDoc = null;
					return Constants.NETWORK_DOWN;
				}

				XmlErrorMessage = e.Message;
				xmlDoc = null;
				return Constants.BAD_RESULT;
			}
			catch ( XmlException )
			{
				// This usually happens with the server goes down and still gives an XML doc - will complain about the doc being incomplete, like the stream
				// was empty. Handle this more gracefully by assuming the server isn't running.
				CloseStreams( sr, resp );
				XmlErrorMessage = AndroidContext.Instance.GetString( Resource.String.dbu_invalidxmlreceived ) + " " + m_sURL;
				xmlDoc = null;
				return Constants.BAD_RESULT;
			}
			catch ( Exception e )
			{
				CloseStreams( sr, resp );
				XmlErrorMessage = e.Message;
				xmlDoc = null;
				return Constants.BAD_RESULT;
			}

			return Constants.NETWORK_DOWN;
		}

		private void CloseStreams( StreamReader sr, WebResponse resp )
		{
			if( sr != null )
			{
				sr.Close();
			}
			if( resp != null )
			{
				resp.Close();
			}
		}
		#endregion // GetXmlDocument

		#region Session and Cookie management

		// Gets the cookie that will keep the session alive
		// Needed when connecting without a new login - serverid can be ignored in most cases
		public static string GetCookie()
		{
			string sCookie = string.Empty;
			if( s_sServerId != null )
			{
				sCookie = sCookie + "SERVERID=" + s_sServerId + "; ";
			}
			if( s_sSessionId != null )
			{
				sCookie = sCookie + PHPSESSID_NAME + "=" + s_sSessionId + "; ";
			}
			sCookie = sCookie + "path=/";
			return sCookie;
		}

		public static void DeleteSessionInformation()
		{
			s_sServerId = null;
			s_sSessionId = null;
		}
		#endregion // Session and Cookie Management

		#region XmlHttpCommunicatorReturnArgs
		public class XmlHttpCommunicatorReturnArgs
        {
            public XmlHttpCommunicatorReturnArgs(int iCode, string sMessage, XmlDocument xmldoc)
			{
				this.Code = iCode;
				this.Message = sMessage;
				this.XmlDocumentRead = xmldoc;
			}

			public int Code { get; set; }
			public string Message { get; set; }
			public XmlDocument XmlDocumentRead { get; private set; }

			public string GetXmlDocumentReadAsString()
			{
				StringWriter sw = new StringWriter();
				XmlTextWriter xtw = new XmlTextWriter(sw);
				XmlDocumentRead.WriteTo(xtw);
				return sw.ToString();
			}
		}
		#endregion // XmlHttpCommunicatorReturnArgs
	}
}
