using System;
using System.Threading.Tasks;
using Xunit;
using VolProfile = NinjaTrader.NinjaScript.Indicators.EvviBex.VolProfile;

namespace AltaVan.Tests
{
    public class VolProfileTests
    {
        private static VolProfile Profile(int valueAreaPercent, params double[] priceVolumePairs)
        {
            // Both stamps fall on one day; only the value-area percent differs between tests.
            var vp = new VolProfile(new DateTime(2026, 12, 10, 8, 30, 0), new DateTime(2026, 12, 10, 15, 0, 0), valueAreaPercent);
            // Pairs are read as price then volume, so an odd count throws on the last price.
            for (int i = 0; i < priceVolumePairs.Length; i += 2)
                vp.AddTrade(priceVolumePairs[i], priceVolumePairs[i + 1]);
            return vp;
        }

        // UpdateValueArea as OnBarUpdate calls it, stopped after a while should it never end.
        private static void UpdateValueArea(VolProfile vp)
        {
            // Wait gives false after 10 seconds, but the task itself keeps running.
            Assert.True(Task.Run(() => vp.UpdateValueArea(null)).Wait(TimeSpan.FromSeconds(10)), "UpdateValueArea did not end");
        }

        [Fact]
        public void AddTrade_SumsVolumePerPriceAndMovesPocOnlyWhenPassed()
        {
            // Trades at one price add up: 100.25 gets 3 + 1 and 100.50 gets 2 + 2.
            var vp = Profile(70, 100.25, 3, 100.50, 2, 100.25, 1, 100.50, 2);

            Assert.Equal(4, vp.VolPrices[100.25]);
            Assert.Equal(4, vp.VolPrices[100.50]);
            Assert.Equal(8, vp.Vol);
            // 100.50 drew level with 100.25 but did not pass it.
            Assert.Equal(100.25, vp.Poc);

            // This puts 100.50 at 5, above the 4 at 100.25, so the POC moves.
            vp.AddTrade(100.50, 1);
            Assert.Equal(100.50, vp.Poc);
        }

        [Fact]
        public void UpdateValueArea_GrowsFromPocTwoRowsAtATimeTowardMoreVolume()
        {
            // Vol 81, 70% needs 56: POC 30; up (104,105) 22 beats down (102,101) 16, 52;
            // then down 16 beats up (106,107) 9, 68: the area runs from 101 to 105.
            var vp = Profile(70, 100, 4, 101, 6, 102, 10, 103, 30, 104, 12, 105, 10, 106, 7, 107, 2);
            UpdateValueArea(vp);
            Assert.Equal(103, vp.Poc);
            Assert.Equal(105, vp.ValueAreaHigh);
            Assert.Equal(101, vp.ValueAreaLow);

            // Vol 40, 70% needs 28: up and down tie at 10, up is taken and 30 is enough.
            vp = Profile(70, 1, 5, 2, 5, 3, 20, 4, 5, 5, 5);
            UpdateValueArea(vp);
            Assert.Equal(5, vp.ValueAreaHigh);
            Assert.Equal(3, vp.ValueAreaLow);

            // 100%: down (3,2) 6 beats up (5,6) 4, then up is taken; the lone row at 1 is no pair,
            // so with 20 of 21 the area stops when neither side has a pair left.
            vp = Profile(100, 1, 1, 2, 3, 3, 3, 4, 10, 5, 2, 6, 2);
            UpdateValueArea(vp);
            Assert.Equal(6, vp.ValueAreaHigh);
            Assert.Equal(2, vp.ValueAreaLow);
        }

        [Fact]
        public void RollingLookback_RemovedPocKeepsValueAreaUntilNextTrade()
        {
            // Vol 19, 70% needs 13: POC 9; up (13,14) ties down (11,10) at 5 and is taken, 14.
            var vp = Profile(70, 10, 2, 11, 3, 12, 9, 13, 3, 14, 2);
            UpdateValueArea(vp);
            Assert.Equal(14, vp.ValueAreaHigh);
            Assert.Equal(12, vp.ValueAreaLow);

            // The bar that held all of 12's volume leaves the Period window, as OnBarUpdate removes it.
            vp.VolPrices.Remove(12);
            // Vol is lowered with the row so it stays the sum of VolPrices: 19 - 9 = 10.
            vp.Vol -= 9;
            UpdateValueArea(vp);
            Assert.Equal(14, vp.ValueAreaHigh);
            Assert.Equal(12, vp.ValueAreaLow);

            // 10 is now the POC though 11 and 13 hold as much; Vol 11, 70% needs 7:
            // nothing lies below 10, up (11,13) 6 makes 9.
            vp.AddTrade(10, 1);
            Assert.Equal(10, vp.Poc);
            UpdateValueArea(vp);
            Assert.Equal(13, vp.ValueAreaHigh);
            Assert.Equal(10, vp.ValueAreaLow);
        }
    }
}
