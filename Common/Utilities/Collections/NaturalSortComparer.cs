/*
 * Splits both strings into alternating runs of digits and non-digits and compares them pair by
 * pair. The first pair that differs decides the order. If every pair matches, the string with less
 * left over sorts first.
 */
using System;
using System.Collections.Generic;

namespace Lantevex.QuataTor.Common.Utilities.Collections
{
    /// <summary>Compares strings the way people read them: runs of digits by their number ("Shape 2" before "Shape 10"), the rest by culture, ignoring case.</summary>
    public class NaturalSortComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == null || y == null)
            {
                // A null string sorts before any other; two nulls are equal. For example, x null
                // and y "a" gives 0 - 1 = -1.
                return (x == null ? 0 : 1) - (y == null ? 0 : 1);
            }
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                // The two runs are compared as a pair even when one holds digits and the other
                // does not; such a mixed pair falls to the culture comparison below.
                int xEnd = RunEnd(x, i), yEnd = RunEnd(y, j);
                int result;
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    // Leading zeros are dropped, so "007" and "7" compare equal. A longer number
                    // is then larger: "10" against "9" compares lengths 2 and 1 and returns 1.
                    // Numbers of equal length compare digit by digit.
                    string xNumber = x.Substring(i, xEnd - i).TrimStart('0'), yNumber = y.Substring(j, yEnd - j).TrimStart('0');
                    result = xNumber.Length != yNumber.Length ? xNumber.Length.CompareTo(yNumber.Length) : string.CompareOrdinal(xNumber, yNumber);
                }
                else
                {
                    // Text runs compare by culture, ignoring case, so "A" equals "a".
                    result = string.Compare(x.Substring(i, xEnd - i), y.Substring(j, yEnd - j), StringComparison.CurrentCultureIgnoreCase);
                }
                if (result != 0)
                {
                    return result;
                }
                i = xEnd;
                j = yEnd;
            }
            // Reached when one string ran out and every paired run was equal. For example, "A1"
            // against "a1b" leaves 0 against 1 and returns -1.
            return (x.Length - i).CompareTo(y.Length - j);
        }

        /// <summary>
        /// Returns the index just past the run that starts at start; start must be inside the
        /// string.
        /// </summary>
        private static int RunEnd(string s, int start)
        {
            bool digit = char.IsDigit(s[start]);
            int end = start + 1;
            while (end < s.Length && char.IsDigit(s[end]) == digit)
            {
                end++;
            }
            return end;
        }
    }
}
