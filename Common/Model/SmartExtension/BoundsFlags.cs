using System;

namespace Lantevex.QuataTor.Common.Model.SmartExtension
{
    /// <summary>Which parts of a shape's bounds changed.</summary>
    [Flags]
    public enum BoundsFlags
    {
        None = 0,
        Location = 1,
        Size = 2
    }
}
