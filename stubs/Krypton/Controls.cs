// Stand-in for the Krypton toolkit (ComponentFactory.Krypton.Toolkit), written from the callers: the controls, as
// thin subclasses of the Windows Forms ones whose State* bags take effect where Windows Forms has the property, and
// which take the global palette's colours for what their bags leave unset.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    internal static class Styling
    {
        internal static Padding Positive(Padding p) { return new Padding(Math.Max(p.Left, 0), Math.Max(p.Top, 0), Math.Max(p.Right, 0), Math.Max(p.Bottom, 0)); }

        /// <summary>The font a label style asks for; null keeps the inherited font.</summary>
        internal static Font StyleFont(Control control, LabelStyle style)
        {
            Font font = control.Parent?.Font ?? Control.DefaultFont;
            switch (style)
            {
                case LabelStyle.BoldControl: return new Font(font, FontStyle.Bold);
                case LabelStyle.ItalicPanel: return new Font(font, FontStyle.Italic);
                case LabelStyle.TitleControl: return KryptonManager.CurrentGlobalPalette.GetContentShortTextFont(PaletteContentStyle.LabelTitleControl, PaletteState.Normal);
                default: return null;
            }
        }

        /// <summary>
        /// A bag's colour, or else the one a KryptonPalette gives the style. The system palettes answer Empty: their colours
        /// are the Windows Forms ones, which the controls already have, along with those their callers gave them.
        /// </summary>
        internal static Color Text(Color own, PaletteContentStyle style, PaletteState state = PaletteState.Normal)
        {
            KryptonPalette palette = KryptonManager.CurrentGlobalPalette as KryptonPalette;
            return own.IsEmpty && palette != null ? palette.GetContentShortTextColor1(style, state) : own;
        }

        internal static Color Back(Color own, PaletteBackStyle style)
        {
            KryptonPalette palette = KryptonManager.CurrentGlobalPalette as KryptonPalette;
            return own.IsEmpty && palette != null ? palette.GetBackColor1(style, PaletteState.Normal) : own;
        }

        /// <summary>Applies the control's state again once its handle exists and whenever the global palette changes.</summary>
        internal static void FollowPalette(Control control, Action apply)
        {
            EventHandler handler = (s, e) => apply();
            control.HandleCreated += handler;
            KryptonManager.GlobalPaletteChanged += handler;
            control.Disposed += (s, e) => KryptonManager.GlobalPaletteChanged -= handler;
        }

        internal static void ApplyContent(Control control, Applied applied, PaletteContent content, Font styleFont, PaletteContentStyle style, Color back)
        {
            applied.Apply(control, content.ShortText.Font ?? styleFont, Text(content.ShortText.Color1, style), back);
            if (content.Padding != Storage.Unset) control.Padding = Positive(content.Padding);
        }

        internal static void ApplyInput(Control control, Applied applied, PaletteInputControlTriple state)
        {
            applied.Apply(control, state.Content.Font, state.Content.Color1, state.Back.Color1);
            control.Parent?.Invalidate(Rectangle.Inflate(control.Bounds, 2, 2));
        }

        /// <summary>Draws a coloured frame around the control on its parent while the colour is set (the error border).</summary>
        internal static void FrameOnParent(Control control, Func<Color> color)
        {
            Control parent = null;
            PaintEventHandler paint = (s, e) =>
            {
                if (color().IsEmpty || !control.Visible) return;
                using (Pen pen = new Pen(color()))
                    e.Graphics.DrawRectangle(pen, control.Left - 1, control.Top - 1, control.Width + 1, control.Height + 1);
            };
            control.ParentChanged += (s, e) =>
            {
                if (parent != null) parent.Paint -= paint;
                parent = control.Parent;
                if (parent != null) parent.Paint += paint;
            };
        }
    }

    /// <summary>
    /// Puts a bag's font and colours on a control. A value is written while set and once more when it is cleared, which
    /// gives the control back its inherited font, or the colour it had before (a back colour it shared with its parent is
    /// inherited again); values never set are left as the caller put them.
    /// </summary>
    internal sealed class Applied
    {
        Font _font;
        Color _fore, _back, _ownFore, _ownBack;

        internal void Apply(Control control, Font font, Color fore, Color back)
        {
            if (font != null || _font != null) control.Font = font;
            if (_fore.IsEmpty) _ownFore = control.ForeColor;
            if (_back.IsEmpty) _ownBack = control.Parent != null && control.BackColor == control.Parent.BackColor ? Color.Empty : control.BackColor;
            if (!fore.IsEmpty || !_fore.IsEmpty) control.ForeColor = fore.IsEmpty ? _ownFore : fore;
            if (!back.IsEmpty || !_back.IsEmpty) control.BackColor = back.IsEmpty ? _ownBack : back;
            _font = font; _fore = fore; _back = back;
        }
    }

    /// <summary>Values of a label, check box or radio button: its text and image.</summary>
    public class LabelValues
    {
        readonly Control _owner;
        internal LabelValues(Control owner) { _owner = owner; }
        public string Text { get { return _owner.Text; } set { _owner.Text = value; } }
        public Image Image
        {
            get { return (_owner as Label)?.Image ?? (_owner as ButtonBase)?.Image; }
            set
            {
                KryptonLabel label = _owner as KryptonLabel;
                if (label != null) label.SetImage(value);
                else ((ButtonBase)_owner).Image = value;
            }
        }
    }

    public class ButtonValues : LabelValues { internal ButtonValues(ButtonBase owner) : base(owner) { } }

    /// <summary>A label that draws its image before the text, AdjacentGap apart, and shows its KryptonContextMenu on right click.</summary>
    public class KryptonLabel : Label
    {
        LabelStyle _labelStyle;
        internal readonly Applied Applied = new Applied();

        public KryptonLabel()
        {
            AutoSize = true;
            Values = new LabelValues(this);
            StateCommon.Changed += ApplyState;
            Styling.FollowPalette(this, ApplyState);
        }

        public LabelValues Values { get; }
        public PaletteContent StateCommon { get; } = new PaletteContent();
        public KryptonContextMenu KryptonContextMenu { get; set; }
        public LabelStyle LabelStyle { get { return _labelStyle; } set { _labelStyle = value; ApplyState(); } }

        int Gap { get { return StateCommon.AdjacentGap < 0 ? 3 : StateCommon.AdjacentGap; } }

        internal virtual void ApplyState()
        {
            Styling.ApplyContent(this, Applied, StateCommon, Styling.StyleFont(this, _labelStyle), PaletteContentStyle.LabelNormalControl, Color.Empty);
            if (StateCommon.ShortText.TextH == PaletteRelativeAlign.Center) TextAlign = ContentAlignment.MiddleCenter;
            Invalidate();
        }

        internal void SetImage(Image image)
        {
            Image = image;
            if (AutoSize) Size = GetPreferredSize(Size.Empty);
            Invalidate();
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            Size size = base.GetPreferredSize(proposedSize);
            return Image == null ? size : new Size(size.Width + Image.Width + Gap, Math.Max(size.Height, Image.Height + Padding.Vertical));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Image == null)
            {
                base.OnPaint(e);
                return;
            }
            Rectangle r = new Rectangle(Padding.Left, Padding.Top, ClientSize.Width - Padding.Horizontal, ClientSize.Height - Padding.Vertical);
            e.Graphics.DrawImage(Image, r.Left, r.Top + (r.Height - Image.Height) / 2, Image.Width, Image.Height);
            r.X += Image.Width + Gap;
            r.Width -= Image.Width + Gap;
            TextRenderer.DrawText(e.Graphics, Text, Font, r, Enabled ? ForeColor : SystemColors.GrayText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right && KryptonContextMenu != null)
                KryptonContextMenu.Show(this, PointToScreen(e.Location));
        }
    }

    /// <summary>A label that raises LinkClicked on click, in the link colours of its Override bags or else the palette's.</summary>
    public class KryptonLinkLabel : KryptonLabel
    {
        KryptonLinkBehavior _linkBehavior;
        bool _pressed;

        public KryptonLinkLabel()
        {
            Cursor = Cursors.Hand;
            OverrideNotVisited.Changed += ApplyState;
            OverridePressed.Changed += ApplyState;
            ApplyState();
        }

        public PaletteContent OverrideNotVisited { get; } = new PaletteContent();
        public PaletteContent OverridePressed { get; } = new PaletteContent();
        public KryptonLinkBehavior LinkBehavior { get { return _linkBehavior; } set { _linkBehavior = value; ApplyState(); } }
        public event EventHandler LinkClicked;

        internal override void ApplyState()
        {
            base.ApplyState();
            Color pressed = OverridePressed.ShortText.Color1, normal = OverrideNotVisited.ShortText.Color1;
            Color color = _pressed && !pressed.IsEmpty ? pressed : !normal.IsEmpty ? normal : StateCommon.ShortText.Color1;
            color = Styling.Text(color, PaletteContentStyle.LabelNormalControl, PaletteState.LinkNotVisitedOverride);
            Applied.Apply(this, _linkBehavior == KryptonLinkBehavior.AlwaysUnderline ? new Font(Font, Font.Style | FontStyle.Underline) : Font,
                color.IsEmpty ? SystemColors.HotTrack : color, Color.Empty);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _pressed = e.Button == MouseButtons.Left;
            ApplyState();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _pressed = false;
            ApplyState();
            base.OnMouseUp(e);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            LinkClicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class KryptonWrapLabel : Label
    {
        LabelStyle _labelStyle;
        readonly Applied _applied = new Applied();

        public KryptonWrapLabel()
        {
            AutoSize = true;
            StateCommon.Changed += ApplyState;
            Styling.FollowPalette(this, ApplyState);
        }

        public PaletteWrapLabel StateCommon { get; } = new PaletteWrapLabel();
        public LabelStyle LabelStyle { get { return _labelStyle; } set { _labelStyle = value; ApplyState(); } }

        void ApplyState()
        {
            _applied.Apply(this, StateCommon.Font ?? Styling.StyleFont(this, _labelStyle), Styling.Text(StateCommon.TextColor, PaletteContentStyle.LabelNormalControl), Color.Empty);
        }
    }

    public class KryptonButton : Button
    {
        public KryptonButton()
        {
            Applied applied = new Applied();
            Values = new ButtonValues(this);
            TextImageRelation = TextImageRelation.ImageBeforeText;
            Action apply = () => Styling.ApplyContent(this, applied, StateCommon.Content, null, PaletteContentStyle.ButtonStandalone,
                Styling.Back(StateCommon.Back.Color1, PaletteBackStyle.ButtonStandalone));
            StateCommon.Changed += apply;
            Styling.FollowPalette(this, apply);
        }

        public ButtonValues Values { get; }
        public PaletteTriple StateCommon { get; } = new PaletteTriple();
    }

    /// <summary>A text box that shows its ButtonSpecs as clickable icons at its right end.</summary>
    public class KryptonTextBox : TextBox
    {
        readonly Applied _applied = new Applied();

        public KryptonTextBox()
        {
            // The second argument keeps button spec tool tips off at all times. This stub has no
            // AllowButtonSpecToolTips, the Krypton property that turns them on (it is false by
            // default).
            ButtonSpecStrip strip = new ButtonSpecStrip(() => ButtonSpecs, () => false) { Dock = DockStyle.Right, Cursor = Cursors.Default };
            ButtonSpecs.Changed += strip.UpdateLayout;
            Controls.Add(strip);
            StateCommon.Changed += ApplyState;
            Styling.FrameOnParent(this, () => StateCommon.Border.Color1);
        }

        /// <summary>
        /// This returns the control itself, because the stub derives from TextBox. Krypton's
        /// KryptonTextBox hosts a separate inner TextBox and returns that one here.
        /// </summary>
        public TextBox TextBox { get { return this; } }
        public PaletteInputControlTriple StateCommon { get; } = new PaletteInputControlTriple();
        public ButtonSpecCollection ButtonSpecs { get; } = new ButtonSpecCollection();

        void ApplyState()
        {
            Styling.ApplyInput(this, _applied, StateCommon);
            BorderStyle = StateCommon.Border.Draw == InheritBool.False ? BorderStyle.None : BorderStyle.Fixed3D;
        }
    }

    public class KryptonComboBox : ComboBox, ISupportInitialize
    {
        public KryptonComboBox()
        {
            Applied applied = new Applied();
            StateCommon.Changed += () => Styling.ApplyInput(this, applied, StateCommon.ComboBox);
            Styling.FrameOnParent(this, () => StateCommon.ComboBox.Border.Color1);
        }

        public PaletteComboBox StateCommon { get; } = new PaletteComboBox();
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class KryptonCheckBox : CheckBox
    {
        public KryptonCheckBox()
        {
            Applied applied = new Applied();
            AutoSize = true;
            Values = new LabelValues(this);
            Styling.FollowPalette(this, () => applied.Apply(this, null, Styling.Text(Color.Empty, PaletteContentStyle.LabelNormalControl), Color.Empty));
        }

        public LabelValues Values { get; }
    }

    public class KryptonRadioButton : RadioButton
    {
        public KryptonRadioButton()
        {
            Applied applied = new Applied();
            AutoSize = true;
            Values = new LabelValues(this);
            Action apply = () => Styling.ApplyContent(this, applied, StateCommon, null, PaletteContentStyle.LabelNormalControl, Color.Empty);
            StateCommon.Changed += apply;
            Styling.FollowPalette(this, apply);
        }

        public LabelValues Values { get; }
        public PaletteContent StateCommon { get; } = new PaletteContent();
    }

    /// <summary>
    /// Here this is a bare NumericUpDown with no StateCommon and no palette styling, so it keeps
    /// the Windows Forms look. Krypton's control wraps an inner NumericUpDown and draws itself with
    /// the global palette.
    /// </summary>
    public class KryptonNumericUpDown : NumericUpDown { }

    public class KryptonPanel : Panel, ISupportInitialize
    {
        public KryptonPanel()
        {
            Applied applied = new Applied();
            Action apply = () => applied.Apply(this, null, Color.Empty,
                StateCommon.Draw == InheritBool.False ? Color.Empty : Styling.Back(StateCommon.Color1, PaletteBackStyle.PanelClient));
            StateCommon.Changed += apply;
            Styling.FollowPalette(this, apply);
        }

        public PaletteBack StateCommon { get; } = new PaletteBack();
        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>Counts the widths of children docked Top or Bottom, which Mono leaves out of a panel's preferred size.</summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            Size size = base.GetPreferredSize(proposedSize);
            foreach (Control child in Controls)
                if (child.Visible && child.AutoSize && (child.Dock == DockStyle.Top || child.Dock == DockStyle.Bottom))
                    size.Width = Math.Max(size.Width, child.PreferredSize.Width + Padding.Horizontal);
            return size;
        }
    }

    public class KryptonGroupPanel : KryptonPanel { }
    public class KryptonSplitterPanel : KryptonPanel { }

    /// <summary>A split container whose two panels are Krypton panels filling the Windows Forms ones.</summary>
    public class KryptonSplitContainer : SplitContainer
    {
        public KryptonSplitContainer()
        {
            Panel1 = new KryptonSplitterPanel { Dock = DockStyle.Fill };
            Panel2 = new KryptonSplitterPanel { Dock = DockStyle.Fill };
            base.Panel1.Controls.Add(Panel1);
            base.Panel2.Controls.Add(Panel2);
        }

        public new KryptonSplitterPanel Panel1 { get; }
        public new KryptonSplitterPanel Panel2 { get; }
    }

    /// <summary>A bordered group around its inner Panel.</summary>
    public class KryptonGroup : Control, ISupportInitialize
    {
        readonly Applied _applied = new Applied();

        public KryptonGroup()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            Panel = new KryptonGroupPanel { Dock = DockStyle.Fill };
            Controls.Add(Panel);
            StateCommon.Changed += ApplyState;
            ApplyState();
        }

        public KryptonGroupPanel Panel { get; }
        public PaletteDouble StateCommon { get; } = new PaletteDouble();
        public void BeginInit() { }
        public void EndInit() { }

        void ApplyState()
        {
            PaletteDrawBorders sides = StateCommon.Border.Sides;
            Func<PaletteDrawBorders, int> width = side => (sides & side) != 0 ? 1 : 0;
            Padding = new Padding(width(PaletteDrawBorders.Left), width(PaletteDrawBorders.Top), width(PaletteDrawBorders.Right), width(PaletteDrawBorders.Bottom));
            _applied.Apply(Panel, null, Color.Empty, StateCommon.Back.Color1);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Color color = StateCommon.Border.Color1;
            if (color.IsEmpty) color = KryptonManager.CurrentGlobalPalette.GetBorderColor1(PaletteBorderStyle.ControlClient, PaletteState.Normal);
            using (Pen pen = new Pen(color))
                RenderStandard.DrawSides(e.Graphics, pen, new Rectangle(0, 0, Width - 1, Height - 1), StateCommon.Border.Sides);
        }
    }

    /// <summary>A one-pixel line in the palette's border colour for its style.</summary>
    public class KryptonBorderEdge : Control
    {
        PaletteBorderStyle _borderStyle = PaletteBorderStyle.ControlClient;
        Orientation _orientation;

        public KryptonBorderEdge() { SetStyle(ControlStyles.ResizeRedraw, true); }

        public PaletteBorderStyle BorderStyle { get { return _borderStyle; } set { _borderStyle = value; Invalidate(); } }
        public Orientation Orientation { get { return _orientation; } set { _orientation = value; Invalidate(); } }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Color color = KryptonManager.CurrentGlobalPalette.GetBorderColor1(_borderStyle, Enabled ? PaletteState.Normal : PaletteState.Disabled);
            using (Brush brush = new SolidBrush(color))
                e.Graphics.FillRectangle(brush, 0, 0, _orientation == Orientation.Horizontal ? Width : 1, _orientation == Orientation.Horizontal ? 1 : Height);
        }
    }
}
