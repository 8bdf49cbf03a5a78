/*
 * Orders shapes so those with a non-empty SortKey come first, ranked by SortKey. Ties and unkeyed
 * shapes then fall back to a natural sort of Name, then to shape id when both are OnlineShape, and
 * finally to hash code.
 */
using System.Collections.Generic;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Utilities.Collections;

internal sealed class ShapeSortComparer : IComparer<IShape>
{
    private IComparer<string> _naturalSortComparer = new NaturalSortComparer();

    public int Compare(IShape x, IShape y)
    {
        if (x.Equals(y)) //K.I.S.
        {
            return 0;
        }

        var retVal = 0;
        var xIsSorted = !string.IsNullOrEmpty(x.SortKey);
        var yIsSorted = !string.IsNullOrEmpty(y.SortKey);

        // A keyed shape sorts before an unkeyed one whatever the names, so a shape keyed "B" named
        // "Z" precedes an unkeyed shape named "A".
        if (xIsSorted && !yIsSorted)
        {
            return -1;
        }
        else if (!xIsSorted && yIsSorted)
        {
            return 1;
        }
        else if (xIsSorted && yIsSorted)
        {
            // SortKeys are compared with string.CompareTo, which is culture-sensitive rather than
            // natural.
            retVal = x.SortKey.CompareTo(y.SortKey);

            if (retVal != 0)
            {
                return retVal;
            }
        }

        retVal = _naturalSortComparer.Compare(x.Name, y.Name);

        if (retVal == 0)
        {
            if (x is OnlineShape && y is OnlineShape)
            {
                var sxg = (OnlineShape)x;
                var syg = (OnlineShape)y;

                if (!string.IsNullOrEmpty(sxg.GetShapeId()) && !string.IsNullOrEmpty(syg.GetShapeId()))
                {
                    retVal = _naturalSortComparer.Compare(sxg.GetShapeId(), syg.GetShapeId());

                    if (retVal != 0)
                    {
                        return retVal;    
                    }
                }
            }

            // Hash codes give a last tie-break so distinct shapes with equal names seldom compare
            // as 0, but equal hash codes still return 0.
            return x.GetHashCode().CompareTo(y.GetHashCode());
        }

        return retVal;
    }
}
