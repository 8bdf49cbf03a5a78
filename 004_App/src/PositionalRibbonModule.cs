/*
 * Builds a hidden PowerPoint shape ribbon tab with insert and delete buttons, a separator and a
 * drop-down of shapes. These are driven by a ShapeListState built for the ButtonPosition given to
 * the constructor. ApplyToShapes enables the buttons based on the shape count, refills the
 * drop-down with each shape's text and selects the current shape. Insert, delete and drop-down
 * picks each read the live selection, build a fresh state and run the action between the first and
 * second action notifications. Once the action starts, those two notifications are raised as a
 * pair. BuildRibbon must run once before ApplyToShapes does anything.
 */
using AddinExpress.MSO;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Lantevex.QuataTor.App.Common;
using Lantevex.QuataTor.App.Localization;
using Lantevex.QuataTor.Common;

internal sealed partial class PositionalRibbonModule : IRibbonHost
{
    /// <summary>
    /// Fixed for the object's lifetime and passed to every ShapeListState this class creates.
    /// </summary>
    private ButtonPosition position;

    /// <summary>
    /// Null until BuildRibbon runs; both BuildRibbon and ApplyToShapes check it.
    /// </summary>
    private ADXRibbonTab tab;

    private ADXRibbonButton insertButton;

    private ADXRibbonButton deleteButton;

    private ADXRibbonDropDown shapeDropDown;

    /// <summary>
    /// Raised before each action. AddClickHandler and RemoveClickHandler edit it.
    /// </summary>
    private EventHandler firstActionHandler;

    /// <summary>
    /// Raised after each action, even if the action throws. AddCompletedHandler and
    /// RemoveCompletedHandler edit it.
    /// </summary>
    private EventHandler secondActionHandler;

    /// <summary>
    /// The value is stored without checks. A position other than Left, Center or Right only fails
    /// later, when a ShapeListState is constructed.
    /// </summary>
    public PositionalRibbonModule(ButtonPosition mCompatibilityMode)
    {
        position = mCompatibilityMode;
    }

    /// <summary>
    /// Compare-and-swap loop: it publishes the combined delegate only if the field still equals the
    /// snapshot, and otherwise retries, so concurrent subscriptions are not lost.
    /// </summary>
    public void AddClickHandler(EventHandler handler)
    {
        EventHandler eventHandler = firstActionHandler;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
            eventHandler = Interlocked.CompareExchange(ref firstActionHandler, value, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    /// <summary>
    /// Same loop using Delegate.Remove. Removing the last handler leaves the field null.
    /// </summary>
    public void RemoveClickHandler(EventHandler handler)
    {
        EventHandler eventHandler = firstActionHandler;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
            eventHandler = Interlocked.CompareExchange(ref firstActionHandler, value, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    /// <summary>
    /// Same pattern as AddClickHandler, applied to secondActionHandler.
    /// </summary>
    public void AddCompletedHandler(EventHandler handler)
    {
        EventHandler eventHandler = secondActionHandler;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
            eventHandler = Interlocked.CompareExchange(ref secondActionHandler, value, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    /// <summary>
    /// Same pattern as RemoveClickHandler, applied to secondActionHandler.
    /// </summary>
    public void RemoveCompletedHandler(EventHandler handler)
    {
        EventHandler eventHandler = secondActionHandler;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
            eventHandler = Interlocked.CompareExchange(ref secondActionHandler, value, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    public void BuildRibbon(IContainer container, ImageList images)
    {
        if (tab != null)
        {
            // Building twice would create duplicate tabs, so the call is refused once the tab
            // exists.
            throw new ApplicationException("Object is in use: Unable to re-initialize the form.");
        }
        insertButton = new ADXRibbonButton(container);
        // "(" becomes a space and ")" is removed, so "Insert(New)" becomes "Insert New".
        insertButton.Caption = QuataTorStrings.ModificationGroup_InsertButton.Replace("(", " ").Replace(")", string.Empty);
        // Each control id is a fresh GUID with hyphens stripped, which keeps ids unique.
        insertButton.Id = "ctrlid_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        insertButton.Image = 0;
        insertButton.ImageList = images;
        insertButton.ImageTransparentColor = Color.Transparent;
        insertButton.Ribbons = ADXRibbons.PowerPointShape;
        insertButton.Size = ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
        // Both buttons start disabled. Only ApplyToShapes enables them, based on the shape count.
        insertButton.Enabled = false;
        insertButton.OnClick += OnInsertClick;
        insertButton.PropertyChanging += OnInsertPropertyChanging;
        deleteButton = new ADXRibbonButton(container);
        deleteButton.Caption = QuataTorStrings.ModificationGroup_DeleteButton.Replace("(", " ").Replace(")", string.Empty);
        deleteButton.Id = "ctrlid_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        deleteButton.Image = 0;
        deleteButton.ImageList = images;
        deleteButton.ImageTransparentColor = Color.Transparent;
        deleteButton.Ribbons = ADXRibbons.PowerPointShape;
        deleteButton.Size = ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
        deleteButton.Enabled = false;
        deleteButton.OnClick += OnDeleteClick;
        deleteButton.PropertyChanging += OnDeletePropertyChanging;
        ADXRibbonSeparator separator = new ADXRibbonSeparator(container);
        separator.Id = "sepid_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        separator.Ribbons = ADXRibbons.PowerPointShape;
        shapeDropDown = new ADXRibbonDropDown(container);
        // The caption is a placeholder, and SelectedItemIndex is set before any items exist.
        // ApplyToShapes replaces both the items and the index.
        shapeDropDown.Caption = QuataTorStrings.UnknownName;
        shapeDropDown.Id = "ddid_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        shapeDropDown.ImageTransparentColor = Color.Transparent;
        shapeDropDown.Ribbons = ADXRibbons.PowerPointShape;
        shapeDropDown.SelectedItemIndex = 0;
        // OnAction reports the chosen item's index, which OnShapeSelected maps back to the state's
        // shape list.
        shapeDropDown.OnAction += OnShapeSelected;
        ADXRibbonGroup group = new ADXRibbonGroup(container);
        group.Caption = QuataTorStrings.ModificationGroup;
        group.Id = "grpid_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        group.ImageTransparentColor = Color.Transparent;
        group.Ribbons = ADXRibbons.PowerPointShape;
        group.Controls.Add(insertButton);
        group.Controls.Add(deleteButton);
        group.Controls.Add(separator);
        group.Controls.Add(shapeDropDown);
        tab = new ADXRibbonTab(container);
        tab.Caption = QuataTorStrings.TabTitle;
        // The caption is uppercased only for major version 15.
        if (VersionManager.PowerPointMajorVersion == 15)
        {
            tab.Caption = tab.Caption.ToUpperInvariant();
        }
        tab.Context = "QuataTor";
        tab.Controls.Add(group);
        tab.Id = "tabid_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        tab.Ribbons = ADXRibbons.PowerPointShape;
        // Hidden until ApplyToShapes finds a valid state.
        tab.Visible = false;
    }

    protected void RaiseFirstAction()
    {
        if (firstActionHandler != null)
        {
            firstActionHandler(this, EventArgs.Empty);
        }
    }

    protected void RaiseSecondAction()
    {
        if (secondActionHandler != null)
        {
            secondActionHandler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Uses the current selection rather than the range last seen by ApplyToShapes. Returns quietly
    /// if there is no selection or the state is invalid.
    /// </summary>
    private void OnInsertClick(object sender, IRibbonControl control, bool pressed)
    {
        ShapeRange selection = ShapeSource.GetSelectedShapes();
        if (selection == null)
        {
            return;
        }
        try
        {
            using (ShapeListState state = new ShapeListState(position, selection))
            {
                if (!state.IsValid())
                {
                    // Returning here still disposes the state and releases the selection through
                    // the enclosing using and finally, but it raises neither notification.
                    return;
                }
                RaiseFirstAction();
                try
                {
                    state.InsertShape();
                }
                finally
                {
                    // In finally, so subscribers get the second notification even if InsertShape
                    // throws.
                    RaiseSecondAction();
                }
            }
        }
        finally
        {
            // Released on every path, after the state is disposed.
            ComHelper.ReleaseComObject(selection);
        }
    }

    /// <summary>
    /// Same flow as OnInsertClick, but calls DeleteShape.
    /// </summary>
    private void OnDeleteClick(object sender, IRibbonControl control, bool pressed)
    {
        ShapeRange selection = ShapeSource.GetSelectedShapes();
        if (selection == null)
        {
            return;
        }
        try
        {
            using (ShapeListState state = new ShapeListState(position, selection))
            {
                if (!state.IsValid())
                {
                    return;
                }
                RaiseFirstAction();
                try
                {
                    state.DeleteShape();
                }
                finally
                {
                    RaiseSecondAction();
                }
            }
        }
        finally
        {
            ComHelper.ReleaseComObject(selection);
        }
    }

    /// <summary>
    /// Supplies the insert image: add below version 15, addsync from 15 on.
    /// </summary>
    private void OnInsertPropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs args)
    {
        if (args.PropertyType == ADXRibbonControlPropertyType.adxpLargeImage)
        {
            if (VersionManager.PowerPointMajorVersion < 15)
            {
                args.Value = PropertyValues.add;
            }
            else
            {
                args.Value = PropertyValues.addsync;
            }
        }
    }

    /// <summary>
    /// Supplies the delete image: delete below version 15, deletesync from 15 on.
    /// </summary>
    private void OnDeletePropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs args)
    {
        if (args.PropertyType == ADXRibbonControlPropertyType.adxpLargeImage)
        {
            if (VersionManager.PowerPointMajorVersion < 15)
            {
                args.Value = PropertyValues.delete;
            }
            else
            {
                args.Value = PropertyValues.deletesync;
            }
        }
    }

    private void OnShapeSelected(object sender, IRibbonControl control, string selectedId, int selectedIndex)
    {
        // A negative index means no item was chosen, so nothing happens.
        if (selectedIndex < 0)
        {
            return;
        }
        ShapeRange selection = ShapeSource.GetSelectedShapes();
        if (selection == null)
        {
            return;
        }
        try
        {
            using (ShapeListState state = new ShapeListState(position, selection))
            {
                // The list is rebuilt from the live selection and can differ from the drop-down's
                // items. An out-of-range index is ignored: with 3 shapes, index 3 does nothing.
                if (!state.IsValid() || state.GetShapes().Count <= selectedIndex)
                {
                    return;
                }
                RaiseFirstAction();
                try
                {
                    // The index maps to the same position in GetShapes as the one ApplyToShapes
                    // used to fill the items.
                    state.Select(state.GetShapes()[selectedIndex]);
                }
                finally
                {
                    RaiseSecondAction();
                }
            }
        }
        finally
        {
            ComHelper.ReleaseComObject(selection);
        }
    }

    public void ApplyToShapes(ShapeRange shapes)
    {
        // Before BuildRibbon there are no controls, so the call does nothing.
        if (tab == null)
        {
            return;
        }
        // A new state is built from the given range and disposed when the block ends.
        using (ShapeListState state = new ShapeListState(position, shapes))
        {
            if (state.IsValid())
            {
                // At most 20 shapes allow insert, and at least 2 allow delete. With 20 shapes
                // insert is off; with 1 shape delete is off; with 2 to 19 both are on.
                insertButton.Enabled = state.GetShapes().Count < 20;
                deleteButton.Enabled = state.GetShapes().Count > 1;
                // Items are removed from the end so the remaining indices stay valid. Each item is
                // disposed before it is removed from the collection.
                for (int index = shapeDropDown.Items.Count - 1; index >= 0; index--)
                {
                    shapeDropDown.Items[index].Dispose();
                    shapeDropDown.Items.RemoveAt(index);
                }
                foreach (Shape item in state.GetShapes())
                {
                    string text = ShapeHelper.GetShapeText(item);
                    ADXRibbonItem dropDownItem = new ADXRibbonItem(shapeDropDown.Container);
                    // Shapes with empty text are listed as "<?>" so that no item is blank.
                    dropDownItem.Caption = ((text != string.Empty) ? text : "<?>");
                    dropDownItem.Id = "itmid_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
                    dropDownItem.ImageTransparentColor = Color.Transparent;
                    shapeDropDown.Items.Add(dropDownItem);
                }
                // IndexOf returns -1 when the current shape is not in the list.
                shapeDropDown.SelectedItemIndex = state.GetShapes().IndexOf(state.GetCurrentShape());
                tab.Visible = true;
            }
            else
            {
                tab.Visible = false;
            }
        }
    }

    private sealed partial class ShapeListState : IDisposable
    {
        /// <summary>
        /// The position this state was built for, copied from the module.
        /// </summary>
        private ButtonPosition mode;

        private Shape currentShape;

        private Shape anchorShape;

        /// <summary>
        /// Starts empty and is replaced in the constructor according to the mode.
        /// </summary>
        private string tag = string.Empty;

        /// <summary>
        /// Starts as an empty list, so it is never null when Load runs.
        /// </summary>
        private IList<Shape> shapes = new List<Shape>();

        public ShapeListState(ButtonPosition mode, ShapeRange range)
        {
            this.mode = mode;
            // Only Left, Center and Right are accepted. Any other value throws ArgumentException
            // before Load runs.
            if (mode == ButtonPosition.Left)
            {
                tag = StringTable.Get(-715883664);
            }
            else if (mode == ButtonPosition.Center)
            {
                tag = StringTable.Get(-715883388);
            }
            else if (mode == ButtonPosition.Right)
            {
                tag = StringTable.Get(-715883347);
            }
            else
            {
                throw new ArgumentException(StringTable.Get(-715883344), StringTable.Get(-715883312));
            }
            // Load runs only after the mode and tag have been set.
            Load(range);
        }

        /// <summary>
        /// Dispose calls Release, so each state is used inside a using block.
        /// </summary>
        public void Dispose()
        {
            Release();
        }
    }
}
