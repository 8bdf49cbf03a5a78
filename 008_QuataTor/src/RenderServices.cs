using System;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;

/// <summary>
/// Draws the small shared decorations: the rounded corners of a row and the drop-down arrow of a tile.
/// </summary>
internal sealed class ObjectCache : PaletteRenderBase, SessionBase
{
    public void DrawRoundedEdge(Rectangle bounds, PaintEventArgs e)
    {
        if (Palette == null)
            return;
        // The corner pixels take the background colour, so the row looks rounded.
        using (Brush brush = new SolidBrush(Palette.GetBackColor1(PaletteBackStyle.GridBackgroundList, PaletteState.Normal)))
        {
            foreach (Point p in new[] { bounds.Location, new Point(bounds.Right - 1, bounds.Top), new Point(bounds.Left, bounds.Bottom - 1), new Point(bounds.Right - 1, bounds.Bottom - 1) })
                e.Graphics.FillRectangle(brush, p.X, p.Y, 1, 1);
        }
    }

    public void DrawDownArrow(Rectangle bounds, PaintEventArgs e)
    {
        if (Palette == null)
            return;
        int size = Convert.ToInt32(4 * ScaleValue);
        Point tip = new Point(bounds.Right - 2 * size, bounds.Bottom - size);
        using (Brush brush = new SolidBrush(Palette.GetContentShortTextColor1(PaletteContentStyle.GridHeaderColumnList, PaletteState.Normal)))
            e.Graphics.FillPolygon(brush, new[] { new Point(tip.X - size, tip.Y - size), new Point(tip.X + size, tip.Y - size), tip });
    }
}

/// <summary>
/// Measures and draws a centred, wrapped label in the palette's panel text style.
/// </summary>
internal sealed class ConsoleLogger : PaletteRenderBase, ITextRenderer
{
    private const TextFormatFlags Flags = TextFormatFlags.WordBreak | TextFormatFlags.HorizontalCenter;

    private Font GetFont()
    {
        return Palette == null ? Control.DefaultFont : Palette.GetContentShortTextFont(PaletteContentStyle.LabelNormalPanel, PaletteState.Normal);
    }

    public int MeasureTextHeight(int width, string text)
    {
        return TextRenderer.MeasureText(text, GetFont(), new Size(width, int.MaxValue), Flags).Height;
    }

    public void DrawText(Rectangle bounds, PaintEventArgs e, string text)
    {
        Color color = Palette == null ? SystemColors.GrayText : Palette.GetContentShortTextColor1(PaletteContentStyle.LabelNormalPanel, PaletteState.Disabled);
        TextRenderer.DrawText(e.Graphics, text, GetFont(), bounds, color, Flags);
    }
}

/// <summary>
/// Hands the download list its three painters.
/// </summary>
internal sealed class CompositeRepository : PaletteRenderBase, IStyleProvider
{
    private readonly IRenderContext context;
    private readonly ITextRenderer textRenderer;
    private readonly ClockSource palette;

    public CompositeRepository(IRenderContext context, ITextRenderer textRenderer, ClockSource palette)
    {
        this.context = context;
        this.textRenderer = textRenderer;
        this.palette = palette;
    }

    public IRenderContext GetContext() { return context; }
    public ITextRenderer GetTextRenderer() { return textRenderer; }
    public ClockSource GetPalette() { return palette; }
}

/// <summary>
/// Layout values and painters of a task pane category; the services are owned by ShapeLibraryRoot.
/// </summary>
internal sealed class DefaultProcessor : PaletteRenderBase, ILayoutMetrics
{
    private readonly IRenderContext renderContext;
    private readonly ITextRenderer textRenderer;
    private readonly IFormatter formatter;
    private readonly SessionBase session;

    public DefaultProcessor(IRenderContext renderContext, ITextRenderer textRenderer, IFormatter formatter, SessionBase session)
    {
        this.renderContext = renderContext;
        this.textRenderer = textRenderer;
        this.formatter = formatter;
        this.session = session;
    }

    public IRenderContext GetRenderContext() { return renderContext; }
    public ITextRenderer GetTextRenderer() { return textRenderer; }
    public IFormatter GetFormatter() { return formatter; }

    /// <summary>
    /// Children of a category are indented by the header's check column.
    /// </summary>
    public int GetCategoryIconSize() { return renderContext.GetCheckSize(); }

    public int GetDeltaY() { return 0; }

    public void CategoryPanelBackgroundDraw(Rectangle bounds, PaintEventArgs e)
    {
        if (Palette == null)
            return;
        using (Brush brush = new SolidBrush(Palette.GetBackColor1(PaletteBackStyle.GridBackgroundList, PaletteState.Normal)))
            e.Graphics.FillRectangle(brush, bounds);
    }

    public void CategoryPanelBorderDraw(Rectangle bounds, PaintEventArgs e)
    {
        if (Palette == null)
            return;
        using (Pen pen = new Pen(Palette.GetBorderColor1(PaletteBorderStyle.ControlClient, PaletteState.Normal)))
            e.Graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
    }
}

/// <summary>
/// Gives the task pane and its tab strip the palette's background.
/// It reads the global palette itself: its owner asks for a repaint before this view's own handler
/// of the palette change has run.
/// </summary>
internal sealed class NavigatorView : PaletteRenderBase, INavigator
{
    public Color GetBackColor()
    {
        return Lantevex.QuataTor.UI.Themes.ThemeManager.GetBackgroundColor(KryptonManager.CurrentGlobalPalette);
    }

    /// <summary>
    /// Only the add-in's own palettes have a background colour to paint.
    /// </summary>
    public bool TryDrawBackground(Graphics g, Rectangle bounds)
    {
        if (!(KryptonManager.CurrentGlobalPalette is CustomPalette))
            return false;
        using (Brush brush = new SolidBrush(GetBackColor()))
            g.FillRectangle(brush, bounds);
        return true;
    }

    public void AttachToNavigator(KryptonNavigator navigator, KryptonPanel panel)
    {
        Color back = GetBackColor();
        panel.StateCommon.Color1 = back;
        navigator.StateCommon.Panel.Color1 = back;
    }
}
