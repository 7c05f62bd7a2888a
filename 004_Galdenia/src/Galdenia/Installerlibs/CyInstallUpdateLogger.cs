/*
 * Reports an install or upgrade by sending one web request and ignoring the reply.
 */
using System;
using System.Net;

namespace Galdenia.Installerlibs
{
    public class CyInstallUpdateLogger
    {
        /// <summary>
        /// The {1} slot takes a type such as INSTALL or UPGRADE, while product and id fill {0} and
        /// {2}.
        /// </summary>
        public static string URLFORMAT = "https://secure.installer.example/api/brilera/?product={0}&type={1}&id={2}";
        public static string INSTALL = "install";
        public static string UPGRADE = "upgrade";

        public bool UseProxy
        {
            get { return m_useProxy; }
            set { m_useProxy = value; }
        }
        public WebProxy Proxy
        {
            get { return m_proxy; }
            set { m_proxy = value; }
        }
        /// <summary>
        /// url must be a Uri; any other type, a network failure or an error reply ends in the empty
        /// catch, so the caller never learns the outcome.
        /// </summary>
        public void LogUpdate(object url)
        {
            try
            {
                WebRequest request = WebRequest.Create((Uri)url);
                if (UseProxy)
                {
                    request.Proxy = Proxy;
                }
                request.GetResponse();
            }
            catch (Exception)
            {
            }
        }
        private bool m_useProxy = false;
        private WebProxy m_proxy;
    }
}
