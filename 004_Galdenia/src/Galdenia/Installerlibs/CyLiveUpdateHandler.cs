using System;
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace Galdenia.Installerlibs
{
    /// <summary>
    /// Used to take into information passed from the various updater supplementary programs we have
    /// and handle it appropriately. Functionality provided here includes reporting proxy information,
    /// error information, new version information and product announcements.
    /// </summary>
    public class CyLiveUpdateHandler
    {
        public WebProxy Proxy
        {
            get
            {
                return m_proxy;
            }
        }
        /// <summary>
        /// Constructor for the class that will parse out all the information passed in the commandargs
        /// to determine if it should generate the proxy info.
        /// </summary>
        /// <param name="commandArgs"></param>
        public CyLiveUpdateHandler(Dictionary<string, string> commandArgs)
        {
            // Each file path is set only when its switch is given; the Write methods below need
            // the matching switch or they write nowhere.
            if (commandArgs.ContainsKey("-error"))
            {
                commandArgs.TryGetValue("-error", out m_errorFilePath);
            }
            if (commandArgs.ContainsKey("-notes"))
            {
                commandArgs.TryGetValue("-notes", out m_updateNotesFilePath);
            }
            if (commandArgs.ContainsKey("-announce"))
            {
                commandArgs.TryGetValue("-announce", out m_newProductPath);
            }
            if (commandArgs.ContainsKey("-proxy"))
            {
                string proxy;
                commandArgs.TryGetValue("-proxy", out proxy);
                ComputeProxyInformation(proxy);
            }
        }

        /// <summary>
        /// Computes the proxy to use. "none" and "ie" mean no explicit proxy, otherwise the value
        /// is taken as the proxy address. An invalid address leaves no proxy set.
        /// </summary>
        /// <param name="proxy"></param>
        private void ComputeProxyInformation(string proxy)
        {
            // Cleared first so every early return leaves no proxy.
            m_proxy = null;
            if (proxy == "none")
            {
                m_proxy = null;
                return;
            }
            else if (proxy == "ie")
            {
                m_proxy = null;
                return;
            }

            // A value that is not an absolute URI makes the Uri constructor throw, which is caught
            // and leaves no proxy.
            Uri actualProxy = null;
            try
            {
                actualProxy = new Uri(proxy);
            }
            catch(Exception)
            {
                return;
            }
            m_proxy = new WebProxy(actualProxy);
        }
        /// <summary>
        /// Use this w/ the error command arg to report to the norleno app if an error occurred.
        /// </summary>
        /// <param name="errordata">The contents that need to be written</param>
        public void WriteError(string errordata)
        {
            // Exit code 2 signals an error to the calling program, which reads the details from
            // the error file. The process ends here whatever WriteString returns.
            WriteString(m_errorFilePath, errordata);
            Environment.Exit(2);
        }
        /// <summary>
        /// use this w/ the notes command arg to report to the norleno app that there is
        /// an update available.
        /// </summary>
        /// <param name="updateNotes">the content that need to be written</param>
        public void WriteUpdate(string updateNotes)
        {
            WriteString(m_updateNotesFilePath, updateNotes);
            // Exit code 1 signals there is something to read; notes and announcements share it, so
            // the caller tells them apart by which file was written.
            Environment.Exit(1);
        }
        /// <summary>
        /// Use this w/ the announce command arg to report to the norleno app all the new products
        /// available to download.
        /// </summary>
        /// <param name="newProducts">the content that need to be written</param>
        public void WriteNewProduct(string newProducts)
        {
            WriteString(m_newProductPath, newProducts);
            Environment.Exit(1);
        }
        /// <summary>
        /// Returns false instead of throwing when the path is null or the write fails;
        /// FileMode.Create overwrites an existing file.
        /// </summary>
        private bool WriteString(string filePath, string data)
        {
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
                using (StreamWriter writer = new StreamWriter(fs))
                {
                    writer.Write(data);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        private string m_errorFilePath;
        private string m_updateNotesFilePath;
        private string m_newProductPath;
        private WebProxy m_proxy;
    }
}
