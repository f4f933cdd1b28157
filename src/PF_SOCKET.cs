namespace LayerView
{
    /// <summary>
    /// Packet filters passed to a capture: every frame on the wire, or only what the adapter
    /// would accept anyway.
    /// </summary>
    static class PF_SOCKET
    {
        public const uint PROMISCUOUS = LayerViewDriver.NDIS_PACKET_TYPE_PROMISCUOUS;
        public const uint NON_PROMISCUOUS = LayerViewDriver.LAYERVIEW_PACKET_TYPE_NOT_PROMISCUOUS;
    }
}
