/*
 * Finds the axis-aligned box a shape covers once its rotation is applied, and moves or resizes a
 * rotated shape so that this box matches a target rectangle. GetBounds and GetRotatedBounds turn
 * the four corners of the unrotated frame about its centre with RotatePoint and take their minimum
 * and maximum. SetShapeBounds writes to the shape itself: an unrotated shape takes the target as
 * is, while a rotated one is changed per axis according to which two corners form the box's edge
 * on that side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.PowerPoint;
using System.Drawing;

/// <summary>
/// Shape geometry helper.
/// </summary>
internal static partial class ShapeGeometry
{
    /// <summary>
    /// Gets shape pos and size.
    /// </summary>
    /// <param name="shape">Shape.</param>
    /// <returns>Shape rectangle.</returns>
    internal static RectangleF GetBounds(Shape shape)
    {
        // Left, Top, Width and Height give the unrotated frame, so the rotation is applied to get
        // the area the shape covers on the slide.
        return ShapeGeometry.GetRotatedBounds(new RectangleF(shape.Left, shape.Top, shape.Width, shape.Height), shape.Rotation);
    }

    /// <summary>
    /// Gets pos and size.
    /// </summary>
    /// <param name="rect">Rectangle region.</param>
    /// <param name="rotation">Rotation angle.</param>
    /// <returns>Result rectangle.</returns>
    internal static RectangleF GetRotatedBounds(RectangleF rect, float rotation)
    {
        // Any multiple of 360, including 0 and -360, returns the frame unchanged; every other
        // angle, 180 too, goes through the corner math and may pick up floating-point error.
        if (rotation % 360 == 0)
        {
            return rect;
        }

        // Example: a 100 by 50 frame at 0,0 turned by 90 has centre 50,25. Its corners land at
        // 75,-25, 75,75, 25,-25 and 25,75, so the box is at 25,-25 with size 50 by 100.
        var m = new PointF((rect.Left + rect.Width / 2), (rect.Top + rect.Height / 2));
        var lt = ShapeGeometry.RotatePoint(new PointF(rect.Left, rect.Top), m, rotation);
        var rt = ShapeGeometry.RotatePoint(new PointF(rect.Right, rect.Top), m, rotation);
        var lb = ShapeGeometry.RotatePoint(new PointF(rect.Left, rect.Bottom), m, rotation);
        var rb = ShapeGeometry.RotatePoint(new PointF(rect.Right, rect.Bottom), m, rotation);
        var xMin = (new float[] { lt.X, rt.X, lb.X, rb.X }).Min();
        var yMin = (new float[] { lt.Y, rt.Y, lb.Y, rb.Y }).Min();
        var xMax = (new float[] { lt.X, rt.X, lb.X, rb.X }).Max();
        var yMax = (new float[] { lt.Y, rt.Y, lb.Y, rb.Y }).Max();
        return new RectangleF(xMin, yMin, (xMax - xMin), (yMax - yMin));
    }

    /// <summary>
    /// Sets shape pos and size.
    /// </summary>
    /// <param name="shape">Shape.</param>
    /// <param name="newBounds">New bounding rectangle.</param>
    internal static void SetShapeBounds(Shape shape, RectangleF newBounds)
    {
        float rotation = shape.Rotation;
        if (rotation % 360 == 0)
        {
            if (shape.Left != newBounds.Left) { shape.Left = newBounds.Left; }
            if (shape.Top != newBounds.Top) { shape.Top = newBounds.Top; }
            if (shape.Width != newBounds.Width) { shape.Width = newBounds.Width; }
            if (shape.Height != newBounds.Height) { shape.Height = newBounds.Height; }
        }
        else
        {
            var rect = new RectangleF(shape.Left, shape.Top, shape.Width, shape.Height);
            var m = new PointF((rect.Left + rect.Width / 2), (rect.Top + rect.Height / 2));
            // Corners are keyed so the code can tell which side of the frame forms each edge of
            // the box; the map and extents are measured once, before either axis is changed.
            var mp = new Dictionary<Corner, PointF>();
            mp.Add(Corner.Left_Top, ShapeGeometry.RotatePoint(new PointF(rect.Left, rect.Top), m, rotation));
            mp.Add(Corner.Right_Top, ShapeGeometry.RotatePoint(new PointF(rect.Right, rect.Top), m, rotation));
            mp.Add(Corner.Left_Bottom, ShapeGeometry.RotatePoint(new PointF(rect.Left, rect.Bottom), m, rotation));
            mp.Add(Corner.Right_Bottom, ShapeGeometry.RotatePoint(new PointF(rect.Right, rect.Bottom), m, rotation));

            var xMin = (from dicItem in mp select dicItem.Value.X).Min();
            var yMin = (from dicItem in mp select dicItem.Value.Y).Min();
            var xMax = (from dicItem in mp select dicItem.Value.X).Max();
            var yMax = (from dicItem in mp select dicItem.Value.Y).Max();
            var width = (xMax - xMin);
            var height = (yMax - yMin);

            // Runs only when the box's left or right differs from the target. The two corners with
            // the smallest X show which frame side faces left, and so whether Width or Height
            // carries the horizontal extent.
            if (xMin != newBounds.Left || xMax != newBounds.Right)
            {
                var byXSorts = from item in mp orderby (item.Value.X) select item;
                var firstXKeys = (from item in byXSorts.Take(2) select item.Key).ToList();
                // Top side faces left, near 270 degrees: Height changes by the width difference
                // and Top moves by half of it to keep the vertical centre. Left is set so the
                // box's left edge, which shifts by half the difference, lands on the target left.
                if (firstXKeys.Contains(Corner.Left_Top) && firstXKeys.Contains(Corner.Right_Top))
                {
                    shape.Left = shape.Left - (xMin - newBounds.Left) + (newBounds.Width - width) / 2;
                    shape.Top = shape.Top - (newBounds.Width - width) / 2;
                    shape.Height = shape.Height + (newBounds.Width - width);
                }
                else if (firstXKeys.Contains(Corner.Left_Top) && firstXKeys.Contains(Corner.Left_Bottom))
                {
                    // Near 0 the frame's width is horizontal, so Left moves by the gap between the
                    // box and the target left, and Width takes the difference.
                    shape.Left = shape.Left - (xMin - newBounds.Left);
                    shape.Width = shape.Width + (newBounds.Width - width);
                }
                else if (firstXKeys.Contains(Corner.Right_Top) && firstXKeys.Contains(Corner.Right_Bottom))
                {
                    // Near 180 Width takes the difference, and Left is set so the box's right edge
                    // meets the target right.
                    shape.Left = shape.Left + (newBounds.Right - xMax) - (newBounds.Width - width);
                    shape.Width = shape.Width + (newBounds.Width - width);
                }
                else if (firstXKeys.Contains(Corner.Left_Bottom) && firstXKeys.Contains(Corner.Right_Bottom))
                {
                    // Near 90 the bottom side faces left; handled like the top-side case, but it
                    // aligns the box's right edge to the target right.
                    shape.Left = shape.Left + (newBounds.Right - xMax) - (newBounds.Width - width) / 2;
                    shape.Top = shape.Top - (newBounds.Width - width) / 2;
                    shape.Height = shape.Height + (newBounds.Width - width);
                }
            }

            // Same scheme vertically with the two corners of smallest Y. Near 0 and 90 the box's
            // top is aligned to the target top, and near 180 and 270 its bottom to the target
            // bottom. Near 90 and 270 Width carries the vertical extent, and Left moves back by
            // half the change to keep the horizontal centre.
            if (yMin != newBounds.Top || yMax != newBounds.Bottom)
            {
                var bYXSorts = from item in mp orderby (item.Value.Y) select item;
                var firstYKeys = (from item in bYXSorts.Take(2) select item.Key).ToList();
                if (firstYKeys.Contains(Corner.Left_Top) && firstYKeys.Contains(Corner.Right_Top))
                {
                    shape.Top = shape.Top - (yMin - newBounds.Top);
                    shape.Height = shape.Height + (newBounds.Height - height);
                }
                else if (firstYKeys.Contains(Corner.Left_Top) && firstYKeys.Contains(Corner.Left_Bottom))
                {
                    shape.Top = shape.Top - (yMin - newBounds.Top) + (newBounds.Height - height) / 2;
                    shape.Left = shape.Left - (newBounds.Height - height) / 2;
                    shape.Width = shape.Width + (newBounds.Height - height);
                }
                else if (firstYKeys.Contains(Corner.Right_Top) && firstYKeys.Contains(Corner.Right_Bottom))
                {
                    shape.Top = shape.Top + (newBounds.Bottom - yMax) - (newBounds.Height - height) / 2;
                    shape.Left = shape.Left - (newBounds.Height - height) / 2;
                    shape.Width = shape.Width + (newBounds.Height - height);
                }
                else if (firstYKeys.Contains(Corner.Left_Bottom) && firstYKeys.Contains(Corner.Right_Bottom))
                {
                    shape.Top = shape.Top + (newBounds.Bottom - yMax) - (newBounds.Height - height);
                    shape.Height = shape.Height + (newBounds.Height - height);
                }
            }
        }
    }

    /// <summary>
    /// Turns p by angle degrees about center; since Y grows downward on the page, a positive angle
    /// turns clockwise.
    /// </summary>
    private static PointF RotatePoint(PointF p, PointF center, double angle)
    {
        var cosa = Math.Cos(angle * Math.PI / 180.0);
        var sina = Math.Sin(angle * Math.PI / 180.0);
        return new PointF((float)((p.X - center.X) * cosa - (p.Y - center.Y) * sina + center.X), (float)((p.Y - center.Y) * cosa + (p.X - center.X) * sina + center.Y));
    }
}
