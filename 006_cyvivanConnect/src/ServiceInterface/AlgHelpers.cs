using System;
using System.Collections.Generic;
using System.Linq;

namespace cyvivan.Connect.ServiceInterface {
    public static class AlgHelpers {
        private static int max(int a, int b) { return (a > b) ? a : b; }
        /// <summary>
        /// 0/1 knapsack returning the best total value within totalWeight. Weights and values are
        /// matched by index, and the plain recursion takes exponential time in the item count.
        /// </summary>
        public static int KnapSack(int totalWeight, int[] weights, int[] values) {
            return KnapSackInt(totalWeight, weights, values, values.Length);
        }

        private static int KnapSackInt(int W, int[] wt, int[] val, int n) {
            // Base Case 
            if (n == 0 || W == 0)
                return 0;

            // If weight of the nth item is 
            // more than Knapsack capacity W, 
            // then this item cannot be included 
            // in the optimal solution 
            if (wt[n - 1] > W)
                return KnapSackInt(W, wt, val, n - 1);

            // Return the maximum of two cases: 
            // (1) nth item included 
            // (2) not included 
            return max(val[n - 1] + KnapSackInt(W - wt[n - 1], wt, val, n - 1),
                KnapSackInt(W, wt, val, n - 1));
        }



        /// For detailed explaination see:
        /// https://stackoverflow.com/questions/19791847/greedy-algorithm-to-split-a-set-into-partitions-with-bounded-size-and-min-max-v
        /// <summary>
        /// Picks max seats to pickSize
        /// Example: [3, 7, 2, 6, 14], 3 => 10, 10, 9
        /// </summary>
        /// <param name="seats">availible seats for each attendee</param>
        /// <param name="pickSize">attendee count</param>
        /// <returns>lowest seat diference in group</returns>
        public static int PickMaxSeatsGreedy(int[] seats, int pickSize) {

            if (seats == null) {
                throw new ArgumentNullException(nameof(seats));
            }

            if (seats.Length < 1) {
                throw new ArgumentException("Seats input must not be empty.", nameof(seats));
            }

            if (pickSize < 1 || pickSize > seats.Length) {
                throw new ArgumentOutOfRangeException(nameof(pickSize), "pickSize must be in range of seats list");
            }

            // Invert, so most availibe is first.
            var inverted = new List<int>(seats.Select(x => -1 * x));
            // After negating and sorting ascending, the largest seat counts come first.
            inverted.Sort();

            var levelAbove = 0;
            // Bounds the loop at the total seats divided by pickSize, e.g. 32 / 3 = 10 for
            // [3,7,2,6,14].
            var maxIterations = seats.Sum() / pickSize;


            // simple upper bound to prevent endless loops if there some corner case I didn't know.
            for (int i = 0; i <= maxIterations; i++) {


                // Once all remaining counts are within 1 of each other, the remaining sum is split
                // evenly on top of the levels already taken.
                if (inverted[inverted.Count - 1] - inverted[0] <= 1) {
                    // found solution!
                    return levelAbove + (inverted.Sum() * -1 / pickSize);
                }

                // default to 1 if the count is not correct
                int seatsShaved = inverted.Count > pickSize && inverted[pickSize] > inverted[pickSize-1]
                    ? inverted[pickSize] - inverted[pickSize - 1]
                    : 1;

                // Pick the right amount of seats
                for (int j = 0; j < pickSize; j++) {
                    // A picked count that has reached zero means no further level can be taken.
                    if (inverted[j] == 0) {
                        // can't pick from 0 seats left! return.
                        return levelAbove;
                    }
                    // Adding to the negated value lowers that entry's remaining seats by
                    // seatsShaved.
                    inverted[j] += seatsShaved;
                }

                // Move all groups seats one level up, so the diff to the next array position is zero.
                levelAbove += seatsShaved;
                inverted.Sort();
            }


            return levelAbove;
        }
    }

}
