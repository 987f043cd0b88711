using Velletra.Base.Core;
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Velletra.Base.Net
{
    /// <summary>
    /// Frames messages as [int32 type][int32 payload length][payload] and rebuilds them from
    /// received chunks, keeping any partial tail in unusedbuffer until the next chunk arrives.
    /// A received payload may be at most BUFFER_SIZE bytes.
    /// </summary>
    public class NetGlobSocket : INetGlobSocket
    {
        protected ReceiveGlobEventStructureBaseClass[] eventStructures;

        protected MemoryStream sendbuffer;
        protected RawBinaryWriter sendbufferwriter;
        protected CompressingBinaryWriter sendbuffercompressingwriter;

        protected MemoryStream recvbuffer;
        protected RawBinaryReader recvbufferreader;
        protected CompressingBinaryReader recvbuffercompressingreader;

        protected const int BUFFER_SIZE = 4 * 1024 * 1024;

        //keep track of back tracking or unused portions of the buffer
        protected MemoryStream unusedbuffer;
        protected IBinaryWriter unusedbufferwriter;

        protected MemoryStream tempbuffer; //used to memcat two buffers together (when previous glob was split across a packet boundary)
        protected RawBinaryReader tempbufferreader;
        protected CompressingBinaryReader tempbuffercompressingreader;
        protected RawBinaryWriter tempbufferwriter;

        public event SocketConnectionKilledDelegate SocketConnectionKilled;
        protected void OnSocketConnectionKilled()
        {
            SocketConnectionKilled?.Invoke(this);
        }

        public event SocketGenericDataReceivedDelegate SocketGenericDataReceived;
        protected void OnSocketGenericDataReceived(int typeIndex, int byteSize, object data, string destination)
        {
            SocketGenericDataReceived?.Invoke(typeIndex, byteSize, data, destination);
        }

        public event SocketGenericDataSentDelegate SocketGenericDataSent;
        protected void OnSocketGenericDataSent(int typeIndex, int byteSize, object data, string destination)
        {
            SocketGenericDataSent?.Invoke(typeIndex, byteSize, data, destination);
        }
        public NetGlobSet GlobSet { get; protected set; }

        public long TotalBytesSent { get; protected set; }
        public long TotalBytesReceived { get; protected set; }
        public int TotalGlobsSent { get; protected set; }
        public int TotalGlobsReceived { get; protected set; }

        public NetGlobSocket(NetGlobSet globset)
        {
            this.GlobSet = globset;

            // Types added to the set after this point have no slot here and cannot be received by
            // this socket.
            eventStructures = new ReceiveGlobEventStructureBaseClass[GlobSet.TypeCount];
            for (int eventinitindex = 0; eventinitindex < GlobSet.TypeCount; eventinitindex++)
            {
                eventStructures[eventinitindex] = GlobSet.GetType(eventinitindex).receiveEventStructure.Clone() as ReceiveGlobEventStructureBaseClass;
            }

            sendbuffer = new MemoryStream(BUFFER_SIZE);
            sendbufferwriter = new RawBinaryWriter(sendbuffer);
            sendbuffercompressingwriter = new CompressingBinaryWriter(sendbufferwriter);

            recvbuffer = new MemoryStream(BUFFER_SIZE);
            recvbufferreader = new RawBinaryReader(recvbuffer);
            recvbuffercompressingreader = new CompressingBinaryReader(recvbufferreader);

            unusedbuffer = new MemoryStream(BUFFER_SIZE);
            unusedbufferwriter = new RawBinaryWriter(unusedbuffer);

            tempbuffer = new MemoryStream(BUFFER_SIZE);
            tempbufferreader = new RawBinaryReader(tempbuffer);
            // The temp reader shares the receive reader's string cache, so cache indexes of the TCP
            // stream stay consistent whichever buffer a message is decoded from. UDP keeps no tail,
            // so it reads each datagram from the receive buffer with a cache of its own.
            tempbuffercompressingreader = new CompressingBinaryReader(tempbufferreader, recvbuffercompressingreader);
            tempbufferwriter = new RawBinaryWriter(tempbuffer);

            this.TotalBytesSent = 0;
            this.TotalBytesReceived = 0;
            this.TotalGlobsReceived = 0;
            this.TotalGlobsSent = 0;
        }

        public ReceiveGlobEventStructure<T> GetReceiveEvent<T>()
        {
            return (ReceiveGlobEventStructure<T>)eventStructures[GlobSet.GetType<T>().identifier];
        }

        protected void SerializeGlobIntoSendBuffer<T>(T glob, string target)
        {
            int typeident = GlobSet.GetType<T>().identifier;
            //prepare the send buffer
            this.sendbuffer.Seek(0, System.IO.SeekOrigin.Begin);
            this.sendbuffer.SetLength(0);
            
            // The header goes through the raw writer, so these are fixed 4-byte ints and the
            // receiver can read them without the compressing reader.
            this.sendbufferwriter.Write(typeident);
            // Placeholder for the length, filled in once the payload has been written.
            this.sendbufferwriter.Write(0);

            ((IBinaryStreamSerializable)glob).Write(sendbuffercompressingwriter);
            // Example: a 20-byte buffer gives a 12-byte payload after the 8-byte header.
            int bytesserialized = (int)this.sendbuffer.Length - 2 * sizeof(int);
            this.sendbuffer.Seek(4, System.IO.SeekOrigin.Begin);
            this.sendbufferwriter.Write(bytesserialized);
            // Puts the position back at the end so the stream length and position agree.
            this.sendbuffer.Seek(bytesserialized, System.IO.SeekOrigin.Current);

            OnSocketGenericDataSent(typeident, bytesserialized, glob, target);
        }

        /// <summary>
        /// Processes one received chunk. Leftover bytes from the previous chunk are copied in front
        /// of it first, so a message split across chunks is read in one piece.
        /// </summary>
        protected void DeserializeGlobFromReceiveBuffer( IPEndPoint outendpoint)
        {
            int currentoffset = 0; //in bytes...

            this.recvbuffer.Seek(0, System.IO.SeekOrigin.Begin);
            if (this.unusedbuffer.Length > 0)
            {
                tempbuffer.SetLength(0);
                tempbuffer.Seek(0, System.IO.SeekOrigin.Begin);
                tempbufferwriter.Write(this.unusedbuffer.GetBuffer(), 0, (int)this.unusedbuffer.Length);
                tempbufferwriter.Write(this.recvbuffer.GetBuffer(), 0, (int)this.recvbuffer.Length);
                tempbufferwriter.Flush();
                // The leftover is cleared before parsing, because parsing may fill unusedbuffer
                // again with a new partial tail.
                this.unusedbuffer.Seek(0, System.IO.SeekOrigin.Begin);
                this.unusedbuffer.SetLength(0);
                tempbuffer.Seek(0, SeekOrigin.Begin);

                while (DeserializeSingleGlob(tempbuffer, tempbufferreader, tempbuffercompressingreader, outendpoint, ref currentoffset)) ;

            } else
            {
                while (DeserializeSingleGlob(recvbuffer, recvbufferreader, recvbuffercompressingreader, outendpoint, ref currentoffset)) ;
            }
        }

        private bool DeserializeSingleGlob(MemoryStream readstream, RawBinaryReader reader, CompressingBinaryReader compressingReader, IPEndPoint outendpoint, ref int currentoffset)
        {
            int bytesavail = ((int)readstream.Length - currentoffset);
            // Returns false to stop the caller's loop; true means one message was handled and more
            // may follow.
            if (bytesavail <= 0) //no bytes left, nevermind.
            {
                return false;
            } else if (bytesavail < 2 * sizeof(int))
            {
                //save all remaining bytes into the unused buffer
                this.unusedbuffer.SetLength(0);
                this.unusedbuffer.Seek(0, SeekOrigin.Begin);
                this.unusedbufferwriter.Write(readstream.GetBuffer(), currentoffset,bytesavail);
                return false;
            }

            //read it manually because metering in test serializationstream style objects causes problems...
            readstream.Seek(currentoffset, SeekOrigin.Begin);
            int type = reader.ReadInt32();
            int size = reader.ReadInt32();

            // A negative length makes framing impossible from here on, so the rest of the data is
            // dropped instead of kept.
            if (size < 0) //malformed length, the rest of this buffer cannot be framed
            {
                DebugOutput.Error("Network receive error: invalid glob size " + size.ToString() + " for type " + type.ToString() + ", discarding buffered data.");
                this.unusedbuffer.SetLength(0);
                this.unusedbuffer.Seek(0, SeekOrigin.Begin);
                return false;
            }
            
            // A payload over BUFFER_SIZE is refused rather than buffered. The SocketException ends a
            // TCP connection as a failed receive does; UDP drops the rest of the datagram.
            if (size > BUFFER_SIZE)
            {
                DebugOutput.Error("Network receive error: glob size " + size.ToString() + " for type " + type.ToString() + " exceeds " + BUFFER_SIZE.ToString() + " bytes.");
                throw new SocketException((int)SocketError.MessageSize);
            }

            if (size > bytesavail - 2 * sizeof(int)) //dont have full glob available, save unused and leave
            {
                //save all remaining bytes into the unused buffer
                this.unusedbuffer.SetLength(0);
                this.unusedbuffer.Seek(0, SeekOrigin.Begin);
                this.unusedbufferwriter.Write(readstream.GetBuffer(), currentoffset, bytesavail);
                return false;
            }

            // The offset is moved past the declared length before decoding, so a handler that
            // reads too few or too many bytes does not break the framing of the messages that
            // follow.
            currentoffset += 2 * sizeof(int) + size;
            //ready to attempt deserialization...
            DoSingleGlobDeserialization(readstream,reader,compressingReader,outendpoint,type, size);
            //re-seek to the appropriate location because deserialization probably moved our stream position too
            readstream.Seek(currentoffset, SeekOrigin.Begin);
            return true;
        }

        /// <summary>
        /// Any decode failure is logged and the message is dropped; unknown type identifiers land
        /// here too because typeEntry is null.
        /// </summary>
        private void DoSingleGlobDeserialization(MemoryStream readstream, RawBinaryReader reader, CompressingBinaryReader compressingReader, IPEndPoint outendpoint, int type, int size)
        {
            //try to deserialize it...
            NetGlobTypeEntry typeEntry = GlobSet.GetType(type);
            try
            {
                object res = typeEntry.deserializerFactory.Generate();
                ((IBinaryStreamSerializable)res).Read(compressingReader);

                // A separate try keeps an exception in a subscriber from being reported as a
                // decode error.
                try
                {
                    OnSocketGenericDataReceived(type, size, res, outendpoint != null ? outendpoint.ToString() : "");
                    eventStructures[type].GlobsReceived++;
                    eventStructures[type].BytesReceived += size;
                    // A missing endpoint is reported as loopback with port 0.
                    eventStructures[type].OnEventTypeReceived(res, outendpoint?.Address ?? IPAddress.Loopback, outendpoint?.Port ?? 0);
                }
                catch (Exception e)
                {
                    NetworkListener.OnExceptionOccured(e, "Network Exception on event type: " + typeEntry.type.ToString());
                }
            }
            catch (Exception e)
            {
                //readsctream length is wrong, probably because init of object threw exception
                DebugOutput.Error("Network receive error for type " + type.ToString() + "!:" + "\n" + e.Message);
            }
        }

        /// <summary>
        /// Returns the first resolved address, or IPAddress.None if the name resolves to nothing or
        /// lookup throws SocketException.
        /// </summary>
        public static System.Net.IPAddress GetHostNameIP(string hostname)
        {
            // Try to resolve the hostname
            // The given hostname may be a standard hostname or a textual representation of an IP address
            try
            {
                IPAddress[] iparr = System.Net.Dns.GetHostAddresses(hostname);
                foreach (IPAddress test in iparr) //get first...
                {
                    return test;
                }
                return IPAddress.None;
            }
            catch (SocketException)
            {
                // Not found; go home
                return IPAddress.None;
            }
        }
    }
}
