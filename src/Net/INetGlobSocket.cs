namespace Velletra.Base.Net
{
    /// <summary>
    /// A socket that sends and receives globs of a NetGlobSet.
    /// </summary>
    public interface INetGlobSocket
    {
    }

    /// <summary>
    /// A connected TCP glob socket.
    /// </summary>
    public interface INetGlobSocketTCP : INetGlobSocket, ISocket
    {
    }

    public delegate void SocketConnectionKilledDelegate(INetGlobSocket socket);
    public delegate void SocketGenericDataReceivedDelegate(int typeIndex, int byteSize, object data, string destination);
    public delegate void SocketGenericDataSentDelegate(int typeIndex, int byteSize, object data, string destination);
    public delegate void NewTCPConnectionDelegate(NetGlobSocketTCP socket);
}
