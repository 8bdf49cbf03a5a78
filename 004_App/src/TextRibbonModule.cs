/*
 * Builds a contextual PowerPoint ribbon tab holding a single toggle button and keeps the button in
 * step with the selected shapes. BuildRibbon must run once first; until then ApplyToShapes does
 * nothing. ApplyToShapes shows the tab only for selections the ShapeSelection helper accepts and
 * copies the helper's pressed state onto the button. A click passes the new pressed state to the
 * helper, with the click handlers raised before the change and Executed after it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.MSO;
using Lantevex.QuataTor.App.Common;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

internal sealed partial class TextRibbonModule : IRibbonHost
{
    /// <summary>
    /// ribbonMasterCtrl doubles as the "already built" flag. BuildRibbon throws once it is set,
    /// and ApplyToShapes does nothing while it is still null.
    /// </summary>
    private ADXRibbonTab ribbonMasterCtrl;
    private ADXRibbonButton m_ribbonButton1;
    /// <summary>
    /// Backs AddClickHandler/RemoveClickHandler and is raised by OnBeforeToggle right before the
    /// shapes change.
    /// </summary>
    private EventHandler executing;

    public TextRibbonModule()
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
    /// Creates the toggle button, its group and the hidden tab in the container; a second call
    /// throws because ribbonMasterCtrl is already set.
    /// </summary>
    public void BuildRibbon(IContainer container, ImageList imageList1)
    {
        if (ribbonMasterCtrl != null)
        {
            throw new ApplicationException("ErrorRibbonMasterControlNotNull");
        }

        this.m_ribbonButton1 = new ADXRibbonButton(container);
        m_ribbonButton1.Caption = "CreateRibbonButtonCaption";
        m_ribbonButton1.Id = "ADXRibbonButton_StandardShapes_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        // As a toggle button it passes its new pressed state to OnClick, which hands it on to
        // SetShapes.
        m_ribbonButton1.ToggleButton = true;
        m_ribbonButton1.Image = 0;
        m_ribbonButton1.ImageList = imageList1;
        m_ribbonButton1.ImageTransparentColor = Color.Transparent;
        m_ribbonButton1.Ribbons = ADXRibbons.msrPowerPointPresentation;
        m_ribbonButton1.Size = ADXRibbonXControlSize.Large;
        m_ribbonButton1.Enabled = true;
        m_ribbonButton1.OnClick += ribbonButton_OnClick;
        m_ribbonButton1.PropertyChanging += ribbonButton_PropertyChanging;

        var standardShapesGroup1 = new ADXRibbonGroup(container);
        standardShapesGroup1.Caption = "CreateRibbonTabCategoryCaption";
        standardShapesGroup1.Id = "ADXRibbonGroup_StandardShapes_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        standardShapesGroup1.ImageTransparentColor = Color.Transparent;
        standardShapesGroup1.Ribbons = ADXRibbons.msrPowerPointPresentation;
        standardShapesGroup1.Controls.Add(this.m_ribbonButton1);

        ribbonMasterCtrl = new ADXRibbonTab(container);
        ribbonMasterCtrl.Caption = "StandardShapesCaption";
        // On major version 15 the tab caption is shown upper-cased.
        if (VersionManager.PowerPointMajorVersion == 15)
        {
            ribbonMasterCtrl.Caption = ribbonMasterCtrl.Caption.ToUpperInvariant();
        }

        ribbonMasterCtrl.Context = "StencilShapeContext";
        ribbonMasterCtrl.Controls.Add(standardShapesGroup1);
        ribbonMasterCtrl.Id = "ADXRibbonTab_StandardShapes_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        ribbonMasterCtrl.Ribbons = ADXRibbons.msrPowerPointPresentation;
        // Hidden until ApplyToShapes finds a valid selection.
        ribbonMasterCtrl.Visible = false;
    }

    /// <summary>
    /// Shows the tab and copies IsPressed onto the button when IsValidFolder accepts the selection;
    /// otherwise it hides the tab.
    /// </summary>
    public void ApplyToShapes(PowerPoint.ShapeRange shapes)
    {
        if (ribbonMasterCtrl == null)
        {
            return;
        }

        using (var helper = new ShapeSelection(shapes))
        {
            if (helper.IsValidFolder())
            {
                m_ribbonButton1.Pressed = helper.IsPressed();
                ribbonMasterCtrl.Visible = true;
            }
            else
            {
                ribbonMasterCtrl.Visible = false;
            }
        }
    }

    protected void OnBeforeToggle()
    {
        if (executing != null)
        {
            this.executing(this, EventArgs.Empty);
        }
    }

    protected void OnAfterToggle()
    {
        if (Executed != null)
        {
            this.Executed(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Reads the current selection again and applies the toggle's new state through the helper.
    /// </summary>
    private void ribbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
        PowerPoint.ShapeRange selection = ShapeSource.GetSelectedShapes();
        if (selection != null)
        {
            try
            {
                using (var helper = new ShapeSelection(selection))
                {
                    if (helper.IsValidFolder())
                    {
                        // Executed fires from a finally block, so completion handlers run even if
                        // SetShapes throws.
                        OnBeforeToggle();
                        try
                        {
                            helper.SetShapes(pressed);
                        }
                        finally
                        {
                            OnAfterToggle();
                        }
                    }
                }
            }
            finally
            {
                // Releases the selection COM object whatever happened inside.
                ComHelper.ReleaseComObject(selection);
            }
        }
    }

    /// <summary>
    /// Supplies the button image when the ribbon asks for it, using the legacy image below version
    /// 15.
    /// </summary>
    private void ribbonButton_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
    {
        if (e.PropertyType == ADXRibbonControlPropertyType.Image)
        {
            if (VersionManager.PowerPointMajorVersion < 15)
            {
                e.Value = PropertyValues.TextButtonImageLegacy();
                return;
            }

            e.Value = PropertyValues.TextButtonImage();
        }
    }

    #region Private Classes

    private sealed partial class ShapeSelection : IDisposable
    {
        private PowerPoint.Shape m_shape = null;

        /// <summary>
        /// Construction calls Init and Dispose calls Release, so each using block wraps one
        /// Init/Release pair.
        /// </summary>
        public ShapeSelection(PowerPoint.ShapeRange shapes)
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
