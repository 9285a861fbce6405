namespace com.solnobex.BI
{
    /// <summary>
    /// The kind of inbound packet that ReplyIntegration.Received parsed.
    /// </summary>
    public enum ReceivedAcion
    {
        ReceivedConnected,
        ReceivedOrder,
        ReceivedCAOrder,
        ReceivedReply,
        ReceivedDeleteReply,
        ReceivedMatchReply,
        ReceivedErrorReply
    }

    /// <summary>
    /// Handles a parsed inbound packet.
    /// </summary>
    /// <param name="e">The kind of packet and its ReplyObject.</param>
    public delegate void ReceivedReturnEventHandler(ReceivedReturnEventArgs e);
}
