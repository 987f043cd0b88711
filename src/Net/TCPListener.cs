using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Velletra.Base.Core;
using static Velletra.Base.Core.DebugOutput;
using Velletra.Base.Collections;

namespace Velletra.Base.Net
{
    /// <summary>
    /// TCP listen socket that wraps each accepted connection in a NetGlobSocketTCP and raises
    /// NewTCPConnection.
    /// </summary>
    public class TCPListener : ISocket, IDisposable
    {
        NetGlobSet connectionGlobSet;
        Socket listenSocket;
        int listenPort;

        public event NewTCPConnectionDelegate NewTCPConnection;

        void OnNewTCPConnection(NetGlobSocketTCP socket)
        {
            if (NewTCPConnection != null)
            {
                NewTCPConnection(socket);
            }
        }

        public Socket Socket => listenSocket;

        public int ListenPort => listenPort;

        public TCPListener(NetGlobSet globSet)
        {
            connectionGlobSet = globSet;
        }

        // Returns the port that was bound to
        public int AwaitConnectionsOn(int port)
        {
            this.listenPort = port;

            listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            //Try Binding Port sequentially until we find one not overlapping with an active rule
            listenPort = port;
            // Tries up to 32 ports starting at the requested one.
            while (listenPort < port + 32)
            {
                try
                {
                    listenSocket.Bind(new IPEndPoint(IPAddress.Any, listenPort));
                }
                catch (SocketException)
                {
                    listenPort++;
                    continue;
                }

                break;
            }

            // Backlog of 32 pending connections.
            listenSocket.Listen(32);
            NetworkListener.InsertSocketForListening(this);

            // The returned port can differ from the requested one when lower ports were taken.
            Out("net", "Awaiting TCP Connections on port " + listenPort);
            return listenPort;
        }

		public void DataAvailable()
		{
			Out("net", "Incoming TCP Connection, attempting to Accept.");
			if (listenSocket == null) return;

			Socket newSocket;
			NetGlobSocketTCP newNetGlobSocket;

			try
			{
				// Called when select reports the listen socket readable, so Accept normally
				// returns without waiting.
				newSocket = listenSocket.Accept();
			}
			catch (SocketException e)
			{
				Out("net", "Error when accepting connection. Ignoring connection attempt:\n" + e.Message);
				return;
			}

			// Every accepted socket shares the listener's NetGlobSet.
			newNetGlobSocket = new NetGlobSocketTCP(connectionGlobSet, newSocket);

			OnNewTCPConnection(newNetGlobSocket);

			Out("net", "New Connection received from " + newNetGlobSocket.ConnectionTarget);
		}

        public void Dispose()
        {
            NetworkListener.RemoveSocketFromListening(this);
            if (listenSocket != null)
            {
                try
                {
                    // Cleared before Close, whose wake-up of the select must find no socket to Accept on.
                    Socket closing = listenSocket;
                    listenSocket = null;
                    closing.Close();
                }
                catch (SocketException)
                {
                }
            }
        }

        /// <summary>
        /// Finds an unoccupied port to listen on in the given range.
        /// </summary>
        /// <param name="startingAt">Do not use with a value less than 1024.</param>
        /// <param name="count">The number of ports, starting from startingAt, to scan for.</param>
        public static int PortScanForAvailability(int startingAt, int count)
        {
            // Returns 0 when no port in range is free, since FirstOrDefault defaults to zero.
            return Enumerate.Range(startingAt, startingAt + count - 1).FirstOrDefault(p => IsPortAvailableForListening(p));
        }

        /// <summary>
        /// Entries are never removed; an expired entry just stops blocking its port.
        /// </summary>
        static Dictionary<int, DateTime> fakePortUnavailability = new Dictionary<int, DateTime>();

        /// <summary>
        /// This can only be used to mark POTENTIAL inaccuracies for the immediate future.
        /// It doesn't provide any guarantee, and that's not the intent here. Attempting to 
        /// bind a server to this port could still fail, and should be prepared for, even
        /// if it's indicated by IsPortAvailableForListening as an available port.
        /// </summary>
        public static void FakePortUnavailability(int port, DateTime until)
        {
            fakePortUnavailability[port] = until;
        }

        /// <summary>
        /// This isn't a guarantee that the port will be available at bind time!
        /// </summary>
        public static bool IsPortAvailableForListening(int port)
        {
            // The mark applies only while the current local time is earlier than until.
            if (fakePortUnavailability.TryGetValue(port, out DateTime until) && DateTime.Now < until)
            {
                return false;
            }

            // Only active TCP listeners are checked; UDP use of the port is not considered.
            foreach (IPEndPoint endPoint in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners())
            {
                if (endPoint.Port == port)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
