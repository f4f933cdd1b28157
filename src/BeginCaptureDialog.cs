/*
 * Lets the user choose a network interface to capture on. The constructor asks GetDevices to open
 * the driver. If that fails, or no devices come back, it shows an info dialog that can send an
 * error report, then closes. Otherwise each device with a nonzero MAC is shown in the sorted list
 * box as "name (AA-BB-CC-DD-EE-FF)", and m_descToMac records which MAC belongs to that text.
 * MACAddress looks up the current selection in that map and gives 0 when nothing is selected.
 * Double-clicking an entry with a nonzero MAC closes the dialog with OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LayerView
{
    public partial class BeginCaptureDialog : Form
    {
        /// <summary>
        /// Maps each displayed description back to its MAC. The list box is sorted, so item
        /// positions do not follow the device order, and lookups must go by text instead.
        /// </summary>
        Dictionary<string, ulong> m_descToMac;

        public BeginCaptureDialog(AppPanel appPanel)
        {
            InitializeComponent();
            m_descToMac = new Dictionary<string, ulong>();

            // Enumerate all interfaces and display a list
            LayerViewDevice[] devices = GetDevices();
            // Null means the driver could not be opened or enumeration threw. An empty array means
            // the driver opened but reported no devices.
            if (devices == null)
            {
                InfoDialog noDriverDlg = new InfoDialog(
                    "Device driver not found",
                    "{\\rtf1\\ansi\\def0{\\fonttbl{\\f0 Segoe UI;}}\\tx200\\fs18\\b " +
                    "The LayerView driver could not be opened. Are you running another instance of LayerView? " +
                    "If not, try the following:\\line\\line" +
                    "\\tab - Shut down and re-open LayerView. This will trigger the driver installation if necessary." +
                    "\\line" +
                    "\\tab - Reboot your computer. Sometimes this is required when the driver has just been installed." +
                    "\\line" +
                    "\\tab - See our FAQ on the subject: " + Boot.WEBPAGE_FAQ_DRIVERPROBLEM + "\\b0" +
                    "\\line\\line To help us improve LayerView, please report this issue to us. " +
                    "Simply click the 'Report Problem' button below. The report will include basic information on your " +
                    "computer (eg: version of Windows, network adapters installed, etc.)\\line" +
                    "\\fs16\\i No personally-identifiable information will be sent.\\i0}",
                    new string[] { "close./Close", "report/Report Problem" },
                    new DialogResult[] { DialogResult.No, DialogResult.Yes });
                DialogResult res = noDriverDlg.ShowDialog();
                switch (res)
                {
                    // Only the Report Problem button maps to Yes, so only it sends a report. Close
                    // or any other result skips straight to Close below.
                    case DialogResult.Yes:
                        // Generate error report
                        new ErrorReport("NoDriver", ErrorReportInclude.LV_ERROR_LOG |
                                              ErrorReportInclude.WINDOWS_MESSAGES |
                                              ErrorReportInclude.NETWORK_ADAPTERS)
                            .ReportError();
                        break;
                }
                Close();
                return;
            }
            if (devices.Length == 0)
            {
                InfoDialog noInterfacesDlg = new InfoDialog(
                    "No interfaces found",
                    "{\\rtf1\\ansi\\def0{\\fonttbl{\\f0 Segoe UI;}}\\tx20\\fs18\\b " +
                    "No suitable network interfaces could be found. LayerView supports almost all standard network " +
                    "adapters (both wireless and wired), but does not support modems or cellphone connections.\\b0" +
                    "\\line\\line To help us improve LayerView, please report this issue to us. " +
                    "Simply click the 'Report Problem' button below. The report will include basic information on your " +
                    "computer (eg: version of Windows, network adapters installed, etc.)\\line" +
                    "\\fs16\\i No personally-identifiable information will be sent.\\i0}",
                    new string[] { "close./Close", "report/Report Problem" },
                    new DialogResult[] { DialogResult.No, DialogResult.Yes });
                DialogResult res = noInterfacesDlg.ShowDialog();
                switch (res)
                {
                    case DialogResult.Yes:
                        // Generate error report
                        new ErrorReport("NoInterfaces", ErrorReportInclude.LV_ERROR_LOG |
                                                        ErrorReportInclude.WINDOWS_MESSAGES |
                                                        ErrorReportInclude.NETWORK_ADAPTERS)
                            .ReportError();
                        break;
                }
                Close();
                return;
            }

            for (int c = 0; devices != null && c < devices.Length; ++c)
            {
                // A MAC of 0 is skipped, because GetSelectedMACAddress uses 0 to mean no
                // selection.
                if (devices[c].MACAddress > 0)
                {
                    string macAddr = "";
                    for (int j = 0; j < 6; ++j)
                    {
                        macAddr += (macAddr.Length == 0) ? "" : "-";
                        // Takes the low 48 bits one byte at a time, most significant first. For
                        // 0x001A2B3C4D5E, j=0 shifts right by 40 and gives "00", and j=5 shifts by
                        // 0 and gives "5E". The result is "00-1A-2B-3C-4D-5E".
                        macAddr += String.Format("{0:X2}", (devices[c].MACAddress >> ((6 - j - 1) * 8)) & 0xFF);
                    }
                    string desc = "" + devices[c].DeviceName + " (" + macAddr + ")";
                    m_interfaces.Items.Add(desc);
                    // Dictionary.Add throws if two devices produce the same description text.
                    m_descToMac.Add(desc, devices[c].MACAddress);
                }
            }
        }

        /// <summary>
        /// Returns the driver's device list, or null if OpenDriver returns false or anything
        /// throws. The finally block calls CloseDriver on every path and swallows whatever that
        /// call throws, so only the outer catch reports errors.
        /// </summary>
        static LayerViewDevice[] GetDevices()
        {
            LayerViewDriver d = null;
            try
            {
                d = new LayerViewDriver();
                if (!d.OpenDriver())
                {
                    return null;
                }
                return d.Devices;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error enumerating devices: " + ex);
                Console.WriteLine(ex.StackTrace);
                return null;
            }
            finally
            {
                try { d.CloseDriver(); }
                catch (Exception) { }
            }
        }

        public ulong MACAddress { get { return GetSelectedMACAddress(); } }

        /// <summary>
        /// Returns 0 when no item is selected. Otherwise it returns the MAC stored for the selected
        /// description.
        /// </summary>
        ulong GetSelectedMACAddress()
        {
            String c = (String)m_interfaces.SelectedItem;
            if (c != null)
                return m_descToMac[c];
            return 0;
        }

        void OnDoubleClickInterfaces(object sender, EventArgs e)
        {
            // A double-click that leaves nothing selected gives 0, so the dialog stays open.
            if (GetSelectedMACAddress() > 0)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }
}
