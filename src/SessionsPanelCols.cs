/*
 * Maps session-table column keys to header labels and to the text shown in each cell for one
 * Session. GetDescription gives the header, or null for an unknown key. GetText first looks up
 * host names for both addresses when the session permits reverse DNS, then picks the cell text by
 * the same keys, falling back to "-".
 */
using System;
using System.Collections.Generic;

namespace LayerView
{
    class SessionsPanelCols
    {
        /// <summary>
        /// An unknown key yields null here, whereas GetText yields "-" for the same key.
        /// </summary>
        public static string GetDescription(string col)
        {
            if ("localip".Equals(col))
                return "Local Address";
            else if ("remoteip".Equals(col))
                return "Remote Address";
            else if ("localport".Equals(col))
                return "Local Port";
            else if ("remoteport".Equals(col))
                return "Remote Port";
            else if ("starttime".Equals(col))
                return "Start Time";
            else if ("endtime".Equals(col))
                return "End Time";
            else if ("protocol".Equals(col))
                return "Protocol";
            else if ("numtransfers".Equals(col))
                return "Num Transfers";
			else
                return null;
		}
				
        public static string GetText(string col, Session s)
        {
            bool usingReverseDNSMode = s.PermitRDNS;
		    List<SessionTransfer> transfers = s.SessionTransfers;
		    string localAddress = s.LocalAddress;
		    // The name stays null when the address is null or reverse DNS is off, so the formatter
		    // gets only the address; lookups run for every column requested, ports included.
		    string localName = (localAddress == null || !usingReverseDNSMode) ? null : Boot.RDNSResolver.GetHostName(localAddress);
		    string remoteAddress = s.RemoteAddress;
		    string remoteName = (remoteAddress == null || !usingReverseDNSMode) ? null : Boot.RDNSResolver.GetHostName(remoteAddress);
			
            if ("localip".Equals(col))
                return LayerUtilities.FormatIPHostName(s.LocalAddress, localName, (DrawHostType)Properties.Settings.Default.ConversationsHostNameFormat);
            else if ("remoteip".Equals(col))
                return LayerUtilities.FormatIPHostName(s.RemoteAddress, remoteName, (DrawHostType)Properties.Settings.Default.ConversationsHostNameFormat);
            else if ("localport".Equals(col)) {
                // A negative port is shown as "-"; for example -1 gives "-" and 80 gives "80".
                if (s.LocalPort < 0)
                    return "-";
                else
                    return "" + s.LocalPort;
            }
            else if ("remoteport".Equals(col)) {
                if (s.RemotePort < 0)
                    return "-";
                else
                    return "" + s.RemotePort;
            }
            else if ("starttime".Equals(col))
                return "Start Time";
            else if ("endtime".Equals(col))
                return "End Time";
            else if ("protocol".Equals(col))
            {
                // A null or empty transfer list, or a first transfer with no packets, throws here;
                // the error is written to the console and the cell shows "<Unknown>".
                try
                {
                    return transfers[0].Packets[0].ProtocolName;
                }
                catch (Exception err)
                {
                    Console.WriteLine("ERROR: " + err + "\r\n" + err.StackTrace);
                    return "<Unknown>";
                }
            }
            else if ("numtransfers".Equals(col))
            {
                // A null transfer list counts as zero transfers.
                if (transfers == null)
                    return "0";
                else
                    return "" + transfers.Count;
            }
			else
                return "-";
		}
    }
}
