/*
 * Builds a contextual PowerPoint ribbon tab with an edit button and a drop-down, and drives both
 * from the current shape selection. BuildRibbon must run once before anything else, because
 * ApplyToShapes does nothing until the tab exists. ApplyToShapes then shows or hides the tab and
 * refills the drop-down from the TabShapes helper. The button opens EditRibbonTabsForm and writes
 * the edited texts back into the shapes, adding or removing item shapes and laying them out again.
 * The drop-down selects an item shape, with the click and completion events raised around the
 * change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.MSO;
using Lantevex.QuataTor.App.Common;
using Lantevex.QuataTor.App.StencilManager.StencilOptions;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

internal sealed partial class ColorRibbonModule : IRibbonHost
{
    /// <summary>
    /// ribbonMasterCtrl doubles as the "already built" flag, as BuildRibbon throws once it is set
    /// and ApplyToShapes returns while it is null.
    /// </summary>
    private ADXRibbonTab ribbonMasterCtrl;
    private ADXRibbonButton m_ribbonButton1;
    private ADXRibbonDropDown m_ribbonComboBox1;
    /// <summary>
    /// Backs AddClickHandler/RemoveClickHandler; it is raised only from OnBeforeSelect, that is,
    /// before a drop-down selection, and never from the edit button.
    /// </summary>
    private EventHandler executing;

    public ColorRibbonModule()
    {
    }

    public event EventHandler Executed;

    public void AddClickHandler(EventHandler handler)
    {
        executing += handler;
    }

    public void RemoveClickHandler(EventHandler handler)
    {
        executing -= handler;
    }

    public void AddCompletedHandler(EventHandler handler)
    {
        Executed += handler;
    }

    public void RemoveCompletedHandler(EventHandler handler)
    {
        Executed -= handler;
    }

    /// <summary>
    /// Creates the button, separator, drop-down, group and tab inside the given container; a second
    /// call on the same instance throws because ribbonMasterCtrl is already set.
    /// </summary>
    public void BuildRibbon(IContainer container, ImageList imageList1)
    {
        if (ribbonMasterCtrl != null)
        {
            throw new ApplicationException("ErrorRibbonMasterControlNotNull");
        }

        this.m_ribbonButton1 = new ADXRibbonButton(container);
        m_ribbonButton1.Caption = "EditButtonCaption";
        // Each Id gets a fresh GUID with its hyphens stripped, leaving 32 hex digits, so ids from
        // separate builds or modules never collide.
        m_ribbonButton1.Id = "ADXRibbonButton_RibbonTabShapes_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        // Image index 0 of imageList1 is the initial picture; OnPropertyChanging replaces the
        // value whenever the ribbon asks for the image.
        m_ribbonButton1.Image = 0;
        m_ribbonButton1.ImageList = imageList1;
        m_ribbonButton1.ImageTransparentColor = Color.Transparent;
        m_ribbonButton1.Ribbons = ADXRibbons.msrPowerPointPresentation;
        m_ribbonButton1.Size = ADXRibbonXControlSize.Large;
        // Starts disabled; ApplyToShapes enables it once a selection passes IsValidStencil.
        m_ribbonButton1.Enabled = false;
        m_ribbonButton1.OnClick += ribbonButton_OnClick;
        m_ribbonButton1.PropertyChanging += OnPropertyChanging;

        var ribbonSeparator1 = new ADXRibbonSeparator(container);
        ribbonSeparator1.Id = "ADXRibbonSeparator_RibbonTabShapes_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        ribbonSeparator1.Ribbons = ADXRibbons.msrPowerPointPresentation;
        this.m_ribbonComboBox1 = new ADXRibbonDropDown(container);
        m_ribbonComboBox1.Caption = "SectionLabel";
        m_ribbonComboBox1.Id = "ADXRibbonComboBox_RibbonTabShapes_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        m_ribbonComboBox1.ImageTransparentColor = Color.Transparent;
        m_ribbonComboBox1.Ribbons = ADXRibbons.msrPowerPointPresentation;
        // Set while the list is still empty; ApplyToShapes replaces it after filling the items.
        m_ribbonComboBox1.SelectedItemIndex = 0;
        m_ribbonComboBox1.OnAction += ribbonComboBox_OnAction;

        var ribbonTabShapesGroup2 = new ADXRibbonGroup(container);
        ribbonTabShapesGroup2.Caption = "EditRibbonTabShapesCaption";
        ribbonTabShapesGroup2.Id = "ADXRibbonGroup_RibbonTabShapes_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        ribbonTabShapesGroup2.ImageTransparentColor = Color.Transparent;
        ribbonTabShapesGroup2.Ribbons = ADXRibbons.msrPowerPointPresentation;
        ribbonTabShapesGroup2.Controls.Add(this.m_ribbonButton1);
        ribbonTabShapesGroup2.Controls.Add(ribbonSeparator1);
        ribbonTabShapesGroup2.Controls.Add(this.m_ribbonComboBox1);

        ribbonMasterCtrl = new ADXRibbonTab(container);
        ribbonMasterCtrl.Caption = "RibbonTabShapesCaption";
        // On major version 15 the tab caption is shown upper-cased; other versions keep it as
        // given.
        if (VersionManager.PowerPointMajorVersion == 15)
        {
            ribbonMasterCtrl.Caption = ribbonMasterCtrl.Caption.ToUpperInvariant();
        }

        // The tab belongs to the "StencilShapeContext" context and starts hidden; only
        // ApplyToShapes makes it visible.
        ribbonMasterCtrl.Context = "StencilShapeContext";
        ribbonMasterCtrl.Controls.Add(ribbonTabShapesGroup2);
        ribbonMasterCtrl.Id = "ADXRibbonTab_RibbonTabShapes_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        ribbonMasterCtrl.Ribbons = ADXRibbons.msrPowerPointPresentation;
        ribbonMasterCtrl.Visible = false;
    }

    /// <summary>
    /// Refreshes the tab for a new selection: valid stencil shapes enable the button, rebuild the
    /// drop-down and show the tab, and anything else hides it.
    /// </summary>
    public void ApplyToShapes(PowerPoint.ShapeRange shapes)
    {
        if (ribbonMasterCtrl == null)
        {
            return;
        }

        using (var helper = new TabShapes(shapes))
        {
            if (helper.IsValidStencil())
            {
                m_ribbonButton1.Enabled = true;
                // Walks back to front so RemoveAt(i) never shifts an index still to be visited,
                // and disposes each item before dropping it from the list.
                for (int i = m_ribbonComboBox1.Items.Count - 1; i >= 0; i--)
                {
                    m_ribbonComboBox1.Items[i].Dispose();
                    m_ribbonComboBox1.Items.RemoveAt(i);
                }

                foreach (PowerPoint.Shape shape in helper.GetItems())
                {
                    string text = ShapeHelper.GetShapeText(shape);
                    var item = new ADXRibbonItem(m_ribbonComboBox1.Container);
                    // GetShapeText trims and returns empty for shapes without text, so such items
                    // appear as "(Untitled)".
                    item.Caption = text != string.Empty ? text : "(Untitled)";
                    item.Id = "ADXRibbonItem_RibbonTabShapes_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
                    item.ImageTransparentColor = Color.Transparent;
                    m_ribbonComboBox1.Items.Add(item);
                }

                // The selection index is the position of GetSelectedItem within GetItems; IndexOf
                // yields -1 when that shape is not in the list.
                m_ribbonComboBox1.SelectedItemIndex = helper.GetItems().IndexOf(helper.GetSelectedItem());
                ribbonMasterCtrl.Visible = true;
            }
            else
            {
                ribbonMasterCtrl.Visible = false;
            }
        }
    }

    /// <summary>
    /// Raises the click handlers, if any, just before a drop-down selection is applied.
    /// </summary>
    protected void OnBeforeSelect()
    {
        if (executing != null)
        {
            this.executing(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Raises Executed after a drop-down selection, including when the selection step threw.
    /// </summary>
    protected void OnAfterSelect()
    {
        if (Executed != null)
        {
            this.Executed(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Re-reads the current selection rather than reusing ApplyToShapes state, and lets the user
    /// edit the file-tab text and the item texts in a modal dialog.
    /// </summary>
    private void ribbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
        PowerPoint.ShapeRange selection = ShapeSource.GetSelectedShapes();
        if (selection != null)
        {
            try
            {
                using (var helper = new TabShapes(selection))
                {
                    if (helper.IsValidStencil())
                    {
                        string text = ShapeHelper.GetShapeText(helper.GetFileTab());
                        var items = new List<string>();
                        foreach (PowerPoint.Shape item in helper.GetItems())
                        {
                            items.Add(ShapeHelper.GetShapeText(item));
                        }

                        int selectedIndex = helper.GetItems().IndexOf(helper.GetSelectedItem());
                        using (EditRibbonTabsForm form = new EditRibbonTabsForm(
                            text,
                            items.ToArray(),
                            selectedIndex
                        ))
                        {
                            if (form.ShowDialog() == DialogResult.OK)
                            {
                                ShapeHelper.SetShapeText(helper.GetFileTab(), form.FileTabText);
                                string[] formTexts = form.TabTexts;
                                // Existing item shapes get their text overwritten and extra
                                // entries create new shapes; e.g. 3 shapes and 5 form texts set
                                // indices 0–2 and add two items.
                                for (int i = 0; i < formTexts.Length; i++)
                                {
                                    if (i < helper.GetItems().Count)
                                    {
                                        ShapeHelper.SetShapeText(helper.GetItems()[i], formTexts[i]);
                                    }
                                    else
                                    {
                                        helper.AddItem(formTexts[i]);
                                    }
                                }

                                // Drops surplus shapes when the form returned fewer texts; e.g. 3
                                // shapes and 2 texts remove the last one.
                                while (helper.GetItems().Count > formTexts.Length)
                                {
                                    helper.RemoveLastItem();
                                }

                                // Chains the items left to right starting after the file tab; e.g.
                                // a file tab at Left 10 with Width 50 puts the first item at Left
                                // 63.72.
                                PowerPoint.Shape prev = helper.GetFileTab();
                                foreach (PowerPoint.Shape shape in helper.GetItems())
                                {
                                    // Set padding to 3.72f
                                    shape.Left = prev.Left + prev.Width + 3.72f;
                                    prev = shape;
                                }

                                // Selection follows the index chosen in the dialog, counted
                                // against the item list after the adds and removals above.
                                helper.SelectItem(helper.GetItems()[form.SelectedTabIndex]);

                                PowerPoint.Shape gallery = helper.GetGallery();
                                // The gallery only ever grows: its right edge is pushed out to the
                                // last item's right edge; e.g. gallery Left 0, Width 200 and last
                                // edge 250 give Width 250.
                                if ((gallery.Left + gallery.Width) < (prev.Left + prev.Width))
                                {
                                    gallery.Width = (prev.Left + prev.Width) - gallery.Left;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // The selection COM object is released even when the dialog or the shape edits
                // throw.
                ComHelper.ReleaseComObject(selection);
            }
        }
    }

    /// <summary>
    /// Supplies the button image on request, choosing the legacy image for versions below 15.
    /// </summary>
    private void OnPropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
    {
        if (e.PropertyType == ADXRibbonControlPropertyType.Image)
        {
            if (VersionManager.PowerPointMajorVersion < 15)
            {
                e.Value = PropertyValues.ColorButtonImageLegacy();
                return;
            }

            e.Value = PropertyValues.ColorButtonImage();
        }
    }

    private void ribbonComboBox_OnAction(object sender, IRibbonControl control, string id, int index)
    {
        // A negative index means no item was chosen, so nothing happens.
        if (index < 0)
        {
            return;
        }

        String tabName = m_ribbonComboBox1.Items[index].AsRibbonItem.Caption;

        PowerPoint.ShapeRange selection = ShapeSource.GetSelectedShapes();
        if (selection != null)
        {
            try
            {
                using (var helper = new TabShapes(selection))
                {
                    if (helper.IsValidStencil())
                    {
                        // Guards against a drop-down index beyond the current item shapes, since
                        // the selection is read again here.
                        if (helper.GetItems().Count > index)
                        {
                            // Executed is raised in a finally block, so completion handlers run
                            // even when SelectItem throws.
                            OnBeforeSelect();
                            try
                            {
                                helper.SelectItem(helper.GetItems()[index]);
                            }
                            finally
                            {
                                OnAfterSelect();
                            }
                        }
                    }
                }
            }
            finally
            {
                ComHelper.ReleaseComObject(selection);
            }
        }
    }

    #region Private Classes

    private sealed partial class TabShapes : IDisposable
    {
        private PowerPoint.Shape gallery = null;
        private IList<PowerPoint.Shape> items = new List<PowerPoint.Shape>();
        private PowerPoint.Shape selected = null;
        private PowerPoint.Shape first = null;
        private PowerPoint.Shape padding = null;
        private static Func<PowerPoint.Shape, float> Right;

        /// <summary>
        /// Construction delegates to Init and Dispose to Release, and every caller wraps the helper
        /// in a using block so Release runs after each use.
        /// </summary>
        public TabShapes(PowerPoint.ShapeRange shapes)
        {
            Init(shapes);
        }

        public void Dispose()
        {
            Release();
        }
    }

    #endregion Private Classes
}
