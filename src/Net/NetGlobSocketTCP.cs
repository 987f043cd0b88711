/*
 * TCP transport for typed messages, built on the framing in NetGlobSocket. A socket either
 * connects out with ConnectTo or wraps an accepted connection; in both cases it registers with
 * NetworkListener, so DataAvailable drains incoming bytes into the base class decoder. SendGlob
 * and the receive step take the object's own lock because they share the send buffer and the
 * socket field. Most failure paths close the socket through HandleSocketDisconnection and then
 * raise SocketConnectionKilled.
 */
using Velletra.Base.Core;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Velletra.Base.Net
{
    public class NetGlobSocketTCP : NetGlobSocket , INetGlobSocketTCP
    {
        /// <summary>
        /// Null after a failed connect, a disconnect or Dispose. Methods check for null before
        /// using it.
        /// </summary>
        private Socket socket;
        public Socket Socket { get { return this.socket; } }

        public IPEndPoint ConnectionTarget { get; private set; } //the location this socket connected to - may be null in case of inbound connection

        public NetGlobSocketTCP(NetGlobSet globSet)
            : base(globSet)
        {
            // IPv4 stream socket. Both kernel buffers are raised to the 4 MiB framing limit.
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.SendBufferSize = BUFFER_SIZE;
            socket.ReceiveBufferSize = BUFFER_SIZE;
            socket.DontFragment = true;
            ConnectionTarget = null;
        }

        /// <summary>
        /// For an accepted connection the socket is already connected, so listening starts at once.
        /// ConnectionTarget stays null, so received messages report IPAddress.Loopback and port 0
        /// as their source.
        /// </summary>
        public NetGlobSocketTCP(NetGlobSet globSet, Socket connection)
            : base(globSet)
        {
            socket = connection;
            socket.SendBufferSize = BUFFER_SIZE;
            socket.ReceiveBufferSize = BUFFER_SIZE;
            socket.DontFragment = true;
            ConnectionTarget = null;

            NetworkListener.InsertSocketForListening(this);//ok to immediately start waiting for data on outbound...
        }

        /// <summary>
        /// Blocks in Socket.Connect. On success it records the actual remote endpoint and starts
        /// listening. On failure it closes the socket and leaves the field null, so sends and polls
        /// on this object return without doing anything.
        /// </summary>
        public bool ConnectTo(IPAddress ipAddress, int port)
        {
            DebugOutput.Out("net", "TCP Connecting to " + ipAddress?.ToString() + ":" + port.ToString());
            try
            {
                this.socket.Connect(new IPEndPoint(ipAddress, port));
            }
            catch (SocketException e)
            {
                DebugOutput.Out("net", "Failed to connect to " + ipAddress?.ToString() + ":" + port.ToString() + ", aborting and failing:\n" + e.Message);
                socket.Close();
                socket = null;
                return false;
            }

            DebugOutput.Out("net", "Successfully connected to " + ipAddress?.ToString() + ":" + port.ToString() + ".");
            this.ConnectionTarget = (System.Net.IPEndPoint)this.socket.RemoteEndPoint;

            //add us to the receive loop...
            NetworkListener.InsertSocketForListening(this);
            return true;
        }

        public void SendGlob<T>(T glob)
        {
            // The lock keeps two senders from overwriting the one shared send buffer between
            // serializing and sending.
            lock (this)
            {
                if (socket == null)
                    return;
                // A socket that is no longer connected is closed and reported before anything is
                // serialized, so the message is dropped.
                if (!socket.Connected)
                {
                    HandleSocketDisconnection();
                    OnSocketConnectionKilled();
                    return;
                }

                try
                {
                    this.SerializeGlobIntoSendBuffer(glob, ConnectionTarget?.ToString() ?? "");
                }
                catch (SocketException e)
                {
                    DebugOutput.Out("net", "TCP Failed to Send. Considering this to be a disconnect.\n" + e.Message);
                    OnSocketConnectionKilled();
                    return;
                }

                // GetBuffer returns the whole backing array, so the count passed to Send limits
                // the send to the header and payload just written.
                byte[] buffer = this.sendbuffer.GetBuffer();
                int nSent;
                try
                {
                    nSent = this.socket.Send(buffer, (int)this.sendbuffer.Length, System.Net.Sockets.SocketFlags.None);

                    // Counts the bytes Send reported, header included.
                    TotalBytesSent += nSent;
                    this.TotalGlobsSent++;
                }
                catch (SocketException e)
                {
                    DebugOutput.Out("net", "TCP Failed to Send. Considering this to be a disconnect.\n" + e.Message);
                    HandleSocketDisconnection();
                    OnSocketConnectionKilled();
                    return;
                }
            }
        }

        /// <summary>
        /// Check if anything is readable, and receive everything into our buffers.
        /// </summary>
        protected void PollReceives()
        {
            if (socket == null)
            {
                return;
            }
            try
            {
                // Keeps receiving while Poll with a zero timeout reports the socket readable, so
                // one call drains everything queued without blocking. A readable socket that
                // returns 0 bytes means the peer closed.
                while (true)
                {
                    int bytesread = 0;
                    lock (this)
                    {
                        if (socket == null || (socket.Poll(0, SelectMode.SelectRead) == false))
                        {
                            break;
                        }

                        // Setting the length to the full size first and trimming it to bytesread
                        // after the call leaves Length marking exactly the bytes the decoder may
                        // read.
                        recvbuffer.SetLength(BUFFER_SIZE);
                        bytesread = socket.Receive(recvbuffer.GetBuffer());
                        recvbuffer.SetLength(bytesread);
                        if (bytesread == 0)
                        {
                            HandleSocketDisconnection();
                            DebugOutput.Out("net", "Read 0 bytes, implied disconnect.");
                            OnSocketConnectionKilled();
                            return;
                        }
                    }

                    this.TotalBytesReceived += bytesread;
                    // Counts chunks returned by Receive, not messages; one chunk may carry several
                    // messages or part of one.
                    this.TotalGlobsReceived++;
                    // Decoding runs after the lock is released. A partial message at the end is
                    // kept by the base class and completed by the next chunk.
                    this.DeserializeGlobFromReceiveBuffer(this.ConnectionTarget);
                }
            }
            catch (SocketException e)
            {
                // Besides socket failures, this also catches the SocketException the decoder
                // throws for an oversized payload, which ends the connection.
                HandleSocketDisconnection();
                DebugOutput.Out("net", "Socket Exception treated as disconnect: " + e.Message);
                OnSocketConnectionKilled();
            }
        }

        public void DataAvailable()
        {
            PollReceives();
        }

        /// <summary>
        /// Can be reached while the lock is already held, as from SendGlob, because C# locks are
        /// reentrant on the same thread. Thanks to the null check, a second call only repeats the
        /// listener removal.
        /// </summary>
        private void HandleSocketDisconnection()
        {
            lock (this)
            {
                NetworkListener.RemoveSocketFromListening(this);

                if (socket != null)
                {
                    try
                    {
                        socket.Close();
                    }
                    catch (Exception e)
                    {
                        // A failing Close is only logged, so the fields are still cleared below.
                        DebugOutput.Log("Exception while closing socket in handlesocketdisconnection: " + e.ToString());
                    }

                    socket = null;
                    ConnectionTarget = null;
                }
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                NetworkListener.RemoveSocketFromListening(this);

                if (socket != null)
                {
                    // Shutdown is skipped for an unconnected socket, where it would throw.
                    if (socket.Connected)
                        socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                    this.socket = null;
                    this.ConnectionTarget = null;
                }
            }
        }

        /// <summary>
        /// Prints each type's share of received bytes: a type with 250 of 1000 total bytes prints
        /// 25.00%. The per-type counts hold payload sizes only, while the total also includes every
        /// 8-byte header, so the shares add up to less than 100%. Types with no payload bytes are
        /// not listed, and the average is bytes per message truncated to an int.
        /// </summary>
        public void DumpEventInfoTo(string cat)
        {
            DebugOutput.Out(cat, "\tSent " + TotalBytesSent.ToString() + ",\t\tin " + TotalGlobsSent.ToString() + " events.");
            DebugOutput.Out(cat, "\tRecv " + TotalBytesReceived.ToString() + ",\t\tin " + TotalGlobsReceived.ToString() + " events.");
            for (int i = 0; i < GlobSet.TypeCount; i++)
            {
                ReceiveGlobEventStructureBaseClass gstruct = eventStructures[i];
                if (gstruct.BytesReceived != 0)
                    DebugOutput.Out(cat, "\t\t" + (100.0f * (float)(gstruct.BytesReceived) / (float)(TotalBytesReceived)).ToString("0.00") + "%\t" + gstruct.BytesReceived.ToString() + "\tin " + gstruct.GlobsReceived.ToString() + "\t[avg " + ((int)((float)gstruct.BytesReceived / (float)gstruct.GlobsReceived)).ToString() + "]\t\t" + gstruct.TypeString());
            }
        }
    }
}
