// The host example: does PowerPoint's part and no more. It makes the Office stand-in's application with
// one presentation, window and slide, shows the add-in's ribbon tab as buttons, the slide and the task pane area, a slide
// show (F5, Esc ends it) and the Office theme (File > Office Theme), and raises the add-in's events in PowerPoint's order.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Lantevex.QuataTor.AddIn;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Application = System.Windows.Forms.Application;
using Point = System.Drawing.Point;
using Shape = Microsoft.Office.Interop.PowerPoint.Shape;

/// <summary>
/// Builds a one-slide presentation holding two labelled rectangles, then runs a window that loads
/// the add-in module and copies its ribbon buttons into toggle-style buttons. The window also hosts
/// the add-in's task panes and forwards selection and window events to the add-in's PowerPoint
/// events component. A 250 ms timer pushes the slide's screen origin to the window, re-reads the
/// ribbon state from the add-in and repaints.
/// </summary>
static class Program
{
    [STAThread]
    static void Main()
    {
        var app = new Microsoft.Office.Interop.PowerPoint.Application();
        var presentation = app.Presentations.Add(MsoTriState.msoTrue);
        var slide = presentation.Slides.AddSlide(1, presentation.SlideMaster.CustomLayouts[1]);
        slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 100, 100, 200, 120).TextFrame.TextRange.Text = "Shape 1";
        slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 400, 200, 160, 160).TextFrame.TextRange.Text = "Shape 2";
        Application.Run(new HostForm(app, app.ActiveWindow));
    }
}

/// <summary>PowerPoint's window: the Office theme menu, the ribbon tab, the slide and the task pane area.</summary>
sealed class HostForm : Form
{
    readonly _Application app;
    readonly DocumentWindow window;
    readonly FlowLayoutPanel ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, BackColor = Color.WhiteSmoke };
    readonly Panel panes = new Panel { Dock = DockStyle.Right, Width = 320 };
    readonly SlideView view;
    readonly Timer refresh = new Timer { Interval = 250 };
    AddinModule module;
    ADXPowerPointAppEvents events;

    public HostForm(_Application app, DocumentWindow window)
    {
        this.app = app;
        this.window = window;
        window.View.Zoom = 50;
        view = new SlideView(window) { Dock = DockStyle.Fill };
        Text = "PowerPoint (host example)";
        ClientSize = new Size(1000, 520);
        Controls.Add(view);
        Controls.Add(panes);
        Controls.Add(ribbon);
        Controls.Add(OfficeThemeMenu());
        refresh.Tick += (s, e) => { window.SlideOrigin = view.PointToScreen(Point.Empty); UpdateRibbon(); view.Invalidate(); };
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        window.HWND = view.Handle.ToInt32();
        app.HWND = Handle.ToInt32();
        module = new AddinModule { HostApplication = app, HostName = "PowerPoint", HostVersion = "16.0" };
        events = module.GetContainer().Components.OfType<ADXPowerPointAppEvents>().First();
        app.WindowSelectionChange += selection => events.RaiseWindowSelectionChange(selection);
        app.WindowActivate += (p, w) => events.RaiseWindowActivate(p, w);
        app.WindowDeactivate += (p, w) => events.RaiseWindowDeactivate(p, w);
        module.RaiseAddinInitialize();
        BuildRibbon();
        module.RaiseAddinStartupComplete();
        module.RaiseTaskPanesCreate(window);
        foreach (ADXTaskPane pane in module.TaskPanes)
            if (pane[window]?.Control is Control control) { control.Dock = DockStyle.Fill; panes.Controls.Add(control); }
        events.RaiseWindowActivate(window.Presentation, window);
        refresh.Start();
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        refresh.Stop();
        if (module != null)
        {
            module.RaiseAddinBeginShutdown();
            module.RaiseTaskPanesDestroy(window);
            module.RaiseAddinFinalize();
            module.Dispose();
        }
        base.OnFormClosing(e);
    }

    /// <summary>File > Office Theme: the colour scheme of PowerPoint's options, passed to the add-in when chosen.</summary>
    MenuStrip OfficeThemeMenu()
    {
        var theme = new ToolStripMenuItem("Office Theme");
        foreach (OfficeColorScheme scheme in Enum.GetValues(typeof(OfficeColorScheme)))
            theme.DropDownItems.Add(scheme.ToString(), null, (s, e) => module.RaiseOfficeColorSchemeChanged(scheme));
        theme.DropDownOpening += (s, e) => { foreach (ToolStripMenuItem item in theme.DropDownItems) item.Checked = item.Text == module.OfficeColorScheme.ToString(); };
        return new MenuStrip { Items = { new ToolStripMenuItem("File", null, theme) } };
    }

    /// <summary>F5 starts a full-screen slide show; the document window is deactivated while it runs, as in PowerPoint.</summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (keyData != Keys.F5 || module == null) return base.ProcessCmdKey(ref msg, keyData);
        var show = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = Screen.FromControl(this).Bounds, KeyPreview = true };
        show.Controls.Add(new SlideView(window, true) { Dock = DockStyle.Fill, Enabled = false, BackColor = Color.Black });
        show.KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) show.Close(); };
        show.FormClosed += (s, e) => { events.RaiseSlideShowEnd(window.Presentation); events.RaiseWindowActivate(window.Presentation, window); UpdateRibbon(); };
        events.RaiseWindowDeactivate(window.Presentation, window);
        events.RaiseSlideShowBegin(new SlideShowWindow());
        UpdateRibbon();
        show.Show(this);
        return true;
    }

    /// <summary>The tab's groups and buttons in order; a button shows the image the add-in supplies.</summary>
    void BuildRibbon()
    {
        foreach (var tab in module.GetContainer().Components.OfType<ADXRibbonTab>())
            foreach (var group in tab.Controls.OfType<ADXRibbonGroup>())
                foreach (var button in group.Controls.OfType<ADXRibbonButton>())
                {
                    var b = new CheckBox
                    {
                        Appearance = Appearance.Button, AutoSize = true, Text = button.Caption, Image = button.GetImage() as Image,
                        TextImageRelation = TextImageRelation.ImageAboveText, MinimumSize = new Size(64, 72), AutoCheck = false,
                    };
                    b.Tag = Tuple.Create(group, button);
                    b.Click += (s, e) => { button.Click(window); UpdateRibbon(); };
                    ribbon.Controls.Add(b);
                }
        UpdateRibbon();
    }

    void UpdateRibbon()
    {
        foreach (CheckBox b in ribbon.Controls)
        {
            var (group, button) = (Tuple<ADXRibbonGroup, ADXRibbonButton>)b.Tag;
            b.Visible = group.Visible && button.Visible;
            b.Enabled = button.Enabled;
            b.Checked = button.ToggleButton && button.Pressed;
        }
        var pane = module.TaskPanes.Count > 0 ? module.TaskPanes[0][window] : null;
        panes.Visible = pane != null && pane.Visible;
    }
}

/// <summary>The slide (in a slide show, filling the window): shapes drawn; click and shift-click select, drag moves, the bottom right corner resizes, Ctrl+G groups.</summary>
sealed class SlideView : Control
{
    readonly DocumentWindow window;
    readonly bool show;
    Point last;
    bool resizing, dragging;

    public SlideView(DocumentWindow window, bool show = false)
    {
        this.window = window;
        this.show = show;
        DoubleBuffered = true;
        BackColor = Color.Gray;
    }

    /// <summary>
    /// Outside a slide show, points are converted to pixels at a fixed 96 DPI, whereas PowerPoint
    /// scales by the display's actual DPI.
    /// </summary>
    float Scale => show ? Math.Min(Width / window.Presentation.PageSetup.SlideWidth, Height / window.Presentation.PageSetup.SlideHeight) : window.View.Zoom / 100f * 96f / 72f;
    Shapes Shapes => ((Slide)window.View.Slide).Shapes;
    Shape[] Selected => window.Selection.Type == PpSelectionType.ppSelectionNone ? new Shape[0] : window.Selection.ShapeRange.Cast<Shape>().ToArray();

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.ScaleTransform(Scale, Scale);
        var page = window.Presentation.PageSetup;
        g.FillRectangle(Brushes.White, 0, 0, page.SlideWidth, page.SlideHeight);
        foreach (Shape shape in Shapes) Draw(g, shape);
        if (!show) using (var pen = new Pen(Color.DodgerBlue, 2 / Scale) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
            foreach (var shape in Selected) g.DrawRectangle(pen, shape.Left, shape.Top, shape.Width, shape.Height);
    }

    static Color ToColor(int rgb) => Color.FromArgb(rgb & 0xFF, (rgb >> 8) & 0xFF, (rgb >> 16) & 0xFF);

    static void Draw(Graphics g, Shape shape)
    {
        if (shape.Visible != MsoTriState.msoTrue) return;
        if (shape.Type == MsoShapeType.msoGroup) { foreach (Shape item in shape.GroupItems) Draw(g, item); return; }
        var state = g.Save();
        // Every visible shape is drawn as its rotated bounding rectangle whatever its AutoShape
        // type, and its text uses the system default font. PowerPoint, by contrast, draws each
        // shape's own outline and the text's own font.
        g.TranslateTransform(shape.Left + shape.Width / 2, shape.Top + shape.Height / 2);
        g.RotateTransform(shape.Rotation);
        var r = new RectangleF(-shape.Width / 2, -shape.Height / 2, shape.Width, shape.Height);
        if (shape.Fill.Visible == MsoTriState.msoTrue) using (var brush = new SolidBrush(ToColor(shape.Fill.ForeColor.RGB))) g.FillRectangle(brush, r);
        if (shape.Line.Visible == MsoTriState.msoTrue) using (var pen = new Pen(ToColor(shape.Line.ForeColor.RGB))) g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
        if (shape.HasTextFrame == MsoTriState.msoTrue)
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                g.DrawString(shape.TextFrame.TextRange.Text, SystemFonts.DefaultFont, Brushes.Black, r, format);
        g.Restore(state);
    }

    PointF ToPoints(Point p) => new PointF(p.X / Scale, p.Y / Scale);

    protected override void OnMouseDown(MouseEventArgs e)
    {
        Focus();
        var p = ToPoints(e.Location);
        last = e.Location;
        var selected = Selected;
        resizing = selected.Length == 1 && Math.Abs(selected[0].Left + selected[0].Width - p.X) * Scale < 8 && Math.Abs(selected[0].Top + selected[0].Height - p.Y) * Scale < 8;
        if (resizing) return;
        // A click hits a shape if it falls inside the shape's unrotated bounding box, unlike
        // PowerPoint, which tests the shape's actual outline.
        var hit = Shapes.Cast<Shape>().LastOrDefault(s => new RectangleF(s.Left, s.Top, s.Width, s.Height).Contains(p));
        dragging = hit != null;
        if (hit == null) window.Selection.Unselect();
        else if (!selected.Contains(hit)) hit.Select((ModifierKeys & Keys.Shift) != 0 ? MsoTriState.msoFalse : MsoTriState.msoTrue);
        Invalidate();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left || !(resizing || dragging)) return;
        float dx = (e.X - last.X) / Scale, dy = (e.Y - last.Y) / Scale;
        last = e.Location;
        foreach (var shape in Selected)
        {
            if (resizing) { shape.Width = Math.Max(1, shape.Width + dx); shape.Height = Math.Max(1, shape.Height + dy); }
            else { shape.Left += dx; shape.Top += dy; }
        }
        Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e) => resizing = dragging = false;

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Control && e.KeyCode == Keys.G && Selected.Length > 1) { window.Selection.ShapeRange.Group(); Invalidate(); }
    }
}
