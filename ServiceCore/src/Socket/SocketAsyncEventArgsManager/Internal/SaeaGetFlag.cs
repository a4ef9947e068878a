namespace ServiceCore.Socket.SocketAsyncEventArgsManager.Internal
{
    /// <summary>
    /// The kind of socket operation a pooled SocketAsyncEventArgs is taken for.
    /// </summary>
    enum SaeaGetFlag
    {
        Accept,
        Recv,
        Send,
        Connect,
        RecvForm,
        SendTo
    }
}
