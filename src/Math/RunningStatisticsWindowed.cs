/*
 * Keeps timestamped samples in a heap keyed by time, drops those older than the window behind the
 * newest time seen, and computes statistics lazily over what remains, caching each until the next
 * Present.
 */
using Velletra.Base.Collections;
using System;
using System.Linq;

namespace Velletra.Base.Math
{
    public class RunningStatisticsWindowed
    {
        public RunningStatisticsWindowed(double windowSize)
        {
            this.windowSize = windowSize;
        }

        public int Count { get => samples.Count; }
        /// <summary>
        /// An empty window reports 0; otherwise the values are summed once and the result cached.
        /// </summary>
        public double Mean { get => mean ?? (mean = samples.Count > 0 ? samples.Values.Sum(v => v) / Count : 0).Value; }
        /// <summary>
        /// Divides by Count, the population form, and reuses the cached Mean.
        /// </summary>
        public double StdDev { get => stddev ?? (stddev = samples.Count > 0 ? System.Math.Sqrt(samples.Values.Sum(v => (v - Mean) * (v - Mean)) / Count) : 0).Value; }
        public double Min { get => min ?? (min = samples.Count > 0 ? samples.Values.Min() : 0).Value; }
        public double Max { get => max ?? (max = samples.Count > 0 ? samples.Values.Max() : 0).Value; }

        public void Present(double at, double value)
        {
            // Add it to the priority queue
            samples.Insert(at, value);

            // Ensure all samples remaining are within the window
            latest = System.Math.Max(latest, at);
            // A sample exactly windowSize older than latest stays; with window 1 and latest 5, a
            // sample at 4 is kept and one at 3.9 is removed.
            while (samples.PeekKey() < latest - windowSize)
                samples.Pop();

            // Reset cached values
            mean = null;
            stddev = null;
            min = null;
            max = null;
        }

        private readonly double windowSize = 1;
        private MinHeap<double> samples = new MinHeap<double>();
        private double latest = double.NegativeInfinity;

        private double? mean;
        private double? stddev;
        private double? min;
        private double? max;
    }
}
