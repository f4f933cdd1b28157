namespace LayerView.Protocols.L4
{
	/// <summary>
	/// A SessionTransfer subclass which addtionally validates the TCP sequence numbers of a communication
	/// direction
	/// </summary>
	class TCPSessionTransfer : SessionTransfer
	{
		/// <summary>
		/// This is set via the constructor and cannot subsequently be changed. It represents
		/// the minimum sequence number of this transfer direction.
		/// </summary>
		private readonly long m_lMinSeq;

		/// <summary>
		/// This defines the largest possible valid sequence number of this session element
		/// direction.
		/// </summary>
		private long m_lMaxSeq = -1;

		/// <summary>
		/// Last ACK number received for our source packets. This should have the highest sequence number in our
		/// sent packets.
		/// </summary>
		private int m_nLastAck;

		public TCPSessionTransfer(TCPSession session, Direction dir, long lMinSeq) : base(session, dir)
		{
			m_lMinSeq = lMinSeq;
		}

		/// <summary>
		/// This defines the largest possible valid sequence number of this session element
		/// direction.
		/// </summary>
		public long MaxSeq
		{
			get { return m_lMaxSeq; }
			set { m_lMaxSeq = value; }
		}

		/// <summary>
		/// This is set at construction and cannot subsequently be changed. It represents
		/// the minimum sequence number of this transfer direction.
		/// </summary>
		public long MinSeq
		{
			get { return m_lMinSeq; }
		}

		/// <summary>
		/// Last ACK number received for our source packets. This should have the highest sequence number in our
		/// sent packets.
		/// </summary>
		public int LastAck
		{
			get { return m_nLastAck; }
			set { m_nLastAck = value; }
		}
	}
}
