using System.Net.Sockets;

namespace Velletra.Base.Net
{
    /// <summary>
    /// A socket that NetworkListener polls, telling it when data is available.
    /// </summary>
    public interface ISocket
    {
        Socket Socket { get; }
        void DataAvailable();
    }
}
