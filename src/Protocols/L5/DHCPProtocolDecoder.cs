/*
 * Decodes DHCP/BOOTP messages held in a byte range into named field definitions and values, and
 * builds a one-line summary of a message. Decode reads the fixed header at fixed offsets. It then
 * walks the options area as code/length/payload records, handing each sliced option to AddOption,
 * which maps the code to a label and a decoding style and appends a field and a value.
 * GetDescription runs Decode and looks values up by the names AddOption generates, so the two must
 * stay in step. Positions given to PacketDataValue are bit offsets into the whole buffer, while
 * GetBytesAt takes byte offsets.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LayerView.Protocols.L5
{
    /// <summary>
    /// The class's own members keep no state: every helper is static, and Decode works only on
    /// locals and its out parameters.
    /// </summary>
    class DHCPProtocolDecoder : Layer5Decoder
    {
        #region Constructors

        public DHCPProtocolDecoder()
            : base()
        { }

        public DHCPProtocolDecoder(Session s)
            : base(s)
        { }

        #endregion Constructors
        #region Layer5Decoder Members

        public override string Name
        {
            get { return "DHCP"; }
        }

        public override bool DecodeAsText
        {
            get { return false; }
        }

        /// <summary>
        /// Forwards to the three-argument base overload with the fixed label "DHCP".
        /// </summary>
        public override Layer5Packet GetLayer5PacketFor(Packet p, Direction dir)
        {
            return GetLayer5PacketFor(p, dir, "DHCP");
        }


        public override string GetDescription(byte[] by, int nStart, int nLen, Direction dir)
        {
            string sDescr = null, sYIAddr = null, sCHAddr = null, sReqAddr = null, sRouter = null, sDNS = null;
            PacketDataField[] fields;
            PacketDataValue[] values;
            int nIdx;

            // The lookups below depend on option value names produced inside AddOption, e.g.
            // "options.router" comes from the "Router" label lower-cased with spaces removed.
            Decode(by, nStart, nLen, dir, out fields, out values);

            // If an option appears more than once, the last occurrence wins because each match
            // simply overwrites the variable.
            for (nIdx = 0; nIdx < values.Length; nIdx++)
            {
                if (values[nIdx].Field.Equals("options.messagetype"))
                {
                    // For a type outside 1..13, GetTypeDescription returns null, and the
                    // concatenation on the return line then contributes nothing for it.
                    sDescr = GetTypeDescription(Convert.ToUInt32(values[nIdx].Value));
                }
                else if (values[nIdx].Field.Equals("yiaddr"))
                {
                    sYIAddr = (string)values[nIdx].Value;
                }
                else if (values[nIdx].Field.Equals("chaddr"))
                {
                    sCHAddr = (string)values[nIdx].Value;
                }
                else if (values[nIdx].Field.Equals("options.requestedipaddress"))
                {
                    sReqAddr = (string)values[nIdx].Value;
                }
                else if (values[nIdx].Field.Equals("options.router"))
                {
                    sRouter = (string)values[nIdx].Value;
                }
                else if (values[nIdx].Field.Equals("options.domainnameserver"))
                {
                    sDNS = (string)values[nIdx].Value;
                }
            }

            // Each present part is prefixed with ", ", so the list can be joined without tracking
            // which item comes first.
            string sExtra = (sYIAddr != null ? ", ip=" + sYIAddr : "") + (sRouter != null ? ", router=" + sRouter : "")
                + (sDNS != null ? ", dns=" + sDNS : "") + (sReqAddr != null ? ", requested=" + sReqAddr : "") + (sCHAddr != null ? ", client=" + sCHAddr : "");

            // Substring(2) strips the leading ", " of the first part. With no parts, sExtra is
            // empty and no parentheses are added. If sDescr is also null, the result is an empty
            // string.
            return sDescr + (sExtra.Length > 2 ? " (" + sExtra.Substring(2) + ")" : "");
        }

        /// <summary>
        /// Lists the fixed-header fields only. Decode starts from this list and appends one field
        /// per decoded option, so a given packet's field list is longer.
        /// </summary>
        public override PacketDataField[] GetAllDataFields()
        {
            List<PacketDataField> fields = new List<PacketDataField>();

            fields.Add(new PacketDataField("op", "Op Code", PacketDataField.DATATYPE_NUMBER));
            fields.Add(new PacketDataField("htype", "H/W Type", PacketDataField.DATATYPE_NUMBER));
            fields.Add(new PacketDataField("hlen", "H/W Addr Len", PacketDataField.DATATYPE_NUMBER));
            fields.Add(new PacketDataField("hops", "H/W Opts", PacketDataField.DATATYPE_NUMBER));
            fields.Add(new PacketDataField("xid", "Transaction Id", PacketDataField.DATATYPE_NUMBER));
            fields.Add(new PacketDataField("secs", "Secs Elapsed", PacketDataField.DATATYPE_NUMBER));
            fields.Add(new PacketDataField("flags", "Flags", PacketDataField.DATATYPE_NUMBER));
            fields.Add(new PacketDataField("ciaddr", "Client IP", PacketDataField.DATATYPE_STRING));
            fields.Add(new PacketDataField("yiaddr", "Your IP", PacketDataField.DATATYPE_STRING));
            fields.Add(new PacketDataField("siaddr", "Next Server IP", PacketDataField.DATATYPE_STRING));
            fields.Add(new PacketDataField("giaddr", "Relay Agent IP", PacketDataField.DATATYPE_STRING));
            fields.Add(new PacketDataField("chaddr", "H/W Address", PacketDataField.DATATYPE_STRING));
            fields.Add(new PacketDataField("sname", "Server Name", PacketDataField.DATATYPE_STRING));
            fields.Add(new PacketDataField("file", "Boot File", PacketDataField.DATATYPE_STRING));
            fields.Add(new PacketDataField("options.magic", "Magic #", PacketDataField.DATATYPE_NUMBER));

            return fields.ToArray();
        }

        /// <summary>
        /// Fills fields and values for one message starting at byte nStart. The header offsets are
        /// fixed: op 0, htype 1, hlen 2, hops 3, xid 4, secs 8, flags 10, ciaddr 12, yiaddr 16,
        /// siaddr 20, giaddr 24, chaddr 28, sname 44, file 108, magic 236, and options from 240.
        /// </summary>
        public override void Decode(byte[] by, int nStart, int nLen, Direction dir, out PacketDataField[] fields, out PacketDataValue[] values)
        {
            List<PacketDataValue> olValues = new List<PacketDataValue>();
            // A copy of the fixed-header definitions; AddOption appends to it, so repeated options
            // produce repeated field entries.
            List<PacketDataField> olFields = new List<PacketDataField>(GetAllDataFields());
            // GetUIntAt takes a bit offset and a bit count, hence nStart * 8 plus the field's byte
            // offset times eight.
            uint lOp = LayerUtilities.GetUIntAt(by, (uint)(nStart * 8), 8);
            uint lHWType = LayerUtilities.GetUIntAt(by, (uint)(nStart * 8 + 8), 8);
            uint lHWLen = LayerUtilities.GetUIntAt(by, (uint)(nStart * 8 + 16), 8);
            // Bit offset 80 is byte 10; the flags word is 16 bits wide.
            uint lFlags = LayerUtilities.GetUIntAt(by, (uint)(nStart * 8 + 80), 16);

            // The server name area is 64 bytes at byte 44 and the boot file area is 128 bytes at
            // byte 108; both are cut at the first zero byte.
            string sServer = LayerUtilities.ToNullTerminatedString(LayerUtilities.GetBytesAt(by, (uint)(nStart + 44), 64));
            string sFile = LayerUtilities.ToNullTerminatedString(LayerUtilities.GetBytesAt(by, (uint)(nStart + 108), 128));
            // Bit 1888 is byte 236, the four bytes just before the options area.
            uint lMagic = LayerUtilities.GetUIntAt(by, (uint)(nStart * 8 + 1888), 32);

            // The display text appends a readable suffix to the number, e.g. op 1 shows as "1 -
            // BOOTREQUEST"; unknown codes show the bare number because the helper returns "".
            olValues.Add(new PacketDataValue("op", lOp, nStart * 8, 8, "" + lOp + GetOpDescription(lOp)));
            olValues.Add(new PacketDataValue("htype", lHWType, nStart * 8 + 8, 8, "" + lHWType + GetHardwareAddressType(lHWType)));
            olValues.Add(new PacketDataValue("hlen", lHWLen, nStart * 8 + 16, 8));
            olValues.Add(new PacketDataValue("hops", LayerUtilities.GetUIntAt(by, (uint)(nStart * 8 + 24), 8), nStart * 8 + 24, 8));
            olValues.Add(new PacketDataValue("xid", LayerUtilities.GetUIntAt(by, (uint)(nStart * 8 + 32), 32), nStart * 8 + 32, 32));
            olValues.Add(new PacketDataValue("secs", LayerUtilities.GetUIntAt(by, (uint)(nStart * 8 + 64), 16), nStart * 8 + 64, 16));
            olValues.Add(new PacketDataValue("flags", lFlags, nStart * 8 + 80, 16, "" + lFlags + GetFlags(lFlags)));
            // Each address is four bytes at byte offsets 12, 16, 20 and 24, matching the bit
            // offsets 96, 128, 160 and 192 passed alongside.
            olValues.Add(new PacketDataValue("ciaddr", Protocol.ToIPv4Address(LayerUtilities.GetBytesAt(by, (uint)(nStart + 12), 4)), nStart * 8 + 96, 32));
            olValues.Add(new PacketDataValue("yiaddr", Protocol.ToIPv4Address(LayerUtilities.GetBytesAt(by, (uint)(nStart + 16), 4)), nStart * 8 + 128, 32));
            olValues.Add(new PacketDataValue("siaddr", Protocol.ToIPv4Address(LayerUtilities.GetBytesAt(by, (uint)(nStart + 20), 4)), nStart * 8 + 160, 32));
            olValues.Add(new PacketDataValue("giaddr", Protocol.ToIPv4Address(LayerUtilities.GetBytesAt(by, (uint)(nStart + 24), 4)), nStart * 8 + 192, 32));
            // Only hlen bytes of the hardware address area are taken, e.g. 6 bytes (48 bits) for
            // Ethernet, so the recorded bit length follows the packet's own hlen value.
            olValues.Add(new PacketDataValue("chaddr", Protocol.ToMACAddress(LayerUtilities.GetBytesAt(by, (uint)(nStart + 28), lHWLen)), nStart * 8 + 224, (int)lHWLen * 8));
            // An empty string after the zero cut is shown as "-"; the recorded span is still the
            // full 64- or 128-byte area.
            olValues.Add(new PacketDataValue("sname", sServer.Length == 0 ? "-" : sServer, nStart * 8 + 352, 512));
            olValues.Add(new PacketDataValue("file", sFile.Length == 0 ? "-" : sFile, nStart * 8 + 864, 1024));
            // 0x63825363 is the DHCP magic cookie; a mismatch is only labelled "incorrect", and
            // option parsing continues regardless.
            olValues.Add(new PacketDataValue("options.magic", lMagic, nStart * 8 + 1888, 32, new uint[2], "" + lMagic + " (" + (lMagic == 0x63825363 ? "correct" : "incorrect") + ")"));

            // nDataIdx is an absolute index into by, not an offset relative to nStart.
            int nDataIdx = nStart + 240;

            // The walk is bounded by the caller's range end, not by by.Length.
            while (nDataIdx < nStart + nLen)
            {
                // Pad (0) and End (0xff) are single bytes with no length byte; every other code is
                // followed by one length byte.
                int nWordLen = by[nDataIdx] == 0 || by[nDataIdx] == 0xff ? 0 : 1;
                // Length is 0 for Pad and End, and also when the code sits in the final byte of
                // the range, so by[nDataIdx + 1] is never read past the range.
                byte lOptionLen = by[nDataIdx] == 0 || by[nDataIdx] == 0xff || nDataIdx == nStart + nLen - 1 ? (byte)0 : by[nDataIdx + 1];

                // The option spans code, length and data, ending at nDataIdx + 1 + lOptionLen; it
                // is decoded only if that last byte is inside the range. A Pad or End in the final
                // byte also fails this test, because its two-byte slice would not fit.
                if (nDataIdx + 1 + lOptionLen < nStart + nLen)
                {
                    // The slice is always 2 + length bytes, so AddOption sees data.Length equal to
                    // the full option. Pad and End get one extra trailing byte that AddOption
                    // ignores.
                    byte[] obOptionData = LayerUtilities.GetBytesAt(by, (uint)nDataIdx, (uint)(2 + lOptionLen));

                    // The option's bit position is passed so the value can be located in the whole
                    // buffer.
                    AddOption(obOptionData, nDataIdx * 8, ref olFields, ref olValues);
                }

                // The End option has already been recorded above when it fits, and nothing after
                // it is examined.
                if (by[nDataIdx] == 0xff) // End
                    break;

                // Pad advances 1 byte; any other option advances 2 + length. E.g. code 53 with
                // length 1 at byte 240 moves to 243. A truncated option is skipped, but the index
                // still advances and the loop then ends.
                nDataIdx += 1 + nWordLen + lOptionLen;
            }


            fields = olFields.ToArray();
            values = olValues.ToArray();
        }

        #endregion Layer5Decoder Members
        #region Private methods

        /// <summary>
        /// The leading " - " lets Decode append the result directly after the number.
        /// </summary>
        private static string GetOpDescription(uint nOp)
        {
            switch (nOp)
            {
                case 1:
                    return " - BOOTREQUEST";
                case 2:
                    return " - BOOTREPLY";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Only type 1 gets a name; other values yield an empty suffix.
        /// </summary>
        private static string GetHardwareAddressType(uint nHWType)
        {
            switch (nHWType)
            {
                case 1:
                    return " - Ethernet";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Only the top bit is named; all other bits are ignored in the text but remain in the
        /// number shown before it.
        /// </summary>
        private static string GetFlags(uint nFlags)
        {
            StringBuilder sbFlags = new StringBuilder();
            // 0x8000 is the most significant bit of the 16-bit flags word.
            if ((nFlags & 0x8000) > 0)
                sbFlags.Append(" | broadcast");

            // A flags value with the top bit clear, such as 0, is shown as "[None]".
            if (sbFlags.Length == 0)
                return " - [None]";

            // Substring(2) removes the first two characters of the " | " separator that precedes
            // the first name.
            return " - " + sbFlags.ToString().Substring(2);
        }

        /// <summary>
        /// Turns one option slice (code byte, length byte, payload) into a field definition and a
        /// value, and appends both to the shared lists. nStart is the option's bit position in the
        /// whole buffer. The recorded span is lLen * 8 + 16 bits, covering the code and length
        /// bytes as well as the payload.
        /// </summary>
        private static bool AddOption(byte[] data, int nStart, ref List<PacketDataField> fields, ref List<PacketDataValue> values)
        {
            byte lCode = data[0];
            // Pad and End are a single byte, so the byte after them is not their length.
            uint lLen = (uint)(data.Length > 1 && lCode != 0 && lCode != 255 ? data[1] : 0);
            // Starts as the declared payload length; it is later converted into the number of
            // bytes remaining after nDataStart.
            uint lRemLen = lLen;

            string sDescr = null;
            // Index 2 is the first payload byte after code and length; some codes below move it
            // further to skip leading payload bytes.
            uint nDataStart = 2; // Start index in data of meaningful data

            // Message type is handled first and returns early, so it gets the fixed name
            // "options.messagetype" that GetDescription searches for, instead of the generated
            // name the table branch below would give.
            if (lCode == 53 && lRemLen > 0)
            {
                // Reads the whole payload, starting at bit 16 (byte 2), as one number; for the
                // usual one-byte payload that is 8 bits.
                uint lOpVal = LayerUtilities.GetUIntAt(data, 16, (int)lRemLen * 8);
                string sTypeDesc = GetTypeDescription(lOpVal);

                fields.Add(new PacketDataField("options.messagetype", "Message Type", PacketDataField.DATATYPE_NUMBER));
                // Display text is e.g. "5 - DHCPACK"; an unknown type shows only the number.
                values.Add(new PacketDataValue("options.messagetype", lOpVal, nStart, (int)lLen * 8 + 16, new uint[2], "" + lOpVal + (sTypeDesc != null ? " - " + sTypeDesc : "")));

                return true;
            }


            // Decoding styles chosen per code below; the value of lDecode selects which branch
            // builds the value.
            const uint DECODE_BYTEARRAY = 0;
            const uint DECODE_IPADDRS = 1;
            const uint DECODE_IPADDRS2 = 2;
            const uint DECODE_STRING = 3;
            const uint DECODE_NUMBER = 4;
            const uint DECODE_NUMBER_SIGNED = 5;
            const uint DECODE_BOOLEAN = 6;
            const uint DECODE_NONE = 7;

            // Codes whose branch sets no style, including any unlisted code, keep this default and
            // are shown as raw bytes.
            uint lDecode = DECODE_BYTEARRAY; // 0 - bytearray; 1 - ip's; 2 - ip pairs; 3 - string; 4 - number; 5 - number signed; 6 - boolean; 7 - special cases

            // Pad keeps the byte-array style; with length 0 the remaining length works out to 0,
            // so an empty array is recorded.
            if (lCode == 0)
                sDescr = "Pad";
            else if (lCode == 1)
            {
                sDescr = "Subnet Mask";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 2)
            {
                sDescr = "Time Offset";
                lDecode = DECODE_NUMBER_SIGNED;
            }
            else if (lCode == 3)
            {
                sDescr = "Router";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 4)
            {
                sDescr = "Time Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 5)
            {
                sDescr = "Name Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 6)
            {
                sDescr = "Domain Name Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 7)
            {
                sDescr = "Log Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 8)
            {
                sDescr = "Quote Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 9)
            {
                sDescr = "LPR Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 10)
            {
                sDescr = "Impress Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 11)
            {
                sDescr = "Resource Location Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 12)
            {
                sDescr = "Host Name";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 13)
            {
                sDescr = "Boot File Size";
                lDecode = DECODE_NUMBER;
            }
            else if (lCode == 14)
            {
                sDescr = "Merit Dump File";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 15)
            {
                sDescr = "Domain Name";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 16)
            {
                sDescr = "Swap Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 17)
            {
                sDescr = "Root Path";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 18)
            {
                sDescr = "Extensions Path";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 19)
            {
                sDescr = "IP Forwarding";
                lDecode = DECODE_BOOLEAN;
            }
            else if (lCode == 20)
            {
                sDescr = "Non-local Source Routing";
                lDecode = DECODE_BOOLEAN;
            }
            else if (lCode == 21)
            {
                sDescr = "Policy Filter";
                lDecode = DECODE_IPADDRS2;
            }
            else if (lCode == 22)
            {
                sDescr = "Maximum Datagram Reassembly Size";
                lDecode = DECODE_NUMBER;
            }
            else if (lCode == 23)
            {
                sDescr = "IP TTL";
                lDecode = DECODE_NUMBER;
            }
            else if (lCode == 24)
            {
                sDescr = "Path MTU Aging Timeout";
                lDecode = DECODE_NUMBER;
            }
            else if (lCode == 25)
            {
                sDescr = "Path MTU Plateau Table";
                lDecode = DECODE_BYTEARRAY;
            }
            else if (lCode == 26)
            {
                sDescr = "Interface MTU";
                lDecode = DECODE_NUMBER;
            }
            else if (lCode == 27)
            {
                sDescr = "Local Subnets";
                lDecode = DECODE_BOOLEAN;
            }
            else if (lCode == 28)
            {
                sDescr = "Broadcast Address";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 29)
            {
                sDescr = "Perform Mask Discovery";
                lDecode = DECODE_BOOLEAN;
            }
            else if (lCode == 30)
            {
                sDescr = "Mask supplier";
                lDecode = DECODE_BOOLEAN;
            }
            else if (lCode == 31)
            {
                sDescr = "Perform router discovery";
                lDecode = DECODE_BOOLEAN;
            }
            else if (lCode == 32)
            {
                sDescr = "Router solicitation address";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 33)
            {
                sDescr = "Static routing table";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 34)
            {
                sDescr = "Trailer encapsulation";
                lDecode = DECODE_BOOLEAN;
            }
            else if (lCode == 35)
            {
                sDescr = "ARP cache timeout";
                lDecode = DECODE_NUMBER;
            }
            else if (lCode == 36)
            {
                sDescr = "Ethernet encapsulation";
                lDecode = DECODE_BOOLEAN;
            }
            else if (lCode == 37)
            {
                sDescr = "TCP TTL";
                lDecode = DECODE_NUMBER;
            }
            else if (lCode == 38)
            {
                sDescr = "TCP keepalive interval";
                lDecode = DECODE_NUMBER;
            }
            else if (lCode == 39)
            {
                sDescr = "TCP keepalive garbage";
                lDecode = DECODE_BOOLEAN;
            }
            else if (lCode == 40)
            {
                sDescr = "NIS domain";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 41)
            {
                sDescr = "NIS servers";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 42)
            {
                sDescr = "NTP servers";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 43)
            {
                sDescr = "Vendor specific information";
                lDecode = DECODE_BYTEARRAY;
            }
            else if (lCode == 44)
            {
                sDescr = "NetBIOS over TCP/IP name server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 45)
            {
                sDescr = "NetBIOS over TCP/IP DD Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 46)
            {
                sDescr = "NetBIOS over TCP/IP Node Type";
                lDecode = DECODE_NUMBER;
            }
            else if (lCode == 47)
            {
                sDescr = "NetBIOS over TCP/IP Scope";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 48)
            {
                sDescr = "X Font Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 49)
            {
                sDescr = "X Display Manager";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 50)
            {
                sDescr = "Requested IP Address";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 51)
            {
                sDescr = "Lease time (secs)";
                lDecode = DECODE_NUMBER;
            }
            else if (lCode == 52)
            {
                sDescr = "Option overload";
                lDecode = DECODE_NUMBER;
            }
            else if (lCode == 53)
            {
                sDescr = "Message type";
                lDecode = DECODE_NUMBER;
            }
            else if (lCode == 54)
            {
                sDescr = "Server identifier";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 55)
            {
                sDescr = "Parameter request list";
                lDecode = DECODE_BYTEARRAY;
            }
            else if (lCode == 56)
            {
                sDescr = "Message";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 57)
            {
                sDescr = "Max msg size";
                lDecode = DECODE_NUMBER;
            }
            else if (lCode == 58)
            {
                sDescr = "Renew time (secs)";
                lDecode = DECODE_NUMBER;
            }
            else if (lCode == 59)
            {
                sDescr = "Rebind time (secs)";
                lDecode = DECODE_NUMBER;
            }
            else if (lCode == 60)
            {
                sDescr = "Class ID";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 61)
            {
                sDescr = "Client ID";
                lDecode = DECODE_BYTEARRAY;
            }
            else if (lCode == 62)
            {
                sDescr = "NetWare/IP Domain Name";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 63)
            {
                sDescr = "NetWare/IP information";
                lDecode = DECODE_BYTEARRAY;
            }
            else if (lCode == 64)
            {
                sDescr = "NIS+ Domain";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 65)
            {
                sDescr = "NIS+ Servers";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 66)
            {
                sDescr = "TFTP server";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 67)
            {
                sDescr = "Bootfile";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 68)
            {
                sDescr = "Mobile IP Home Agent";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 69)
            {
                sDescr = "SMTP Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 70)
            {
                sDescr = "POP Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 71)
            {
                sDescr = "NNTP Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 72)
            {
                sDescr = "WWW Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 73)
            {
                sDescr = "Finger Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 74)
            {
                sDescr = "IRC Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 75)
            {
                sDescr = "StreetTalk Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 76)
            {
                sDescr = "STDA Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 77)
            {
                sDescr = "User Class Info";
                lDecode = DECODE_BYTEARRAY;
            }
            else if (lCode == 78)
            {
                sDescr = "SLP Dir Agent";
                lDecode = DECODE_IPADDRS;
                // One leading payload byte is skipped before the address list.
                nDataStart++;
            }
            else if (lCode == 79)
            {
                sDescr = "SLP Service Scope";
                lDecode = DECODE_STRING;
                // One leading payload byte is skipped before the text.
                nDataStart++;
            }
            else if (lCode == 80)
            {
                sDescr = "Rapid Commit";
                // This style with no payload is reported as "yes"; see the boolean branch below.
                lDecode = DECODE_NONE;
            }
            else if (lCode == 81)
            {
                sDescr = "FQDN";
                lDecode = DECODE_STRING;
                // Three leading payload bytes are skipped, so only the name text is decoded.
                nDataStart += 3;
            }
            else if (lCode == 82)
            {
                sDescr = "Relay Agent Info";
                lDecode = DECODE_BYTEARRAY;
            }
            else if (lCode == 83)
            {
                sDescr = "Internet Storage Name Service";
                lDecode = DECODE_BYTEARRAY;
            }
            else if (lCode == 85)
            {
                sDescr = "NDS Servers";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 86)
            {
                sDescr = "NDS Tree";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 87)
            {
                sDescr = "NDS Context";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 88)
            {
                // No style is set here, so this and the following label-only codes fall back to
                // raw bytes.
                sDescr = "BCMCS Domains";
            }
            else if (lCode == 89)
            {
                sDescr = "BCMCS Addresses";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 90)
            {
                sDescr = "Authentication";
            }
            else if (lCode == 91)
            {
                sDescr = "Last Transaction";
            }
            else if (lCode == 92)
            {
                sDescr = "Assoc. IP";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 93)
            {
                sDescr = "Client Sys Arch";
            }
            else if (lCode == 94)
            {
                sDescr = "Client I/Face ID";
            }
            else if (lCode == 95)
            {
                sDescr = "LDAP";
            }
            else if (lCode == 97)
            {
                sDescr = "Client Machine ID";
            }
            else if (lCode == 98)
            {
                sDescr = "Open User Auth";
            }
            else if (lCode == 99)
            {
                sDescr = "GEOCONF_CIVIC";
            }
            else if (lCode == 100)
            {
                sDescr = "TZ";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 101)
            {
                sDescr = "TZ DB";
                lDecode = DECODE_STRING;
            }
            else if (lCode == 112)
            {
                sDescr = "NetInfo Parent Server";
            }
            else if (lCode == 113)
            {
                sDescr = "NetInfo Parent Server Tag";
            }
            else if (lCode == 114)
            {
                sDescr = "URL";
            }
            else if (lCode == 116)
            {
                sDescr = "Auto-Configure";
            }
            else if (lCode == 117)
            {
                sDescr = "Name Service Search";
            }
            else if (lCode == 118)
            {
                sDescr = "Subnet Selection";
            }
            else if (lCode == 119)
            {
                sDescr = "DNS Domains";
            }
            else if (lCode == 120)
            {
                sDescr = "SIP Servers";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 121)
            {
                sDescr = "Classless Static Route";
            }
            else if (lCode == 122)
            {
                sDescr = "CableLabs Config";
            }
            else if (lCode == 123)
            {
                sDescr = "GeoConf";
            }
            else if (lCode == 124)
            {
                sDescr = "Vendor Class";
            }
            else if (lCode == 125)
            {
                sDescr = "Vendor-Specific";
            }
            else if (lCode == 128)
            {
                sDescr = "TFTP Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 129)
            {
                sDescr = "Call Server";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 130)
            {
                sDescr = "Discrimination";
            }
            else if (lCode == 131)
            {
                sDescr = "Stats Server";
            }
            else if (lCode == 132)
            {
                sDescr = "VLAN ID";
            }
            else if (lCode == 133)
            {
                sDescr = "L2 Prio";
            }
            else if (lCode == 134)
            {
                sDescr = "Diffserv Code Point";
            }
            else if (lCode == 135)
            {
                sDescr = "HTTP Phone Proxy";
                lDecode = DECODE_IPADDRS;
            }
            else if (lCode == 136)
            {
                sDescr = "OPTION_PANA_AGENT";
            }
            else if (lCode == 150)
            {
                // Codes 150 and 175 share a label and therefore the same generated value name.
                sDescr = "Etherboot";
            }
            else if (lCode == 175)
            {
                sDescr = "Etherboot";
            }
            else if (lCode == 176)
            {
                sDescr = "IP Telephone";
            }
            else if (lCode == 177)
            {
                sDescr = "PacketCable";
            }
            else if (lCode == 208)
            {
                sDescr = "pxelinux.magic";
            }
            else if (lCode == 209)
            {
                sDescr = "pxelinux.configfile";
            }
            else if (lCode == 210)
            {
                sDescr = "pxelinux.pathprefix";
            }
            else if (lCode == 211)
            {
                sDescr = "pxelinux.reboottime";
            }
            else if (lCode == 220)
            {
                sDescr = "Subnet Allocation";
            }
            else if (lCode == 221)
            {
                sDescr = "Virtual Subnet";
            }
            else if (lCode >= 224 && lCode <= 254)
            {
                // Every code in 224..254 shares the "[Private Use]" label and so one generated
                // name.
                sDescr = "[Private Use]";
            }
            else if (lCode == 255)
            {
                // End has no payload; the boolean branch reports it as "yes".
                sDescr = "End";
                lDecode = DECODE_NONE;
            }
            else
                sDescr = "Option " + lCode;

            // Converts the declared length into bytes left after nDataStart. The payload ends at
            // index 2 + lLen, so the remainder is lLen + 2 - nDataStart. For example, FQDN with
            // length 10 gives 10 + 2 - 5 = 7. The test yields 0 instead of wrapping the unsigned
            // value when the skipped bytes use up the payload.
            lRemLen = lRemLen + 2 > nDataStart ? lRemLen - nDataStart + 2 : 0;
            // The generated name is the label lower-cased with spaces removed, e.g. "Subnet Mask"
            // becomes "options.subnetmask" and an unlisted code 200 becomes "options.option200";
            // GetDescription relies on this mapping.
            string sName = "options." + sDescr.ToLower().Replace(" ", "");

            PacketDataField field = null;
            PacketDataValue value = null;

            // This check stands apart from the if/else chain that follows; none of that chain's
            // styles equal DECODE_IPADDRS, so the value built here is not overwritten.
            if (lDecode == DECODE_IPADDRS)
            {
                string sIPAddrs = "";
                // Whole 4-byte groups from nDataStart to the end of the slice are formatted and
                // joined with " / ". A length-8 router option gives two addresses; trailing bytes
                // short of a full group are ignored.
                for (uint l1 = nDataStart; l1 + 4 <= data.Length; l1 += 4)
                {
                    sIPAddrs += (sIPAddrs.Length == 0 ? "" : " / ") + Protocol.ToIPv4Address(LayerUtilities.GetBytesAt(data, l1, 4));
                }

                field = new PacketDataField(sName, sDescr, PacketDataField.DATATYPE_STRING);
                // The span covers code, length and payload: a length of 8 gives 80 bits.
                value = new PacketDataValue(sName, sIPAddrs, nStart, (int)lLen * 8 + 16, new uint[2]);
            }

            if (lDecode == DECODE_IPADDRS2)
            {
                string sIPAddrs = "";
                // Eight-byte groups are read as an address followed by a second address, shown as
                // "a.b.c.d [e.f.g.h]"; a partial final group is ignored.
                for (uint l1 = nDataStart; l1 + 8 <= data.Length; l1 += 8)
                {
                    sIPAddrs += (sIPAddrs.Length == 0 ? "" : " / ") + Protocol.ToIPv4Address(LayerUtilities.GetBytesAt(data, l1, 4));
                    sIPAddrs += " [" + Protocol.ToIPv4Address(LayerUtilities.GetBytesAt(data, l1 + 4, 4)) + "]";
                }

                field = new PacketDataField(sName, sDescr, PacketDataField.DATATYPE_STRING);
                value = new PacketDataValue(sName, sIPAddrs, nStart, (int)lLen * 8 + 16, new uint[2]);
            }
            else if (lDecode == DECODE_STRING)
            {
                field = new PacketDataField(sName, sDescr, PacketDataField.DATATYPE_STRING);
                // Text is taken from lRemLen bytes starting at nDataStart, so any skipped leading
                // bytes are excluded.
                value = new PacketDataValue(sName, LayerUtilities.ToString(data, (int)nDataStart, (int)lRemLen), nStart, (int)lLen * 8 + 16, new uint[2]);
            }
            else if (lDecode == DECODE_NUMBER)
            {
                field = new PacketDataField(sName, sDescr, PacketDataField.DATATYPE_NUMBER);
                // The bit width follows the payload length, e.g. a 4-byte lease time is read as 32
                // bits starting at bit 16.
                value = new PacketDataValue(sName, LayerUtilities.GetULongAt(data, nDataStart * 8, lRemLen * 8), nStart, (int)lLen * 8 + 16, new uint[2]);
            }
            else if (lDecode == DECODE_NUMBER_SIGNED)
            {
                field = new PacketDataField(sName, sDescr, PacketDataField.DATATYPE_NUMBER);
                // Same layout as the unsigned case, but read through GetLongAt.
                value = new PacketDataValue(sName, LayerUtilities.GetLongAt(data, nDataStart * 8, lRemLen * 8), nStart, (int)lLen * 8 + 16, new uint[2]);
            }
            else if (lDecode == DECODE_BOOLEAN || lDecode == DECODE_NONE)
            {
                // Since && binds tighter than ||, the result is "yes" either for a no-payload
                // DECODE_NONE option (Rapid Commit, or End whose two-byte slice leaves nothing at
                // index 2) or when the first payload byte is exactly 1. Any other byte value gives
                // "no".
                bool bTrue = lDecode == DECODE_NONE && nDataStart >= data.Length || nDataStart < data.Length && data[nDataStart] == 0x01;

                field = new PacketDataField(sName, sDescr, PacketDataField.DATATYPE_STRING);
                value = new PacketDataValue(sName, bTrue ? "yes" : "no", nStart, (int)lLen * 8 + 16, new uint[2]);
            }
            else if (lDecode == DECODE_BYTEARRAY)
            {
                // The raw payload after nDataStart, lRemLen bytes long; for Pad this is empty.
                byte[] byData = LayerUtilities.GetBytesAt(data, nDataStart, lRemLen);
                field = new PacketDataField(sName, sDescr, PacketDataField.DATATYPE_BYTEARRAY);
                value = new PacketDataValue(sName, byData, nStart, (int)lLen * 8 + 16, new uint[2]);
            }

            // Every style constant has a branch above, so both objects are set whenever this point
            // is reached, and the option is appended.
            if (field != null && value != null)
            {
                fields.Add(field);
                values.Add(value);

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Maps message type codes 1..13 to names and returns null for anything else. Both callers
        /// handle that null by showing nothing extra.
        /// </summary>
        private static string GetTypeDescription(uint nType)
        {
            switch (nType)
            {
                case 1:
                    return "DHCPDISCOVER";
                case 2:
                    return "DHCPOFFER";
                case 3:
                    return "DHCPREQUEST";
                case 4:
                    return "DHCPDECLINE";
                case 5:
                    return "DHCPACK";
                case 6:
                    return "DHCPNAK";
                case 7:
                    return "DHCPRELEASE";
                case 8:
                    return "DHCPINFORM";
                case 9:
                    return "DHCPFORCERENEW";
                case 10:
                    return "DHCPLEASEQUERY";
                case 11:
                    return "DHCPLEASEUNASSIGNED";
                case 12:
                    return "DHCPLEASEUNKNOWN";
                case 13:
                    return "DHCPLEASEACTIVE";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns true without examining any state or input.
        /// </summary>
        public override bool IsValidSessionDecoder()
        {
            return true;
        }

        #endregion Private methods
    }
}
