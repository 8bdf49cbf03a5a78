/*
 * Stores integer settings in PowerPoint shape tags and gathers the shapes that form one set. Find
 * takes the first shape of a selection that carries a tag. Members collects every shape on the
 * active slide with the same value for that tag and sorts them left to right, and AddAfter grows a
 * set by copying one member's tags onto a new rectangle to its right. TaggedSetting wraps a single
 * tagged shape with a value stored one higher; the modules' nested classes either derive from it
 * or build lists from Members, and they free the shapes they hold through Release.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

/// <summary>
/// The tags behind the ribbon modules' contextual tabs. A module's shapes carry its tag, whose value holds the
/// module's setting; the shapes of one set (entries, image groups, tabs) share the value of their set tag on a slide.
/// </summary>
internal static class ShapeTagger
{
    /// <summary>
    /// Yields an empty string, not null, when the caption tag is absent, as PowerPoint's Tags
    /// indexer does for any missing name.
    /// </summary>
    internal static string GetImageCaption(Shape image) => image.Tags["QT_CAPTION"];

    /// <summary>The first shape of the range that carries the tag, or null.</summary>
    internal static Shape Find(ShapeRange range, string tag) =>
        range == null ? null : range.Cast<Shape>().FirstOrDefault(s => s.Tags[tag] != string.Empty);

    /// <summary>
    /// A missing or non-numeric value reads as 0. Set writes invariant-culture digits, so a stored
    /// 3 reads back as 3.
    /// </summary>
    internal static int Get(Shape shape, string tag) => int.TryParse(shape.Tags[tag], out int value) ? value : 0;

    internal static void Set(Shape shape, string tag, int value) => shape.Tags.Add(tag, value.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// Read on every use, so Members and AddAfter work on the slide being shown, which is not
    /// necessarily the one holding the given shape.
    /// </summary>
    private static Slide ActiveSlide => (Slide)PowerPointHelper.GetActiveWindow().View.Slide;

    internal static void Release(Shape shape)
    {
        // Null is skipped, so holders can pass fields that were never filled.
        if (shape != null)
            ComHelper.ReleaseComObject(shape);
    }

    /// <summary>The shapes of the shape's set on the active slide, left to right.</summary>
    internal static List<Shape> Members(Shape shape, string tag)
    {
        // Matches on the tag's value, so the given shape must carry a non-empty value, as one
        // returned by Find does; otherwise every untagged shape would match. OrderBy is stable, so
        // shapes at the same Left keep the slide's z-order.
        return ActiveSlide.Shapes.Cast<Shape>().Where(s => s.Tags[tag] == shape.Tags[tag]).OrderBy(s => s.Left).ToList();
    }

    /// <summary>A new member of the set, right of the given one, with its tags and the text given.</summary>
    internal static Shape AddAfter(Shape shape, string text)
    {
        // Same size and top, placed a gap of 3.72 after the right edge: a shape at Left 100 with
        // Width 50 gives a new Left of 153.72.
        Shape added = ActiveSlide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, shape.Left + shape.Width + 3.72f, shape.Top, shape.Width, shape.Height);
        // Tags are indexed from 1. Copying all of them puts the new shape in the same set, but it
        // also copies every other tag, such as a tab's role or selected flag, which callers
        // overwrite when needed.
        for (int i = 1; i <= shape.Tags.Count; i++)
            added.Tags.Add(shape.Tags.Name(i), shape.Tags.Value(i));
        ShapeHelper.SetShapeText(added, text);
        return added;
    }
}

/// <summary>
/// A module's setting on the first selected shape that carries the module's tag: the tag holds the setting plus one,
/// so a tagged shape never has an empty value.
/// </summary>
internal abstract class TaggedSetting
{
    /// <summary>
    /// Null until Load finds a tagged shape. Value dereferences it, so callers check IsValid first.
    /// </summary>
    protected Shape Tagged { get; private set; }

    protected abstract string Tag { get; }

    /// <summary>
    /// Setting 2 writes "3", which reads back as 2. A tag that is not a number reads as 0, so Value
    /// returns -1.
    /// </summary>
    protected int Value
    {
        get => ShapeTagger.Get(Tagged, Tag) - 1;
        set => ShapeTagger.Set(Tagged, Tag, value + 1);
    }

    /// <summary>
    /// A null range, or a range with no tagged shape, leaves Tagged null and IsValid false.
    /// </summary>
    protected void Load(ShapeRange shapes) => Tagged = ShapeTagger.Find(shapes, Tag);

    protected void Release() => ShapeTagger.Release(Tagged);

    public bool IsValid() => Tagged != null;
}

partial class ChartRibbonModule
{
    partial class ShapeSelectionState : TaggedSetting
    {
        protected override string Tag => "QT_SYNC";
        /// <summary>
        /// Toggled is stored as "2" and untoggled as "1".
        /// </summary>
        public bool IsToggled() => Value == 1;
        public void SetToggled(bool pressed) => Value = pressed ? 1 : 0;
    }
}

partial class NotesRibbonModule
{
    partial class ShapeSelection : TaggedSetting
    {
        protected override string Tag => "QT_LAYOUT";
        void Attach(ShapeRange shapes) => Load(shapes);
        public LayoutChoice GetLayout() => (LayoutChoice)Value;
        /// <summary>
        /// QT_STYLE is read and written without the offset used for QT_LAYOUT, so a shape lacking
        /// that tag reads as StyleChoice.First.
        /// </summary>
        public StyleChoice GetStyle() => (StyleChoice)ShapeTagger.Get(Tagged, "QT_STYLE");
        public void Apply(LayoutChoice layout) => Value = (int)layout;
        public void Apply(StyleChoice style) => ShapeTagger.Set(Tagged, "QT_STYLE", (int)style);
    }
}

partial class PictureRibbonModule
{
    partial class ShapeSelectionHelper : TaggedSetting
    {
        protected override string Tag => "QT_PICTURE";
        void Attach(ShapeRange shapes) => Load(shapes);
        public ShapeChoice GetShape() => (ShapeChoice)Value;
        public void Apply(ShapeChoice choice) => Value = (int)choice;
    }
}

partial class ToggleRibbon
{
    partial class ToggleSelection : TaggedSetting
    {
        protected override string Tag => "QT_LINK";
        void Initialize(ShapeRange range) => Load(range);
        void Terminate() => Release();
        public bool IsActive() => IsValid();
        public bool HasLinkedImage() => Value == 1;
        public void SetLinkedImage(bool linked) => Value = linked ? 1 : 0;
    }
}

partial class TextRibbonModule
{
    partial class ShapeSelection : TaggedSetting
    {
        protected override string Tag => "QT_TEXT";
        void Init(ShapeRange shapes) => Load(shapes);
        public bool IsValidFolder() => IsValid();
        public bool IsPressed() => Value == 1;
        public void SetShapes(bool pressed) => Value = pressed ? 1 : 0;
    }
}

partial class SixToggleTab
{
    partial class ShapeStateTracker : TaggedSetting
    {
        protected override string Tag => "QT_DISTRIBUTE";
        public int GetDistributionRestartType() => Value;
        public void SetDistributionRestartType(int type) => Value = type;
    }
}

partial class TripleToggleTab
{
    partial class ShapeTracker : TaggedSetting
    {
        protected override string Tag => "QT_ALIGN";
        public int GetAlign() => Value;
        public void SetAlign(int align) => Value = align;
    }
}

partial class PositionalRibbonModule
{
    partial class ShapeListState
    {
        void Load(ShapeRange range)
        {
            // When nothing in the range carries the tag, shapes is left as it was and IsValid
            // reports false.
            currentShape = ShapeTagger.Find(range, tag);
            if (currentShape != null)
                shapes = ShapeTagger.Members(currentShape, tag);
        }

        void Release()
        {
            // currentShape is appended so it is released as well; when Load found nothing it is
            // null and skipped.
            foreach (Shape shape in shapes.Concat(new[] { currentShape }))
                ShapeTagger.Release(shape);
        }

        public bool IsValid() => currentShape != null;
        public IList<Shape> GetShapes() => shapes;
        /// <summary>
        /// Matched by Id rather than by reference; returns null if no member has that Id.
        /// </summary>
        public Shape GetCurrentShape() => shapes.FirstOrDefault(s => s.Id == currentShape.Id);
        /// <summary>
        /// The last member is the rightmost one, because Members sorts by Left. The new shape
        /// therefore lands further right and is last on the next Load.
        /// </summary>
        public void InsertShape() => ShapeTagger.AddAfter(shapes[shapes.Count - 1], string.Empty).Select();
        public void DeleteShape() => currentShape.Delete();
        public void Select(Shape shape) => shape.Select();
    }
}

partial class ShapeActionRibbon
{
    partial class ShapeSelection
    {
        const string Tag = "QT_IMAGEGROUP";

        void Initialize(ShapeRange range)
        {
            shape = ShapeTagger.Find(range, Tag);
            if (shape == null)
                return;
            // Each member becomes a pair with no title shape. The current group is the pair whose
            // image has the found shape's Id, or null if none does.
            foreach (Shape image in ShapeTagger.Members(shape, Tag))
                groups.Add(new ShapePair(image, null));
            group = groups.FirstOrDefault(g => g.GetImage().Id == shape.Id);
        }

        void Terminate()
        {
            foreach (ShapePair pair in groups)
                pair.Dispose();
        }

        public bool IsActive() => shape != null;
        public IList<ShapePair> GetGroups() => groups;
        public ShapePair GetCurrentGroup() => group;
        public void CreateImageGroup() => ShapeTagger.AddAfter(groups[groups.Count - 1].GetImage(), string.Empty).Select();
        public void DeleteImageGroup() => shape.Delete();
        public void SetCurrentGroup(ShapePair pair) => pair.GetImage().Select();

        partial class ShapePair
        {
            public Shape GetImage() => image;
            public void SetImage(Shape value) => image = value;
            public Shape GetTitle() => title;
            public void SetTitle(Shape value) => title = value;
            public string GetCaption() => caption;
        }
    }
}

partial class ColorRibbonModule
{
    partial class TabShapes
    {
        const string Tag = "QT_TABS", Role = "QT_TABROLE", Selected = "QT_TABSELECTED";

        void Init(ShapeRange shapes)
        {
            Shape shape = ShapeTagger.Find(shapes, Tag);
            if (shape == null)
                return;
            // QT_TABROLE sorts members: FILE and GALLERY each fill one slot, and a later duplicate
            // replaces an earlier one. Any other value, including none, makes the member a tab
            // item, kept in left-to-right order.
            foreach (Shape member in ShapeTagger.Members(shape, Tag))
            {
                string role = member.Tags[Role];
                if (role == "FILE")
                    first = member;
                else if (role == "GALLERY")
                    gallery = member;
                else
                    items.Add(member);
            }
            // The flag is read raw, without TaggedSetting's offset, so 1 means selected. If
            // several items are flagged the leftmost wins; if none is, selected stays null.
            selected = items.FirstOrDefault(s => ShapeTagger.Get(s, Selected) == 1);
        }

        void Release()
        {
            foreach (Shape shape in items.Concat(new[] { first, gallery }))
                ShapeTagger.Release(shape);
        }

        public bool IsValidStencil() => first != null && gallery != null;
        public IList<Shape> GetItems() => items;
        public Shape GetSelectedItem() => selected;
        public Shape GetFileTab() => first;
        public Shape GetGallery() => gallery;

        public void AddItem(string text)
        {
            // With no tab items yet, the new tab goes right of the file tab. It copies that
            // shape's tags, including role FILE or a selected flag, so both are overwritten next.
            Shape item = ShapeTagger.AddAfter(items.Count > 0 ? items[items.Count - 1] : first, text);
            item.Tags.Add(Role, "TAB");
            ShapeTagger.Set(item, Selected, 0);
            items.Add(item);
        }

        public void RemoveLastItem()
        {
            // Removes the rightmost tab from the slide and then from the list; at least one item
            // must exist.
            items[items.Count - 1].Delete();
            items.RemoveAt(items.Count - 1);
        }

        public void SelectItem(Shape item)
        {
            // Compares references, so item should be an object taken from items. Every other item
            // gets 0, which leaves at most one flagged.
            foreach (Shape shape in items)
                ShapeTagger.Set(shape, Selected, shape == item ? 1 : 0);
            selected = item;
        }
    }
}
