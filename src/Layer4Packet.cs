using System;

namespace LayerView
{
  /// <summary>Implementation of a Layer 4 packet, abstract, but constructor provides commonly used
  /// methods.</summary>
  public abstract class Layer4Packet : Layer
  {
  	#region Simple Accessors
        
    /// <summary>Gets the source port, for protocols such as TCP and UDP.</summary>
    public abstract int GetSrcPort();

    /// <summary>Gets the destination port, for protocols such as TCP and UDP.</summary>
    public abstract int GetDstPort();

    /// <summary>Gets the length of the header part of this packet.</summary>
    public abstract override uint HeaderLength { get; }

    /// <summary>Protocol number in IPv4 datagram header identifying the type of protocol.</summary>
		public abstract byte IPv4ProtocolNumber { get; }

    #endregion

    #region Constructors

    /// <summary>Base constructor for Layer 4 packet.</summary>
    protected Layer4Packet()
    {
    }

    protected Layer4Packet(ref byte[] packet, uint nPos, uint nLen) : 
  		base( ref packet, nPos, nLen )
    {
  	}

  	public virtual uint GetDataLength()
  	{
  	  uint nDataStart = GetDataStartPos();
  	  // The data length is the buffer length minus the data start. It is 0 when the header runs
  	  // past the end of the buffer, which avoids a uint wrap-around.
  	  if (m_packet.Length >= nDataStart) return (uint)(m_packet.Length - nDataStart);
  	  return 0;
  	}

    public virtual byte[] GetData()
    {
      // The payload length comes from TotalLength minus HeaderLength, so HeaderLength must be in
      // the same units as TotalLength.
      uint nDataLen = this.TotalLength - this.HeaderLength;
      uint nDataPos = m_nPos + this.HeaderLength;
      
      // Returns null instead of reading past the buffer when the captured bytes are fewer than the
      // length claimed.
      if (m_packet.Length - nDataPos < nDataLen)
      {
        return null;
      }
      byte[] data = new byte[ nDataLen];
      Array.Copy(m_packet, nDataPos, data, 0, data.Length);
      return data;
    }

    public virtual uint GetDataStartPos()
  	{
  	  return m_nPos + this.HeaderLength;
  	}
    #endregion
  }
}
