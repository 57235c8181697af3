/*
 * Checks the token bookkeeping of SIPSoftStationImpl by reading its private _registered list
 * through reflection after Register and Deregister calls.
 */
using PELMEDEX.SIPSoftStation.Desktop;
using Xunit;

namespace PELMEDEX.SIPSoftStation.Tests
{
    public class SIPSoftStationImplTests
    {
        [Fact]
        public void RegisterHandsOutNewTokensAndDeregisterDropsOnlyKnownOnes()
        {
            var station = new SIPSoftStationImpl();
            var first = station.Register();
            var second = station.Register();
            Assert.NotEqual(first, second);

            var registered = (System.Collections.Generic.List<string>)typeof(SIPSoftStationImpl)
                .GetField("_registered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(station);
            // Unknown, empty and null tokens are ignored, so the list keeps both tokens in
            // registration order.
            station.Deregister("unknown");
            station.Deregister(string.Empty);
            station.Deregister(null);
            Assert.Equal(new[] { first, second }, registered);

            station.Deregister(first);
            // Deregistering a token twice removes it once and leaves the other token in place.
            station.Deregister(first);
            Assert.Equal(new[] { second }, registered);
        }
    }
}
