using System;

namespace Migration
{
    internal static class StringSimilarity
    {
        /// <summary>
        /// The minimum Jaro distance to use prefix matching.
        /// </summary>
        private const double BoostThreshold = 0.7;

        /// <summary>
        /// The maximum prefix length to examine while comparing two strings.
        /// </summary>
        private const int MaxPrefixLength = 4;

        /// <summary>
        /// Calculates the similarity between this string and another using the Jaro-Winkler algorithm.
        /// </summary>
        public static double ComputeSimilarity(this string first, string second)
        {
            // Normalize both strings and save their lengths.
            first = first.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            // The two inputs go through different normalization calls, so equal raw strings need
            // not score 1.0.
            second = second.ToUpperInvariant();
            var firstLength = first.Length;
            var secondLength = second.Length;

            // If this string is empty, there can be no match.
            if (firstLength == 0)
            {
                // If both strings are empty they are considered a perfect match.
                return ((secondLength == 0) ? 1.0 : 0.0);
            }

            // This is the max distance between two characters to be considered a match.
            var matchDistance = Math.Max(0, (Math.Max(firstLength, secondLength) / 2) - 1);

            // Keeps track of the matches for early exit prior to full execution.
            var matchCount = 0;

            // Keeps track of which characters of this string have been matched.
            var firstMatched = new bool[firstLength];

            // Keeps track of which characters of the other string have been matched.
            var secondMatched = new bool[secondLength];

            // Find matching characters in both strings.
            for (var i = 0; i < firstLength; i++)
            {
                // Track the current character for faster reference.
                var current = first[i];

                // Determine the bounds in the other string in which to search for a match.
                var start = Math.Max(0, i - matchDistance);
                // The upper bound is clamped to the other string's length, so a shorter second
                // string is never indexed past its end.
                var end = Math.Min(i + matchDistance + 1, secondLength);

                // Search the other string for a matching character within the bounds.
                for (var j = start; j < end; j++)
                {
                    // Ignore characters that have already been matched.
                    if (secondMatched[j])
                    {
                        continue;
                    }

                    // Match found.
                    if (second[j] == current)
                    {
                        // Tracking matched characters is required for more complex comparisons below.
                        firstMatched[i] = true;
                        secondMatched[j] = true;
                        matchCount++;
                        // Stopping at the first free match keeps each character paired at most
                        // once.
                        break;
                    }
                }
            }

            // Exit early if no matching characters were found.
            if (matchCount == 0)
            {
                return 0.0;
            }

            // Track the current position in the other string.
            var position = 0;

            // Track the number of character transpositions in the other string.
            var mismatches = 0;

            // Find mismatched pairs of matching characters in the other string.
            for (var i = 0; i < firstLength; i++)
            {
                // Skip characters of this string that were not matched.
                if (!firstMatched[i])
                {
                    continue;
                }

                // Advance to the next matching character in the other string.
                while (!secondMatched[position])
                {
                    position++;
                }

                // Check for mismatched pairs of matching characters.
                if (first[i] != second[position])
                {
                    mismatches++;
                }

                position++;
            }

            // Count the number of transpositions required to fix the mismatched pairs.
            var transpositions = mismatches / 2;

            // Calculate Jaro distance metric.
            var matches = (double)matchCount;
            // Worked example: 6 matches, lengths 6 and 6, 1 transposition gives (1 + 1 + 5/6) / 3
            // ≈ 0.944.
            var jaro = ((1.0 * matches / firstLength) + (1.0 * matches / secondLength) + ((1.0 * matches - transpositions) / matches)) / 3;

            // If the Jaro distance metric is above the boost threshold, apply the Winkler modification.
            if (jaro <= BoostThreshold)
            {
                return jaro;
            }

            // Find the length of the prefix match to a maximum of four characters.
            var maxPrefix = Math.Min(MaxPrefixLength, Math.Min(first.Length, second.Length));
            var prefix = 0;
            // The prefix is counted on the normalized strings, so it is never longer than either
            // of them.
            while (prefix < maxPrefix && first[prefix] == second[prefix])
            {
                prefix++;
            }

            // No prefix match found, short circuit to return the original Jaro distance.
            if (prefix == 0)
            {
                return jaro;
            }

            // With scale 0.1 and a prefix of at most 4 the result stays at or below 1.0; jaro 0.9
            // with prefix 3 gives 0.93.
            return (jaro + (0.1 * prefix * (1.0 - jaro)));
        }
    }
}
