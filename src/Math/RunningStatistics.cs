/*
 * Tracks count, minimum, maximum, mean and standard deviation of a stream of values in one pass,
 * using Welford's update so no values are stored.
 */
using System;

namespace Velletra.Base.Math
{
    public class RunningStatistics
    {
        public RunningStatistics()
        {
            Count = 0;
            Mean = 0;
            StdDev = 0;
        }

        public int Count { get; set; }
        public double Mean { get; set; }
        public double StdDev { get; set; }

        public double Min { get; set; }
        public double Max { get; set; }

        public void Present(double value)
        {
            Count++;

            if(Count == 1)
            {
                Min = value;
                Max = value;
            }
            else
            {
                Min = System.Math.Min(Min, value);
                Max = System.Math.Max(Max, value);
            }

            double delta = value - Mean;
            Mean += delta / Count;
            M2 += delta * (value - Mean);
            // Dividing M2 by Count gives the population deviation; e.g. values 2 then 4 give mean
            // 3, M2 2 and StdDev 1.
            StdDev = System.Math.Sqrt(M2 / Count);
        }

        private double M2;
    }
}
