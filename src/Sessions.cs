using System;
using System.Collections.Generic;
using System.Text;
using LayerView.Protocols.L4;

namespace LayerView
{
  /// <summary>
  /// Groups packets into TCP and UDP sessions keyed by protocol, addresses and ports, and matches
  /// packets in either direction to the same session.
  /// </summary>
  public class Sessions
  {
    public event EventHandler<SessionsEventArgs> SessionChanged;

    public Sessions(PacketDump packetDump)
    {
      m_packetDump = packetDump;
    }

    private PacketDump m_packetDump;
    public Session this[int nSessionId]
    {
      get
      {
        Session s = null;
        m_sessions.TryGetValue(nSessionId, out s);
        return s;
      }
    }
    public Dictionary<int, Session> AllSessions
    {
      get{return m_sessions;}
    }
    public PacketDump PacketDump
    {
      get{return m_packetDump;}
    }

    private List<String> m_localAddresses = new List<String>();
    private Dictionary<String, Session> m_sessionHashes = new Dictionary<String, Session>();
    private Dictionary<int, Session> m_sessions = new Dictionary<int, Session>();

    public void AddPacket(Packet p)
    {
      Direction dir;
      // Packets without both a layer 3 and a layer 4 part, or with negative ports, get no session
      // and raise no event.
      Session s = GetSessionFor(p, true, out dir);

      if (s != null)
      {
        s.AddPacket(p, dir);
        if (SessionChanged != null)
          SessionChanged(this, new SessionsEventArgs(s));
      }
    }


    public Session GetSessionFor(Packet p, bool bCreateIfNecessary, out Direction dir)
    {
      Layer3Packet l3p = p.Layer3Packet;
      Layer4Packet l4p = p.Layer4Packet;
      if (l3p != null && l4p != null)
      {
        int sp = l4p.GetSrcPort();
        int dp = l4p.GetDstPort();
        if (sp >= 0 && dp >= 0)
        {
          String s = l3p.GetSrcAddress();
          String d = l3p.GetDstAddress();

          String msk = GetSessionHash(l4p.Name, s, d, sp, dp);
          // The reverse key lets replies from server to client find the session created by the
          // client's packet.
          String mskRev = GetSessionHash(l4p.Name, d, s, dp, sp); //same session, but with client and server swapped
          Session s2 = null;
          lock (m_sessions)
          {
            // A SYN without ACK always starts a new session, so a reused port tuple begins a fresh
            // conversation.
            if (l4p is TCPPacket && (((TCPPacket) l4p).Flags & TCPPacket.FLAGS_SYN) > 0 && (((TCPPacket) l4p).Flags & TCPPacket.FLAGS_ACK) == 0) //in the case that this packet is a SYN and no ACK, do not do any fancy session reuse
            {
              dir = Direction.UPSTREAM;
            }
            else
            {
              if (m_sessionHashes.TryGetValue(msk, out s2))
              {
                dir = Direction.UPSTREAM;
                return s2;
              }
              else if (m_sessionHashes.TryGetValue(mskRev, out s2))
              {
                dir = Direction.DOWNSTREAM;
                return s2;
              }
              else
              {
                // With no earlier packet, the side with the lower port is taken as the server, so
                // both directions of the first exchange agree.
                dir = (dp < sp) ? Direction.UPSTREAM : Direction.DOWNSTREAM; //unintelligent, but ensures consistency
              }
            }
            bool bUp = (dir == Direction.UPSTREAM);
            // The key stored is always client-to-server order, which matches how the session
            // constructors are given client first.
            String hsh = bUp ? msk : mskRev;
            if (bCreateIfNecessary)
            {
              if (l4p is TCPPacket)
              {
                s2 = new LayerView.Protocols.L4.TCPSession(this, bUp ? s : d, bUp ? d : s, bUp ? sp : dp, bUp ? dp : sp);
                AddSession(hsh, s2);
              }
              else if (l4p is UDPPacket)
              {
                s2 = new UDPSession(this, bUp ? s : d, bUp ? d : s, bUp ? sp : dp, bUp ? dp : sp);
                AddSession(hsh, s2);
              }
            }
          }
          return s2;
        }
      }

      dir = Direction.PASSTHROUGH;

      return null;
    }

    private void AddSession(String sessionHash, Session s)
    {
      lock (m_sessionHashes)
      {
        // A repeated SYN for an existing tuple points the hash at the new session, and the old
        // session stays listed by Id.
        m_sessionHashes[sessionHash] = s;
        m_sessions.Add(s.Id, s);
      }
    }

    public void InvalidateDrawInfo(int nSessionId)
    {
    }

    /// <summary>
    /// The SHA-1 hex digest gives a fixed 40-character key for the protocol, addresses and ports
    /// joined with '#'.
    /// </summary>
    private String GetSessionHash(String prot, String clientAddress, String serverAddress, int clientPort, int serverPort)
    {
      String sep = "#";
      String baseString = "" + prot + sep + clientAddress + sep + serverAddress + sep + clientPort + sep + serverPort;

      ASCIIEncoding encoding = new ASCIIEncoding();
      StringBuilder sb = new StringBuilder();

      byte[] by = System.Security.Cryptography.SHA1.Create().ComputeHash(encoding.GetBytes(baseString));
      for (int i = 0; i < by.Length; i++)
      {
        sb.AppendFormat("{0:X2}", by[i]);
      }
      return sb.ToString();
    }

    /// <summary>
    /// The first address not yet seen from either end is recorded as local, so the first talker
    /// becomes the local side.
    /// </summary>
    private bool IsSrcAddressLocal(String src, String dest)
    {
      if (LayerUtilities.IsLocalAddress(src))
        return true;
      if (LayerUtilities.IsLocalAddress(dest))
        return false;

      lock (m_localAddresses)
      {
        if (m_localAddresses.Contains(src))
          return true;
        else if (m_localAddresses.Contains(dest))
          return false;
        else
        {
          m_localAddresses.Add(src);
          return true;
        }
      }
    }
  }
}
