/*
 * Checks running accumulators of count, mean, standard deviation, minimum and maximum. One
 * accumulator is unbounded, and one keeps only samples within a time window of the newest sample
 * and ignores any sample older than that. TimedAverage averages timed values over a window that
 * includes its end points and yields NaN when no sample remains.
 */
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Math
{
    public class RunningStatisticsTests
    {
        /// <summary>
        /// The mean is 5 and the squared deviations sum to 32. Dividing 32 by the count of 8 gives
        /// 4, so a standard deviation of 2 means StdDev is the population form and not the n-1
        /// form.
        /// </summary>
        static readonly double[] Data = { 2, 4, 4, 4, 5, 5, 7, 9 };

        [Fact]
        public void MeanDeviationMinMax()
        {
            var stats = new RunningStatistics();
            // Times 0 to 7 all fall inside a window of 100, so the windowed results must equal the
            // unbounded ones.
            var windowed = new RunningStatisticsWindowed(100);
            for (int i = 0; i < Data.Length; i++)
            {
                stats.Present(Data[i]);
                windowed.Present(i, Data[i]);
            }
            foreach (var (count, mean, sd, min, max) in new[] { (stats.Count, stats.Mean, stats.StdDev, stats.Min, stats.Max), (windowed.Count, windowed.Mean, windowed.StdDev, windowed.Min, windowed.Max) })
            {
                Assert.Equal((8, 2.0, 9.0), (count, min, max));
                Assert.Equal(5.0, mean, 9);
                Assert.Equal(2.0, sd, 9);
            }
        }

        [Fact]
        public void WindowEvictsOldSamplesAndDropsLateOnes()
        {
            var w = new RunningStatisticsWindowed(1);
            // An empty window reports a mean of 0, not NaN.
            Assert.Equal((0, 0.0), (w.Count, w.Mean));
            w.Present(10, 1);
            // Time 0 is more than 1 older than the newest time 10, so this sample is dropped.
            w.Present(0, 100);
            Assert.Equal((1, 1.0), (w.Count, w.Mean));
            // Time 10.5 is within 1 of 10, so both samples stay: mean (1+3)/2 = 2 and max 3.
            w.Present(10.5, 3);
            Assert.Equal((2, 2.0, 3.0), (w.Count, w.Mean, w.Max));
            // The newest time is now 12, so times 10 and 10.5 fall out of the window and only 7
            // remains.
            w.Present(12, 7);
            Assert.Equal((1, 7.0, 7.0), (w.Count, w.Mean, w.Min));
        }

        [Fact]
        public void TimedAverageKeepsItsInclusiveWindow()
        {
            var avg = new TimedAverage(10);
            avg.AddTimedData(0, 2);
            avg.AddTimedData(5, 4);
            // At time 10 the sample from time 0 is exactly 10 old and still counts, giving (2+4)/2
            // = 3. At 11 only 4 remains, and at 100 nothing remains, which gives NaN.
            Assert.Equal(3f, avg.GetCurrAverage(10));
            Assert.Equal(4f, avg.GetCurrAverage(11));
            Assert.True(float.IsNaN(avg.GetCurrAverage(100)));
        }
    }
}
