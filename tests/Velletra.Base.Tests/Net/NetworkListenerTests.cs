/*
 * Provides shared fixtures for the socket tests and checks NetworkListener, the process-wide loop
 * that raises socket receive events. Listening can run on the listener's own thread through Start
 * and Stop, through calls to UpdateListening from the caller's loop, or on a caller's thread given
 * up to ConsumeCurrentThreadForNetworkListening until StopListenerThread. NetTest collects
 * disposers for each test and, for tests that took over listening, stops the loop and joins its
 * thread on disposal. Because the listener state is global, all socket tests run in one serial
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Velletra.Base.Net;
using Xunit;

namespace Velletra.Base.Tests.Net
{
    /// <summary>NetworkListener is global, so every socket test runs in this one serial collection.</summary>
    [CollectionDefinition("NetSockets")]
    public class NetSocketsCollection { }

    public class Msg : IBinaryStreamSerializable
    {
        public int A;
        public string S, T;
        /// <summary>
        /// Read mirrors Write field for field. A null string reads back as "".
        /// </summary>
        public void Write(IBinaryWriter w) { w.Write(A); w.Write(S); w.Write(T); }
        public void Read(IBinaryReader r) { A = r.ReadInt32(); S = r.ReadString(); T = r.ReadString(); }
    }

    /// <summary>Owns the sockets and the listener thread of one test and stops them all at its end.</summary>
    public abstract class NetTest : IDisposable
    {
        /// <summary>
        /// This limit bounds every wait and every thread join in these tests.
        /// </summary>
        protected static readonly TimeSpan Limit = TimeSpan.FromSeconds(10);
        readonly List<Action> cleanup = new List<Action>();
        /// <summary>
        /// Set by tests that start or take over listening, so that Dispose stops it.
        /// </summary>
        protected bool ownsListening;

        /// <summary>
        /// Separate calls, as the client and server use, register the same types, so their sets
        /// agree.
        /// </summary>
        protected static NetGlobSet NewSet()
        {
            var set = new NetGlobSet(new Version(1, 0));
            set.AddBinarySerializableType<Msg>();
            set.AddBinarySerializableType<ZeroLengthBinaryStreamSerializable>();
            return set;
        }

        /// <summary>
        /// NewTCPConnection handlers also call Own, possibly off the test thread, hence the lock.
        /// </summary>
        protected void Own(Action dispose) { lock (cleanup) cleanup.Add(dispose); }
        protected NetGlobSocketTCP Tcp(NetGlobSet set) { var s = new NetGlobSocketTCP(set); Own(s.Dispose); return s; }
        protected NetGlobSocketUDP Udp(NetGlobSet set) { var s = new NetGlobSocketUDP(set); Own(s.Dispose); return s; }
        protected TCPListener Listener(NetGlobSet set) { var s = new TCPListener(set); Own(s.Dispose); return s; }

        /// <summary>
        /// The handler adds under a lock because it runs on whichever thread drives listening.
        /// Receive ports are scanned from 46000, apart from the 45000 range used for TCP.
        /// </summary>
        protected NetGlobSocketUDP UdpReceiver(NetGlobSet set, List<Msg> got)
        {
            var rx = Udp(set);
            rx.GetReceiveEvent<Msg>().Event += (m, a, p) => { lock (got) got.Add(m); };
            rx.ReceiveOn(TCPListener.PortScanForAvailability(46000, 500));
            return rx;
        }

        protected void StartListenerThread() { ownsListening = true; NetworkListener.StartListenerThread(); }

        /// <summary>
        /// Polls done until it returns true and fails after Limit. A pump runs in place of the
        /// sleep so the test itself can drive listening.
        /// </summary>
        protected static void WaitFor(Func<bool> done, Action pump = null)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(sw.Elapsed < Limit, "timed out");
                if (pump != null) pump(); else Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            // Disposers run first. The thread is captured before stopping because
            // StopListenerThread clears NetworkThread, and joining keeps the thread from running
            // into the next test.
            lock (cleanup) foreach (var a in cleanup) a();
            if (!ownsListening) return;
            Thread t = NetworkListener.NetworkThread;
            NetworkListener.StopListenerThread();
            Assert.True(t == null || t.Join(Limit), "listener thread still running");
        }
    }

    [Collection("NetSockets")]
    public class NetworkListenerTests : NetTest
    {
        [Fact]
        public void UpdateListeningInCallersLoopDeliversMessage()
        {
            var set = NewSet();
            var got = new List<Msg>();
            var rx = UdpReceiver(set, got);
            Udp(set).SendGlob(new Msg { A = 5, S = "loop" }, IPAddress.Loopback, rx.ReceivePort);
            // No listener thread runs here, so delivery comes only from UpdateListening used as
            // the pump.
            WaitFor(() => { lock (got) return got.Count == 1; }, NetworkListener.UpdateListening);
            Assert.Equal("loop", got[0].S);
        }

        [Fact]
        public void ConsumeCurrentThreadServesSocketsUntilStopped()
        {
            var set = NewSet();
            var got = new List<Msg>();
            var rx = UdpReceiver(set, got);
            // Listening runs on the test's own thread rather than through StartListenerThread, so
            // ownership is marked by hand for Dispose.
            ownsListening = true;
            bool interruptedAfter = true;
            var caller = new Thread(() =>
            {
                NetworkListener.ConsumeCurrentThreadForNetworkListening();
                // Once listening returns, a pending interrupt would make Sleep throw. The test
                // requires that no interrupt is left behind.
                try { Thread.Sleep(1); interruptedAfter = false; } catch (ThreadInterruptedException) { }
            }) { IsBackground = true };
            caller.Start();
            Udp(set).SendGlob(new Msg { A = 6, S = "own thread" }, IPAddress.Loopback, rx.ReceivePort);
            WaitFor(() => { lock (got) return got.Count == 1; });
            // The caller is still inside the listening loop after delivering the message.
            Assert.True(caller.IsAlive);
            NetworkListener.StopListenerThread();
            Assert.True(caller.Join(Limit));
            Assert.False(interruptedAfter);
            Assert.Equal("own thread", got[0].S);
        }

        [Fact]
        public void StopThenStartAtOnceEndsTheStoppedThread()
        {
            StartListenerThread();
            var set = NewSet();
            var got = new List<Msg>();
            var rx = UdpReceiver(set, got);
            var tx = Udp(set);
            tx.SendGlob(new Msg { A = 1, S = "before" }, IPAddress.Loopback, rx.ReceivePort);
            WaitFor(() => { lock (got) return got.Count == 1; });

            Thread stopped = NetworkListener.NetworkThread;
            // Restarting right after stopping must still end the old thread, and the new one must
            // deliver the next message.
            NetworkListener.StopListenerThread();
            NetworkListener.StartListenerThread();
            Assert.True(stopped.Join(Limit), "stopped thread still running");

            tx.SendGlob(new Msg { A = 2, S = "after" }, IPAddress.Loopback, rx.ReceivePort);
            WaitFor(() => { lock (got) return got.Count == 2; });
            Assert.Equal("after", got[1].S);
        }

        [Fact]
        public void StopListenerThreadEndsThreadWithoutException()
        {
            StartListenerThread();
            Thread t = NetworkListener.NetworkThread;
            Assert.True(t.IsAlive);
            NetworkListener.StopListenerThread();
            // NetworkThread is cleared as soon as StopListenerThread returns, before the thread
            // has finished.
            Assert.Null(NetworkListener.NetworkThread);
            Assert.True(t.Join(Limit));
        }
    }
}
