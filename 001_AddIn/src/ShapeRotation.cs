/*
 * Converts between a shape's own Left, Top, Width and Height and the axis-aligned box its rotated
 * outline covers on the slide. GetRotatedBounds rotates the four corners about the center and
 * takes their minimum and maximum. ApplyBounds goes the other way: it changes the shape's
 * unrotated frame so that its rotated outline fits a requested box.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.Office.Interop.PowerPoint;

static class ShapeRotation
{
  /// <summary>
  /// Names the corners of the unrotated frame, so ApplyBounds can tell which edge faces left or up
  /// after rotation.
  /// </summary>
  private enum Corner
  {
    LT = 0,
    RT = 1,
    LB = 2,
    RB = 3
  }

  public static RectangleF GetShapeBounds(Shape m)
  {
    return GetRotatedBounds(new RectangleF(m.Left, m.Top, m.Width, m.Height), m.Rotation);
  }
  /// <summary>
  /// Whole multiples of 360, including 0 and negative ones, return the rectangle unchanged. For
  /// example, 0,0,100,50 at 90 degrees has corners (75,-25), (75,75), (25,-25) and (25,75), giving
  /// bounds 25,-25,50,100 up to float rounding.
  /// </summary>
  public static RectangleF GetRotatedBounds(RectangleF r, float a)
  {
    if (a % 360 == 0)
    {
      return r;
    }

    PointF center = new PointF(r.Left + r.Width / 2, r.Top + r.Height / 2);

    PointF lt = GetRotatePoint(new PointF(r.Left, r.Top), center, a);
    PointF rt = GetRotatePoint(new PointF(r.Right, r.Top), center, a);
    PointF lb = GetRotatePoint(new PointF(r.Left, r.Bottom), center, a);
    PointF rb = GetRotatePoint(new PointF(r.Right, r.Bottom), center, a);

    float left = new float[] { lt.X, rt.X, lb.X, rb.X }.Min();
    float top = new float[] { lt.Y, rt.Y, lb.Y, rb.Y }.Min();
    float right = new float[] { lt.X, rt.X, lb.X, rb.X }.Max();
    float bottom = new float[] { lt.Y, rt.Y, lb.Y, rb.Y }.Max();

    return new RectangleF(left, top, right - left, bottom - top);
  }

  public static void ApplyBounds(Shape m, RectangleF r)
  {
    float angle = m.Rotation;
    if (angle % 360 == 0)
    {
      // With no rotation, each property is written only if it differs, so unchanged values cause
      // no COM write.
      if (m.Left != r.Left)
      {
        m.Left = r.Left;
      }
      if (m.Top != r.Top)
      {
        m.Top = r.Top;
      }
      if (m.Width != r.Width)
      {
        m.Width = r.Width;
      }
      if (m.Height != r.Height)
      {
        m.Height = r.Height;
      }
    }
    else
    {
      RectangleF bounds = new RectangleF(m.Left, m.Top, m.Width, m.Height);
      PointF center = new PointF(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2);
      //
      // Get bounding corner shape points ...
      //
      Dictionary<Corner, PointF> points = new Dictionary<Corner, PointF>();
      points.Add(Corner.LT, GetRotatePoint(new PointF(bounds.Left, bounds.Top), center, angle));
      points.Add(Corner.RT, GetRotatePoint(new PointF(bounds.Right, bounds.Top), center, angle));
      points.Add(Corner.LB, GetRotatePoint(new PointF(bounds.Left, bounds.Bottom), center, angle));
      points.Add(Corner.RB, GetRotatePoint(new PointF(bounds.Right, bounds.Bottom), center, angle));
      //
      // Get bounding rectangle ...
      //
      float left = points.Select(x => x.Value.X).Min();
      float top = points.Select(y => y.Value.Y).Min();
      float right = points.Select(x => x.Value.X).Max();
      float bottom = points.Select(y => y.Value.Y).Max();
      //
      // Get rotated shape size ...
      //
      float width = right - left;
      float height = bottom - top;
      //
      // Adjust horizontal size ...
      //
      if ((left != r.Left) || (right != r.Right))
      {
        // The two corners with the smallest X form the edge that faces left; at 90 degrees these
        // are LB and RB. When that is the top or bottom edge, the visual width comes from Height,
        // so Height grows by the difference and Top shifts back by half of it to keep the frame
        // centered. When it is the left or right edge, Width changes directly.
        Corner[] corners = points.OrderBy(x => x.Value.X).Take(2).Select(x => x.Key).ToArray();
        if (corners.Contains(Corner.LT) && corners.Contains(Corner.RT))
        {
          m.Left -= left - r.Left - (r.Width - width) / 2;
          m.Top -= (r.Width - width) / 2;
          m.Height += r.Width - width;
        }
        else if (corners.Contains(Corner.LT) && corners.Contains(Corner.LB))
        {
          m.Left -= left - r.Left;
          m.Width += r.Width - width;
        }
        else if (corners.Contains(Corner.RT) && corners.Contains(Corner.RB))
        {
          m.Left += r.Right - right - (r.Width - width);
          m.Width += r.Width - width;
        }
        else if (corners.Contains(Corner.LB) && corners.Contains(Corner.RB))
        {
          m.Left += r.Right - right - (r.Width - width) / 2;
          m.Top -= (r.Width - width) / 2;
          m.Height += r.Width - width;
        }
      }
      //
      // Adjust vertical size ...
      //
      if ((top != r.Top) || (bottom != r.Bottom))
      {
        // Makes the same choice vertically, using the two corners with the smallest Y. When the
        // top or bottom edge faces up, Height changes. Otherwise Width changes and Left shifts
        // back by half the difference. Each branch returns, because the vertical step is the last
        // one.
        Corner[] corners = points.OrderBy(y => y.Value.Y).Take(2).Select(x => x.Key).ToArray();
        if (corners.Contains(Corner.LT) && corners.Contains(Corner.RT))
        {
          m.Top -= top - r.Top;
          m.Height += r.Height - height;
          return;
        }
        if (corners.Contains(Corner.LT) && corners.Contains(Corner.LB))
        {
          m.Top -= top - r.Top - (r.Height - height) / 2;
          m.Left -= (r.Height - height) / 2;
          m.Width += r.Height - height;
          return;
        }
        if (corners.Contains(Corner.RT) && corners.Contains(Corner.RB))
        {
          m.Top += r.Bottom - bottom - (r.Height - height) / 2;
          m.Left -= (r.Height - height) / 2;
          m.Width += r.Height - height;
          return;
        }
        if (corners.Contains(Corner.LB) && corners.Contains(Corner.RB))
        {
          m.Top += r.Bottom - bottom - (r.Height - height);
          m.Height += r.Height - height;
          return;
        }
      }
    }
  }

  /// <summary>
  /// Rotates point about origin by the angle in degrees with the standard rotation formula. Because
  /// Y points down, a positive angle turns clockwise on screen: (10,0) about (0,0) by 90 gives
  /// (0,10).
  /// </summary>
  private static PointF GetRotatePoint(PointF point, PointF origin, double angleInDegrees)
  {
    double a = System.Math.Cos(angleInDegrees * System.Math.PI / 180);
    double b = System.Math.Sin(angleInDegrees * System.Math.PI / 180);
    return new PointF((float)((point.X - origin.X) * a - (point.Y - origin.Y) * b + origin.X), (float)((point.Y - origin.Y) * a + (point.X - origin.X) * b + origin.Y));
  }
}
