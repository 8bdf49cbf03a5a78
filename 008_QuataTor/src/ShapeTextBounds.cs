/*
 * Computes drawing rectangles for shapes: padding-inset bounds when the name is hidden, or
 * slightly enlarged text bounds when it is shown. Both the painter and the layout metrics are
 * required at construction and held unchanged afterwards.
 */
using ComponentFactory.Krypton.Toolkit;
using System.Drawing;

internal sealed class ShapeTextBounds : PaletteRenderBase, IShapeCanvas, IRenderable, System.IDisposable
{
    #region fields
    private IShapePainter palette;
    private ILayoutMetrics paddingMetrics;
    #endregion

    #region Constructors
    /// <summary>
    /// Rejects a null painter or metrics, since ComputeShapeBounds dereferences the metrics without
    /// checking.
    /// </summary>
    public ShapeTextBounds(IShapePainter palette, ILayoutMetrics paddingMetrics)
    {
        if (palette == null)
        {
            throw new System.ArgumentNullException("palette");
        }
        if (paddingMetrics == null)
        {
            throw new System.ArgumentNullException("paddingMetrics");
        }

        SetPainter(palette);
        SetSelector(paddingMetrics);
    }
    #endregion

    #region Public properties
    public IShapePainter GetPainter()
    {
        return this.palette;
    }

    private void SetPainter(IShapePainter palette)
    {
        this.palette = palette;
    }

    public ILayoutMetrics GetSelector()
    {
        return this.paddingMetrics;
    }

    private void SetSelector(ILayoutMetrics paddingMetrics)
    {
        this.paddingMetrics = paddingMetrics;
    }
    #endregion

    /// <summary>
    /// Passes the rectangle through unchanged.
    /// </summary>
    public Rectangle ComputeBounds(Rectangle rectangle)
    {
        return rectangle;
    }

    public Rectangle ComputeShapeBounds(Rectangle rect, Lantevex.QuataTor.Common.Model.ShapeLibrary.IShape shape)
    {
        // Example without a name: rect (10, 10, 100, 50) with padding (4, 3) gives (14, 13, 92,
        // 44); padding wider than half the rect yields a negative size.
        if(!shape.ShowName)
        {
            Size pad = this.GetSelector().GetFormatter().GetPaddingSize(ScaleValue);

            return new Rectangle(rect.Left + pad.Width,
                                 rect.Top + pad.Height,
                                 rect.Width - (2 * pad.Width),
                                 rect.Height - (2 * pad.Height));
        }
        else
        {
            RectangleF size = this.GetSelector().GetFormatter().GetTextBounds(rect, shape);
            // Casts truncate the float bounds, then the rectangle grows one pixel on every side.
            return new Rectangle((int)size.Left - 1, (int)size.Top - 1, (int)size.Width + 2, (int)size.Height + 2);
        }
    }
}
