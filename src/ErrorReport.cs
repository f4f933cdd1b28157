using System;
using System.Collections.Specialized;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace LayerView
{
    /// <summary>
    /// Sends the vendor a short, form-encoded problem report: the problem id, the program and OS
    /// versions and, when asked, the network adapters. Nothing personal is sent. The program keeps
    /// no log and has no Windows messages, so LV_ERROR_LOG and WINDOWS_MESSAGES add nothing.
    /// </summary>
    internal class ErrorReport
    {
        private string m_problem;
        private ErrorReportInclude m_include;

        public ErrorReport(string problem, ErrorReportInclude include)
        {
            m_problem = problem;
            m_include = include;
        }

        public void ReportError()
        {
            NameValueCollection values = new NameValueCollection();
            values.Add("problem", m_problem);
            values.Add("version", Boot.AppVersion);
            values.Add("os", Environment.OSVersion.ToString());
            try
            {
                if ((m_include & ErrorReportInclude.NETWORK_ADAPTERS) != 0)
                {
                    // One line per adapter: name, type, state.
                    string adapters = "";
                    foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        adapters += nic.Name + ", " + nic.NetworkInterfaceType + ", " + nic.OperationalStatus + "\r\n";
                    }
                    values.Add("adapters", adapters);
                }
                using (WebClient client = new WebClient())
                {
                    client.UploadValues("http://www.vendor.example/support/errorreport.php", "POST", values);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("The problem report could not be sent:\n" + ex.Message,
                                Boot.AppName + " Problem Report", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
