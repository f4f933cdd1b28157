#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.IO;
namespace LayerView
{
    public class AutoUpdate
    {
        private Thread m_th;
        private Dictionary<String, String> m_dictionary;
        private bool m_bHaveUpdateResult;
        
        public event EventHandler UpdateResultObtained;


        public AutoUpdate()
        {
        }


        public Dictionary<String, String> UpdateKeys
        {
            get { return m_dictionary; }
        }

        /// <summary>
        /// Determines whether the 'check for updates' process has finished at least once
        /// </summary>
        public bool HaveUpdateResult
        {
            get { return m_bHaveUpdateResult; }
        }

        public void RecheckForUpdates()
        {
            m_bHaveUpdateResult = false;
            m_dictionary = null;
            Start();
        }

        private void Start()
        {
            if (m_th == null)
            {
                m_th = new Thread(new ThreadStart(RunCheckForUpdatesThread));
                m_th.Start();
            }
        }

        private void RunCheckForUpdatesThread() {
            StreamReader sr = null;
            try {
                HttpWebRequest web_request = (HttpWebRequest) HttpWebRequest.Create("http://www.update-server.example/version.txt");
                //do not handle any kind of exception thrown by GetResponse(), as that means no network connection can be made
                //ignore any kind of exception, which will result in a non-prompting update analysis!
                HttpWebResponse response = null;
                try {
                    response = (HttpWebResponse) web_request.GetResponse();
                }
                catch (WebException wex) {
                    //ignore the statuscode we just threw, as this just means the remote file is not found. whatever.
                    if (wex.Status != WebExceptionStatus.ProtocolError) {
                        throw wex;
                    }
                }
                if (response != null) {
                    sr = new StreamReader(response.GetResponseStream());
                    //analyze results
                    Dictionary<String, String> dict = new Dictionary<string, string>();
                    String sLine;
                    int iPos;
                    while ((sLine = sr.ReadLine()) != null) {
                        iPos = sLine.IndexOf('=');
                        if (iPos > 0) {
                            dict.Add(sLine.Substring(0, iPos), sLine.Substring(iPos + 1));
                        }
                    }
                    uint iNewVer = 0;
                    try { iNewVer = uint.Parse(dict["ver"], System.Globalization.NumberStyles.HexNumber); }
                    catch (Exception) { }
                    m_dictionary = ((iNewVer > Boot.AppVersionInt) ? dict : null);
                    m_bHaveUpdateResult = true;
                }
                else {
                    m_dictionary = null;
                    m_bHaveUpdateResult = true;
                }
                //dispatch event
                if (UpdateResultObtained != null) {
                    UpdateResultObtained(this, new EventArgs());
                }
            }
            catch (Exception ex) {
                Console.WriteLine("Error checking for updates: " + ex);
                Console.WriteLine(ex.StackTrace);
            }
            finally {
                try { sr.Close(); }
                catch (Exception) { }
                m_th = null;
            }
        }

    }
}
