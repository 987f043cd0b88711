using System;
using System.Net;
using System.Net.Sockets;
using Velletra.Base.Core;

namespace Velletra.Base.Net
{
	/// <summary>
	/// UDP socket that sends serialized globs and is fed received datagrams by NetworkListener once
	/// ReceiveOn has bound it.
	/// </summary>
	public class NetGlobSocketUDP : NetGlobSocket, IDisposable, ISocket
	{
		private Socket socket;

		public Socket Socket { get { return socket; } }

		public int ReceivePort { get { return receivePort; } }

		private int receivePort = -1;

		public NetGlobSocketUDP(NetGlobSet globSet) : base(globSet)
		{
			this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

			// 1 MiB kernel buffers (1048576 bytes) for both directions.
			this.socket.SendBufferSize = 1048576;
			this.socket.ReceiveBufferSize = 1048576;
		}

		public void AllowBroadcast()
		{
			this.socket.EnableBroadcast = true;
		}

		public void ReceiveOn(int port)
		{
			//Try Binding Port sequentially until we find one not overlapping with an active rule
			for (int attemptPort = port; attemptPort < port + 32; attemptPort++)
			{
				// Stays at the last attempted port even when every bind fails, so read it only
				// after ReceiveOn returns.
				receivePort = attemptPort;
				IPEndPoint localEndpoint = new IPEndPoint(IPAddress.Any, receivePort);

				try
				{
					// Registration happens only after a successful bind; the listener selects on
					// this socket from then on.
					socket.Bind(localEndpoint);
					NetworkListener.InsertSocketForListening(this);
					return;
				}
				catch (SocketException)
				{
					continue;
				}
			}

			// Reached after 32 failed binds, e.g. ports 5000 through 5031 for port 5000.
			throw new ApplicationException("Could not find a port to listen on. Socket 'ReceiveOn' failed.");
		}

		public void SendGlob<T>(T glob, IPEndPoint target)
		{
			SendGlob(glob, target.Address, target.Port);
		}

		public void SendGlob<T>(T glob, IPAddress target, int port)
		{
			IPEndPoint targetEndpoint = new IPEndPoint(target, port);

			// The shared send buffer is reused per call, so serialize and send must happen under
			// the same lock.
			lock (this) //Never multiple threaded calls to ensure we don't mingle bits and garble up the write
			{
				// A fresh string cache per datagram, so each one reads on its own at any receiver.
				sendbuffercompressingwriter = new CompressingBinaryWriter(sendbufferwriter);
				SerializeGlobIntoSendBuffer(glob, targetEndpoint.ToString());

				// GetBuffer can be longer than the data, so Length bounds how much is sent.
				byte[] buffer = sendbuffer.GetBuffer();
				int sent = socket.SendTo(buffer, (int)sendbuffer.Length, SocketFlags.None, targetEndpoint);

				TotalBytesSent += sent;
				TotalGlobsSent++;
			}
		}

		public void SendGlob<T>(T glob, System.Collections.Generic.List<IPEndPoint> targets)
		{
			lock (this)
			{
				// One serialization is sent to every target; each send counts as a separate glob.
				sendbuffercompressingwriter = new CompressingBinaryWriter(sendbufferwriter);
				SerializeGlobIntoSendBuffer(glob, targets.Count+" target(s)");

				byte[] buffer = sendbuffer.GetBuffer();

				foreach (IPEndPoint target in targets)
				{
					int sent = socket.SendTo(buffer, (int)sendbuffer.Length, SocketFlags.None, target);

					TotalBytesSent += sent;
					TotalGlobsSent++;
				}
			}
		}

		public void PollReceives()
		{
			if (socket == null) return;

			try
			{
				lock (this)
				{
					// Poll with zero timeout drains every queued datagram without blocking; the
					// null check covers Dispose closing the socket mid-loop.
					while (socket != null && socket.Poll(0, SelectMode.SelectRead))
					{ //Only go as many times as we have sockets ready to read

						IPEndPoint endpoint = new IPEndPoint(IPAddress.None, 0);

						EndPoint remoteEndpoint = endpoint;
						// The buffer is grown to BUFFER_SIZE bytes before each receive, then trimmed
						// to the received count.
						recvbuffer.SetLength(BUFFER_SIZE); //4MB
						int nrecv = socket.ReceiveFrom(recvbuffer.GetBuffer(), ref remoteEndpoint);
						recvbuffer.SetLength(nrecv);

						TotalBytesReceived += nrecv;
						TotalGlobsReceived++;

						// ReceiveFrom replaces the reference, so the sender address comes from
						// remoteEndpoint, not the original endpoint.
						endpoint = (IPEndPoint)remoteEndpoint;

						// Each datagram was written with an empty string cache, so it is read with one.
						recvbuffercompressingreader = new CompressingBinaryReader(recvbufferreader);
						DeserializeGlobFromReceiveBuffer(endpoint);
						// Each datagram is read on its own: a partial tail is dropped, not kept for the next.
						unusedbuffer.SetLength(0);
						
					}
				}
			}
			catch (SocketException)
			{
				//Just ignore -- there is no data
			}
			catch (System.NullReferenceException)
			{
				//Just ignore -- there is no socket
			}
		}

		public void DataAvailable()
		{
			PollReceives();
		}

		public void Dispose()
		{
			// Queues removal before closing so the listener drops the socket on its next pass.
			NetworkListener.RemoveSocketFromListening(this);

			lock (this)
			{
				if (socket != null)
				{
					socket.Close();
					socket = null;
				}
			}
		}
	}
}
