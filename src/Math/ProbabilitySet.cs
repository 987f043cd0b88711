using Velletra.Base.Collections;
using System;
using System.Collections.Generic;

namespace Velletra.Base.Math
{
    /// <summary>
    /// Not reusable class. Use it to sample a list of name-weight pairs.
    /// </summary>
    public class ProbabilitySet<T>
    {
        /// <summary>
        /// Sum of the positive weights kept by Initialize; Sample(float) accepts values from 0 up
        /// to and including this total.
        /// </summary>
        public float TotalProbability { get; set; }

        // cache the results at object initialization (element)
        private List<Pair<T, float>> cumulativeProbabilityPairs =
            new List<Pair<T, float>>();

        /// <summary>
        /// Constructor for the class, we use it to initialize
        /// probability set with name-weight pairs.
        /// </summary>
        public ProbabilitySet()
        {
            TotalProbability = 0;
        }

        /// <summary>
        /// Initialize the set with propbability pairs.
        /// </summary>
        public void Initialize(IEnumerable<Pair<T, float>> probabilityPairs)
        {
            // Reset both the total and the table so calling Initialize again replaces the earlier
            // pairs rather than appending to them.
            TotalProbability = 0;
            cumulativeProbabilityPairs.Clear();

            foreach (var pair in probabilityPairs)
            {
                // Zero and negative weights are dropped, so such an element can never be returned
                // and the cumulative values stay strictly increasing.
                if (pair.B <= 0)
                    continue;

                TotalProbability += pair.B;
                // Store running totals, e.g. weights 2, 3, 5 become 2, 5, 10; an element owns the
                // interval that ends at its own total.
                cumulativeProbabilityPairs.Add(new Pair<T, float>(pair.A, TotalProbability));
            }
        }

        /// <summary>
        /// A method used to sample output element.
        /// </summary>
        public T Sample()
        {
            var rndValue = Rand.RandomF(0, TotalProbability);
            return Sample(rndValue);
        }

        /// <summary>
        /// A method used to sample output element.
        /// </summary>
        public T Sample(float rnd)
        {
            // Written as negated comparisons so a NaN input fails both tests and throws.
            if (!(rnd >= 0) || !(rnd <= TotalProbability))
                throw new ArgumentOutOfRangeException();

            // The exact upper bound goes to the last element, so the search below never has to
            // handle it.
            if (rnd == TotalProbability)
                return cumulativeProbabilityPairs[cumulativeProbabilityPairs.Count - 1].A;

            // Identity Range Binary Search
            //  1. Assert L < H
            //  2. Obtain M (L + H) / 2
            //  3. Evaluate Tests: 
            //     4. if H.probability < N, return false
            //     5. if L.probability > N, return false
            //     6. if L.probability <= N <= M.probability, return true
            //     7. if M.probability <= N <= H.probability, return true

            int low = 0;
            int high = cumulativeProbabilityPairs.Count - 1;

            // The loop stops once low and high are adjacent or equal; the two returns after it
            // settle which one of them is chosen.
            while (low < high - 1)
            {
                int mid = (low + high) / 2;

                if (mid == 0)
                {
                    if (rnd < cumulativeProbabilityPairs[0].B)
                        return cumulativeProbabilityPairs[0].A;
                    else
                        low = mid;
                    continue;
                }

                // A value at or below the previous total belongs to an earlier element; a value
                // between the two totals belongs to mid.
                if (rnd <= cumulativeProbabilityPairs[mid - 1].B)
                    high = mid - 1;
                else if (rnd > cumulativeProbabilityPairs[mid].B)
                    low = mid + 1;
                else
                    return cumulativeProbabilityPairs[mid].A;
            }

            // With totals 2, 5, a value of 3 leaves low at 0 and high at 1; since 3 is above 2,
            // the answer is element 1.
            if (low < high && rnd > cumulativeProbabilityPairs[low].B)
                return cumulativeProbabilityPairs[high].A;

            return cumulativeProbabilityPairs[low].A;
        }
    }
}
