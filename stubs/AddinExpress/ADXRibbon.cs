// Stand-in for Add-in Express (AddinExpress.MSO): ribbon components kept as data. A host reads a tab's
// Controls in order, asks each control for its image (PropertyChanging) and clicks or selects one.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    [Flags] public enum ADXRibbons { msrPowerPointPresentation = 1, PowerPointShape = 2 }
    public enum ADXRibbonXControlSize { Regular, Large, ADXRibbonXControlSizeLarge = Large }
    public enum ADXRibbonControlPropertyType { Image, adxpLargeImage }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
    }

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXRibbonOnActionSelected_EventHandler(object sender, IRibbonControl control, string selectedId, int selectedIndex);
    public delegate void ADXRibbonPropertyChanging_EventHandler(object sender, ADXRibbonPropertyChangingEventArgs e);

    public class ADXRibbonPropertyChangingEventArgs : EventArgs
    {
        public ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType propertyType, object value)
        {
            PropertyType = propertyType;
            Value = value;
        }

        public ADXRibbonControlPropertyType PropertyType { get; }
        public object Value { get; set; }
    }

    public class ADXRibbonControlCollection : CollectionBase
    {
        public Component this[int index] => (Component)List[index];
        public int Add(Component control) => List.Add(control);
        public void Remove(Component control) => List.Remove(control);
    }

    public class ADXRibbonItemCollection : CollectionBase
    {
        public ADXRibbonItem this[int index] => (ADXRibbonItem)List[index];
        public int Add(ADXRibbonItem item) => List.Add(item);
    }

    public class ADXRibbonCustomControl : Component
    {
        public ADXRibbonCustomControl(IContainer container) { container?.Add(this); }

        public string Id { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public bool Visible { get; set; } = true;

        public event ADXRibbonPropertyChanging_EventHandler PropertyChanging;

        /// <summary>The value the ribbon shows for a property: the given one, or what the add-in supplies instead.</summary>
        public object RaisePropertyChanging(ADXRibbonControlPropertyType propertyType, object value)
        {
            var e = new ADXRibbonPropertyChangingEventArgs(propertyType, value);
            ADXAddinModule.Fire(() => PropertyChanging?.Invoke(this, e));
            return e.Value;
        }

        protected IRibbonControl AsControl(object context) => new RibbonControl { Id = Id, Context = context };

        private class RibbonControl : IRibbonControl
        {
            public string Id { get; set; }
            public object Context { get; set; }
        }
    }

    public class ADXRibbonTab : ADXRibbonCustomControl
    {
        public ADXRibbonTab(IContainer container) : base(container) { }
        public string Caption { get; set; }
        public string Context { get; set; }
        public ADXRibbonControlCollection Controls { get; } = new ADXRibbonControlCollection();
    }

    public class ADXRibbonGroup : ADXRibbonCustomControl
    {
        public ADXRibbonGroup(IContainer container) : base(container) { }
        public string Caption { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXRibbonControlCollection Controls { get; } = new ADXRibbonControlCollection();
    }

    public class ADXRibbonButton : ADXRibbonCustomControl
    {
        public ADXRibbonButton(IContainer container) : base(container) { }
        public string Caption { get; set; }
        public bool Enabled { get; set; } = true;
        public int Image { get; set; } = -1;
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public string SuperTip { get; set; }
        public bool ToggleButton { get; set; }
        public bool Pressed { get; set; }

        public event ADXRibbonOnAction_EventHandler OnClick;

        /// <summary>The image from ImageList, or the one the add-in supplies through PropertyChanging.</summary>
        public object GetImage() => RaisePropertyChanging(ADXRibbonControlPropertyType.Image,
            ImageList != null && Image >= 0 && Image < ImageList.Images.Count ? ImageList.Images[Image] : null);

        /// <summary>A click in the ribbon: a toggle button flips Pressed first; a disabled or hidden button does nothing.</summary>
        public void Click(object context = null)
        {
            if (!Enabled || !Visible) return;
            if (ToggleButton) Pressed = !Pressed;
            ADXAddinModule.Fire(() => OnClick?.Invoke(this, AsControl(context), ToggleButton && Pressed));
        }
    }

    public class ADXRibbonSeparator : ADXRibbonCustomControl
    {
        public ADXRibbonSeparator(IContainer container) : base(container) { }
    }

    public class ADXRibbonMenuSeparator : ADXRibbonCustomControl
    {
        public ADXRibbonMenuSeparator(IContainer container) : base(container) { }
        public string Caption { get; set; }
    }

    public class ADXRibbonDropDown : ADXRibbonCustomControl
    {
        public ADXRibbonDropDown(IContainer container) : base(container) { }
        public string Caption { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXRibbonItemCollection Items { get; } = new ADXRibbonItemCollection();
        public int SelectedItemIndex { get; set; }

        public event ADXRibbonOnActionSelected_EventHandler OnAction;

        /// <summary>The user picks an item in the ribbon.</summary>
        public void Select(int index, object context = null)
        {
            SelectedItemIndex = index;
            ADXAddinModule.Fire(() => OnAction?.Invoke(this, AsControl(context), Items[index].Id, index));
        }
    }

    public class ADXRibbonItem : Component
    {
        public ADXRibbonItem(IContainer container) { container?.Add(this); }
        public string Caption { get; set; }
        public string Id { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXRibbonItem AsRibbonItem => this;
    }

    public class ADXRibbonContextMenu : Component
    {
        public ADXRibbonContextMenu(IContainer container) { container?.Add(this); }
        public StringCollection ContextMenuNames { get; } = new StringCollection();
        public ADXRibbonControlCollection Controls { get; } = new ADXRibbonControlCollection();
        public ADXRibbons Ribbons { get; set; }
    }
}
