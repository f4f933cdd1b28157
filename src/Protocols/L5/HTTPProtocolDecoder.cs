/*
 * Decodes the text of an HTTP message, either a request or a status response, into named fields
 * and values. Decode turns the bytes into a string, splits it into line tokens and inspects only
 * the first line. A known verb with an HTTP/ version makes it a query, and an HTTP/ version
 * followed by a positive status code makes it a response. In either case AddFields then reads the
 * following header lines and adds one field and one value for each "Name: value" line.
 * GetAllDataFields supplies the fixed fields that every decoded result starts with.
 */
using System;
using System.Collections.Generic;

namespace LayerView.Protocols.L5
{
    class HTTPProtocolDecoder : Layer5Decoder
    {
        public HTTPProtocolDecoder()
        {
        }

        public HTTPProtocolDecoder(Session s)
            : base(s)
        {

        }

        public override string Name
        {
            get
            {
                return "HTTP";
            }
        }

        public override bool DecodeAsText
        {
            get
            {
                return true;
            }
        }

        public override Layer5Packet GetLayer5PacketFor(Packet p, Direction dir)
        {
            return GetLayer5PacketFor(p, dir, "HTTP");
        }

        /// <summary>
        /// Describes the data by the first line of at most 4096 bytes from nStart; a null buffer or
        /// zero length gives "&lt;No Data&gt;".
        /// </summary>
        public override string GetDescription(byte[] by, int nStart, int nLen, Direction dir)
        {
            if (by != null && nLen != 0)
            {
                return LayerUtilities.ToFirstLineString(LayerUtilities.GetBytesAt(by, (uint)nStart, (uint)Math.Min(nLen, 4096)), 4096);
            }
            return "<No Data>";
        }

        /// <summary>
        /// Lists the five fields known before any data is seen; header fields are only discovered
        /// per message in Decode.
        /// </summary>
        public override PacketDataField[] GetAllDataFields()
        {
            List<PacketDataField> flds = new List<PacketDataField>();

            flds.Add(new PacketDataField("query.method", "Method", PacketDataField.DATATYPE_STRING, "The HTTP query verb used. One of:\r\n\r\nGET\r\nHEAD\r\nPOST\r\nPUT\r\nDELETE\r\nOPTIONS\r\nTRACE\r\nCONNECT"));
            flds.Add(new PacketDataField("query.httpver", "HTTP Version", PacketDataField.DATATYPE_NUMBER, "The HTTP version number used in the query"));
            flds.Add(new PacketDataField("query.url", "URL", PacketDataField.DATATYPE_STRING, "The URL requested"));
            flds.Add(new PacketDataField("response.httpver", "HTTP Version", PacketDataField.DATATYPE_NUMBER, "The HTTP version number returned in the response"));
            flds.Add(new PacketDataField("response.code", "Status Code", PacketDataField.DATATYPE_NUMBER, "The HTTP status code. For a full list of HTTP status codes, see http://www.w3.org/Protocols/rfc2616/rfc2616-sec10.html"));

            return flds.ToArray();
        }

        /// <summary>
        /// The returned fields always include the fixed list even when nothing matched, while
        /// values stay empty unless the first line is a valid request or status line. Only one
        /// first line is examined per call, so every value's index array is { 0, 0 }.
        /// </summary>
        public override void Decode(byte[] by, int nStart, int nLen, Direction dir, out PacketDataField[] fields, out PacketDataValue[] values)
        {
            List<PacketDataField> fldList = new List<PacketDataField>(GetAllDataFields());
            List<PacketDataValue> valList = new List<PacketDataValue>();
            uint nQueryCount = 0;
            uint nResponseCount = 0;
            string sData = by == null ? null : LayerUtilities.ToString(by, nStart, nLen);
            // The code after this treats tokens as alternating between line text and a "\r\n"
            // separator; a message that begins with a line break has that leading separator
            // skipped first.
            StringTokenizer stLines = new StringTokenizer(sData, "**\r\n", true);
            string s = stLines.HasMoreTokens() ? stLines.GetNextToken() : null;
            if ("\r\n".Equals(s))
            {
                s = stLines.HasMoreTokens() ? stLines.GetNextToken() : null;
            }

            if (s != null)
            {
                // get cmd
                StringTokenizer st = new StringTokenizer(s, " ");
                // Only a first line of at least three space-separated parts is decoded; a status
                // line whose reason phrase has spaces, such as "HTTP/1.1 404 Not Found", has more.
                if (st.CountTokens() >= 3)
                {
                    string sVerb = st.GetNextToken().ToUpper();
                    if (IsHTTPVerb(sVerb))
                    {
                        string sURL = st.GetNextToken();
                        string sVersionStr = st.GetNextToken().ToUpper();
                        if (sVersionStr.StartsWith("HTTP/"))
                        {
                            // The version is read from the text after "HTTP/", so "HTTP/1.1" gives
                            // 1.1; the request is only decoded when the parsed version is
                            // positive.
                            float fVer = LayerUtilities.ParseFloat(sVersionStr.Substring(5), 0);
                            if (fVer > 0)
                            {
                                valList.Add(new PacketDataValue("query.method", sVerb, -1, -1, new uint[] { nQueryCount, 0 }));
                                valList.Add(new PacketDataValue("query.url", sURL, -1, -1, new uint[] { nQueryCount, 0 }));
                                valList.Add(new PacketDataValue("query.httpver", fVer, -1, -1, new uint[] { nQueryCount, 0 }));
                                AddFields(stLines, fldList, valList, "query", nQueryCount);
                                nQueryCount++;
                            }

                        }
                    }
                    else if (sVerb.StartsWith("HTTP/"))
                    {
                        float fVer = LayerUtilities.ParseFloat(sVerb.Substring(5), 0);
                        if (fVer > 0)
                        {
                            // For "HTTP/1.1 200 OK" the version is 1.1 and the status code 200; a
                            // code that is not positive leaves the message undecoded.
                            int nRespCode = LayerUtilities.ParseInt(st.GetNextToken(), 0);
                            if (nRespCode > 0)
                            {
                                valList.Add(new PacketDataValue("response.httpver", fVer, -1, -1, new uint[] { nResponseCount, 0 }));
                                valList.Add(new PacketDataValue("response.code", nRespCode, -1, -1, new uint[] { nResponseCount, 0 }));
                                AddFields(stLines, fldList, valList, "response", nResponseCount);
                                nResponseCount++;
                            }
                        }
                    }
                }
            }
            fields = fldList.ToArray();
            values = valList.ToArray();
        }

        /// <summary>
        /// Each iteration discards one token, taken as the separator, and reads the next as a
        /// header line. A missing or "\r\n" line counts as empty, and two empty line tokens in a
        /// row end the scan; otherwise it runs until the tokens are used up.
        /// </summary>
        private static void AddFields(StringTokenizer stLines, List<PacketDataField> flds, List<PacketDataValue> vals, string skey, uint nIdx)
        {
            int nEmpties = 0;
            while (stLines.HasMoreTokens())
            {
                stLines.GetNextToken();
                string sLine = stLines.HasMoreTokens() ? stLines.GetNextToken() : null;
                if (sLine == null || "\r\n".Equals(sLine))
                {
                    nEmpties++;
                    if (nEmpties == 2)
                    {
                        return;
                    }
                }
                else
                {
                    nEmpties = 0;
                }
                int nColPos = sLine == null ? -1 : sLine.IndexOf(':');
                if (nColPos > 0)
                {
                    // Dots in the header name become apostrophes, so the key keeps a single dot
                    // after the prefix; the display name keeps its case while the key is
                    // lowercased. For example "Content-Type: text/html" under "response" adds key
                    // "response.content-type" with value "text/html". A repeated header name adds
                    // another field and value with the same key, and a line whose colon is at
                    // position 0 is skipped.
                    string sFld = sLine.Substring(0, nColPos).Trim().Replace('.', '\'');
                    flds.Add(new PacketDataField(skey + "." + sFld.ToLower(), sFld, PacketDataField.DATATYPE_STRING));
                    vals.Add(new PacketDataValue(skey + "." + sFld.ToLower(), sLine.Substring(nColPos + 1).Trim(), -1, -1, new uint[] { nIdx, 0 }));
                }
            }
        }

        public override bool IsValidSessionDecoder()
        {
            return true;
        }

        private bool IsHTTPVerb(string s)
        {
            // Matching is case-sensitive, so Decode upper-cases the verb before calling this.
            return "GET".Equals(s)
                || "POST".Equals(s)
                || "HEAD".Equals(s)
                || "OPTIONS".Equals(s)
                || "PUT".Equals(s)
                || "DELETE".Equals(s)
                || "TRACE".Equals(s)
                || "CONNECT".Equals(s);
        }

    }
}
