namespace LayerView
{
    /// <summary>
    /// Tells listeners whether the whole dump was replaced or packets were appended to it.
    /// </summary>
    public enum PacketDumpEventType
    {
        NEW_DUMP_LOADED,
        ADDED_PACKETS
    }

    /// <summary>
    /// Order and choice of address and host name when a host is drawn.
    /// </summary>
    public enum DrawHostType
    {
        IP_NAME,
        NAME_IP,
        IP,
        NAME
    }

    public interface IPacketDataFieldSource
    {
        PacketDataField[] GetAllDataFields();
        string Name {get;}
    }

	/// <summary>
	/// Direction of a packet relative to the local machine within a session.
	/// </summary>
	public enum Direction
	{
		UPSTREAM,
		DOWNSTREAM,
		PASSTHROUGH,
		UNDEFINED
	}

    public enum LayoutStyle
    {
        LAYOUT_SCROLLPANE,
        LAYOUT_NORMAL
    }
}
