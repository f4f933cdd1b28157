using System;
using System.Collections.Generic;
using System.Reflection;

namespace LayerView
{
    /// <summary>
    /// This class intelligently parses and decodes protocols spoken at layer 5 in the OSI stack.
    /// Protocol instrospection is provided through use of an extensible framework. Layer 5 Protocol
    /// Decoders are interpreted as address reassembly mechanisms: prior to usage, packets must have
    /// been reassembled into TCP session data blocks.
    /// </summary>
    public abstract class Layer5Decoder : IPacketDataFieldSource
    {
        /// <summary>
        /// Session to which this decoder belongs.
        /// </summary>
        protected Session m_session;

        /// <summary>
        /// String describing the current identified protocol structure.
        /// </summary>
        private string m_description;

        /// <summary>
        /// Gets whether the underlying protocol may be interpreted as straightforward 7-Bit ascii text.
        /// </summary>
        public abstract bool DecodeAsText { get; }

        /// <summary>
        /// Gets the reassembled TCP session to which this Layer 5 decoder belongs.
        /// </summary>
        public Session Session {
            get { return m_session; }
            private set { m_session = value; }
        }

        /// <summary>
        /// Gets a discreption of each transfer in the underlying TCP session which
        /// constitutes a data transfer in one or both directions.
        /// </summary>
        /// <returns>A text description of each transfer in the session for which there is any data.</returns>
        public string[] GetTransfersDescriptions() {
            List<SessionTransfer> ts = m_session.SessionTransfers;
            // A null transfer list yields null rather than an empty array, and callers must handle
            // both.
            string[] ss = ts==null ? null : new string[ts.Count];
            for (int i=0; ts!=null && i<ts.Count; i++) {
                byte[] by = ts[i].GetData();
                // A transfer without data is described with a null buffer, as Decode below allows.
                ss[i] = GetDescription(by, 0, by == null ? 0 : by.Length, ts[i].Direction);
            }

            return ss;
        }

        /// <summary>
        /// Given a complete TCP sected session as input (and possibly input for other reasons), provide an
        /// enumeration of the protocol elements contained, and the values for those protocol elements taken
        /// from the session. Each protocol element belongs to a given transfer in the TCP session.
        /// </summary>
        /// <param name="transfers">a set of TCP transfers.</param>
        /// <param name="fields">output data field type information: indexed by transfer</param>
        /// <param name="values">output data field value information: indexed by transfer</param>
        public void Decode(SessionTransfer[] transfers, out PacketDataField[][] fields, out PacketDataValue[][] values) {
            fields = new PacketDataField[transfers.Length][];
            values = new PacketDataValue[transfers.Length][];
            for (int i=0; i<transfers.Length; i++) {
                byte[] bySession = transfers[i].GetData();

                // Transfers without data get empty arrays so the outputs stay index-aligned with
                // the transfers.
                if (bySession==null) {
                    fields[i] = new PacketDataField[0];
                    values[i] = new PacketDataValue[0];
                } else {
                    Decode(bySession, 0, bySession.Length, transfers[i].Direction, out fields[i], out values[i]);
                }
            }
        }

        /// <summary>
        /// Gets all the data fields this particular layer decoder supports.
        /// </summary>
        /// <returns>an array of available data fields in this decoder</returns>
        public abstract PacketDataField[] GetAllDataFields();

        /// <summary>
        /// Tries to detect whether a given byte array contains the whole of the identified protocol.
        /// This method will always return the complete set of protocol fields within the length. If any part
        /// of the protocol is missing, exceptions is raised.
        /// </summary>
        /// <param name="data">the input protocol payload</param>
        /// <param name="nStart">the start position to read in the payload</param>
        /// <param name="nLen">the length of the payload to read</param>
        /// <param name="dir">direction of the payload: 0 for upstream, 1 for downstream</param>
        /// <param name="fields">the set of all data fields in each transfer</param>
        /// <param name="values">the values of data fields in the protocol</param>
        public abstract void Decode(byte[] data, int nStart, int nLen, Direction dir, out PacketDataField[] fields, out PacketDataValue[] values);

        /// <summary>
        /// Get a description of the payload passed as the parameter.
        /// </summary>
        /// <param name="nStart">the start position of the payload description.</param>
        /// <param name="nLen">the length of the payload to describe</param>
        /// <param name="dir">direction of the payload: 0 for upstream, 1 for downstream</param>
        /// <returns>getting a text description of the upper layer session.</returns>
        public abstract string GetDescription(byte[] data, int nStart, int nLen, Direction dir);

        /// <summary>
        /// Default constructor for use by framework.
        /// </summary>
        public Layer5Decoder() { }

        /// <summary>
        /// Default constructor, including setting the owner session.
        /// </summary>
        protected Layer5Decoder(Session session) {
            this.Session = session;
        }

        /// <summary>
        /// Checks whether this is the right protocol for the packet passed as parameter from the underlying
        /// Layer 4 protocol.
        /// </summary>
        /// <param name="p">the source Layer 7 packet</param>
        /// <param name="dir">direction used determine whether to get the packet for downstream or upstream transfers</param>
        /// <returns>the valid layer 5 packet for this decoder given a layer 4 packet.</returns>
        public abstract Layer5Packet GetLayer5PacketFor(Packet p, Direction dir);

        /// <summary>
        /// Gets or sets a string describing the protocol, taken from the underlying protocol.
        /// </summary>
        public string Description {
            get { return m_description; }
            protected set { m_description = value; }
        }

        /// <summary>
        /// Gets the protocol name of this protocol decoder (e.g. HTTP).
        /// </summary>
        public abstract string Name
        {
            get;
        }

        /// <summary>
        /// Gets a Layer5 packet for this decoder class.
        /// </summary>
        /// <param name="p">a Layer4 layer packet</param>
        /// <param name="dir">direction: 0 for downstream (towards client), 1 for upstream (towards server).</param>
        /// <param name="l5Type">name of layer 5 decoder we are expecting</param>
        /// <returns>a layer 5 packet for the decoder, or null if this decoder is not suited to decode the packet</returns>
        protected Layer5Packet GetLayer5PacketFor(Packet p, Direction dir, String l5Type)
        {
            Layer4Packet l4p = p.Layer4Packet;

            if (l4p != null)
            {
                byte[] by = p.Contents;
                // The payload starts after the layer 4 header, and its length is the layer 4 total
                // minus that header. For example, a 60-byte TCP segment with a 20-byte header
                // gives 40 bytes.
                uint nStart = l4p.GetDataStartPos();
                uint nLen = l4p.TotalLength - l4p.HeaderLength;
                return new Layer5Packet(ref by, nStart, nLen, dir, p.ProtocolName, this);
            }

            return null;
        }

        /// <summary>
        /// Gets a protocol decoder based on some heuristics using port numbers and session data.
        /// </summary>
        /// <param name="s"></param>
        /// <returns>returns a suitable decoder (or null if none found)</returns>
        private static String GetProtocolDecoderHint(Session s)
        {
            // Ports are checked in order, and the first match wins, so a session with both port 21
            // and port 80 is treated as FTP.
            if (s.Layer4Protocol.Equals("TCP"))
            {
                int nRemotePort = s.RemotePort;
                int nLocalPort = s.LocalPort;

                if (nRemotePort==21 || nLocalPort==21)
                {
                    return "FTP";
                }
                else if (nRemotePort==25 || nLocalPort==25)
                {
                    return "SMTP";
                }
                else if (nRemotePort==53 || nLocalPort==53)
                {
                    return "DNS";
                }
                else if (nRemotePort==80 || nLocalPort==80)
                {
                    return "HTTP";
                }
                else if (nRemotePort==110 || nLocalPort==110)
                {
                    return "POP3";
                }
            }
            else if (s.Layer4Protocol.Equals("UDP"))
            {
                int nRemotePort = s.RemotePort;
                int nLocalPort = s.LocalPort;
                if (nRemotePort==53 || nLocalPort==53)
                {
                    return "DNS";
                }
                else if (nRemotePort==5355 || nLocalPort==5355)
                {
                    return "LLMNR";
                }
                else if ((nRemotePort==67 && nLocalPort==68) || (nRemotePort==68 && nLocalPort==67))
                {
                    return "DHCP";
                }
                else if (nRemotePort == 137 || nLocalPort == 137)
                {
                    return "NBNS";
                }
            }
            
            return null;
        }

        /// <summary>
        /// Find a protocol decoder. This method tries to find the corrrect decoder by heuristics based on
        /// the port numbers of the session.
        /// </summary>
        /// <param name="s">the session to decode</param>
        /// <returns>a layer 5 protocol handler</returns>
        public static Layer5Decoder FindProtocolDecoder(Session s)
        {
            String name = GetProtocolDecoderHint(s);
            // The hint is turned into a class name by convention, so each returned name must match
            // a "<Name>ProtocolDecoder" class in LayerView.Protocols.L5.
            Layer5Decoder d = (name==null) ? null : CreateDecoderInstance(name, s);
            if (d != null) return d;
            
            return null;
        }

        /// <summary>
        /// Internal warpper for instantiating protocol decoders.
        /// </summary>
        /// <param name="name">name of decoder: will map to a class in LayerView</param>
        private static Layer5Decoder CreateDecoderInstance(String name, Session s)
        {
            // Type.GetType without an assembly name only searches the calling assembly and
            // mscorlib, so decoders must live in this assembly.
            Type type = Type.GetType("LayerView.Protocols.L5." + name + "ProtocolDecoder");

            if (type != null)
            {
                // The constructor is looked up by the runtime type of the session. A decoder must
                // declare a constructor taking exactly that type, otherwise cinfo is null and
                // Invoke throws.
                ConstructorInfo cinfo = type.GetConstructor(new Type[] { s.GetType() });
                Layer5Decoder decoder = (Layer5Decoder)cinfo.Invoke(new object[] { s });
                // Decoders that only handle single packets are rejected, so a null result also
                // means "no whole-session decoder".
                if (decoder.IsValidSessionDecoder()) return decoder;
            }

            return null;
        }

        /// <summary>
        /// Gets whether this decoder can decode the entire session (not just a single packet).
        /// </summary>
        /// <returns>true if it can process an entire session, false if only packet.</returns>
        public abstract bool IsValidSessionDecoder();
    }
}
