/*
 * Downloads a URL to a local file through one shared instance, either synchronously by copying the
 * response stream byte by byte, or asynchronously with a WebClient while the calling thread blocks
 * on a ManualResetEvent. On the asynchronous path, the completion handler or CancelDownload sets
 * that event and leaves the result in m_error, which DownloadFile then returns. The completion
 * handler also forwards the completion to DownloadCompleteEvent subscribers and disposes its
 * client, while progress callbacks push percentage, speed and byte counts to CyCoreProgressMgr.
 * The client, error, timer and event live in fields of the singleton, and each DownloadFile call
 * replaces them, so CancelDownload acts on the most recent call's client and event.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace Galdenia.BrileRa.Core
{
    public class CyDownload
    {
        /// <summary>
        /// Created once by the static constructor; GetDownloader hands out this same object to
        /// every caller.
        /// </summary>
        static readonly CyDownload instance;
        WebClient client;
        /// <summary>
        /// Result that DownloadFile returns; on the asynchronous path it is written from the
        /// completion handler or CancelDownload.
        /// </summary>
        CyErr m_error;
        /// <summary>
        /// Started just before an asynchronous download; the progress handler divides bytes
        /// received by its elapsed seconds.
        /// </summary>
        Stopwatch m_downloadTimer;
        /// <summary>
        /// Holds the caller of an asynchronous download in WaitOne until completion or cancellation
        /// sets it.
        /// </summary>
        ManualResetEvent m_downloadCompleteEvent;
        object m_eventLock = new object();

        static CyDownload()
        {
            instance = new CyDownload();
        }


        private CyDownload()
        {
        }

        public static CyDownload GetDownloader()
        {
            return instance;
        }

        public CyErr DownloadFile(string fileName, WebProxy proxy, string destFileName, bool sync)
        {
            // A fresh client on every call; the completion handler disposes the instance that
            // raised it.
            client = new WebClient();      

            //setup variables
            m_downloadCompleteEvent = new ManualResetEvent(false);
            m_downloadTimer = new Stopwatch();
            // Reset here so a failure left over from an earlier download is not returned again.
            m_error = CyErr.Ok;

            //attach handlers
            client.DownloadFileCompleted += client_DownloadFileCompleted;
            client.DownloadProgressChanged += client_DownloadProgressChanged;

            //validate fileName
            Uri url = null;
            try
            {
                // A null or relative string such as a bare file name throws here, and the failure
                // is returned before any request is made.
                url = new Uri(fileName);
            }
            catch (Exception e)
            {
                string msg1 = string.Format("Error {0} while downloading file {1} from url {2}", e.Message, destFileName, fileName);

                return new CyErr(msg1);
            }

            //start download
            if (sync)
            {
                try
                {
                    WebRequest request;

                    // A default or SINGLE_PACKAGE type casts the request to FileWebRequest, other
                    // types to HttpWebRequest; if the URL scheme makes Create return another kind,
                    // the cast throws and the catch below turns it into an error.
                    if (BrileRaCommonData.PackageType == default(BrileRaPackageType)
                        || BrileRaCommonData.PackageType == BrileRaPackageType.SINGLE_PACKAGE)
                    {
                        request = (FileWebRequest)FileWebRequest.Create(url);
                    }
                    else
                    {
                        request = (HttpWebRequest)HttpWebRequest.Create(url);
                    }



                    using (WebResponse response = request.GetResponse())
                    {
                        using(Stream sr = response.GetResponseStream())
                        {
                            // FileMode.Create truncates any file already at destFileName.
                            FileStream sw = new FileStream(destFileName, FileMode.Create);

                            // Copies one byte at a time until ReadByte returns -1 at the end of
                            // the stream.
                            while (true)
                            {
                                int ch = sr.ReadByte();
                                if (ch == -1)
                                    break;

                                sw.WriteByte((byte)ch);
                            }

                            sw.Flush();                            
                            sw.Close();
                        }
                        response.Close();
                    }

                    request.Abort();                
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error {0} while downloading file {1} from url link {2}", e.Message, destFileName, url.ToString());
                    m_error = new CyErr(msg);

                    return m_error;
                }           
            }
            else
            {
                try
                {
                    // Resetting and starting the timer before DownloadFileAsync means a completion
                    // that fires at once still finds the timer running and leaves the event set
                    // for WaitOne.
                    m_downloadCompleteEvent.Reset();
                    m_downloadTimer.Start();

                    // Returns immediately; the WaitOne below is released by the completion handler
                    // or by CancelDownload.
                    client.DownloadFileAsync(url, destFileName);

                    //block!
                    m_downloadCompleteEvent.WaitOne();
                }
                catch (Exception e)
                {                    
                    // Only exceptions raised while starting the download arrive here; transfer
                    // errors come through the completion handler instead.
                    return new CyErr(e);
                }
            }

            client.DownloadProgressChanged -= client_DownloadProgressChanged;
             
            // For asynchronous downloads this is whatever the completion handler or CancelDownload
            // stored.
            return m_error;
        }

        public void CancelDownload()
        {
            try
            {
                // Any exception from CancelAsync is swallowed, so the error is still recorded and
                // the waiting caller still released.
                client.CancelAsync();
            }
            catch (Exception) { }
            // Set before the event so the released DownloadFile returns this message.
            m_error = new CyErr("Download cancelled by the user");
            m_downloadCompleteEvent.Set();
        }

        /// <summary>
        /// Deletes the file if it exists and ignores any failure doing so.
        /// </summary>
        static private void Cleanup(string filePath)
        {
            //Cleanup
            try
            {
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch
            {
            }
        }

        #region private handlers

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // GetBaseException gives the innermost cause, so the message is that of the underlying
            // error rather than the wrapping one.
            if (e.Error != null)
                m_error = new CyErr(e.Error.GetBaseException().Message);

            // Signals the blocked DownloadFile before subscribers run, so it may return while the
            // event is still being forwarded.
            m_downloadCompleteEvent.Set();
            m_downloadTimer.Stop();

            BrileRaUtils.GetUtils().RaiseEvent<AsyncCompletedEventArgs>(m_downloadCompleteHandler, sender, e, m_eventLock);

            try
            {
                // The client of this download, not the field, which a new download may already
                // have replaced.
                ((WebClient)sender).Dispose();
            }
            catch (Exception exc)
            {
                new CyErr(exc.Message);
            }

        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // For example, 512 of 2048 bytes gives 0.25 here and 25 after the multiply below.
            double pctg = (double)e.BytesReceived / e.TotalBytesToReceive;
            // Average bytes per second since the timer started; 1,048,576 bytes after 2 seconds
            // gives 524,288.
            double speed = e.BytesReceived / m_downloadTimer.Elapsed.TotalSeconds;
            pctg *= 100;

            //Update progress
            CyCoreProgressMgr.GetProgressMgr().ProgressPercentage = (int)pctg;
            CyCoreProgressMgr.GetProgressMgr().DownloadSpeed = (ulong)speed;
            CyCoreProgressMgr.GetProgressMgr().PackageDownloaded = (ulong)e.BytesReceived;
            CyCoreProgressMgr.GetProgressMgr().PackageSize = (ulong)e.TotalBytesToReceive;
        }

        #endregion

        // Downloader event
        public event EventHandler<AsyncCompletedEventArgs> DownloadCompleteEvent
        {
            // Subscription uses m_eventLock, the same lock handed to RaiseEvent in the completion
            // handler.
            add { lock (m_eventLock) { m_downloadCompleteHandler += value; } }
            remove { lock (m_eventLock) { m_downloadCompleteHandler -= value; } }
        }

        private event EventHandler<AsyncCompletedEventArgs> m_downloadCompleteHandler;
    }
}
