/*
 * Checks NetGlobSocketUDP on loopback. Each datagram has to decode on its own, including its
 * strings, whether the receiver has read earlier datagrams or not. Malformed datagrams are dropped
 * without stopping the receiver.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Velletra.Base.Net;
using Xunit;

namespace Velletra.Base.Tests.Net
{
    [Collection("NetSockets")]
    public class NetGlobSocketUDPTests : NetTest
    {
        [Fact]
        public void EachDatagramDeliversItsFieldsAndStringsWhole()
        {
            StartListenerThread();
            var set = NewSet();
            List<Msg> got1 = new List<Msg>(), got2 = new List<Msg>();
            var rx1 = UdpReceiver(set, got1);
            var rx2 = UdpReceiver(set, got2);
            var tx = Udp(set);

            // This overload takes an address and a port. The next send uses an IPEndPoint
            // overload.
            tx.SendGlob(new Msg { A = 1, S = "a", T = "a" }, IPAddress.Loopback, rx1.ReceivePort);
            WaitFor(() => { lock (got1) return got1.Count == 1; });
            Assert.Equal((1, "a", "a"), (got1[0].A, got1[0].S, got1[0].T));

            // The same strings to a second receiver, which never saw the first datagram.
            tx.SendGlob(new Msg { A = 2, S = "a", T = "a" }, new IPEndPoint(IPAddress.Loopback, rx2.ReceivePort));
            WaitFor(() => { lock (got2) return got2.Count == 1; });
            Assert.Equal((2, "a", "a"), (got2[0].A, got2[0].S, got2[0].T));

            // A new string repeated within one datagram to a receiver that has read another before.
            tx.SendGlob(new Msg { A = 3, S = "b", T = "b" }, IPAddress.Loopback, rx1.ReceivePort);
            WaitFor(() => { lock (got1) return got1.Count == 2; });
            Assert.Equal((3, "b", "b"), (got1[1].A, got1[1].S, got1[1].T));
        }

        [Fact]
        public void MalformedDatagramIsDroppedAndTheNextOneArrives()
        {
            StartListenerThread();
            var set = NewSet();
            var got = new List<Msg>();
            var rx = UdpReceiver(set, got);
            var tx = Udp(set);
            // A plain UdpClient sends raw bytes outside the glob framing to produce malformed
            // datagrams.
            using var raw = new UdpClient();
            var target = new IPEndPoint(IPAddress.Loopback, rx.ReceivePort);

            // Shorter than a header, then a header whose length (1000) runs past the 4 bytes after it.
            byte[][] bad = { new byte[] { 1, 2, 3 }, new byte[] { 0, 0, 0, 0, 0xE8, 0x03, 0, 0, 1, 2, 3, 4 } };
            // Each bad datagram is followed by a good one. Waiting for i + 1 messages shows the
            // receiver kept working after each bad datagram.
            for (int i = 0; i < bad.Length; i++)
            {
                raw.Send(bad[i], bad[i].Length, target);
                tx.SendGlob(new Msg { A = i, S = "good" }, target);
                WaitFor(() => { lock (got) return got.Count == i + 1; });
                Assert.Equal((i, "good"), (got[i].A, got[i].S));
            }
        }
    }
}
