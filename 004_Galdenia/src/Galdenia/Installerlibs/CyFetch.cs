/*
 * Downloads a URL to a local file on the calling thread in 4 KB chunks, reporting through a shared
 * CyProgressProcessData. Busy works as a run flag in both directions: the caller sets it before
 * the call and may clear it to cancel, and this code clears it on failure. Error receives the
 * failure text. Reset gets the expected length before ProgressValue is updated after each chunk.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Windows.Forms;

namespace Galdenia.Installerlibs
{
    public class CyFetch
    {
        #region Constants

        /// <summary>
        /// These messages are written to CyProgressProcessData.Error; TIMEOUT is used for every
        /// WebException from GetResponse, not only for timeouts.
        /// </summary>
        public class CyFetchErrorCode
        {
            public static string TIMEOUT = " Connection timed out";
            public static string URL_NULL = "The given URL is null";
            public static string USER_ABORTED = "User Aborted the download";
            public static string FILE_NOT_FOUND = "Cannot find given file";

        }

        #endregion

        #region Public Members

        public static void DownloadFile(Uri url, bool useProxy, WebProxy proxy, string filePath, 
            ref CyProgressProcessData data)
        {
            // Check if we set User to False before the download starts
            if (!data.Busy)
            {
                return;
            }

            // Report a missing URL
            if (url == null)
            {
                data.Error = CyFetchErrorCode.URL_NULL;
                data.Busy = false;
                return;
            }

            FileStream outFile = null;
            WebRequest request = null;

            try
            {
                // WebRequest.Create chooses a request type by URI scheme, so http, https and file
                // URLs all pass through here; an unsupported scheme throws, and its message
                // becomes the error.
                request = WebRequest.Create(url);
            }
            catch (Exception e)
            {
                data.Error = e.Message;
                data.Busy = false;
                return;
            }

            // Without useProxy, the request keeps whatever proxy the framework assigns by default.
            if (useProxy)
                request.Proxy = proxy;

            // Tell the framework we don't want to be caching this request
            HttpRequestCachePolicy policy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
            request.CachePolicy = policy;

            // Send the request to the server and build a response object
            WebResponse response = null;
            try
            {
               // GetResponse also throws WebException for HTTP error statuses such as 404, so
               // those are reported with the TIMEOUT message too.
               response = request.GetResponse();
            }
            catch (WebException)
            {
                data.Error = CyFetchErrorCode.TIMEOUT;
                data.Busy = false;
                return;
            }

            // ContentLength is -1 when the length is unknown; Reset receives it as the expected
            // total before any progress is reported.
            long UpdateSize = response.ContentLength;
            data.Reset(UpdateSize);

            HttpStatusCode Status;

            // file URLs count as success; any other non-HTTP response type, such as FTP, is
            // rejected as NotAcceptable.
            if (response is FileWebResponse)
                Status = HttpStatusCode.OK;
            else if (response is HttpWebResponse)
                Status = ((HttpWebResponse)response).StatusCode;
            else
                Status = HttpStatusCode.NotAcceptable;

            if (Status != HttpStatusCode.OK)
            {
                data.Error = string.Format("HTTP status: {0} returned", Status.ToString());
                data.Busy = false;
                return;
            }

            try
            {
                using (Stream responseStream = response.GetResponseStream())
                {
                    // Create a new file
                    outFile = new FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write);

                    byte[] buffer = new byte[4096];
                    int bytesSize = 0;
                    int downBytes = 0;

                    // With a ContentLength of 10000, the running totals are 4096, 8192 and 10000,
                    // and the loop stops; with -1, it runs until Read returns 0.
                    do
                    {
                        // Write the bytes to the file system at the file specified
                        bytesSize = responseStream.Read(buffer, 0, buffer.Length);
                        outFile.Write(buffer, 0, bytesSize);

                        downBytes += bytesSize;

                        // Update the progress stats
                        data.ProgressValue = downBytes;

                        // Busy is checked after every chunk, so clearing it while the download
                        // runs aborts within one chunk and deletes the partial file.
                        if (!data.Busy)
                        {
                            // User aborted the operation
                            data.Error = CyFetchErrorCode.USER_ABORTED;
                            outFile.Close();
                            
                            // Remove the downloaded file.
                            Cleanup(filePath);

                            return;
                        }

                    // When bytesSize = 0 then we're done
                    // A length of -1 means the server did not send one: read to the end.
                    }while (bytesSize > 0 && (UpdateSize < 0 || downBytes < UpdateSize));

                    // On success, Busy and Error are left as they were; the return itself marks
                    // completion.
                    outFile.Close();
                }
            }
            catch (IOException ex)
            {
                data.Error = ex.Message;
                if (outFile != null)
                {
                    outFile.Close();
                }
                // I/O failures while reading the stream or writing the file end with this generic
                // message and Busy cleared.
                data.Error = "Unable to connect to update server.";
                data.Busy = false;
            }
            catch (UnauthorizedAccessException)
            {
                // Raised, for example, when the output file cannot be created; the user is told,
                // Application.Exit is requested, and Busy and Error are left unchanged.
                MessageBox.Show("Insufficient privileges. Please contact your Administrator.  The installer will now exit.", "Insufficient access privileges");
                Application.Exit();
            }
            catch (Exception)
            {
                // Any other failure gets the same message as an I/O error and also clears Busy.
                data.Error = "Unable to connect to update server";

                if (outFile != null)
                {
                    outFile.Close();
                }
                data.Busy = false;
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Deletes a partial download; any failure during deletion is ignored, so the abort path
        /// cannot throw from here.
        /// </summary>
        private static void Cleanup(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
