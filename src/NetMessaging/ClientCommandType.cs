namespace Fennovan.JalsaVel.NetMessaging
{
    /// <summary>
    /// Kind of client-side command created from a server message.
    /// </summary>
    public enum ClientCommandType
    {
        UpdateLink
    }
}
