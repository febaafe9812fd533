/*
 * Downloads one file over HTTP with a session cookie, names it from the Content-Disposition header
 * and writes the body into a destination folder, reporting errors and progress through the
 * caller's message delegate. StartAsync runs the whole request on a worker thread through Task.Run
 * and makes up to four attempts, pausing 2 s after each failed one. Before anything is written,
 * IsWithinFolder resolves folder and name to full paths so the file can only land inside the
 * folder. The destination folder field is changed in place to end with "/", and later calls on the
 * same instance reuse that value.
 */
using Android.Content;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace DatabaseUtility
{
    public class FileDownloader
    {
        private string m_sUrl;
        private string m_sDestinationFolder;
        private Constants.OnMessageReturn m_delMessageReturn;
        /// <summary>
        /// When true, a message naming the saved file is sent after a successful download; errors
        /// are reported either way.
        /// </summary>
        private bool m_bVerboseDownload;
        public FileDownloader(string sUrl, string sDestinationFolder, Constants.OnMessageReturn delMessageReturn, bool bVerboseDownload)
        {
            m_sUrl = sUrl;
            m_sDestinationFolder = sDestinationFolder;
            m_delMessageReturn = delMessageReturn;
            m_bVerboseDownload = bVerboseDownload;
        }

        /// <summary>
        /// Returns null when there is no cookie, when the filename is empty or escapes the folder,
        /// when the body is empty, when every attempt failed or when no filename was sent.
        /// Otherwise it returns folder plus filename.
        /// </summary>
        public async Task<string> StartAsync(string sSessionCookie)
        {
            // A null cookie returns null at once, without starting a task or sending any message.
            if(sSessionCookie == null)
            {
                return null;
            }

            return await Task.Run(() =>
            {
                string sFilename = string.Empty;
                // Four attempts in total: tries drops before each request, so after the fourth
                // failure it is 0, the loop ends and that last error message has no retrying
                // suffix.
                int tries = 4;
                while (tries > 0)
                {
                    try
                    {
                        tries--;
                        WebRequest oWebReq = WebRequest.Create(m_sUrl);
                        // The value is in milliseconds, so each request may wait up to 15 seconds.
                        oWebReq.Timeout = 15000;
                        oWebReq.Headers.Add(HttpRequestHeader.Cookie, "s2Secure=" + sSessionCookie + "; path=/");

                        using (WebResponse oResponse = oWebReq.GetResponse())
                        using (Stream oStream = oResponse.GetResponseStream())
                        {
                            string sDisposition = oResponse.Headers["content-disposition"];
                            string sRawFilename = string.Empty;

                            if (!string.IsNullOrEmpty(sDisposition))
                            {
                                string sFilenameText = "filename=";

                                // The search ignores case, and everything after "filename=" is
                                // kept; the loop below only strips double quotes. For example,
                                // attachment; filename="data.db" gives data.db.
                                int i = sDisposition.IndexOf(sFilenameText, StringComparison.CurrentCultureIgnoreCase);
                                if (i >= 0)
                                    sRawFilename = sDisposition.Substring(i + sFilenameText.Length);
                            }

                            // Without a filename the body is neither read nor written, yet the
                            // attempt counts as done and breaks the loop, so StartAsync returns
                            // null because sFilename is still empty.
                            if (sRawFilename.Length > 0)
                            {
                                for (int i = 0; i < sRawFilename.Length; i++)
                                {
                                    if (sRawFilename[i] != '"')
                                    {
                                        // sFilename builds up with +=, which is why each catch
                                        // block clears it; otherwise a retry would append to the
                                        // name from the failed attempt.
                                        sFilename += sRawFilename[i];
                                    }
                                }

                                // A filename made only of quotes ends the download here with null,
                                // with no further attempt.
                                if (sFilename == string.Empty)
                                {
                                    string sError = AndroidContext.Instance.GetString(Resource.String.dbu_emptyfilenamefound);
                                    string sWhileDownload = AndroidContext.Instance.GetString(Resource.String.dbu_whiledownloading);

                                    string sMessage = sError + " " + sWhileDownload + " " + m_sUrl;
                                    m_delMessageReturn(sMessage);
                                    return null;
                                }

                                byte[] buffer = new byte[1024];
                                int totalBytesRead = 0;
                                // The trailing slash lets folder and filename be joined by plain
                                // concatenation here and in the returned path.
                                if(!m_sDestinationFolder.EndsWith("/"))
                                {
                                    m_sDestinationFolder = m_sDestinationFolder + "/";
                                }
                                // A name resolving outside the folder, such as ../x.db, ends the
                                // download with null and no message.
                                if (!IsWithinFolder(m_sDestinationFolder, sFilename))
                                {
                                    return null;
                                }
                                if (!Directory.Exists(m_sDestinationFolder))
                                {
                                    Directory.CreateDirectory(m_sDestinationFolder);
                                }

                                // The file is created or overwritten before any bytes are read, so
                                // an empty body still leaves a zero-length file.
                                using (StreamWriter oSWriter = new StreamWriter(m_sDestinationFolder + sFilename))
                                {
                                    int iRead;
                                    do
                                    {
                                        // Copies in 1 KB chunks until Read returns 0; the last
                                        // Write then writes zero bytes.
                                        iRead = oStream.Read(buffer, 0, 1024);
                                        oSWriter.BaseStream.Write(buffer, 0, iRead);
                                        totalBytesRead = totalBytesRead + iRead;
                                    } while (iRead > 0);

                                    oSWriter.Close();
                                }

                                // An empty body returns null at once, with no retry and no verbose
                                // message.
                                if (totalBytesRead == 0)
                                {
                                    return null;
                                }
                            }

                            oStream.Close();

                            if (m_bVerboseDownload)
                            {
                                string sDownloaded = AndroidContext.Instance.GetString(Resource.String.dbu_downloaded);
                                m_delMessageReturn(sDownloaded + " " + sFilename);
                            }

                            break;
                        }
                    }
                    catch (AggregateException e)
                    {
                        // Each inner exception is reported on its own, with the same
                        // retrying-suffix rule as the general catch.
                        foreach (Exception ex in e.InnerExceptions)
                        {
                            string sMessage = ex.Message + " " + AndroidContext.Instance.GetString(Resource.String.dbu_whiledownloading) + " " + m_sUrl;
                            if (tries > 0)
                            {
                                sMessage = sMessage + ", " + AndroidContext.Instance.GetString(Resource.String.dbu_retrying);
                            }

                            m_delMessageReturn(sMessage);
                        }

                        Thread.Sleep(2000);
                        sFilename = string.Empty;
                    }
                    catch (Exception ex)
                    {

                        string sMessage = ex.Message + " " + AndroidContext.Instance.GetString(Resource.String.dbu_whiledownloading) + " " + m_sUrl;

                        if (tries > 0)
                        {
                            sMessage = sMessage + ", " + AndroidContext.Instance.GetString(Resource.String.dbu_retrying);
                        }

                        m_delMessageReturn(sMessage);
                        Thread.Sleep(2000);
                        sFilename = string.Empty;
                    }
                }


                // After a failed last attempt the catch has cleared sFilename, so the result is
                // null.
                return sFilename == string.Empty ? null : m_sDestinationFolder + sFilename;
            });
        }

        private static bool IsWithinFolder(string sFolder, string sFilename)
        {
            string sBase = Path.GetFullPath(sFolder);
            if (!sBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                sBase += Path.DirectorySeparatorChar;
            }
            string sTarget = Path.GetFullPath(sFolder + sFilename);
            // The target must start with the folder plus separator and be strictly longer, so a
            // name resolving to the folder itself is rejected. Example: folder /data/db/ with name
            // ../x resolves to /data/x, which fails the prefix test.
            return sTarget.StartsWith(sBase, StringComparison.Ordinal) && sTarget.Length > sBase.Length;
        }

    }
}
