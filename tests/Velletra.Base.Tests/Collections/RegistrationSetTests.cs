/*
 * Checks that a registration set is live while its hooks hold requests and that AggregatePayload
 * applies the given aggregate, Max here, to the held payloads.
 */
using System.Linq;
using Velletra.Base.Collections;
using Velletra.Base.Settings;
using Xunit;

namespace Velletra.Base.Tests.Collections
{
    public class RegistrationSetTests
    {
        [Fact]
        public void HooksDriveLiveAndTheAggregatePayload()
        {
            var set = RegistrationSetFactory<string, int>.CreateRegistrationSet(new Setting<string>("data"), ps => ps.Max());
            var a = set.CreateHook();
            var b = set.CreateHook();
            a.Request(3);
            b.Request(7);
            Assert.True(set.Live.Value);
            Assert.Equal(7, set.AggregatePayload.Value);
            b.Release();
            Assert.Equal(3, set.AggregatePayload.Value);
            a.Release();
            Assert.False(set.Live.Value);

            // A second release of b is expected to change nothing; a alone then makes the set live
            // again.
            b.Release();
            a.Request(2);
            a.Request(5);
            Assert.Equal(5, set.AggregatePayload.Value);
            Assert.True(set.Live.Value);
            Assert.Equal("data", a.Data.Value);
        }
    }
}
