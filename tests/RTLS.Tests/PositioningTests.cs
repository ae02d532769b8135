using System;
using AOALib;
using TDOALib;
using TOFLib;
using Xunit;

namespace RTLS.Tests
{
    /// <summary>
    /// The native positioning libraries, through the wrappers' public static methods as the program
    /// calls them: positions in cm, times in ps, angles in degrees.
    /// </summary>
    public class PositioningTests
    {
        private const double CmPerPs = 0.0299792458;

        private static double Distance(long ax, long ay, long bx, long by) => Math.Sqrt((double)(ax - bx) * (ax - bx) + (double)(ay - by) * (ay - by));

        private static uint TimeOfFlight(long ax, long ay, long tagX, long tagY) => (uint)Math.Round(Distance(ax, ay, tagX, tagY) / CmPerPs);

        /// <summary>An anchor's reception delay from the master's sync frame to the tag's frame.</summary>
        private static ulong TimeOfArrival(TDOALibDotNet.t2DPosition master, TDOALibDotNet.t2DPosition anchor, long tagX, long tagY) =>
            (ulong)Math.Round(1e9 + (Distance(anchor.slwX, anchor.slwY, tagX, tagY) - Distance(anchor.slwX, anchor.slwY, master.slwX, master.slwY)) / CmPerPs);

        [Fact]
        public void TOF_2DPosition_TrilateratesTagFromTimesOfFlight()
        {
            var a0 = new TOFLibDotNet.t2DPosition(0, 0);
            var a1 = new TOFLibDotNet.t2DPosition(800, 0);
            var a2 = new TOFLibDotNet.t2DPosition(300, 600);
            var tag = new TOFLibDotNet.t2DPosition();

            var radius = TOFLibDotNet.TOF_2DPosition(ref a0, TimeOfFlight(0, 0, 250, 340), ref a1, TimeOfFlight(800, 0, 250, 340), ref a2, TimeOfFlight(300, 600, 250, 340), ref tag);

            Assert.InRange(radius, 0u, 4u);
            Assert.InRange(tag.slwX, 247, 253);
            Assert.InRange(tag.slwY, 337, 343);
        }

        [Fact]
        public void TDOA_AveragedDistanceDifferencesOverrideTimesOfArrival()
        {
            var master = new TDOALibDotNet.t2DPosition(0, 0);
            var a = new TDOALibDotNet.t2DPosition(600, 0);
            var b = new TDOALibDotNet.t2DPosition(0, 500);
            var c = new TDOALibDotNet.t2DPosition(600, 500);
            var tag = new TDOALibDotNet.t2DPosition();

            var ddAB = TDOALibDotNet.TDOA_GetDistanceOfArrivalDifference(ref master, ref a, TimeOfArrival(master, a, 230, 170), ref b, TimeOfArrival(master, b, 230, 170));
            var ddAC = TDOALibDotNet.TDOA_GetDistanceOfArrivalDifference(ref master, ref a, TimeOfArrival(master, a, 230, 170), ref c, TimeOfArrival(master, c, 230, 170));
            // As RangingLocalizationClass does: the times passed are the latest ones (here of
            // another tag position), the distance differences the averaged ones.
            var radius = TDOALibDotNet.TDOA_2DPosition(ref master, ref a, TimeOfArrival(master, a, 400, 300), ref b, TimeOfArrival(master, b, 400, 300), ddAB, ref c, TimeOfArrival(master, c, 400, 300), ddAC, ref tag, 10, 200, null, null);

            Assert.InRange(ddAB - (Distance(600, 0, 230, 170) - Distance(0, 500, 230, 170)), -1, 1);
            Assert.InRange(ddAC - (Distance(600, 0, 230, 170) - Distance(600, 500, 230, 170)), -1, 1);
            Assert.NotEqual(ulong.MaxValue, radius);
            Assert.InRange(tag.slwX, 227, 233);
            Assert.InRange(tag.slwY, 167, 173);
        }

        [Fact]
        public void TDOA_2DPosition_LocatesTagFromTimesOfArrivalAndFillsHyperbolas()
        {
            var master = new TDOALibDotNet.t2DPosition(0, 0);
            var a0 = new TDOALibDotNet.t2DPosition(600, 0);
            var a1 = new TDOALibDotNet.t2DPosition(0, 500);
            var a2 = new TDOALibDotNet.t2DPosition(600, 500);
            var tag = new TDOALibDotNet.t2DPosition();
            var buffers01 = new TDOALibDotNet.t2DPosition[200];
            var buffers02 = new TDOALibDotNet.t2DPosition[200];

            var radius = TDOALibDotNet.TDOA_2DPosition(ref master, ref a0, TimeOfArrival(master, a0, 230, 170), ref a1, TimeOfArrival(master, a1, 230, 170), long.MinValue, ref a2, TimeOfArrival(master, a2, 230, 170), long.MinValue, ref tag, 10, 200, buffers01, buffers02);

            Assert.NotEqual(ulong.MaxValue, radius);
            Assert.InRange(tag.slwX, 227, 233);
            Assert.InRange(tag.slwY, 167, 173);
            // Drawn as points 100..199 then 0..99: one curve, points 10 cm apart, each on the
            // hyperbola through the tag.
            foreach (var (buffers, other) in new[] { (buffers01, a1), (buffers02, a2) })
            {
                var dd = Distance(600, 0, 230, 170) - Distance(other.slwX, other.slwY, 230, 170);
                for (var i = 0; i < 200; i++)
                {
                    var p = buffers[(100 + i) % 200];
                    var next = buffers[(101 + i) % 200];
                    Assert.InRange(Distance(p.slwX, p.slwY, 600, 0) - Distance(p.slwX, p.slwY, other.slwX, other.slwY) - dd, -2, 2);
                    if (i < 199)
                    {
                        Assert.InRange(Distance(p.slwX, p.slwY, next.slwX, next.slwY), 8, 12);
                    }
                }
            }
        }

        [Fact]
        public void AOA_PhaseDifferenceOfArrival_GivesAngleOfArrival()
        {
            // Spacing half a wavelength (500/1000) and 30 degrees: phase A leads by
            // 360 x 0.5 x sin 30 = 90 degrees = 64/256 of a turn; 100 + 64 wraps to -92.
            var receiverA = new AOALibDotNet.tReceiverInfo(100, -92);
            var receiverB = new AOALibDotNet.tReceiverInfo(100, 100);

            var pdoa = AOALibDotNet.AOA_PhaseDifferenceOfArrival(ref receiverA, ref receiverB, 0);

            Assert.Equal(90, pdoa);
            Assert.Equal(30, AOALibDotNet.AOA_AngleOfArrival(pdoa, 500));
        }

        [Fact]
        public void AOA_2DPosition_IntersectsBearingLines()
        {
            var a0 = new AOALibDotNet.t2DPosition(0, 0);
            var a1 = new AOALibDotNet.t2DPosition(400, 0);
            var a2 = new AOALibDotNet.t2DPosition(0, 400);
            var tag = new AOALibDotNet.t2DPosition();
            // The bearing is orientation - AoA, so AoA = orientation - direction to the tag.
            short AoA(short orientation, long x, long y) => (short)Math.Round(orientation - Math.Atan2(210 - y, 190 - x) * 180 / Math.PI);

            var radius = AOALibDotNet.AOA_2DPosition(ref a0, 30, AoA(30, 0, 0), ref a1, 90, AoA(90, 400, 0), ref a2, 0, AoA(0, 0, 400), ref tag);

            Assert.NotEqual(uint.MaxValue, radius);
            Assert.InRange(tag.slwX, 186, 194);
            Assert.InRange(tag.slwY, 206, 214);
        }

        [Fact]
        public void Failures_GiveTheSentinelsTheCallersTestFor()
        {
            // Collinear anchors: all-ones return and the tag at INT64_MIN, not left at (0,0).
            var o0 = new TOFLibDotNet.t2DPosition(0, 0);
            var o1 = new TOFLibDotNet.t2DPosition(100, 0);
            var o2 = new TOFLibDotNet.t2DPosition(200, 0);
            var tofTag = new TOFLibDotNet.t2DPosition();
            Assert.Equal(uint.MaxValue, TOFLibDotNet.TOF_2DPosition(ref o0, 5000, ref o1, 5000, ref o2, 5000, ref tofTag));
            Assert.Equal(new TOFLibDotNet.t2DPosition(long.MinValue, long.MinValue), tofTag);

            var master = new TDOALibDotNet.t2DPosition(0, 0);
            var d0 = new TDOALibDotNet.t2DPosition(100, 0);
            var d1 = new TDOALibDotNet.t2DPosition(200, 0);
            var d2 = new TDOALibDotNet.t2DPosition(300, 0);
            var tdoaTag = new TDOALibDotNet.t2DPosition();
            Assert.Equal(ulong.MaxValue, TDOALibDotNet.TDOA_2DPosition(ref master, ref d0, 1000, ref d1, 1000, long.MinValue, ref d2, 1000, long.MinValue, ref tdoaTag, 10, 200, null, null));
            Assert.Equal(new TDOALibDotNet.t2DPosition(long.MinValue, long.MinValue), tdoaTag);
            // Two anchors at one place (a node's A and B instance) have no distance difference.
            Assert.Equal(long.MinValue, TDOALibDotNet.TDOA_GetDistanceOfArrivalDifference(ref master, ref d0, 1000, ref d0, 1000));

            var p0 = new AOALibDotNet.t2DPosition(0, 0);
            var p1 = new AOALibDotNet.t2DPosition(100, 0);
            var p2 = new AOALibDotNet.t2DPosition(200, 0);
            var aoaTag = new AOALibDotNet.t2DPosition();
            Assert.Equal(uint.MaxValue, AOALibDotNet.AOA_2DPosition(ref p0, 0, 0, ref p1, 0, 0, ref p2, 180, 0, ref aoaTag));
            Assert.Equal(new AOALibDotNet.t2DPosition(long.MinValue, long.MinValue), aoaTag);

            // A phase difference of 150 degrees (107/256 of a turn) is more than a spacing of a
            // quarter wavelength can give (90 degrees): the invalid angle.
            var receiverA = new AOALibDotNet.tReceiverInfo(100, 107);
            var receiverB = new AOALibDotNet.tReceiverInfo(100, 0);
            Assert.Equal(-360, AOALibDotNet.AOA_AngleOfArrival(AOALibDotNet.AOA_PhaseDifferenceOfArrival(ref receiverA, ref receiverB, 0), 250));
        }
    }
}
