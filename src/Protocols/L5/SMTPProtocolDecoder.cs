using System;
using System.Collections.Generic;

namespace LayerView.Protocols.L5
{
    /// <summary>
    /// A Layer5Decoder which decodes the SMTP application protocol.
    /// Known deficiencies:
    /// 1. Doesn't decode the mailparams
    /// 2. Doesn't decode the rcptparams
    /// 3. Assumes all SMTP TCP sessions use port 25: should be more general.
    /// </summary>
    class SMTPProtocolDecoder : Layer5Decoder
    {
        public SMTPProtocolDecoder() { }
        public SMTPProtocolDecoder(Session s) : base(s) { }

        /// <summary>
        /// Gets the name of this decoder
        /// </summary>
        public override string Name
        {
            get { return "SMTP"; }
        }

        /// <summary>
        /// Returns true since SMTP may be decoded as plain-text (7-bit)
        /// </summary>
        public override bool DecodeAsText
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a Layer5 packet for this decoder class.
        /// </summary>
        /// <param name="p">a Layer4 layer packet</param>
        /// <param name="dir">direction: 0 for downstream (towards client), 1 for upstream (towards server).</param>
        /// <returns>a layer 5 packet for the decoder, or null if this decoder is not suited to decode the packet</returns>
        public override Layer5Packet GetLayer5PacketFor(Packet p, Direction dir)
        {
            return GetLayer5PacketFor(p, dir, "SMTP");
        }

        /// <summary>
        /// Gets a one-line description of this SMTP exchange
        /// </summary>
        /// <returns></returns>
        public override string GetDescription(byte[] by, int nStart, int nLen, Direction dir)
        {
            if (by != null && nLen != 0)
            {
                return LayerUtilities.ToFirstLineString(LayerUtilities.GetBytesAt(by, (uint)nStart, (uint)Math.Min(nLen, 4096)), 4096);
            }
            else
            {
                return "<No Data>";
            }
        }

        /// <summary>
        /// Gets all the data fields this particular layer decoder supports.
        /// </summary>
        /// <returns>an array of available data fields in this decoder</returns>
        public override PacketDataField[] GetAllDataFields()
        {
            List<PacketDataField> dfs = new List<PacketDataField>();
            dfs.Add(new PacketDataField("command", "Command", PacketDataField.DATATYPE_STRING, "The SMTP command used"));
            dfs.Add(new PacketDataField("ehlo", "EHLO Name", PacketDataField.DATATYPE_STRING, "The domain by which the client identifies itself (EHLO command)"));
            dfs.Add(new PacketDataField("helo", "HELO Name", PacketDataField.DATATYPE_STRING, "The domain by which the client identifies itself (HELO command)"));
            dfs.Add(new PacketDataField("mailfrom", "Mail From", PacketDataField.DATATYPE_STRING, "The 'from' address for the email"));
            dfs.Add(new PacketDataField("mailparams", "Mail Params", PacketDataField.DATATYPE_STRING, "Extra parameters given in the MAIL command which apply to SMTP extensions"));
            dfs.Add(new PacketDataField("rcptto", "Rcpt To", PacketDataField.DATATYPE_STRING, "The 'to' address for the email"));
            dfs.Add(new PacketDataField("rcptparams", "Rcpt Params", PacketDataField.DATATYPE_STRING, "Extra parameters given in the RCPT command which apply to SMTP extensions"));
            dfs.Add(new PacketDataField("vrfy", "Verify Address", PacketDataField.DATATYPE_STRING, "The mailbox name to confirm"));
            dfs.Add(new PacketDataField("expn", "Expand", PacketDataField.DATATYPE_STRING, "The mailing list name to confirm"));
            dfs.Add(new PacketDataField("help", "Help Topic", PacketDataField.DATATYPE_STRING, "The help topic requested"));
            dfs.Add(new PacketDataField("res", "Response", PacketDataField.DATATYPE_STRING, "The SMTP server's response to the last command, indicating success or failure\r\n\r\n" + GetAllResponses()));
            dfs.Add(new PacketDataField("restext", "Response Info", PacketDataField.DATATYPE_STRING, "Additional information given by the server to describe the success or failure of the last command, or any free text provided by the server."));
            
            return dfs.ToArray();
        }

        /// <summary>
        /// Given a byte array constituting a single SMTP session this method will interpret all data fields
        /// in the payload, returning the result in the parameters.
        /// </summary>
        /// <param name="by">the input protocol payload</param>
        /// <param name="nStart">the start position to read in the payload</param>
        /// <param name="nLen">the length of the payload to read</param>
        /// <param name="dir">direction of the payload: 0 for upstream, 1 for downstream</param>
        /// <param name="fields">the set of all data fields in each transfer</param>
        /// <param name="values">the values of data fields in the protocol</param>
        public override void Decode(byte[] by, int nStart, int nLen, Direction dir, out PacketDataField[] fields, out PacketDataValue[] values)
        {
            // Valid SMTP commands we might see
            List<PacketDataValue> vals = new List<PacketDataValue>();

            if (dir == Direction.UPSTREAM)
            {
                // Upstream data is split into lines on CRLF, and each line is checked on its own
                // for a command verb.
                StringTokenizer stLines = new StringTokenizer(by, nStart, nLen, "**\r\n", false);

                // loop through all lines, parsing any that we think are relevant
                while (stLines.HasMoreTokens())
                {
                    // process each entire line in turn
                    string next = stLines.GetNextToken();
                    // TokenStart already includes nStart, so it is an absolute byte offset into the
                    // buffer.
                    int nPos = stLines.TokenStart;

                    // pull the words out of the particular line
                    int n = next.IndexOf(' ');
                    string cmd = next.Trim();
                    string args = "";
                    // A space at index 0 leaves the whole trimmed line as the command, and the
                    // arguments stay empty.
                    if (n > 0)
                    {
                        cmd = next.Substring(0, n); // pick out the command
                        args = next.Substring(n + 1);     // pick out the args to the command
                    }

                    // take appropriate action
                    if (IsSMTPVerb(cmd.ToUpper()))
                    {
                        // The argument offsets are 0 when there are no arguments, so ParseCommand
                        // gets a zero-length argument span.
                        ParseCommand(cmd, nPos, nPos + ((n > 0) ? n : next.Length), args, (n > 0) ? nPos + n + 1 : 0, (n > 0) ? nPos + next.Length : 0, ref vals);
                    }
                }
            }
            else if (dir == Direction.DOWNSTREAM)
            {
                // Downstream data is walked one character at a time, with p tracking the absolute
                // byte offset of text[0] so that field positions match the buffer.
                string text = LayerUtilities.ToString(by, nStart, nLen);
                string res = "";
                int nResStart = 0;
                int p = nStart;
                bool bFirstLine = true;

                while (text.Length > 0)
                {
                    // skip leading whitespace and line breaks
                    while (text.Length > 0 && (text[0] == ' ' || text[0] == '\t' || text[0] == '\r' || text[0] == '\n'))
                    {
                        p++;
                        text = text.Substring(1);
                    }

                    if (bFirstLine)
                    {
                        bFirstLine = false;
                        
                        // server always responds to commands with the response code at the start
                        uint nResCode = 0;
                        // The first three characters are taken as the reply code. If they are not
                        // numeric or are too short, the code stays 0 and no "res" field is added.
                        try { nResCode = uint.Parse(text.Substring(0, 3)); }
                        catch (Exception) { }
                        if (nResCode > 0)
                        {
                            // The code field is 24 bits long, covering the three digit characters.
                            vals.Add(new PacketDataValue("res", nResCode, p*8, 24, "" + nResCode + " - " + GetResponseDesc(nResCode)));
                        }
                        nResStart = p + 3;
                    }

                    // remove resp code (only relevant at start)
                    if (text.Length >= 3)
                    {
                        p += 3;
                        text = text.Substring(3);
                        while (text.Length > 0 && (text[0] == ' ' || text[0] == '-' || text[0] == '\t'))
                        {
                            p++;
                            text = text.Substring(1);
                        }
                        while (text.Length > 0 && text[0] != '\r' && text[0] != '\n')
                        {
                            res += text[0];
                            p++;
                            text = text.Substring(1);
                        }
                        if (res.Length > 0)
                        {
                            res += " / ";
                        }
                    }
                    else
                    {
                        // A fragment shorter than three characters ends parsing, and its
                        // characters are not counted in p.
                        break;
                    }
                }
                // remove trailing seperator
                if (res.EndsWith(" / "))
                    res = res.Substring(0, res.Length - 3);

                if (res.Length > 0)
                {
                    // One combined text field runs from just after the first code to the last byte
                    // consumed. Lines are joined with " / ", for example "mx ready / SIZE 1000".
                    vals.Add(new PacketDataValue("restext", res, nResStart * 8, (p-nResStart) * 8));
                }
            }

            fields = GetAllDataFields();
            values = vals.ToArray();
        }

        // helper for extracting smtp verbs and associated data
        private bool ParseCommand(string cmd, int nCmdStart, int nCmdEnd, string args, int nArgsStart, int nArgsEnd, ref List<PacketDataValue> vals)
        {
            int nArgsLen = nArgsEnd - nArgsStart;
            // Each field is given its start and length in bits.
            cmd = cmd.ToUpper();
            vals.Add(new PacketDataValue("command", cmd, nCmdStart*8, (nCmdEnd - nCmdStart)*8));

            if ("QUIT".Equals(cmd) || "NOOP".Equals(cmd) || "DATA".Equals(cmd) || "RSET".Equals(cmd))
            {
                return true;
            }

            else if ("EHLO".Equals(cmd) && args.Length > 0)
            {
                string dom = args.Trim();
                vals.Add(new PacketDataValue("ehlo", dom, nArgsStart*8, nArgsLen*8));
                return true;
            }
            else if ("HELO".Equals(cmd) && args.Length > 0)
            {
                string dom = args.Trim();
                vals.Add(new PacketDataValue("helo", dom, nArgsStart*8, nArgsLen*8));
                return true;
            }
            else if ("MAIL".Equals(cmd))
            {
                // The "from:" match is case-insensitive, and idx is relative to the argument
                // start, so it and the prefix are added to the absolute offset.
                int idx = args.ToLower().IndexOf("from:");
                if (idx >= 0)
                {
                    nArgsStart += idx + 5;
                    args = args.Substring(idx + 5);
                    while (args.Length > 0 && (args[0] == ' ' || args[0] == '\t'))
                    {
                        args = args.Substring(1);
                        nArgsStart++;
                    }

                    // A space separates the address from any extension parameters. When no space
                    // is found, n is -1 and the whole remainder is the address.
                    int n = args.IndexOf(' ');
                    int nEnd = args.Length;
                    if (n > 0)
                    {
                        nEnd = n;
                        string sParams = args.Substring(n + 1);
                        // The parameters run from after the space to the end of the stripped
                        // arguments.
                        vals.Add(new PacketDataValue("mailparams", sParams, (nArgsStart + n + 1)*8, (args.Length - n - 1)*8));
                    }
                    vals.Add(new PacketDataValue("mailfrom", args.Substring(0, nEnd).Trim(), nArgsStart*8, nEnd*8));
                    return true;
                }
                return false;
            }
            else if ("RCPT".Equals(cmd))
            {
                // Mirrors the MAIL branch, using "to:" (3 characters) instead of "from:".
                int idx = args.ToLower().IndexOf("to:");
                if (idx >= 0)
                {
                    nArgsStart += idx + 3;
                    args = args.Substring(idx + 3);
                    while (args.Length > 0 && (args[0] == ' ' || args[0] == '\t'))
                    {
                        args = args.Substring(1);
                        nArgsStart++;
                    }

                    int n = args.IndexOf(' ');
                    int nEnd = args.Length;
                    if (n > 0)
                    {
                        nEnd = n;
                        string sParams = args.Substring(n + 1);
                        vals.Add(new PacketDataValue("rcptparams", sParams, (nArgsStart + n + 1)*8, (args.Length - n - 1)*8));
                    }
                    vals.Add(new PacketDataValue("rcptto", args.Substring(0, nEnd).Trim(), nArgsStart*8 , nEnd*8));
                    return true;
                }
                return false;
            }
            else if ("VRFY".Equals(cmd) && args.Length > 0)
            {
                vals.Add(new PacketDataValue("vrfy", args, nArgsStart*8, nArgsLen*8));
                return true;
            }
            else if ("EXPN".Equals(cmd))
            {
                vals.Add(new PacketDataValue("expn", args, nArgsStart*8, nArgsLen*8));
                return true;
            }
            else if ("HELP".Equals(cmd))
            {
                if (args.Length > 0)
                {
                    // The topic is text, usually a command name such as "HELP MAIL".
                    string topic = args.Trim();
                    vals.Add(new PacketDataValue("help", topic, nArgsStart*8, nArgsLen*8));
                }
                return true;
            }
                
            return false;
        }

        /// <summary>
        /// Gets whether this decoder can decode the entire session (not just a single packet).
        /// </summary>
        /// <returns>true since the decode works on an entire TCP block.</returns>
        public override bool IsValidSessionDecoder()
        {
            // Always true, so CreateDecoderInstance never rejects this decoder.
            return true;
        }

        /// <summary>
        /// Check whether a given string is in fact a valid SMTP command.
        /// </summary>
        private bool IsSMTPVerb(string s)
        {
            return "EHLO".Equals(s) || "HELO".Equals(s) || "MAIL".Equals(s) || "RCPT".Equals(s) || "DATA".Equals(s) ||
                   "QUIT".Equals(s) || "RSET".Equals(s) || "VRFY".Equals(s) || "EXPN".Equals(s) || "HELP".Equals(s) || "NOOP".Equals(s);
        }

        /// <summary>
        /// Gets an SMTP server response desciption.
        /// </summary>
        private static string GetResponseDesc(uint rcode)
        {
            switch (rcode)
            {
                case 211: return "System status, or system help reply";
                case 214: return "Help message";
                case 220: return "Service ready";
                case 221: return "Service closing transmission channel";
                case 250: return "Requested mail action okay, completed";
                case 251: return "User not local; will forward to <forward-path>";
                case 252: return "Cannot VRFY user, but will accept message and attempt delivery";
                case 354: return "Start mail input; end with <CRLF>.<CRLF>";
                case 421: return "Service not available, closing transmission channel";
                case 450: return "Requested mail action not taken: mailbox unavailable";
                case 451: return "Requested action aborted: local error in processing";
                case 452: return "Requested action not taken: insufficient system storage";
                case 500: return "Syntax error, command unrecognized";
                case 501: return "Syntax error in parameters or arguments";
                case 502: return "Command not implemented";
                case 503: return "Bad sequence of commands";
                case 504: return "Command parameter not implemented";
                case 550: return "Requested action not taken: mailbox unavailable";
                case 551: return "User not local";
                case 552: return "Requested mail action aborted: exceeded storage allocation";
                case 553: return "Requested action not taken: mailbox name not allowed";
                case 554: return "Transaction failed";
                default: return "<Unknown response code>";
            }
        }

        private static string GetAllResponses()
        {
            // Must list the same codes as GetResponseDesc's cases so that the field help text
            // covers every known code.
            uint[] codes = new uint[] {211, 214, 220, 221, 250, 251, 252, 354, 421, 450, 451, 452, 500, 501, 502, 503, 504, 550, 551, 552, 553, 554};
            string s = "";
            for (int i=0; i<codes.Length; i++)
            {
                s += "" + codes[i] + " - " + GetResponseDesc(codes[i]) + "\r\n"; 
            }
            return s;
        }
    }
}
