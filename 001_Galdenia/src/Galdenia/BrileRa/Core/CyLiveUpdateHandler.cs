using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Net;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Class handles the information in sequence,
    /// reading command line argument
    /// get to know what to check etc..
    /// 
    /// trigger events if any detected.
    /// </summary>
    public class CyLiveUpdateHandler
    {
        #region Private Fields

        /// <summary>
        /// file name where error information is written
        /// </summary>
        private string m_errorFilePath;

        /// <summary>
        /// file name to update notes
        /// </summary>
        private string m_updateNotesFilePath;

        /// <summary>
        /// File path where the new products, results from product comparison, are written.
        /// </summary>
        /// <remarks>
        /// ProductID
        /// GroupID
        /// Name
        /// Release notes
        /// download link
        /// </remarks>
        private string m_newProductPath;

        /// <summary>
        /// Proxy
        /// </summary>
        private WebProxy m_proxy;

        #endregion

        #region Public Properties

        /// <summary>
        /// Proxy
        /// </summary>
        public WebProxy Proxy
        { 
            get{
                return m_proxy;
            }
        }

        #endregion
        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="commandArgs"></param>
        public CyLiveUpdateHandler(Dictionary<string, string> commandArgs)
        {
            // Each path stays null when its switch is absent, and the file writes then fail inside
            // WriteString's catch.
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
                // A proxy is built only when a -proxy switch is present; otherwise Proxy stays
                // null.
                ComputeProxyInformation(proxy);
            }
        }

        /// <summary>
        /// Compute the proxy information, converts the
        /// string to proxy host data.
        /// </summary>
        /// <param name="proxy"></param>
        private void ComputeProxyInformation(string proxy)
        {
            m_proxy = null;
            // "none" and "ie" both leave the proxy null, the same as an unparsable value.
            if (proxy == "none")
            {
                m_proxy = null;
                return;
            }

            if (proxy == "ie")
            {
                m_proxy = null;
                return;
            }

            Uri tempUri;
            try
            {
                tempUri = new Uri(proxy);
            }
            catch (Exception)
            {
                // A value that is not an absolute URI is ignored rather than failing construction.
                return;
            }
            m_proxy = new WebProxy(tempUri);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Write error to the specified error file.
        /// </summary>
        /// <param name="errordata"></param>
        public void WriteError(string errordata)
        {
            WriteString(m_errorFilePath, errordata);
            // Exit code 2 marks an error; the process ends even if the write failed.
            Environment.Exit((int)CyUpdateManagerReturnCode.ERROR);
        }

        /// <summary>
        /// Write update to the specified update file.
        /// </summary>
        /// <param name="updateNotes"></param>
        public void WriteUpdate(string updateNotes)
        {
            WriteString(m_updateNotesFilePath, updateNotes);
        }

        /// <summary>
        /// Exits the application with exit code 1.
        /// </summary>
        /// <param name="newProducts"></param>
        public void WriteNewProduct(string newProducts)
        {
            // The product text is not written; this only ends the process with exit code 1.
            Environment.Exit((int)CyUpdateManagerReturnCode.UPDATE);
        }

        /// <summary>
        /// Writes data to the file specified.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool WriteString(string filePath, string data)
        {
            try
            {
                // FileMode.Create truncates an existing file, so each call replaces earlier
                // content.
                using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(data);
                }
            }
            catch (Exception)
            {
                // Write failures, including a null path, are swallowed and reported only through
                // the return value.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Write new product data to the specified file.
        /// Exits the application with the data required.
        /// </summary>
        /// <param name="products"></param>
        /// <param name="updateAvailable">Indicates if main product has update available</param>
        /// <returns></returns>
        public bool WriteNewProductData(List<CyNewProduct> products, bool updateAvailable)
        {
            try
            {
                // The file is created first and then reopened with FileMode.Create, which would
                // also have created it.
                if (!File.Exists(m_newProductPath))
                {
                    FileStream fs = File.Create(m_newProductPath);
                    fs.Close();
                }
                if (File.Exists(m_newProductPath))
                {
                    FileStream stream = new FileStream(m_newProductPath, FileMode.Create, FileAccess.ReadWrite);
                    StreamWriter writer = new StreamWriter(stream);
                    // Each product takes five lines in the order ID, group, name, notes, link; a
                    // field containing a line break shifts every later record.
                    foreach (CyNewProduct product in products)
                    {
                        writer.WriteLine(product.ProductID);
                        writer.WriteLine(product.GroupID);
                        writer.WriteLine(product.ProductName);
                        writer.WriteLine(product.ReleaseNotes);
                        writer.WriteLine(product.DownloadLink);
                    }
                    writer.Close();
                    stream.Close();
                }
            }
            catch (Exception)
            {
                // On a write failure the method returns false without exiting, so the exit code is
                // left to the caller.
                return false;
            }
            //Update available, exit code 1
            //no update available, exit code 0
            if (updateAvailable)
            {
                // Exit code 1 signals that the main product has an update, 0 that it has none;
                // neither depends on the products list.
                Environment.Exit((int)CyUpdateManagerReturnCode.UPDATE);
            }
            else
            {
                Environment.Exit((int)CyUpdateManagerReturnCode.NO_UPDATE);
            }
            // Reached only if Environment.Exit returns, which it does not normally do.
            return true;
        }

        #endregion
    }
}
