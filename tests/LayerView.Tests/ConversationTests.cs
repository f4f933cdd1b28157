using System;
using System.Linq;
using System.Text;
using LayerView.Protocols.L4;
using Xunit;

namespace LayerView.Tests
{
    public class ConversationTests
    {
        public ConversationTests() { TestSupport.Start(); }

        const int SYN = 0x02, ACK = 0x10, PSH_ACK = 0x18;
        const string C = "10.0.0.1", S = "10.0.0.2";

        static PacketDump Load(params byte[][] frames)
        {
            AppForm form = TestSupport.NewAppForm();
            form.LoadFile(TestSupport.WritePcap(false, frames));
            return TestSupport.Panel(form).PacketDump;
        }

        static string Text(SessionTransfer t)
        {
            return Encoding.ASCII.GetString(t.GetData());
        }

        static object Value(Layer layer, string field)
        {
            return layer.DataValues.First(v => v.Field == field).Value;
        }

        [Fact]
        public void PacketsOfBothDirectionsShareASession()
        {
            PacketDump dump = Load(
                TestSupport.Tcp(C, 4000, S, 8080, 1, 1, PSH_ACK, "ping"),
                TestSupport.Tcp(S, 8080, C, 4000, 1, 5, PSH_ACK, "pong"),
                TestSupport.Udp(C, 50000, S, 9999, "q"),
                TestSupport.Udp(S, 9999, C, 50000, "a"),
                TestSupport.Arp(C, S));

            Assert.Equal(2, dump.Sessions.AllSessions.Count);
            Session tcp = dump.GetPacket(1).Session, udp = dump.GetPacket(3).Session;
            Assert.IsType<TCPSession>(tcp);
            Assert.Same(tcp, dump.GetPacket(2).Session);
            Assert.IsType<UDPSession>(udp);
            Assert.Same(udp, dump.GetPacket(4).Session);
            Assert.Equal(new[] { Direction.UPSTREAM, Direction.DOWNSTREAM }, udp.SessionTransfers.Select(t => t.Direction).ToArray());
            Assert.Null(dump.GetPacket(5).Session);
            Assert.Equal("UDP", dump.GetPacket(3).ProtocolName);
        }

        [Fact]
        public void WithoutASynTheLowerPortIsTheServer()
        {
            // The capture starts with the server's reply: the client is still the local side.
            PacketDump dump = Load(
                TestSupport.Tcp(S, 80, C, 4000, 1, 1, PSH_ACK, "reply"),
                TestSupport.Tcp(C, 4000, S, 80, 1, 6, PSH_ACK, "next"));

            Session s = dump.GetPacket(1).Session;
            Assert.Equal(C, s.LocalAddress);
            Assert.Equal(4000, s.LocalPort);
            Assert.Equal(80, s.RemotePort);
            Assert.Same(s, dump.GetPacket(2).Session);
            Assert.Equal(new[] { Direction.DOWNSTREAM, Direction.UPSTREAM }, s.SessionTransfers.Select(t => t.Direction).ToArray());
        }

        [Fact]
        public void ASynStartsANewSessionButASynAckDoesNot()
        {
            PacketDump dump = Load(
                TestSupport.Tcp(C, 4000, S, 7000, 100, 0, SYN),
                TestSupport.Tcp(S, 7000, C, 4000, 500, 101, SYN | ACK),
                TestSupport.Tcp(C, 4000, S, 7000, 900, 0, SYN),
                TestSupport.Tcp(S, 7000, C, 4000, 700, 901, SYN | ACK));

            Assert.Same(dump.GetPacket(1).Session, dump.GetPacket(2).Session);
            Assert.NotSame(dump.GetPacket(1).Session, dump.GetPacket(3).Session);
            Assert.Same(dump.GetPacket(3).Session, dump.GetPacket(4).Session);
            Assert.Equal(2, dump.Sessions.AllSessions.Count);
            Assert.Empty(dump.GetPacket(1).Session.SessionTransfers);
        }

        [Fact]
        public void TcpDataSplitsAtEachTurnWithoutRetransmissions()
        {
            PacketDump dump = Load(
                TestSupport.Tcp(C, 4000, S, 7000, 100, 0, SYN),
                TestSupport.Tcp(S, 7000, C, 4000, 500, 101, SYN | ACK),
                TestSupport.Tcp(C, 4000, S, 7000, 101, 501, ACK),
                TestSupport.Tcp(C, 4000, S, 7000, 101, 501, PSH_ACK, "GET "),
                TestSupport.Tcp(C, 4000, S, 7000, 105, 501, PSH_ACK, "/x\r\n"),
                TestSupport.Tcp(C, 4000, S, 7000, 105, 501, PSH_ACK, "/x\r\n"),
                TestSupport.Tcp(S, 7000, C, 4000, 501, 109, PSH_ACK, "OK\r\n"),
                TestSupport.Tcp(C, 4000, S, 7000, 101, 501, PSH_ACK, "GET "),
                TestSupport.Tcp(C, 4000, S, 7000, 109, 505, PSH_ACK, "BYE\r\n"));

            var transfers = dump.GetPacket(1).Session.SessionTransfers;
            Assert.Equal(new[] { "GET /x\r\n", "OK\r\n", "BYE\r\n" }, transfers.Select(Text));
            Assert.Equal(new[] { Direction.UPSTREAM, Direction.DOWNSTREAM, Direction.UPSTREAM }, transfers.Select(t => t.Direction).ToArray());
        }

        [Fact]
        public void AnHttpSessionDecodesThroughItsDecoder()
        {
            PacketDump dump = Load(
                TestSupport.Tcp(C, 4000, S, 80, 101, 501, PSH_ACK, "GET /index.html HTTP/1.0\r\nHost: a\r\n\r\n"),
                TestSupport.Tcp(S, 80, C, 4000, 501, 139, PSH_ACK, "HTTP/1.0 200 OK\r\n\r\nhi"),
                TestSupport.Tcp(C, 4000, S, 80, 138, 522, PSH_ACK, "GET /gone HTTP/1.0\r\n\r\n"),
                TestSupport.Tcp(S, 80, C, 4000, 522, 160, PSH_ACK, "HTTP/1.0 404 Not Found\r\nServer: x\r\n\r\n"));

            Layer5Decoder decoder = dump.GetPacket(1).Session.GetProtocolDecoder();
            Assert.Equal("HTTP", decoder.Name);
            Assert.Equal("HTTP", dump.GetPacket(2).ProtocolName);
            Assert.Equal(new[] { "GET /index.html HTTP/1.0", "HTTP/1.0 200 OK", "GET /gone HTTP/1.0", "HTTP/1.0 404 Not Found" },
                decoder.GetTransfersDescriptions());

            PacketDataField[][] fields;
            PacketDataValue[][] values;
            decoder.Decode(decoder.Session.SessionTransfers.ToArray(), out fields, out values);
            Assert.Equal("/index.html", values[0].First(v => v.Field == "query.url").Value);
            Assert.Equal(200, values[1].First(v => v.Field == "response.code").Value);
            Assert.Equal(404, values[3].First(v => v.Field == "response.code").Value);
            Assert.Equal("x", values[3].First(v => v.Field == "response.server").Value);
        }

        /// <summary>
        /// The field's value, and its first bit at the given byte of a frame's TCP payload.
        /// </summary>
        static PacketDataValue AssertAt(Layer layer, string field, object value, int byteFrom)
        {
            PacketDataValue v = layer.DataValues.First(x => x.Field == field);
            Assert.Equal(value, v.Value);
            Assert.Equal((14 + 20 + 20 + byteFrom) * 8, v.BitFrom);
            return v;
        }

        [Fact]
        public void AnSmtpPacketDecodesInItsDirection()
        {
            // The reply's frame ends in four bytes past the IP length, as a frame check sequence.
            const string commands = "HELO client\r\nMAIL FROM:<a@b>\r\nRCPT TO:<c@d>\r\nHELP MAIL\r\n";
            PacketDump dump = Load(
                TestSupport.Tcp(S, 25, C, 4000, 501, 101, PSH_ACK, "220 mx ready\r\n").Concat(new byte[4]).ToArray(),
                TestSupport.Tcp(C, 4000, S, 25, 101, 515, PSH_ACK, commands));

            Layer5Packet reply = dump.GetPacket(1).GetLayer5Packet(), command = dump.GetPacket(2).GetLayer5Packet();
            Assert.Equal("SMTP", command.Name);
            Assert.Equal(Direction.DOWNSTREAM, reply.Direction);
            Assert.Equal(220u, Value(reply, "res"));
            Assert.Equal("mx ready", Value(reply, "restext"));
            Assert.Equal(Direction.UPSTREAM, command.Direction);
            Assert.Equal("client", Value(command, "helo"));
            Assert.Equal(4 * 8, AssertAt(command, "command", "HELO", 0).BitLen);
            Assert.Equal(new[] { "HELO", "MAIL", "RCPT", "HELP" }, command.DataValues.Where(v => v.Field == "command").Select(v => v.Value));
            AssertAt(command, "mailfrom", "<a@b>", commands.IndexOf("<a@b>"));
            AssertAt(command, "rcptto", "<c@d>", commands.IndexOf("<c@d>"));
            Assert.Equal("MAIL", Value(command, "help"));
        }

        [Fact]
        public void ADhcpPacketShowsItsHeaderFieldsAtTheirBytes()
        {
            // The options hold a pad byte before the end marker.
            byte[] dhcp = new byte[245];
            dhcp[0] = 1; dhcp[1] = 1; dhcp[2] = 6;
            TestSupport.Ip("10.0.0.9").CopyTo(dhcp, 24);
            TestSupport.MacA.CopyTo(dhcp, 28);
            new byte[] { 0x63, 0x82, 0x53, 0x63, 53, 1, 1, 0, 255 }.CopyTo(dhcp, 236);
            byte[] frame = TestSupport.IPv4("0.0.0.0", "255.255.255.255", 17,
                new byte[] { 0, 68, 0, 67, 0, 253, 0, 0 }.Concat(dhcp).ToArray());
            Layer5Packet l5 = Load(frame).GetPacket(1).GetLayer5Packet();

            Assert.Equal("DHCP", l5.Name);
            string[] shown = l5.GetAllDataFields().Select(f => f.IName).ToArray();
            Assert.All(l5.DataValues, v => Assert.Contains(v.Field, shown));
            PacketDataValue giaddr = l5.DataValues.First(v => v.Field == "giaddr"), chaddr = l5.DataValues.First(v => v.Field == "chaddr");
            int start = frame.Length - dhcp.Length;
            Assert.Equal("10.0.0.9", giaddr.Value);
            Assert.Equal((start + 24) * 8, giaddr.BitFrom);
            Assert.Equal("00-11-22-33-44-55", chaddr.Value);
            Assert.Equal((start + 28) * 8, chaddr.BitFrom);
            Assert.Equal(1u, l5.DataValues.First(v => v.Field == "options.messagetype").Value);
            Assert.Contains(l5.DataValues, v => v.Field == "options.pad");
        }

        [Fact]
        public void AnUnknownProtocolDescribesTheGivenRangeAsTextOrBinary()
        {
            Layer5Decoder decoder = Load(TestSupport.Udp(C, 5000, S, 9999, "q")).GetPacket(1).Session.GetProtocolDecoder();
            byte[] by = { 1, 2, (byte)'h', (byte)'i', 13, 10, 1, 2, (byte)'a', 1 };
            Assert.Equal("hi", decoder.GetDescription(by, 2, 6, Direction.UPSTREAM));
            Assert.Equal("<Binary Data>", decoder.GetDescription(by, 8, 2, Direction.UPSTREAM));
        }
    }
}
