// Stand-in for the Krypton toolkit (ComponentFactory.Krypton.Toolkit), written from the callers: the property bags
// of the controls' State* properties and of the KryptonPalette style trees. An unset value is Empty, null, Inherit or -1.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    /// <summary>A bag of values that tells its owner when one of them, or of its child bags, changes.</summary>
    public abstract class Storage
    {
        internal static readonly Padding Unset = new Padding(-1);
        internal event Action Changed;
        internal void OnChanged() { Changed?.Invoke(); }
        /// <summary>
        /// Raises Changed even when the new value equals the old one, unlike Krypton, whose setters
        /// signal a change only when the value differs.
        /// </summary>
        protected void Set<T>(ref T field, T value) { field = value; OnChanged(); }
        protected T Child<T>(T child) where T : Storage { child.Changed += OnChanged; return child; }
    }

    public class PaletteBack : Storage
    {
        Color _color1; PaletteColorStyle _colorStyle; InheritBool _draw;
        public Color Color1 { get { return _color1; } set { Set(ref _color1, value); } }
        public PaletteColorStyle ColorStyle { get { return _colorStyle; } set { Set(ref _colorStyle, value); } }
        public InheritBool Draw { get { return _draw; } set { Set(ref _draw, value); } }
    }

    public class PaletteBorder : Storage
    {
        Color _color1; PaletteColorStyle _colorStyle; InheritBool _draw; PaletteDrawBorders _drawBorders = PaletteDrawBorders.Inherit; int _rounding = -1, _width = -1;
        public Color Color1 { get { return _color1; } set { Set(ref _color1, value); } }
        public PaletteColorStyle ColorStyle { get { return _colorStyle; } set { Set(ref _colorStyle, value); } }
        public InheritBool Draw { get { return _draw; } set { Set(ref _draw, value); } }
        public PaletteDrawBorders DrawBorders { get { return _drawBorders; } set { Set(ref _drawBorders, value); } }
        public int Rounding { get { return _rounding; } set { Set(ref _rounding, value); } }
        public int Width { get { return _width; } set { Set(ref _width, value); } }

        /// <summary>The sides to draw: none when drawing is off, all when not set.</summary>
        internal PaletteDrawBorders Sides
        {
            get { return _draw == InheritBool.False ? 0 : _drawBorders == PaletteDrawBorders.Inherit ? PaletteDrawBorders.All : _drawBorders; }
        }
    }

    public class PaletteContentText : Storage
    {
        Color _color1; Font _font; PaletteRelativeAlign _textH;
        public Color Color1 { get { return _color1; } set { Set(ref _color1, value); } }
        public Font Font { get { return _font; } set { Set(ref _font, value); } }
        public PaletteRelativeAlign TextH { get { return _textH; } set { Set(ref _textH, value); } }
    }

    public class PaletteContent : Storage
    {
        InheritBool _drawFocus; Padding _padding = Unset; int _adjacentGap = -1;
        public PaletteContent() { ShortText = Child(new PaletteContentText()); LongText = Child(new PaletteContentText()); }
        public PaletteContentText ShortText { get; }
        public PaletteContentText LongText { get; }
        public InheritBool DrawFocus { get { return _drawFocus; } set { Set(ref _drawFocus, value); } }
        public Padding Padding { get { return _padding; } set { Set(ref _padding, value); } }
        public int AdjacentGap { get { return _adjacentGap; } set { Set(ref _adjacentGap, value); } }
    }

    public class PaletteInputControlContent : Storage
    {
        Font _font; Color _color1; Padding _padding = Unset;
        public Font Font { get { return _font; } set { Set(ref _font, value); } }
        public Color Color1 { get { return _color1; } set { Set(ref _color1, value); } }
        public Padding Padding { get { return _padding; } set { Set(ref _padding, value); } }
    }

    public class PaletteInputControlTriple : Storage
    {
        public PaletteInputControlTriple() { Back = Child(new PaletteBack()); Border = Child(new PaletteBorder()); Content = Child(new PaletteInputControlContent()); }
        public PaletteBack Back { get; }
        public PaletteBorder Border { get; }
        public PaletteInputControlContent Content { get; }
    }

    public class PaletteComboBox : Storage
    {
        public PaletteComboBox() { ComboBox = Child(new PaletteInputControlTriple()); }
        public PaletteInputControlTriple ComboBox { get; }
    }

    public class PaletteDouble : Storage
    {
        public PaletteDouble() { Back = Child(new PaletteBack()); Border = Child(new PaletteBorder()); }
        public PaletteBack Back { get; }
        public PaletteBorder Border { get; }
    }

    public class PaletteTriple : PaletteDouble
    {
        public PaletteTriple() { Content = Child(new PaletteContent()); }
        public PaletteContent Content { get; }
    }

    public class PaletteWrapLabel : Storage
    {
        Font _font; Color _textColor;
        public Font Font { get { return _font; } set { Set(ref _font, value); } }
        public Color TextColor { get { return _textColor; } set { Set(ref _textColor, value); } }
    }

    // The KryptonPalette style trees.
    public class KryptonPaletteButtonStyle
    {
        public PaletteTriple OverrideDefault { get; } = new PaletteTriple();
        public PaletteTriple StateCommon { get; } = new PaletteTriple();
        public PaletteTriple StateNormal { get; } = new PaletteTriple();
        public PaletteTriple StateDisabled { get; } = new PaletteTriple();
        public PaletteTriple StatePressed { get; } = new PaletteTriple();
        public PaletteTriple StateTracking { get; } = new PaletteTriple();
        public PaletteTriple StateCheckedNormal { get; } = new PaletteTriple();
        public PaletteTriple StateCheckedPressed { get; } = new PaletteTriple();
        public PaletteTriple StateCheckedTracking { get; } = new PaletteTriple();
    }
    public class KryptonPaletteButtonStyles
    {
        public KryptonPaletteButtonStyle ButtonCommon { get; } = new KryptonPaletteButtonStyle();
        public KryptonPaletteButtonStyle ButtonCustom1 { get; } = new KryptonPaletteButtonStyle();
        public KryptonPaletteButtonStyle ButtonInputControl { get; } = new KryptonPaletteButtonStyle();
        public KryptonPaletteButtonStyle ButtonAlternate { get; } = new KryptonPaletteButtonStyle();
    }
    public class KryptonPaletteCommon
    {
        public PaletteTriple StateCommon { get; } = new PaletteTriple();
        public PaletteTriple StateDisabled { get; } = new PaletteTriple();
        public PaletteTriple StateOthers { get; } = new PaletteTriple();
    }
    public class PaletteContextMenu
    {
        public PaletteDouble ControlOuter { get; } = new PaletteDouble();
        public PaletteDouble ItemImageColumn { get; } = new PaletteDouble();
        public PaletteDouble Separator { get; } = new PaletteDouble();
    }
    public class KryptonPaletteContextMenu { public PaletteContextMenu StateCommon { get; } = new PaletteContextMenu(); }
    public class KryptonPaletteDoubleStyle
    {
        public PaletteDouble StateCommon { get; } = new PaletteDouble();
        public PaletteDouble StateNormal { get; } = new PaletteDouble();
        public PaletteDouble StateDisabled { get; } = new PaletteDouble();
    }
    public class KryptonPaletteControlStyles
    {
        public KryptonPaletteDoubleStyle ControlCommon { get; } = new KryptonPaletteDoubleStyle();
        public KryptonPaletteDoubleStyle ControlCustom1 { get; } = new KryptonPaletteDoubleStyle();
    }
    public class KryptonPaletteTripleStyle
    {
        public PaletteTriple StateCommon { get; } = new PaletteTriple();
        public PaletteTriple StateNormal { get; } = new PaletteTriple();
        public PaletteTriple StateDisabled { get; } = new PaletteTriple();
    }
    public class KryptonPaletteHeaderStyles
    {
        public KryptonPaletteTripleStyle HeaderCommon { get; } = new KryptonPaletteTripleStyle();
        public KryptonPaletteTripleStyle HeaderDockActive { get; } = new KryptonPaletteTripleStyle();
    }
    public class KryptonPaletteInputControlStyles { public KryptonPaletteTripleStyle InputControlCommon { get; } = new KryptonPaletteTripleStyle(); }
    public class KryptonPaletteLabelStyle
    {
        public PaletteContent StateCommon { get; } = new PaletteContent();
        public PaletteContent OverrideNotVisited { get; } = new PaletteContent();
        public PaletteContent OverridePressed { get; } = new PaletteContent();
    }
    public class KryptonPaletteLabelStyles
    {
        public KryptonPaletteLabelStyle LabelTitleControl { get; } = new KryptonPaletteLabelStyle();
        public KryptonPaletteLabelStyle LabelSuperTip { get; } = new KryptonPaletteLabelStyle();
    }
    public class KryptonPalettePanelStyle { public PaletteBack StateCommon { get; } = new PaletteBack(); }
    public class KryptonPalettePanelStyles { public KryptonPalettePanelStyle PanelClient { get; } = new KryptonPalettePanelStyle(); }
    public class KryptonPaletteTMSMenu
    {
        public Color ImageMarginGradientBegin { get; set; }
        public Color ImageMarginGradientEnd { get; set; }
        public Color ImageMarginGradientMiddle { get; set; }
        public Color MenuBorder { get; set; }
        public Color MenuItemText { get; set; }
    }
    public class KryptonPaletteTMS { public KryptonPaletteTMSMenu Menu { get; } = new KryptonPaletteTMSMenu(); }
}
