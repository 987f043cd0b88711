using System;
using System.Collections.Generic;

namespace Velletra.Base.Math
{
    /// <summary>
    /// Provides a historical average for the last X period of time totoal
    /// Uses very naive methodology to only support relatively small amounts fo data
    /// </summary>
    public class TimedAverage
    {
        /// <summary>
        /// A sample is kept while its time + lengthOfTimeToKeep &gt;= current time, so the window
        /// is inclusive at the boundary.
        /// </summary>
        private long lengthOfTimeToKeep;

        List<Tuple<long, float>> timedData = new List<Tuple<long, float>>();
        
        public TimedAverage(long lengthOfTimeToKeep)
        {
            this.lengthOfTimeToKeep = lengthOfTimeToKeep;
        }

        public void AddTimedData(long time, float data)
        {
            timedData.Add(new Tuple<long, float>(time, data));
            // Pruning uses the time just added, so passing an older time here keeps samples that
            // have already aged out.
            PurgeOldResults(time);
        }

        public float GetCurrAverage(long time)
        {
            PurgeOldResults(time);

            float total = 0;

            foreach (var tVal in timedData)
            {
                total += tVal.Item2;
            }

            // With no samples in the window this is 0/0 and returns NaN.
            return total / timedData.Count;
        }

        public void ClearAllData()
        {
            timedData.Clear();
        }

        private void PurgeOldResults(long currTime)
        {
            for(int i = timedData.Count - 1; i >= 0; --i)
            {
                if(timedData[i].Item1 + lengthOfTimeToKeep < currTime)
                {
                    timedData.RemoveAt(i);
                }
            }
        }
    }
}
