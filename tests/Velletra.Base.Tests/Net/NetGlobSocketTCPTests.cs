/*
 * Runs integration tests of NetGlobSocketTCP against a TCPListener on loopback. Messages of
 * registered types arrive through per-type receive events, and the server handler replies from
 * inside the event. A multi-megabyte payload and a zero-length type get through, while a payload
 * over the buffer size kills the connection undelivered. Each dead connection raises
 * SocketConnectionKilled once. Both ends build sets from NewSet, and NetTest disposes every socket
 * when the test ends.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Velletra.Base.Net;
using Xunit;

namespace Velletra.Base.Tests.Net
{
    [Collection("NetSockets")]
    public class NetGlobSocketTCPTests : NetTest
    {
        [Fact]
        public void TypedMessagesGoBothWaysAndDisconnectIsReportedOnce()
        {
            // Receive events depend on listening being driven. The third test skips this step and
            // finds the dead peer through failed sends.
            StartListenerThread();
            var serverSet = NewSet();
            var got = new List<Msg>();
            int zeros = 0, killed = 0;
            var listener = Listener(serverSet);
            // Runs for each accepted connection, wiring its disposal and handlers before any data
            // is handled.
            listener.NewTCPConnection += s =>
            {
                Own(s.Dispose);
                s.SocketConnectionKilled += _ => Interlocked.Increment(ref killed);
                s.GetReceiveEvent<ZeroLengthBinaryStreamSerializable>().Event += (z, a, p) => Interlocked.Increment(ref zeros);
                s.GetReceiveEvent<Msg>().Event += (m, a, p) =>
                {
                    lock (got) got.Add(m);
                    // Only short strings are echoed, so the large message below gets no reply.
                    if (m.S.Length < 100) s.SendGlob(new Msg { A = m.A + 1, S = m.S + "!" });
                };
            };
            // AwaitConnectionsOn returns the port it listens on, found by scanning from 45000.
            int port = listener.AwaitConnectionsOn(TCPListener.PortScanForAvailability(45000, 500));

            var client = Tcp(NewSet());
            var replies = new List<Msg>();
            client.GetReceiveEvent<Msg>().Event += (m, a, p) => { lock (replies) replies.Add(m); };
            Assert.True(client.ConnectTo(IPAddress.Loopback, port));

            client.SendGlob(new Msg { A = 1, S = "hello" });
            // The server adds to got before it replies, so once the reply arrives got[0] is set.
            WaitFor(() => { lock (replies) return replies.Count == 1; });
            Assert.Equal((1, "hello"), (got[0].A, got[0].S));
            Assert.Equal((2, "hello!"), (replies[0].A, replies[0].S));

            string big = new string('x', 3_000_000) + "end";
            // T reuses a string already sent on this connection. The zero-length message is sent
            // after the big one on the same stream, so seeing it means got[1] has been filled.
            client.SendGlob(new Msg { A = 7, S = big, T = "hello" });
            client.SendGlob(new ZeroLengthBinaryStreamSerializable());
            WaitFor(() => Volatile.Read(ref zeros) == 1);
            Assert.Equal((7, big, "hello"), (got[1].A, got[1].S, got[1].T));

            client.Dispose();
            WaitFor(() => Volatile.Read(ref killed) == 1);
            // The extra wait lets any second kill report show up before the count is checked.
            Thread.Sleep(300);
            Assert.Equal(1, killed);
        }

        [Fact]
        public void PayloadOverBufferSizeEndsTheConnectionUndelivered()
        {
            StartListenerThread();
            int got = 0, killed = 0;
            var listener = Listener(NewSet());
            listener.NewTCPConnection += s =>
            {
                Own(s.Dispose);
                s.SocketConnectionKilled += _ => Interlocked.Increment(ref killed);
                s.GetReceiveEvent<Msg>().Event += (m, a, p) => Interlocked.Increment(ref got);
            };
            int port = listener.AwaitConnectionsOn(TCPListener.PortScanForAvailability(45000, 500));
            var client = Tcp(NewSet());
            Assert.True(client.ConnectTo(IPAddress.Loopback, port));
            // 5,000,000 characters exceed the receive limit, while the 3,000,003 above fit. The
            // connection dies and the handler is not called.
            client.SendGlob(new Msg { A = 1, S = new string('x', 5_000_000) });
            WaitFor(() => Volatile.Read(ref killed) == 1);
            Assert.Equal(0, got);
        }

        [Fact]
        public void FailedSendsReportTheDeadPeerOnceAndClosedPortRefusesConnect()
        {
            var set = NewSet();
            var listener = Listener(set);
            int port = listener.AwaitConnectionsOn(TCPListener.PortScanForAvailability(45000, 500));
            var client = Tcp(set);
            int killed = 0;
            client.SocketConnectionKilled += _ => killed++;
            Assert.True(client.ConnectTo(IPAddress.Loopback, port)); // queued, never accepted
            listener.Dispose(); // resets the queued connection

            // Sends are repeated until one fails, because the reset may not be visible on the
            // first send.
            WaitFor(() => { client.SendGlob(new Msg { A = 1, S = "lost" }); return killed > 0; });
            // Further sends on the dead connection do not raise the event again.
            for (int i = 0; i < 3; i++) client.SendGlob(new Msg { A = 2 });
            Assert.Equal(1, killed);

            // With the listener disposed, nothing listens on the port, so connecting fails.
            Assert.False(Tcp(set).ConnectTo(IPAddress.Loopback, port));
        }

        [Fact]
        public void SendBeforeConnectToReportsTheConnectionDeadOnce()
        {
            var client = Tcp(NewSet());
            int killed = 0;
            client.SocketConnectionKilled += _ => killed++;
            // Sending before ConnectTo reports the connection dead once, and Socket stays null.
            for (int i = 0; i < 3; i++) client.SendGlob(new Msg { A = i });
            Assert.Equal(1, killed);
            Assert.Null(client.Socket);
        }
    }
}
