// Stand-in for Microsoft.Office.Interop.PowerPoint (shapes, shape ranges, groups, tags, text and formats):
// in-memory shapes; Copy puts them on the clipboard (as XML and as a picture) and Paste brings them back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>The shapes of a slide, master, layout or notes page.</summary>
    public class Shapes : IEnumerable
    {
        internal readonly Presentation presentation;
        internal readonly object parent;
        internal readonly List<Shape> list = new List<Shape>();

        internal Shapes(Presentation presentation, object parent) { this.presentation = presentation; this.parent = parent; }

        public int Count { get { lock (Ppt.Lock) return list.Count; } }
        public Shape this[object index] { get { lock (Ppt.Lock) return list[Ppt.Index(index, list.Count, i => list[i].Name)]; } }
        public IEnumerator GetEnumerator() => Ppt.Snapshot(list);

        /// <summary>All shapes, or those named by an index, a name or an array of them.</summary>
        public ShapeRange Range(object Index = null)
        {
            lock (Ppt.Lock)
            {
                if (Index == null || Index is System.Reflection.Missing) return new ShapeRange(list);
                var keys = Index is Array a ? a.Cast<object>() : new[] { Index };
                return new ShapeRange(keys.Select(k => this[k]));
            }
        }

        /// <summary>
        /// Every argument is ignored, and this does the same as an ordinary paste, unlike
        /// PowerPoint, where the data type and the icon and link options change what is pasted.
        /// </summary>
        public ShapeRange PasteSpecial(PpPasteDataType DataType, MsoTriState DisplayAsIcon, string IconFileName, int IconIndex, string IconLabel, MsoTriState Link) => Paste();

        /// <summary>
        /// Type is ignored; the shape keeps no autoshape type, and its copy picture is always drawn
        /// as a rectangle, unlike PowerPoint, which makes the requested autoshape.
        /// </summary>
        public Shape AddShape(MsoAutoShapeType Type, float Left, float Top, float Width, float Height) => Add(new Shape(MsoShapeType.msoAutoShape, Left, Top, Width, Height) { hasText = true });

        /// <summary>
        /// Type is ignored, so every callout here is the same plain text shape, unlike PowerPoint,
        /// which makes the requested callout style.
        /// </summary>
        public Shape AddCallout(MsoCalloutType Type, float Left, float Top, float Width, float Height) => Add(new Shape(MsoShapeType.msoCallout, Left, Top, Width, Height) { hasText = true });

        /// <summary>
        /// Orientation is ignored; text is always treated as horizontal in this stub.
        /// </summary>
        public Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height)
        {
            var shape = new Shape(MsoShapeType.msoTextBox, Left, Top, Width, Height) { hasText = true };
            shape.Fill.Visible = shape.Line.Visible = MsoTriState.msoFalse;
            return Add(shape);
        }

        public Shape AddLine(float BeginX, float BeginY, float EndX, float EndY) =>
            Add(new Shape(MsoShapeType.msoLine, Math.Min(BeginX, EndX), Math.Min(BeginY, EndY), Math.Abs(EndX - BeginX), Math.Abs(EndY - BeginY)));

        public Shape AddTable(int NumRows, int NumColumns, float Left = -1, float Top = -1, float Width = -1, float Height = -1) =>
            Add(new Shape(MsoShapeType.msoTable, Left < 0 ? 0 : Left, Top < 0 ? 0 : Top, Width < 0 ? 100 * NumColumns : Width, Height < 0 ? 20 * NumRows : Height));

        /// <summary>
        /// LinkToFile and SaveWithDocument are ignored; the file's bytes are always kept inside the
        /// shape, unlike PowerPoint, which can link to the file instead. With no size given, the
        /// size is the pixel size read as 96 dpi.
        /// </summary>
        public Shape AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1)
        {
            byte[] data = File.ReadAllBytes(FileName);
            using (var image = Image.FromStream(new MemoryStream(data)))
                return Add(new Shape(MsoShapeType.msoPicture, Left, Top, Width < 0 ? image.Width * 72f / 96 : Width, Height < 0 ? image.Height * 72f / 96 : Height) { picture = data });
        }

        /// <summary>
        /// PresetTextEffect is ignored, and the size is estimated from the font size instead of
        /// measured from the text, unlike PowerPoint; for example, 10 characters at 20 points give
        /// 120 by 24 points.
        /// </summary>
        public Shape AddTextEffect(MsoPresetTextEffect PresetTextEffect, string Text, string FontName, float FontSize, MsoTriState FontBold, MsoTriState FontItalic, float Left, float Top)
        {
            var shape = new Shape(MsoShapeType.msoTextEffect, Left, Top, FontSize * 0.6f * Text.Length, FontSize * 1.2f) { hasText = true };
            shape.Fill.Visible = shape.Line.Visible = MsoTriState.msoFalse;
            var font = shape.TextFrame.TextRange.Font;
            shape.TextFrame.TextRange.text = Text;
            font.name = FontName;
            font.size = FontSize;
            font.Bold = FontBold;
            font.italic = FontItalic == MsoTriState.msoTrue;
            return Add(shape);
        }

        /// <summary>Adds a new shape on top: it gets a fresh id and, when it has none, a name from its type and id.</summary>
        internal Shape Add(Shape shape)
        {
            Put(shape);
            presentation?.app.Record("Insert");
            return shape;
        }

        internal Shape Put(Shape shape)
        {
            lock (Ppt.Lock) { shape.Attach(this); list.Add(shape); }
            return shape;
        }

        /// <summary>Pastes the shapes the clipboard holds (see <see cref="ShapeClip"/>).</summary>
        internal ShapeRange Paste()
        {
            var shapes = ShapeClip.Read().Select(e => Shape.Load(e)).ToList();
            foreach (var s in shapes) Put(s);
            presentation?.app.Record("Paste");
            return new ShapeRange(shapes);
        }
    }

    /// <summary>
    /// A set of shapes. Its bounds are the union of theirs; setting a bound sets it on each shape. Name, Id
    /// and the formats need exactly one shape.
    /// </summary>
    public class ShapeRange : IEnumerable
    {
        readonly List<Shape> list;
        internal ShapeRange(IEnumerable<Shape> shapes) { list = shapes.ToList(); }

        public int Count => list.Count;
        public Shape this[object index] => list[Ppt.Index(index, list.Count, i => list[i].Name)];
        public IEnumerator GetEnumerator() => list.GetEnumerator();

        RectangleF Bounds
        {
            get
            {
                lock (Ppt.Lock)
                {
                    if (list.Count == 0) throw Ppt.Error("The range holds no shapes.");
                    return list.Select(s => s.Bounds).Aggregate(RectangleF.Union);
                }
            }
        }

        public float Left { get => Bounds.Left; set => list.ForEach(s => s.Left = value); }
        public float Top { get => Bounds.Top; set => list.ForEach(s => s.Top = value); }
        public float Width { get => Bounds.Width; set => list.ForEach(s => s.Width = value); }
        public float Height { get => Bounds.Height; set => list.ForEach(s => s.Height = value); }

        Shape Single => list.Count == 1 ? list[0] : throw Ppt.Error("This member can only be used with a single shape.");

        public string Name { get => Single.Name; set => Single.Name = value; }
        public int Id => Single.Id;
        /// <summary>
        /// Fill needs exactly one shape here, unlike PowerPoint, where the fill of a range of
        /// several shapes formats them all.
        /// </summary>
        public FillFormat Fill => Single.Fill;
        public MsoShapeType Type => list.Select(s => s.Type).Distinct().Count() == 1 ? list[0].Type : MsoShapeType.msoShapeTypeMixed;

        public void Copy() => ShapeClip.Write(list);

        public void Select(MsoTriState Replace = MsoTriState.msoTrue)
        {
            if (list.Count == 0) throw Ppt.Error("The range holds no shapes.");
            list[0].Window.Selection.Set(list, Replace == MsoTriState.msoTrue, false);
        }

        /// <summary>Groups the shapes of one slide; the group takes the place of the topmost and the selection.</summary>
        public Shape Group()
        {
            Shape group;
            lock (Ppt.Lock)
            {
                var owner = list.Count > 1 ? list[0].owner : null;
                if (owner == null || list.Any(s => s.owner != owner || s.parent != null) || list.Distinct().Count() != list.Count)
                    throw Ppt.Error("Only two or more whole shapes of one slide can be grouped.");
                int at = list.Max(s => owner.list.IndexOf(s)) + 1 - list.Count;
                owner.list.RemoveAll(list.Contains);
                group = new Shape(MsoShapeType.msoGroup, 0, 0, 0, 0) { items = list.ToList() };
                group.Fill.Visible = group.Line.Visible = MsoTriState.msoFalse;
                group.Attach(owner);
                owner.list.Insert(at, group);
            }
            foreach (var window in group.Windows)
                if (list.Any(window.Selection.Contains)) window.Selection.Set(new[] { group }, true, false);
            group.owner.presentation?.app.Record("Group");
            return group;
        }
    }

    public class GroupShapes : IEnumerable
    {
        readonly Shape group;
        internal GroupShapes(Shape group) { this.group = group; }

        public int Count { get { lock (Ppt.Lock) return group.items.Count; } }
        public Shape this[object index] { get { lock (Ppt.Lock) return group.items[Ppt.Index(index, group.items.Count, i => group.items[i].Name)]; } }
        public IEnumerator GetEnumerator() => Ppt.Snapshot(group.items);
    }

    /// <summary>
    /// A shape. A group's bounds are the union of its items'; moving or resizing a group moves and scales
    /// its items. With LockAspectRatio a new width or height keeps the proportions.
    /// </summary>
    public class Shape
    {
        internal Shapes owner;
        internal Shape parent;
        internal List<Shape> items;
        internal bool hasText;
        internal byte[] picture;
        internal PlaceholderFormat placeholder;
        float left, top, width, height;
        string name;
        readonly TextFrame textFrame;

        internal Shape(MsoShapeType type, float left, float top, float width, float height)
        {
            Type = type;
            this.left = left; this.top = top; this.width = width; this.height = height;
            textFrame = new TextFrame(this);
            Fill.ForeColor.RGB = 0xC47244;
            Line.ForeColor.RGB = 0x7F4F2F;
        }

        public MsoShapeType Type { get; }
        public int Id { get; internal set; }
        public string Name { get { lock (Ppt.Lock) return name; } set { lock (Ppt.Lock) name = value; } }
        public string AlternativeText { get; set; } = "";
        public float Rotation { get; set; }
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
        public MsoTriState LockAspectRatio { get; set; } = MsoTriState.msoFalse;
        public Tags Tags { get; } = new Tags();
        public FillFormat Fill { get; } = new FillFormat();
        public LineFormat Line { get; } = new LineFormat();

        public MsoTriState HasTextFrame => hasText ? MsoTriState.msoTrue : MsoTriState.msoFalse;
        public TextFrame TextFrame => hasText ? textFrame : throw Ppt.Error("This type of shape can't have text.");
        public TextFrame2 TextFrame2 => new TextFrame2(TextFrame);
        public PlaceholderFormat PlaceholderFormat => placeholder ?? throw Ppt.Error("This shape is not a placeholder.");
        public GroupShapes GroupItems => items != null ? new GroupShapes(this) : throw Ppt.Error("This member can only be used with a group.");

        internal Shape Root => parent?.Root ?? this;

        internal RectangleF Bounds
        {
            get
            {
                lock (Ppt.Lock)
                    return items == null || items.Count == 0 ? new RectangleF(left, top, width, height) : items.Select(s => s.Bounds).Aggregate(RectangleF.Union);
            }
        }

        public float Left { get => Bounds.Left; set => Change(b => SetBounds(value, b.Top, b.Width, b.Height)); }
        public float Top { get => Bounds.Top; set => Change(b => SetBounds(b.Left, value, b.Width, b.Height)); }

        public float Width
        {
            get => Bounds.Width;
            set => Change(b => SetBounds(b.Left, b.Top, value, LockAspectRatio == MsoTriState.msoTrue && b.Width != 0 ? b.Height * value / b.Width : b.Height));
        }

        public float Height
        {
            get => Bounds.Height;
            set => Change(b => SetBounds(b.Left, b.Top, LockAspectRatio == MsoTriState.msoTrue && b.Height != 0 ? b.Width * value / b.Height : b.Width, value));
        }

        void Change(Action<RectangleF> change)
        {
            lock (Ppt.Lock) change(Bounds);
            owner?.presentation?.app.Record("Move or resize");
        }

        void SetBounds(float l, float t, float w, float h)
        {
            if (items == null || items.Count == 0) { left = l; top = t; width = w; height = h; return; }
            var b = Bounds;
            float kx = b.Width == 0 ? 1 : w / b.Width, ky = b.Height == 0 ? 1 : h / b.Height;
            foreach (var item in items)
            {
                var c = item.Bounds;
                item.SetBounds(l + (c.Left - b.Left) * kx, t + (c.Top - b.Top) * ky, c.Width * kx, c.Height * ky);
            }
        }

        /// <summary>The windows that show this shape's slide, the active one first.</summary>
        internal IEnumerable<DocumentWindow> Windows
        {
            get
            {
                var root = Root;
                var app = root.owner?.presentation?.app;
                if (app == null) return Enumerable.Empty<DocumentWindow>();
                lock (Ppt.Lock)
                    return app.windows.Where(w => w.View.Slide == root.owner.parent).OrderBy(w => w == app.active ? 0 : 1).ToList();
            }
        }

        internal DocumentWindow Window => Windows.FirstOrDefault() ?? throw Ppt.Error("To select a shape, its slide must be shown in a window.");

        public void Select(MsoTriState Replace = MsoTriState.msoTrue) => Window.Selection.Set(new[] { this }, Replace == MsoTriState.msoTrue, false);

        public void Copy() => ShapeClip.Write(new[] { this });

        /// <summary>Deletes the shape; a group left with one item gives way to that item.</summary>
        public void Delete()
        {
            var windows = Windows.ToList();
            var app = Root.owner?.presentation?.app;
            lock (Ppt.Lock)
            {
                if (parent == null) owner?.list.Remove(this);
                else
                {
                    var group = parent;
                    group.items.Remove(this);
                    if (group.items.Count == 1 && group.parent == null && group.owner != null)
                    {
                        var last = group.items[0];
                        group.owner.list[group.owner.list.IndexOf(group)] = last;
                        last.parent = null;
                    }
                }
            }
            foreach (var w in windows) w.Selection.Remove(this);
            app?.Record("Delete");
        }

        /// <summary>Places the shape (and its items) on a slide's shapes with fresh ids.</summary>
        internal void Attach(Shapes shapes)
        {
            owner = shapes;
            Id = shapes.presentation == null ? 1 : ++shapes.presentation.lastId;
            if (string.IsNullOrEmpty(name)) name = Type.ToString().Substring(3) + " " + Id;
            if (items != null) foreach (var item in items) { item.parent = this; item.Attach(shapes); }
        }

        internal XElement Save()
        {
            lock (Ppt.Lock)
            {
                var text = textFrame.TextRange;
                return new XElement("shape",
                    new XAttribute("type", Type), new XAttribute("name", name ?? ""), new XAttribute("left", left), new XAttribute("top", top),
                    new XAttribute("width", width), new XAttribute("height", height), new XAttribute("rotation", Rotation),
                    new XAttribute("visible", Visible), new XAttribute("lock", LockAspectRatio), new XAttribute("alt", AlternativeText ?? ""),
                    new XAttribute("fill", Fill.Visible), new XAttribute("fillFore", Fill.ForeColor.RGB), new XAttribute("fillBack", Fill.BackColor.RGB),
                    new XAttribute("line", Line.Visible), new XAttribute("lineFore", Line.ForeColor.RGB),
                    placeholder == null ? null : new XAttribute("placeholder", placeholder.Type),
                    picture == null ? null : new XAttribute("picture", Convert.ToBase64String(picture)),
                    !hasText ? null : new XElement("text", new XAttribute("lang", (int)text.LanguageID), new XAttribute("bold", text.Font.Bold),
                        new XAttribute("color", text.Font.Color.RGB), new XAttribute("font", text.Font.name), new XAttribute("size", text.Font.size),
                        new XAttribute("italic", text.Font.italic), text.text),
                    Tags.pairs.Select(p => new XElement("tag", new XAttribute("name", p.Key), p.Value)),
                    items?.Select(s => s.Save()));
            }
        }

        internal static Shape Load(XElement e)
        {
            T Enum<T>(string name) => (T)System.Enum.Parse(typeof(T), (string)e.Attribute(name));
            var s = new Shape(Enum<MsoShapeType>("type"), (float)e.Attribute("left"), (float)e.Attribute("top"), (float)e.Attribute("width"), (float)e.Attribute("height"))
            {
                name = (string)e.Attribute("name"), Rotation = (float)e.Attribute("rotation"), Visible = Enum<MsoTriState>("visible"),
                LockAspectRatio = Enum<MsoTriState>("lock"), AlternativeText = (string)e.Attribute("alt"),
            };
            s.Fill.Visible = Enum<MsoTriState>("fill");
            s.Fill.ForeColor.RGB = (int)e.Attribute("fillFore");
            s.Fill.BackColor.RGB = (int)e.Attribute("fillBack");
            s.Line.Visible = Enum<MsoTriState>("line");
            s.Line.ForeColor.RGB = (int)e.Attribute("lineFore");
            if (e.Attribute("placeholder") != null) s.placeholder = new PlaceholderFormat { Type = Enum<PpPlaceholderType>("placeholder") };
            if (e.Attribute("picture") != null) s.picture = Convert.FromBase64String((string)e.Attribute("picture"));
            var t = e.Element("text");
            if (t != null)
            {
                var range = s.textFrame.TextRange;
                s.hasText = true;
                range.text = t.Value;
                range.LanguageID = (MsoLanguageID)(int)t.Attribute("lang");
                range.Font.Bold = (MsoTriState)System.Enum.Parse(typeof(MsoTriState), (string)t.Attribute("bold"));
                range.Font.Color.RGB = (int)t.Attribute("color");
                range.Font.name = (string)t.Attribute("font");
                range.Font.size = (float)t.Attribute("size");
                range.Font.italic = (bool)t.Attribute("italic");
            }
            foreach (var tag in e.Elements("tag")) s.Tags.Add((string)tag.Attribute("name"), tag.Value);
            if (e.Element("shape") != null) s.items = e.Elements("shape").Select(Load).ToList();
            return s;
        }

        /// <summary>Draws the shape, in points, as the picture that goes with a copy.</summary>
        internal void Draw(Graphics g)
        {
            if (Visible != MsoTriState.msoTrue) return;
            if (items != null) { foreach (var item in items) item.Draw(g); return; }
            var state = g.Save();
            g.TranslateTransform(left + width / 2, top + height / 2);
            g.RotateTransform(Rotation);
            var r = new RectangleF(-width / 2, -height / 2, width, height);
            if (picture != null)
                using (var image = Image.FromStream(new MemoryStream(picture))) g.DrawImage(image, r);
            else if (Type == MsoShapeType.msoLine)
                using (var pen = new Pen(Line.ForeColor.Color)) g.DrawLine(pen, r.Left, r.Top, r.Right, r.Bottom);
            else
            {
                if (Fill.Visible == MsoTriState.msoTrue) using (var brush = new SolidBrush(Fill.ForeColor.Color)) g.FillRectangle(brush, r);
                if (Line.Visible == MsoTriState.msoTrue) using (var pen = new Pen(Line.ForeColor.Color)) g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
            }
            var text = textFrame.TextRange;
            if (hasText && !string.IsNullOrEmpty(text.text))
            {
                var style = (text.Font.Bold == MsoTriState.msoTrue ? FontStyle.Bold : 0) | (text.Font.italic ? FontStyle.Italic : 0);
                using (var font = new System.Drawing.Font(text.Font.name, text.Font.size, style, GraphicsUnit.World))
                using (var brush = new SolidBrush(text.Font.Color.Color))
                using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                    g.DrawString(text.text, font, brush, r, format);
            }
            g.Restore(state);
        }
    }

    /// <summary>
    /// The clipboard side of Copy and Paste: the shapes as XML under <see cref="Format"/>, and their picture as a
    /// bitmap and as PNG.
    /// </summary>
    internal static class ShapeClip
    {
        /// <summary>
        /// The stub puts its own XML under this format name rather than the data PowerPoint writes
        /// there, so only shapes copied through this stub paste back.
        /// </summary>
        internal const string Format = "PowerPoint 12.0 Internal Shapes";

        internal static void Write(IList<Shape> shapes)
        {
            if (shapes.Count == 0) throw Ppt.Error("The range holds no shapes.");
            XElement xml;
            Bitmap picture;
            lock (Ppt.Lock)
            {
                xml = new XElement("shapes", shapes.Select(s => s.Save()));
                var b = shapes.Select(s => s.Bounds).Aggregate(RectangleF.Union);
                picture = new Bitmap(Math.Max(1, (int)Math.Ceiling(b.Width * 96 / 72)), Math.Max(1, (int)Math.Ceiling(b.Height * 96 / 72)));
                using (var g = Graphics.FromImage(picture))
                {
                    g.ScaleTransform(96f / 72, 96f / 72);
                    g.TranslateTransform(-b.Left, -b.Top);
                    foreach (var s in shapes) s.Draw(g);
                }
            }
            var png = new MemoryStream();
            picture.Save(png, ImageFormat.Png);
            png.Position = 0;
            var data = new DataObject();
            data.SetData(Format, new MemoryStream(Encoding.UTF8.GetBytes(xml.ToString())));
            data.SetData(DataFormats.Bitmap, picture);
            data.SetData("PNG", png);
            Clipboard.SetDataObject(data, true);
        }

        internal static IEnumerable<XElement> Read()
        {
            object data = Clipboard.GetDataObject()?.GetData(Format);
            string xml = data is string s ? s : data is byte[] b ? Encoding.UTF8.GetString(b) : null;
            if (data is Stream stream)
            {
                var copy = new MemoryStream();
                if (stream.CanSeek) stream.Position = 0;
                stream.CopyTo(copy);
                xml = Encoding.UTF8.GetString(copy.ToArray());
            }
            if (xml == null) throw Ppt.Error("The clipboard is empty or holds nothing that can be pasted here.");
            return XElement.Parse(xml).Elements("shape").ToList();
        }
    }

    /// <summary>Named values on a shape; names are kept upper-case and compared without case, a missing tag reads "".</summary>
    public class Tags
    {
        internal readonly List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();

        int Find(string name) => pairs.FindIndex(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase));

        public int Count { get { lock (Ppt.Lock) return pairs.Count; } }
        public string this[string Name] { get { lock (Ppt.Lock) { int i = Find(Name); return i < 0 ? "" : pairs[i].Value; } } }
        public string Name(int Index) { lock (Ppt.Lock) return pairs[Ppt.Index(Index, pairs.Count)].Key; }
        public string Value(int Index) { lock (Ppt.Lock) return pairs[Ppt.Index(Index, pairs.Count)].Value; }

        public void Add(string Name, string Value)
        {
            lock (Ppt.Lock)
            {
                var pair = new KeyValuePair<string, string>(Name.ToUpperInvariant(), Value);
                int i = Find(Name);
                if (i < 0) pairs.Add(pair); else pairs[i] = pair;
            }
        }

        public void Delete(string Name) { lock (Ppt.Lock) { int i = Find(Name); if (i >= 0) pairs.RemoveAt(i); } }
    }

    public class TextFrame
    {
        internal TextFrame(Shape shape) { TextRange = new TextRange(shape); }
        public TextRange TextRange { get; }
    }

    public class TextFrame2
    {
        internal TextFrame2(TextFrame frame) { TextRange = new TextRange2 { Range = frame.TextRange }; }
        public TextRange2 TextRange { get; }
    }

    public class TextRange
    {
        readonly Shape shape;
        internal string text = "";
        internal TextRange(Shape shape) { this.shape = shape; }

        public string Text { get { lock (Ppt.Lock) return text; } set { lock (Ppt.Lock) text = value ?? ""; } }
        public MsoLanguageID LanguageID { get; set; }
        public Font Font { get; } = new Font();

        /// <summary>Selects the text, which selects its shape with a text selection.</summary>
        public void Select() => shape.Window.Selection.Set(new[] { shape }, true, true);
    }

    /// <summary>
    /// Name, Size and Italic are internal fields in this stub, so callers cannot read or set them,
    /// unlike PowerPoint's Font, where they are public properties.
    /// </summary>
    public class Font
    {
        internal string name = "Calibri";
        internal float size = 18;
        internal bool italic;
        public MsoTriState Bold { get; set; } = MsoTriState.msoFalse;
        public ColorFormat Color { get; } = new ColorFormat();
    }

    /// <summary>A colour; RGB holds red in the low byte, then green, then blue.</summary>
    public class ColorFormat
    {
        public int RGB { get; set; }
        /// <summary>
        /// Type is fixed to RGB in this stub, unlike PowerPoint, where a theme or scheme colour
        /// reports its own type.
        /// </summary>
        public MsoColorType Type => MsoColorType.msoColorTypeRGB;
        internal Color Color => System.Drawing.Color.FromArgb(RGB & 0xFF, (RGB >> 8) & 0xFF, (RGB >> 16) & 0xFF);
    }

    public class FillFormat
    {
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
        public ColorFormat ForeColor { get; } = new ColorFormat();
        public ColorFormat BackColor { get; } = new ColorFormat();
    }

    public class LineFormat
    {
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
        public ColorFormat ForeColor { get; } = new ColorFormat();
    }

    public class PlaceholderFormat
    {
        public PpPlaceholderType Type { get; internal set; }
    }
}
