/*
 * Declares the painting services as small interfaces that nest inside each other. IWorkspace
 * yields an INavigator and a HostContext, and HostContext yields an IShapePainter and an
 * IStyleProvider. IStyleProvider and ILayoutMetrics each hand out a render context, a text
 * renderer and one more painter. IShapeCanvas pairs a painter with layout metrics, and IPresenter
 * adds a repaint event and sub-services to INavigator. Most of them extend IDisposable.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;

// The painting services shared by the task pane (ShapeLibraryRoot) and the download form (MainWorkspace).

internal interface IRenderable
{
    float GetScaleFactor();
    void SetScaleFactor(float value);
}

internal interface IShapePainter : IDisposable
{
    void PaintBorder(Control control, Rectangle bounds, PaintEventArgs e);
    void PaintOverlay(Rectangle bounds, PaintEventArgs e);
}

internal interface IRenderContext : IDisposable
{
    int GetCheckSize();
    void PaintCheckBox(Control control, Rectangle bounds, PaintEventArgs e, string text, bool menuStrip, bool isTracking, bool isChecked, bool hasFocus, bool showCheck, bool roundedEdge, int columnWidth);
}

internal interface SessionBase : IRenderable, IDisposable
{
    void DrawRoundedEdge(Rectangle bounds, PaintEventArgs e);
    void DrawDownArrow(Rectangle bounds, PaintEventArgs e);
}

internal interface ITextRenderer : IDisposable
{
    /// <summary>Returns the height the text needs when wrapped to the width.</summary>
    int MeasureTextHeight(int width, string text);
    /// <summary>
    /// ConsoleLogger draws the text wrapped and centred in the bounds with the same font and flags
    /// it uses for measuring, so a height from MeasureTextHeight fits the text.
    /// </summary>
    void DrawText(Rectangle bounds, PaintEventArgs e, string text);
}

internal interface IFormatter : IDisposable
{
    void DrawShape(Control control, Rectangle clientRect, PaintEventArgs e, IShape shape, Image previousIcon, float iconAlphaPercentage, bool itemIsEnabled, bool itemIsSelected, bool itemHasMouse, bool itemHasFocus, bool showDropDown);
    Size GetLayoutSize(bool showName, ShapeIconSize iconSize);
    Size GetPaddingSize(float scale);
    RectangleF GetTextBounds(Rectangle clientRect, IShape shape);
}

internal interface ClockSource : IDisposable
{
    Size GetPreferredSize(Control owner);
    void DrawItem(Control owner, Rectangle itemBounds, PaintEventArgs e, ICategory shape, Image hotImage, float iconOpacity, bool isHotItem, bool isSelected, bool isKey, bool isFocused);
}

internal interface IStyleProvider : IDisposable
{
    IRenderContext GetContext();
    ITextRenderer GetTextRenderer();
    /// <summary>
    /// Returns the ClockSource item painter. CompositeRepository hands back the instance given to
    /// its constructor.
    /// </summary>
    ClockSource GetPalette();
}

internal interface ILayoutMetrics : IDisposable
{
    IRenderContext GetRenderContext();
    ITextRenderer GetTextRenderer();
    IFormatter GetFormatter();
    /// <summary>
    /// In DefaultProcessor this is the render context's GetCheckSize value.
    /// </summary>
    int GetCategoryIconSize();
    /// <summary>
    /// DefaultProcessor returns 0, which adds no vertical offset.
    /// </summary>
    int GetDeltaY();
    void CategoryPanelBackgroundDraw(Rectangle bounds, PaintEventArgs e);
    void CategoryPanelBorderDraw(Rectangle bounds, PaintEventArgs e);
}

internal interface IShapeCanvas : IDisposable
{
    IShapePainter GetPainter();
    ILayoutMetrics GetSelector();
    Rectangle ComputeBounds(Rectangle rectangle);
    Rectangle ComputeShapeBounds(Rectangle rect, IShape shape);
}

internal interface HostContext : IRenderable, IDisposable
{
    IShapePainter GetPrimarySource();
    IStyleProvider GetSecondarySource();
}

internal interface INavigator : IRenderable, IDisposable
{
    void AttachToNavigator(KryptonNavigator navigator, KryptonPanel panel);
    /// <summary>
    /// NavigatorView paints only while the global palette is a CustomPalette and returns false
    /// otherwise, after drawing nothing.
    /// </summary>
    bool TryDrawBackground(Graphics g, Rectangle bounds);
    Color GetBackColor();
}

internal interface IPresenter : INavigator
{
    event EventHandler RepaintRequested;
    IShapeCanvas GetOverlay();
    INavigator GetNavigator();
}

internal interface IWorkspace : IRenderable, IDisposable
{
    INavigator GetPresenter();
    HostContext GetHost();
}

internal interface IStyleApplier
{
    void ApplyLinkState(KryptonLinkLabel buttonView, KryptonButton buttonHide, bool enabled);
}

internal interface IPaletteAware
{
    bool IsOffice2007Or2010Palette();
}
