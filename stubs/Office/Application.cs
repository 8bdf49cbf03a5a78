// Stand-in for Microsoft.Office.Interop.PowerPoint (application, presentations, windows, views, slides,
// selection): an in-memory PowerPoint. Collections are 1-based; one lock guards the whole model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// This stub has no ppSelectionSlides and numbers its values from 0, unlike PowerPoint, where
    /// ppSelectionNone is 0, ppSelectionSlides 1, ppSelectionShapes 2 and ppSelectionText 3.
    /// </summary>
    public enum PpSelectionType { ppSelectionNone, ppSelectionShapes, ppSelectionText }
    /// <summary>
    /// The values here run from 0 and leave out views such as ppViewOutline and ppViewSlideSorter,
    /// unlike PowerPoint, where ppViewSlide is 1 and ppViewThumbnails is 11.
    /// </summary>
    public enum PpViewType { ppViewSlide, ppViewSlideMaster, ppViewNotesPage, ppViewHandoutMaster, ppViewNotesMaster, ppViewTitleMaster, ppViewNormal, ppViewThumbnails }
    public enum PpPasteDataType { ppPasteShape }
    public enum PpPlaceholderType { ppPlaceholderBody }

    internal static class Ppt
    {
        internal static readonly object Lock = new object();

        internal static COMException Error(string message) => new COMException(message);

        /// <summary>0-based position of a 1-based index or (when names are given) of a name.</summary>
        internal static int Index(object index, int count, Func<int, string> nameAt = null)
        {
            if (index is string name && nameAt != null)
            {
                for (int i = 0; i < count; i++)
                    if (string.Equals(nameAt(i), name, StringComparison.OrdinalIgnoreCase)) return i;
                throw Error("The item with the specified name wasn't found: " + name);
            }
            int n = Convert.ToInt32(index);
            if (n < 1 || n > count) throw Error("The index is out of range: " + n);
            return n - 1;
        }

        internal static IEnumerator Snapshot<T>(List<T> list) { lock (Lock) return list.ToArray().GetEnumerator(); }
    }

    /// <summary>The PowerPoint application: presentations, document windows, the undo list and the events.</summary>
    public abstract class _Application
    {
        internal readonly List<Presentation> presentations = new List<Presentation>();
        internal readonly List<DocumentWindow> windows = new List<DocumentWindow>();
        internal DocumentWindow active;
        readonly CommandBarComboBox undo = new CommandBarComboBox { Type = MsoControlType.msoControlSplitDropdown, Id = 128 };

        protected _Application()
        {
            Presentations = new Presentations(this);
            Windows = new DocumentWindows(this);
            CommandBars = new CommandBars();
            CommandBars.Controls.Add(undo);
        }

        public Presentations Presentations { get; }
        public DocumentWindows Windows { get; }
        public CommandBars CommandBars { get; }
        public int HWND { get; set; }

        public DocumentWindow ActiveWindow
        {
            get { lock (Ppt.Lock) return active ?? throw Ppt.Error("No document window is open."); }
        }

        public Presentation ActivePresentation => ActiveWindow.Presentation;

        public event Action<Selection> WindowSelectionChange;
        public event Action<Presentation, DocumentWindow> WindowActivate, WindowDeactivate;

        internal void Activate(DocumentWindow window)
        {
            DocumentWindow old;
            lock (Ppt.Lock) { old = active; active = window; }
            if (old == window) return;
            if (old != null) WindowDeactivate?.Invoke(old.Presentation, old);
            if (window != null) WindowActivate?.Invoke(window.Presentation, window);
        }

        internal void SelectionChanged(Selection selection) => WindowSelectionChange?.Invoke(selection);

        /// <summary>Adds an action to the undo list, which keeps the last 20.</summary>
        internal void Record(string action)
        {
            lock (undo.Items)
            {
                undo.Items.Insert(0, action);
                if (undo.Items.Count > 20) undo.Items.RemoveAt(20);
            }
        }
    }

    public class Application : _Application { }

    public class Presentations : IEnumerable
    {
        readonly _Application app;
        internal Presentations(_Application app) { this.app = app; }

        public int Count { get { lock (Ppt.Lock) return app.presentations.Count; } }
        /// <summary>
        /// A string index is not looked up by name here, because Ppt.Index gets no name function
        /// and the string goes to Convert.ToInt32, unlike PowerPoint, which finds a presentation by
        /// its name.
        /// </summary>
        public Presentation this[object index] { get { lock (Ppt.Lock) return app.presentations[Ppt.Index(index, app.presentations.Count)]; } }
        public IEnumerator GetEnumerator() => Ppt.Snapshot(app.presentations);

        public Presentation Add(MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            var presentation = new Presentation(app);
            lock (Ppt.Lock) app.presentations.Add(presentation);
            if (WithWindow == MsoTriState.msoTrue) presentation.NewWindow();
            return presentation;
        }

        /// <summary>Opens a presentation saved by <see cref="Presentation.SaveAs"/>.</summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            XElement root;
            try { root = XElement.Load(FileName); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Xml.XmlException)
            {
                throw Ppt.Error("PowerPoint can't open the file " + FileName + ": " + e.Message);
            }
            var presentation = Add(MsoTriState.msoFalse);
            presentation.Load(root);
            if (WithWindow == MsoTriState.msoTrue) presentation.NewWindow();
            return presentation;
        }
    }

    public class Presentation
    {
        internal readonly _Application app;
        internal readonly List<Slide> slides = new List<Slide>();
        internal int lastId = 1;

        internal Presentation(_Application app)
        {
            this.app = app;
            Slides = new Slides(this);
            SlideMaster = new Master(this);
        }

        public _Application Application => app;
        public Slides Slides { get; }
        public Master SlideMaster { get; }
        public PageSetup PageSetup { get; } = new PageSetup();
        public bool Final { get; set; }
        public MsoLanguageID DefaultLanguageID { get; set; }

        public DocumentWindow NewWindow()
        {
            var window = new DocumentWindow(this);
            lock (Ppt.Lock) app.windows.Add(window);
            app.Activate(window);
            return window;
        }

        public void Close()
        {
            DocumentWindow next;
            lock (Ppt.Lock)
            {
                app.windows.RemoveAll(w => w.Presentation == this);
                app.presentations.Remove(this);
                next = app.active?.Presentation == this ? app.windows.LastOrDefault() : app.active;
            }
            app.Activate(next);
        }

        /// <summary>Names the add-in's last action in the undo list.</summary>
        public void ShowMessage(string message) => app.Record(message);

        /// <summary>
        /// Only the page size and each slide's shapes and notes shapes are written, as XML, unlike
        /// PowerPoint, which writes a full presentation file and takes a file format argument.
        /// </summary>
        public void SaveAs(string FileName)
        {
            XElement root;
            lock (Ppt.Lock)
                root = new XElement("presentation", new XAttribute("width", PageSetup.SlideWidth), new XAttribute("height", PageSetup.SlideHeight),
                    slides.Select(s => new XElement("slide",
                        new XElement("shapes", s.Shapes.list.Select(x => x.Save())),
                        new XElement("notes", s.notes.Shapes.list.Select(x => x.Save())))));
            root.Save(FileName);
        }

        internal void Load(XElement root)
        {
            PageSetup.SlideWidth = (float)root.Attribute("width");
            PageSetup.SlideHeight = (float)root.Attribute("height");
            foreach (var e in root.Elements("slide"))
            {
                var slide = Slides.AddSlide(Slides.Count + 1, null);
                slide.notes.Shapes.list.Clear();
                foreach (var x in e.Element("shapes").Elements()) slide.Shapes.Put(Shape.Load(x));
                foreach (var x in e.Element("notes").Elements()) slide.notes.Shapes.Put(Shape.Load(x));
            }
        }
    }

    public class PageSetup
    {
        public float SlideWidth { get; set; } = 960;
        public float SlideHeight { get; set; } = 540;
    }

    public class Slides : IEnumerable
    {
        readonly Presentation presentation;
        internal Slides(Presentation presentation) { this.presentation = presentation; }

        public int Count { get { lock (Ppt.Lock) return presentation.slides.Count; } }
        /// <summary>
        /// As with presentations, a slide name given as the index is not looked up here but goes to
        /// Convert.ToInt32, unlike PowerPoint, which also accepts a slide's name.
        /// </summary>
        public Slide this[object index] { get { lock (Ppt.Lock) return presentation.slides[Ppt.Index(index, presentation.slides.Count)]; } }
        public IEnumerator GetEnumerator() => Ppt.Snapshot(presentation.slides);

        public Slide AddSlide(int Index, CustomLayout pCustomLayout)
        {
            var slide = new Slide(presentation, pCustomLayout ?? presentation.SlideMaster.layout);
            // An Index outside 1 to Count + 1 reaches List.Insert unchecked and throws
            // ArgumentOutOfRangeException in this stub, unlike PowerPoint, which reports a bad
            // index as a COMException.
            lock (Ppt.Lock) presentation.slides.Insert(Index - 1, slide);
            return slide;
        }
    }

    public class Slide
    {
        internal readonly SlideRange notes;
        readonly Shape background;

        internal Slide(Presentation presentation, CustomLayout layout)
        {
            CustomLayout = layout;
            Shapes = new Shapes(presentation, this);
            notes = new SlideRange(new Shapes(presentation, null));
            var body = new Shape(MsoShapeType.msoPlaceholder, 48, 405, 432, 324) { placeholder = new PlaceholderFormat(), hasText = true };
            body.Fill.Visible = body.Line.Visible = MsoTriState.msoFalse;
            notes.Shapes.Put(body);
            background = new Shape(MsoShapeType.msoAutoShape, 0, 0, presentation.PageSetup.SlideWidth, presentation.PageSetup.SlideHeight);
            background.Fill.ForeColor.RGB = background.Fill.BackColor.RGB = 0xFFFFFF;
        }

        public Shapes Shapes { get; }
        public SlideRange NotesPage => notes;
        public ShapeRange Background => new ShapeRange(new[] { background });
        public CustomLayout CustomLayout { get; }
    }

    /// <summary>A range of slides; here the notes page of one slide.</summary>
    public class SlideRange : IEnumerable
    {
        internal SlideRange(Shapes shapes) { Shapes = shapes; }
        public Shapes Shapes { get; }
        /// <summary>
        /// Enumerating yields this range itself rather than a Slide, unlike PowerPoint, where
        /// enumerating a SlideRange gives its slides.
        /// </summary>
        public IEnumerator GetEnumerator() { yield return this; }
    }

    public class Master
    {
        internal readonly CustomLayout layout;
        internal Master(Presentation presentation)
        {
            Shapes = new Shapes(presentation, this);
            layout = new CustomLayout(presentation);
        }
        public Shapes Shapes { get; }
        public CustomLayouts CustomLayouts => new CustomLayouts(layout);
    }

    /// <summary>The layouts of a master; here its one layout.</summary>
    public class CustomLayouts
    {
        readonly CustomLayout layout;
        internal CustomLayouts(CustomLayout layout) { this.layout = layout; }
        /// <summary>
        /// Only index 1 is accepted, and the same single layout always comes back, unlike
        /// PowerPoint, where a master can hold several layouts.
        /// </summary>
        public CustomLayout this[int index] { get { Ppt.Index(index, 1); return layout; } }
    }

    public class CustomLayout
    {
        internal CustomLayout(Presentation presentation) { Shapes = new Shapes(presentation, this); }
        public Shapes Shapes { get; }
    }

    public class DocumentWindows : IEnumerable
    {
        readonly _Application app;
        internal DocumentWindows(_Application app) { this.app = app; }

        public int Count { get { lock (Ppt.Lock) return app.windows.Count; } }
        public DocumentWindow this[int index] { get { lock (Ppt.Lock) return app.windows[Ppt.Index(index, app.windows.Count)]; } }
        public IEnumerator GetEnumerator() => Ppt.Snapshot(app.windows);
    }

    /// <summary>
    /// A document window. The host sets <see cref="HWND"/> and <see cref="SlideOrigin"/> (the screen pixel of
    /// the slide's top left corner); points map to pixels at 96 dpi times the zoom.
    /// </summary>
    public class DocumentWindow
    {
        readonly Pane[] panes;
        internal Pane activePane;

        internal DocumentWindow(Presentation presentation)
        {
            Presentation = presentation;
            View = new View(this);
            Selection = new Selection(this);
            panes = new[] { new Pane(this, PpViewType.ppViewThumbnails), new Pane(this, PpViewType.ppViewSlide), new Pane(this, PpViewType.ppViewNotesPage) };
            activePane = panes[1];
        }

        public _Application Application => Presentation.app;
        public Presentation Presentation { get; }
        public View View { get; }
        public Selection Selection { get; }
        public Pane ActivePane => activePane;
        public Panes Panes => new Panes(panes);
        public int HWND { get; set; }
        public Point SlideOrigin { get; set; }

        /// <summary>
        /// This stub maps points to pixels from the SlideOrigin the host sets and a fixed 96 dpi,
        /// not from the real window; for example, 72 points at zoom 100 gives SlideOrigin.X + 96.
        /// </summary>
        public int PointsToScreenPixelsX(float Points) => SlideOrigin.X + (int)Math.Round(Points * View.Zoom / 100f * 96f / 72f);
        public int PointsToScreenPixelsY(float Points) => SlideOrigin.Y + (int)Math.Round(Points * View.Zoom / 100f * 96f / 72f);

        public void Activate() => Application.Activate(this);
    }

    public class Pane
    {
        readonly DocumentWindow window;
        internal Pane(DocumentWindow window, PpViewType type) { this.window = window; ViewType = type; }
        public PpViewType ViewType { get; }
        public void Activate() => window.activePane = this;
    }

    public class Panes : IEnumerable
    {
        readonly Pane[] panes;
        internal Panes(Pane[] panes) { this.panes = panes; }
        public int Count => panes.Length;
        public Pane this[int index] => panes[Ppt.Index(index, panes.Length)];
        public IEnumerator GetEnumerator() => panes.GetEnumerator();
    }

    /// <summary>The view of a window: the slide (or master or layout) shown, and its zoom in percent.</summary>
    public class View
    {
        readonly DocumentWindow window;
        object slide;
        internal View(DocumentWindow window) { this.window = window; }

        public object Slide
        {
            get
            {
                lock (Ppt.Lock)
                {
                    var slides = window.Presentation.slides;
                    if (slide is Slide s && !slides.Contains(s)) slide = null;
                    return slide ?? (slides.Count > 0 ? slides[0] : null);
                }
            }
            set { lock (Ppt.Lock) slide = value; window.Selection.Set(null, true, false); }
        }

        public int Zoom { get; set; } = 100;

        public void GotoSlide(int Index) => Slide = window.Presentation.Slides[Index];

        /// <summary>Pastes the clipboard's shapes onto the slide shown and selects them.</summary>
        public void Paste()
        {
            var shapes = (Slide as Slide)?.Shapes ?? (Slide as Master)?.Shapes ?? (Slide as CustomLayout)?.Shapes
                ?? throw Ppt.Error("The view shows no slide to paste into.");
            shapes.Paste().Select(MsoTriState.msoTrue);
        }
    }

    public class SlideShowWindow
    {
        /// <summary>
        /// IsFullScreen can be set in this stub, unlike PowerPoint, where it is read-only and
        /// reports the real window state.
        /// </summary>
        public MsoTriState IsFullScreen { get; set; } = MsoTriState.msoTrue;
    }

    /// <summary>
    /// The shapes selected in a window. Shapes inside a group make a child range; its <see cref="ShapeRange"/>
    /// is then the group.
    /// </summary>
    public class Selection
    {
        readonly DocumentWindow window;
        readonly List<Shape> shapes = new List<Shape>();
        bool text;

        internal Selection(DocumentWindow window) { this.window = window; }

        public PpSelectionType Type
        {
            get { lock (Ppt.Lock) return shapes.Count == 0 ? PpSelectionType.ppSelectionNone : text ? PpSelectionType.ppSelectionText : PpSelectionType.ppSelectionShapes; }
        }

        public bool HasChildShapeRange { get { lock (Ppt.Lock) return shapes.Any(s => s.parent != null); } }

        public ShapeRange ShapeRange
        {
            get
            {
                lock (Ppt.Lock)
                {
                    if (shapes.Count == 0) throw Ppt.Error("Nothing appropriate is currently selected.");
                    return new ShapeRange(shapes.Select(s => s.Root).Distinct());
                }
            }
        }

        public ShapeRange ChildShapeRange
        {
            get
            {
                lock (Ppt.Lock)
                {
                    if (!HasChildShapeRange) throw Ppt.Error("No shapes inside a group are selected.");
                    return new ShapeRange(shapes);
                }
            }
        }

        public void Unselect() => Set(null, true, false);

        public void Delete()
        {
            Shape[] selected;
            lock (Ppt.Lock) selected = shapes.ToArray();
            if (selected.Length == 0) throw Ppt.Error("Nothing appropriate is currently selected.");
            foreach (var s in selected) s.Delete();
        }

        internal bool Contains(Shape shape) { lock (Ppt.Lock) return shapes.Contains(shape); }

        /// <summary>Selects the shapes (adding to the selection unless replace) and raises the selection change.</summary>
        internal void Set(IEnumerable<Shape> add, bool replace, bool isText)
        {
            lock (Ppt.Lock)
            {
                var before = shapes.ToArray();
                bool textBefore = text;
                if (replace) shapes.Clear();
                foreach (var s in add ?? Enumerable.Empty<Shape>())
                {
                    // Shapes inside a group and whole shapes are never selected together.
                    shapes.RemoveAll(x => (x.parent == null) != (s.parent == null));
                    if (!shapes.Contains(s)) shapes.Add(s);
                }
                text = isText && shapes.Count > 0;
                if (text == textBefore && before.SequenceEqual(shapes)) return;
            }
            window.Application.SelectionChanged(this);
        }

        internal void Remove(Shape shape)
        {
            lock (Ppt.Lock) if (!shapes.Remove(shape)) return;
            window.Application.SelectionChanged(this);
        }
    }
}
