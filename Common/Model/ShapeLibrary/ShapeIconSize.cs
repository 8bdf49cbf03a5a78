namespace Lantevex.QuataTor.Common.Model.ShapeLibrary
{
    /// <summary>The size of a category's shape icons; the value is the width and height in pixels.</summary>
    public enum ShapeIconSize
    {
        SmallSize = 16,
        MediumSize = 32,
        LargeSize = 64,
        VeryLargeSize = 96
    }
}
