using System;
using System.Collections.Generic;
using JetBrains.Annotations;

public class SearchUtil {
    #region binary search

    public static int BinarySearch([NotNull] in List<float> list, in float item) {
        int lowerBoundary = 0;
        int upperBoundary = list.Count - 1;
        int medianIndex = 0;

        try {
            do {
                medianIndex = lowerBoundary + (upperBoundary - lowerBoundary) / 2;

                if (item > list[medianIndex]) {
                    // does fit in upper half
                    lowerBoundary = medianIndex + 1;
                    if (lowerBoundary >= list.Count) {
                        // edge case if user is "after" the waypoints already
                        lowerBoundary = list.Count - 1;
                    }
                }
                else {
                    // does fit in lower half
                    if (medianIndex == 0) {
                        // smaller than first element
                        return medianIndex;
                    }
                    upperBoundary = medianIndex - 1;
                }
            } while (lowerBoundary != medianIndex && upperBoundary != medianIndex);

            // if we didn't match directly (== case), see if the upper bounds match anywhere, this provides us the index
            if (list[lowerBoundary] > item) {
                return lowerBoundary;
            }
            if (list[upperBoundary] > item) {
                return upperBoundary;
            }

            return medianIndex;
        }
        catch (Exception) {
            throw new ArgumentException($"{lowerBoundary} {medianIndex} {upperBoundary} {list.Count}");
        }
    }

    #endregion
}
