// Stand-in for the Krypton toolkit (ComponentFactory.Krypton.Toolkit), written from the callers: button specs (small
// clickable icons that text boxes and the navigator show) and the context menu, shown as a context menu strip.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    /// <summary>
    /// This stub keeps only the disabled image; Krypton's ButtonImageStates also holds images for
    /// other states such as normal and pressed.
    /// </summary>
    public class ButtonImageStates { public Image ImageDisabled { get; set; } }

    public class ButtonSpec : Component
    {
        Image _image;
        ButtonEnabled _enabled;
        bool _visible = true;

        internal event Action Changed;
        public Image Image { get { return _image; } set { _image = value; Changed?.Invoke(); } }
        public ButtonEnabled Enabled { get { return _enabled; } set { _enabled = value; Changed?.Invoke(); } }
        public bool Visible { get { return _visible; } set { _visible = value; Changed?.Invoke(); } }
        public string UniqueName { get; set; }
        public string ToolTipTitle { get; set; }
        public string ToolTipBody { get; set; }
        public LabelStyle ToolTipStyle { get; set; }
        public ButtonImageStates ImageStates { get; } = new ButtonImageStates();
        public event EventHandler Click;

        internal void PerformClick()
        {
            if (_enabled != ButtonEnabled.False) Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ButtonSpecAny : ButtonSpec { }

    public class ButtonSpecCollection<T> : Collection<T> where T : ButtonSpec
    {
        internal event Action Changed;
        public void AddRange(T[] specs) { foreach (T spec in specs) Add(spec); }
        void OnChanged() { Changed?.Invoke(); }
        protected override void InsertItem(int index, T spec) { base.InsertItem(index, spec); spec.Changed += OnChanged; OnChanged(); }
        protected override void RemoveItem(int index) { this[index].Changed -= OnChanged; base.RemoveItem(index); OnChanged(); }
        protected override void ClearItems() { foreach (T spec in this) spec.Changed -= OnChanged; base.ClearItems(); OnChanged(); }
    }

    public class ButtonSpecCollection : ButtonSpecCollection<ButtonSpecAny> { }

    /// <summary>Shows the visible button specs as a row of icons; a click on an enabled one raises its Click.</summary>
    internal sealed class ButtonSpecStrip : Control
    {
        const int Slot = 20, Icon = 16;
        readonly Func<IEnumerable<ButtonSpec>> _specs;
        readonly Func<bool> _showToolTips;
        readonly ToolTip _toolTip = new ToolTip();
        ButtonSpec _hover;

        internal ButtonSpecStrip(Func<IEnumerable<ButtonSpec>> specs, Func<bool> showToolTips)
        {
            _specs = specs;
            _showToolTips = showToolTips;
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.Transparent;
            UpdateLayout();
        }

        List<ButtonSpec> Shown { get { return _specs().Where(spec => spec.Visible).ToList(); } }

        internal void UpdateLayout()
        {
            int count = Shown.Count;
            Width = count * Slot;
            Visible = count > 0;
            Invalidate();
        }

        ButtonSpec At(Point point)
        {
            List<ButtonSpec> shown = Shown;
            int index = point.X / Slot;
            return index >= 0 && index < shown.Count ? shown[index] : null;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int x = 0;
            foreach (ButtonSpec spec in Shown)
            {
                bool disabled = spec.Enabled == ButtonEnabled.False || !Enabled;
                Image image = disabled && spec.ImageStates.ImageDisabled != null ? spec.ImageStates.ImageDisabled : spec.Image;
                if (image != null)
                {
                    Rectangle target = new Rectangle(x + (Slot - Icon) / 2, (Height - Icon) / 2, Icon, Icon);
                    using (ImageAttributes attributes = new ImageAttributes())
                    {
                        if (disabled && image == spec.Image) attributes.SetColorMatrix(CommonHelper.MatrixDisabled);
                        e.Graphics.DrawImage(image, target, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                    }
                }
                x += Slot;
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button == MouseButtons.Left) At(e.Location)?.PerformClick();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            ButtonSpec spec = At(e.Location);
            if (spec == _hover) return;
            _hover = spec;
            _toolTip.ToolTipTitle = spec?.ToolTipTitle ?? string.Empty;
            _toolTip.SetToolTip(this, spec != null && _showToolTips() ? spec.ToolTipBody : null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _toolTip.Dispose();
            base.Dispose(disposing);
        }
    }

    public class KryptonContextMenuCollection : Collection<KryptonContextMenuItemBase>
    {
        public void AddRange(KryptonContextMenuItemBase[] items) { foreach (KryptonContextMenuItemBase item in items) Add(item); }
    }

    public abstract class KryptonContextMenuItemBase : Component
    {
        internal abstract void AddTo(ToolStripItemCollection items);
    }

    public class KryptonContextMenuItem : KryptonContextMenuItemBase
    {
        public string Text { get; set; }
        public Image Image { get; set; }
        public event EventHandler Click;

        internal override void AddTo(ToolStripItemCollection items)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(Text, Image);
            item.Click += (s, e) => Click?.Invoke(this, EventArgs.Empty);
            items.Add(item);
        }
    }

    /// <summary>A group of menu items, set apart from the groups before it by a separator.</summary>
    public class KryptonContextMenuItems : KryptonContextMenuItemBase
    {
        public KryptonContextMenuCollection Items { get; } = new KryptonContextMenuCollection();

        internal override void AddTo(ToolStripItemCollection items)
        {
            if (items.Count > 0) items.Add(new ToolStripSeparator());
            foreach (KryptonContextMenuItemBase item in Items) item.AddTo(items);
        }
    }

    /// <summary>A context menu built from its items each time it is shown, in the global palette's menu colours.</summary>
    public class KryptonContextMenu : Component
    {
        ContextMenuStrip _strip;

        public object Caller { get; private set; }
        public KryptonContextMenuCollection Items { get; } = new KryptonContextMenuCollection();
        public event CancelEventHandler Opening;

        internal void Show(Control caller, Point screenLocation)
        {
            Caller = caller;
            CancelEventArgs e = new CancelEventArgs();
            Opening?.Invoke(this, e);
            if (e.Cancel) return;
            if (_strip == null) _strip = new ContextMenuStrip();
            _strip.Renderer = new ToolStripProfessionalRenderer(new KryptonColorTable(KryptonManager.CurrentGlobalPalette));
            _strip.Items.Clear();
            foreach (KryptonContextMenuItemBase item in Items) item.AddTo(_strip.Items);
            _strip.Show(screenLocation);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _strip?.Dispose();
            base.Dispose(disposing);
        }
    }
}
