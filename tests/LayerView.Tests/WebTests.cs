using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace LayerView.Tests
{
    /// <summary>
    /// The update check and problem reports through their real requests, with the web proxy pointed
    /// at a responder of the test's own on 127.0.0.1 that answers for the vendor's hosts.
    /// </summary>
    public class WebTests : IDisposable
    {
        const string VersionUrl = "http://www.update-server.example/version.txt";
        const string ReportUrl = "http://www.vendor.example/support/errorreport.php";

        readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
        readonly IWebProxy m_proxy = WebRequest.DefaultWebProxy;
        readonly List<string> m_requests = new List<string>();
        /// <summary>
        /// What version.txt holds; null answers 404.
        /// </summary>
        string m_versionFile;
        bool m_refuseReports;

        public WebTests()
        {
            TestSupport.Start();
            m_listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)m_listener.LocalEndpoint).Port);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = m_proxy;
            m_listener.Stop();
        }

        /// <summary>
        /// Answers proxy-form requests ("GET http://host/path") one per connection: version.txt and
        /// a POST to the report address; anything else gets 404. Each request line and body is kept.
        /// </summary>
        void Serve()
        {
            try
            {
                while (true)
                    using (TcpClient client = m_listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        string request = reader.ReadLine(), line;
                        int length = 0;
                        while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                        {
                            if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                length = int.Parse(line.Substring(15));
                            if (line.StartsWith("Expect:", StringComparison.OrdinalIgnoreCase))
                                Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                        }
                        char[] body = new char[length];
                        for (int n = 0; n < length; )
                            n += reader.Read(body, n, length - n);
                        lock (m_requests)
                            m_requests.Add(request + "\n" + new string(body));
                        string answer = request == "GET " + VersionUrl + " HTTP/1.1" ? m_versionFile
                            : request == "POST " + ReportUrl + " HTTP/1.1" && !m_refuseReports ? "ok" : null;
                        Write(stream, (answer == null ? "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n"
                            : "HTTP/1.1 200 OK\r\nContent-Length: " + answer.Length + "\r\n") + "Connection: close\r\n\r\n" + answer);
                    }
            }
            catch (Exception) { } // the listener stopped
        }

        static void Write(Stream stream, string text)
        {
            byte[] by = Encoding.ASCII.GetBytes(text);
            stream.Write(by, 0, by.Length);
        }

        /// <summary>
        /// A fresh check as AppForm.OnShown starts it; true when UpdateResultObtained was raised.
        /// </summary>
        static bool Check(AutoUpdate update)
        {
            using (ManualResetEvent obtained = new ManualResetEvent(false))
            {
                update.UpdateResultObtained += (s, e) => obtained.Set();
                update.RecheckForUpdates();
                return obtained.WaitOne(10000);
            }
        }

        /// <summary>
        /// Runs the driver installer as DriverInstallDialog does; the installed state is shared by
        /// the test output folder, so a test puts back what it found.
        /// </summary>
        static void Install(bool install)
        {
            LayerViewDriverInstaller installer = new LayerViewDriverInstaller();
            Assert.True(install ? installer.StartInstall() : installer.StartUninstall());
            while (!installer.Complete)
                Thread.Sleep(50);
        }

        [Fact]
        public void UpdateKeysOnlyForAVersionNewerThanThisBuild()
        {
            m_versionFile = "ver=" + Boot.AppVersionInt.ToString("X8") + "\r\nurl=http://www.vendor.example/download.php\r\n";
            AutoUpdate same = new AutoUpdate();
            Assert.True(Check(same));
            Assert.True(same.HaveUpdateResult);
            Assert.Null(same.UpdateKeys);
            Assert.Equal("GET " + VersionUrl + " HTTP/1.1", m_requests[0].Split('\n')[0]);

            m_versionFile = "ver=" + (Boot.AppVersionInt + 1).ToString("X8") + "\r\nurl=http://www.vendor.example/download.php\r\n";
            AutoUpdate newer = new AutoUpdate();
            Assert.True(Check(newer));
            Assert.True(newer.HaveUpdateResult);
            Assert.Equal((Boot.AppVersionInt + 1).ToString("X8"), newer.UpdateKeys["ver"]);
            Assert.Equal("http://www.vendor.example/download.php", newer.UpdateKeys["url"]);
        }

        [Fact]
        public void AMissingVersionFileStillEndsTheCheckWithNoUpdate()
        {
            m_versionFile = null;
            AutoUpdate update = new AutoUpdate();
            Assert.True(Check(update));
            Assert.True(update.HaveUpdateResult);
            Assert.Null(update.UpdateKeys);
        }

        [Fact]
        public void ReportProblemWithNoDriverSendsTheReport()
        {
            bool installed = LayerViewDriverInstaller.IsDriverInstalled();
            string title = null;
            Install(false);
            try
            {
                AppForm form = TestSupport.NewAppForm();
                TestSupport.WithModal(() => { TestSupport.Panel(form).StartSniffing(PF_SOCKET.PROMISCUOUS); return 0; }, dlg =>
                {
                    title = dlg.Text;
                    dlg.DialogResult = DialogResult.Yes;
                });
            }
            finally { Install(installed); }
            Assert.Equal("Device driver not found", title);

            string[] report = m_requests.Single().Split('\n');
            Assert.Equal("POST " + ReportUrl + " HTTP/1.1", report[0]);
            Dictionary<string, string> values = report[1].Split('&').Select(p => p.Split('='))
                .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
            Assert.Equal("NoDriver", values["problem"]);
            Assert.Equal(Boot.AppVersion, values["version"]);
            Assert.Equal(Environment.OSVersion.ToString(), values["os"]);
            Assert.Contains("lo, Loopback, ", values["adapters"]);
        }

        [Fact]
        public void AReportTheServerRefusesIsToldToTheUser()
        {
            m_refuseReports = true;
            string title = null;
            TestSupport.WithModal(() => { new ErrorReport("NoInterfaces", ErrorReportInclude.NOTHING).ReportError(); return 0; }, dlg =>
            {
                title = dlg.Text;
                dlg.Close();
            });
            Assert.Equal(Boot.AppName + " Problem Report", title);
            Assert.DoesNotContain("adapters=", m_requests.Single());
        }
    }
}
