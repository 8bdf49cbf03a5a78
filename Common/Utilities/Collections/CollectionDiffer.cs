using System.Collections.Generic;

namespace Lantevex.QuataTor.Common.Utilities.Collections
{
    public enum ModificationType
    {
        Changed,
        Deleted,
        Inserted
    }

    /// <summary>One step of the edit script from a baseline list to a revision.</summary>
    public class Difference<T>
    {
        public Difference(ModificationType modificationType, T baselineItem, T revisionItem)
        {
            ModificationType = modificationType;
            BaselineItem = baselineItem;
            RevisionItem = revisionItem;
        }

        public ModificationType ModificationType { get; }

        public T BaselineItem { get; }

        public T RevisionItem { get; }
    }

    public static class CollectionDiffer
    {
        /// <summary>
        /// Returns the edit script that turns <paramref name="baseline"/> into <paramref name="revision"/>, in list order:
        /// items kept (equal by <paramref name="comparer"/>, longest common subsequence) are Changed, with both items;
        /// the others are Deleted (baseline item) or Inserted (revision item), deletions first where both occur at one place.
        /// </summary>
        public static IEnumerable<Difference<T>> FindDifference<T>(IList<T> baseline, IList<T> revision, IEqualityComparer<T> comparer)
        {
            int n = baseline.Count, m = revision.Count;
            int[,] common = new int[n + 1, m + 1];
            for (int i = n - 1; i >= 0; i--)
            {
                for (int j = m - 1; j >= 0; j--)
                {
                    common[i, j] = comparer.Equals(baseline[i], revision[j]) ? common[i + 1, j + 1] + 1 : System.Math.Max(common[i + 1, j], common[i, j + 1]);
                }
            }
            var result = new List<Difference<T>>();
            int b = 0, r = 0;
            while (b < n || r < m)
            {
                if (b < n && r < m && comparer.Equals(baseline[b], revision[r]))
                {
                    result.Add(new Difference<T>(ModificationType.Changed, baseline[b++], revision[r++]));
                }
                else if (r == m || (b < n && common[b + 1, r] >= common[b, r + 1]))
                {
                    result.Add(new Difference<T>(ModificationType.Deleted, baseline[b++], default(T)));
                }
                else
                {
                    result.Add(new Difference<T>(ModificationType.Inserted, default(T), revision[r++]));
                }
            }
            return result;
        }
    }
}
