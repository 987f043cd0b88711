/*
 * Checks port scanning and binding. A scan returns the first port from a start that is free for
 * listening, and a listener asked for a taken port binds the next free one. A port can be marked
 * busy until a given time. Disposing a listener that has accepted a connection raises no error on
 * the network thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Velletra.Base.Net;
using Xunit;

namespace Velletra.Base.Tests.Net
{
    [Collection("NetSockets")]
    public class TCPListenerTests : NetTest
    {
        [Fact]
        public void PortAvailabilityFollowsBindsAndFakeMarks()
        {
            int p = TCPListener.PortScanForAvailability(44000, 500);
            Assert.True(p >= 44000 && TCPListener.IsPortAvailableForListening(p));
            Assert.Equal(p, Listener(NewSet()).AwaitConnectionsOn(p));
            Assert.False(TCPListener.IsPortAvailableForListening(p));

            // With p now bound, a scan starting at p must land on a later port.
            int next = TCPListener.PortScanForAvailability(p, 31);
            Assert.True(next > p);
            // Asking for the taken port p gives back the port actually bound, which the test
            // expects to be next.
            Assert.Equal(next, Listener(NewSet()).AwaitConnectionsOn(p));

            int q = TCPListener.PortScanForAvailability(next, 31);
            TCPListener.FakePortUnavailability(q, DateTime.Now.AddMinutes(1));
            try
            {
                Assert.False(TCPListener.IsPortAvailableForListening(q));
                // Scanning a single port that is marked busy finds nothing and returns 0.
                Assert.Equal(0, TCPListener.PortScanForAvailability(q, 1));
            }
            finally { TCPListener.FakePortUnavailability(q, DateTime.MinValue); }
            // The mark was set back to DateTime.MinValue, a time already past, so q counts as free
            // again.
            Assert.True(TCPListener.IsPortAvailableForListening(q));
        }

        [Fact]
        public void DisposedListenerLeavesTheNetworkThreadWithoutErrors()
        {
            var errors = new List<Exception>();
            NetworkListener.ExceptionForwardingDelegate onError = (e, m) => { lock (errors) errors.Add(e); };
            NetworkListener.ExceptionOccured += onError;
            try
            {
                StartListenerThread();
                var set = NewSet();
                var listener = Listener(set);
                int accepted = 0;
                listener.NewTCPConnection += s => { Own(s.Dispose); Interlocked.Increment(ref accepted); };
                int port = listener.AwaitConnectionsOn(TCPListener.PortScanForAvailability(45000, 500));
                Assert.True(Tcp(set).ConnectTo(IPAddress.Loopback, port));
                WaitFor(() => Volatile.Read(ref accepted) == 1);

                listener.Dispose();
                // Errors from the closed socket would show up on the network thread's next select
                // pass, so the test waits for one before checking.
                Thread.Sleep(1500); // a full select pass after the close
                lock (errors) Assert.Empty(errors);
            }
            finally { NetworkListener.ExceptionOccured -= onError; }
        }
    }
}
