using System;

namespace LayerView
{
    /// <summary>
    /// Thrown by PacketFilter for an expression it cannot parse or apply.
    /// </summary>
    public class FilterExpressionException : Exception
    {
        public FilterExpressionException(string message) : base(message) { }
    }
}
