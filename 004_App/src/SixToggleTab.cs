/*
 * Provides a PowerPoint ribbon tab whose six toggle buttons act as a radio group for a
 * distribution type numbered 0 to 5. The order is horizontal flat, centers, margins, then vertical
 * flat, centers, margins. BuildRibbon must run once first; the tab stays hidden until
 * ApplyToShapes sees a valid selection and presses the button matching its current type. A click
 * clears the other five buttons and calls SetDistributionRestartType, which writes the type to the
 * current selection between the before-change and after-change events. ShapeStateTracker wraps a
 * shape range for reading and writing that type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.PowerPoint;
using Drawing = System.Drawing;

internal sealed partial class SixToggleTab
    : IRibbonHost
{
    /// <summary>
    /// Set only after all six buttons in BuildRibbon, so a non-null tab means every button field
    /// is assigned. ApplyToShapes depends on this.
    /// </summary>
    private ADXRibbonTab ribbonTab;
    /// <summary>
    /// The six toggle buttons, created in BuildRibbon. Their declaration order matches the type
    /// values 0 through 5 used by ApplyToShapes and the click handlers.
    /// </summary>
    private ADXRibbonButton distributeH_button;
    private ADXRibbonButton distributeHc_button;
    private ADXRibbonButton distributeHm_button;
    private ADXRibbonButton distributeV_button;
    private ADXRibbonButton distributeVc_button;
    private ADXRibbonButton distributeVm_button;
    /// <summary>
    /// Invoked just before a distribution type is written to the selection; RibbonHost subscribes
    /// through AddClickHandler.
    /// </summary>
    private EventHandler firstClickedHandler;
    /// <summary>
    /// Invoked after the write attempt, even when the write throws, because
    /// SetDistributionRestartType raises it from a finally block.
    /// </summary>
    private EventHandler secondClickedHandler;

    /// <summary>
    /// Constructor.
    /// </summary>
    public SixToggleTab()
    {
    }

    /// <summary>
    /// Installs event handler raised before a distribution change is applied.
    /// </summary>
    /// <param name="e"></param>
    public void AddClickHandler(System.EventHandler e)
    {
        EventHandler l_pre;
        EventHandler l_snapshot;
        do
        {
            // Read, combine and publish only if the field is unchanged. On a race CompareExchange
            // returns the newer delegate and the loop retries, so no concurrent subscription is
            // lost.
            l_pre = this.firstClickedHandler;
            EventHandler l_post = (EventHandler)System.Delegate.Combine(l_pre, e);
            l_snapshot = System.Threading.Interlocked.CompareExchange(ref this.firstClickedHandler, l_post, l_pre);
        } while (l_snapshot != l_pre);
    }

    /// <summary>
    /// Removes event handler raised before a distribution change is applied.
    /// </summary>
    /// <param name="e"></param>
    public void RemoveClickHandler(System.EventHandler e)
    {
        EventHandler l_pre;
        EventHandler l_snapshot;
        do
        {
            l_pre = this.firstClickedHandler;
            // Removing a handler that was never added leaves the delegate unchanged, because
            // Delegate.Remove then returns its first argument.
            EventHandler l_post = (EventHandler)System.Delegate.Remove(l_pre, e);
            l_snapshot = System.Threading.Interlocked.CompareExchange(ref this.firstClickedHandler, l_post, l_pre);
        } while (l_snapshot != l_pre);
    }


    /// <summary>
    /// Installs event handler raised after a distribution change is applied.
    /// </summary>
    /// <param name="e"></param>
    public void AddCompletedHandler(System.EventHandler e)
    {
        EventHandler l_pre;
        EventHandler l_snapshot;
        do
        {
            // Same compare-and-swap loop as AddClickHandler, applied to the after-change delegate.
            l_pre = this.secondClickedHandler;
            EventHandler l_post = (EventHandler)System.Delegate.Combine(l_pre, e);
            l_snapshot = System.Threading.Interlocked.CompareExchange(ref this.secondClickedHandler, l_post, l_pre);
        } while (l_snapshot != l_pre);
    }

    /// <summary>
    /// Removes event handler raised after a distribution change is applied.
    /// </summary>
    /// <param name="e"></param>
    public void RemoveCompletedHandler(System.EventHandler e)
    {
        EventHandler l_pre;
        EventHandler l_snapshot;
        do
        {
            l_pre = this.secondClickedHandler;
            EventHandler l_post = (EventHandler)System.Delegate.Remove(l_pre, e);
            l_snapshot = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.secondClickedHandler, l_post, l_pre);
        } while (l_snapshot != l_pre);
    }

    /// <summary>
    /// Sets up the ribbon tab with its toggle buttons.
    /// </summary>
    /// <param name="components"></param>
    /// <param name="images"></param>
    public void BuildRibbon(System.ComponentModel.IContainer components, ImageList images)
    {
        // ribbonTab is assigned only at the end of this method, so a second call is rejected here.
        // If an earlier call threw before that point, the field is still null and a retry rebuilds
        // every control.
        if (this.ribbonTab != null) throw new System.ApplicationException("Install has been called already.");
        this.distributeH_button = new ADXRibbonButton(components);
        this.distributeH_button.Caption = "Distribute horizontally flat";
        // A freshly generated GUID with its dashes removed adds 32 hex digits. Each build and each
        // instance therefore gets a distinct control Id.
        this.distributeH_button.Id = ("adxRibbonButton_distributeHButton" + System.Guid.NewGuid().ToString().Replace("-", string.Empty));
        this.distributeH_button.ToggleButton = true;
        // The index alone does not decide the picture: the PropertyChanging handler wired below
        // overrides the value whenever the Image property is requested.
        this.distributeH_button.Image = 0;
        this.distributeH_button.ImageList = images;
        this.distributeH_button.ImageTransparentColor = System.Drawing.Color.Transparent;
        this.distributeH_button.Ribbons = ADXRibbons.msrPowerPointPresentation;
        this.distributeH_button.Size = ADXRibbonXControlSize.Large;
        this.distributeH_button.Enabled = true;
        // OnClick passes the pressed state after the click; each of the six handlers uses it to
        // keep the group exclusive.
        this.distributeH_button.OnClick += OnDistributeHClicked;
        this.distributeH_button.PropertyChanging += this.distributeHF_button_PropertyChanging;

        this.distributeHc_button = new ADXRibbonButton(components);
        this.distributeHc_button.Caption = "Distribute horizontally centers";
        this.distributeHc_button.Id = ("adxRibbonButton_distributeHcButton" + System.Guid.NewGuid().ToString().Replace("-", string.Empty));
        this.distributeHc_button.ToggleButton = true;
        this.distributeHc_button.Image = 0;
        this.distributeHc_button.ImageList = images;
        this.distributeHc_button.ImageTransparentColor = System.Drawing.Color.Transparent;
        this.distributeHc_button.Ribbons = ADXRibbons.msrPowerPointPresentation;
        this.distributeHc_button.Size = ADXRibbonXControlSize.Large;
        this.distributeHc_button.Enabled = true;
        this.distributeHc_button.OnClick += OnDistributeHClicked2;
        this.distributeHc_button.PropertyChanging += this.distributeHC_button_PropertyChanging;

        this.distributeHm_button = new ADXRibbonButton(components);
        this.distributeHm_button.Caption = "Distribute horizontally margins";
        this.distributeHm_button.Id = ("adxRibbonButton_distributeHmButton" + System.Guid.NewGuid().ToString().Replace("-", string.Empty));
        this.distributeHm_button.ToggleButton = true;
        this.distributeHm_button.Image = 0;
        this.distributeHm_button.ImageList = images;
        this.distributeHm_button.ImageTransparentColor = System.Drawing.Color.Transparent;
        this.distributeHm_button.Ribbons = ADXRibbons.msrPowerPointPresentation;
        this.distributeHm_button.Size = ADXRibbonXControlSize.Large;
        this.distributeHm_button.Enabled = true;
        this.distributeHm_button.OnClick += OnDistributeHClicked3;
        this.distributeHm_button.PropertyChanging += this.distributeHM_button_PropertyChanging;

        this.distributeV_button = new ADXRibbonButton(components);
        this.distributeV_button.Caption = "Distribute vertically flat";
        this.distributeV_button.Id = ("adxRibbonButton_distributeVButton" + System.Guid.NewGuid().ToString().Replace("-", string.Empty));
        this.distributeV_button.ToggleButton = true;
        this.distributeV_button.Image = 0;
        this.distributeV_button.ImageList = images;
        this.distributeV_button.ImageTransparentColor = System.Drawing.Color.Transparent;
        this.distributeV_button.Ribbons = ADXRibbons.msrPowerPointPresentation;
        this.distributeV_button.Size = ADXRibbonXControlSize.Large;
        this.distributeV_button.Enabled = true;
        this.distributeV_button.OnClick += OnDistributeVClicked;
        this.distributeV_button.PropertyChanging += this.distributeVF_button_PropertyChanging;

        this.distributeVc_button = new ADXRibbonButton(components);
        this.distributeVc_button.Caption = "Distribute vertically centers";
        this.distributeVc_button.Id = ("adxRibbonButton_distributeVcButton" + System.Guid.NewGuid().ToString().Replace("-", string.Empty));
        this.distributeVc_button.ToggleButton = true;
        this.distributeVc_button.Image = 0;
        this.distributeVc_button.ImageList = images;
        this.distributeVc_button.ImageTransparentColor = System.Drawing.Color.Transparent;
        this.distributeVc_button.Ribbons = ADXRibbons.msrPowerPointPresentation;
        this.distributeVc_button.Size = ADXRibbonXControlSize.Large;
        this.distributeVc_button.Enabled = true;
        this.distributeVc_button.OnClick += OnDistributeVClicked2;
        this.distributeVc_button.PropertyChanging += this.distributeVC_button_PropertyChanging;

        this.distributeVm_button = new ADXRibbonButton(components);
        this.distributeVm_button.Caption = "Distribute vertically margins";
        this.distributeVm_button.Id = ("adxRibbonButton_distributeVmButton" + System.Guid.NewGuid().ToString().Replace("-", string.Empty));
        this.distributeVm_button.ToggleButton = true;
        this.distributeVm_button.Image = 0;
        this.distributeVm_button.ImageList = images;
        this.distributeVm_button.ImageTransparentColor = System.Drawing.Color.Transparent;
        this.distributeVm_button.Ribbons = ADXRibbons.msrPowerPointPresentation;
        this.distributeVm_button.Size = ADXRibbonXControlSize.Large;
        this.distributeVm_button.Enabled = true;
        this.distributeVm_button.OnClick += OnDistributeVClicked3;
        this.distributeVm_button.PropertyChanging += this.distributeVM_button_PropertyChanging;

        ADXRibbonGroup l_group = new ADXRibbonGroup(components);
        l_group.Caption = "Distribute";
        // The group Id also gets a GUID suffix, so it differs on every build, like the button Ids.
        l_group.Id = ("adxRibbonGroup_N94AF8AA4482D4B4CB13F3417F097A0BE" + System.Guid.NewGuid().ToString().Replace("-", string.Empty));
        l_group.ImageTransparentColor = System.Drawing.Color.Transparent;
        l_group.Ribbons = ADXRibbons.msrPowerPointPresentation;
        // Controls are added in type order 0 through 5, which fixes their order inside the group.
        l_group.Controls.Add(this.distributeH_button);
        l_group.Controls.Add(this.distributeHc_button);
        l_group.Controls.Add(this.distributeHm_button);
        l_group.Controls.Add(this.distributeV_button);
        l_group.Controls.Add(this.distributeVc_button);
        l_group.Controls.Add(this.distributeVm_button);

        this.ribbonTab = new ADXRibbonTab(components);
        this.ribbonTab.Caption = "Shape";
        // Only at major version exactly 15 is the caption upper-cased, turning "Shape" into
        // "SHAPE". Lower and higher versions keep the mixed case.
        if (global::Lantevex.QuataTor.App.Common.VersionManager.PowerPointMajorVersion == 15)
        {
            this.ribbonTab.Caption = this.ribbonTab.Caption.ToUpperInvariant();
        }
        this.ribbonTab.Context = "ppRSTabVisibleIfShape";
        this.ribbonTab.Controls.Add(l_group);
        this.ribbonTab.Id = ("ribbonTab2013_drawTab" + System.Guid.NewGuid().ToString().Replace("-", string.Empty));
        this.ribbonTab.Ribbons = ADXRibbons.msrPowerPointPresentation;
        // Starts hidden; only ApplyToShapes makes it visible, and only for a selection the tracker
        // reports as valid.
        this.ribbonTab.Visible = false;
    }

    /// <summary>
    /// Updates UI components according to selected shape.
    /// </summary>
    /// <param name="shapes"></param>
    public void ApplyToShapes(Microsoft.Office.Interop.PowerPoint.ShapeRange shapes)
    {
        // Nothing to update before BuildRibbon has run.
        if (this.ribbonTab == null) return;
        // The tracker is disposed at the end of the block even if reading throws. The shapes
        // argument itself is not released here, which leaves that to the caller.
        using (ShapeStateTracker l_shapes = new ShapeStateTracker(shapes))
        {
            if (l_shapes.IsValid())
            {
                // Exactly one button ends up pressed for a type from 0 to 5. For example, 4
                // presses only the vertical centers button. Any other value leaves all six
                // unpressed.
                int l_drt = l_shapes.GetDistributionRestartType();
                this.distributeH_button.Pressed = l_drt == 0;
                this.distributeHc_button.Pressed = l_drt == 1;
                this.distributeHm_button.Pressed = l_drt == 2;
                this.distributeV_button.Pressed = l_drt == 3;
                this.distributeVc_button.Pressed = l_drt == 4;
                this.distributeVm_button.Pressed = l_drt == 5;

                this.ribbonTab.Visible = true;
            }
            else
            {
                // An invalid selection hides the whole tab without touching the pressed states, so
                // they keep their last values until a valid selection arrives.
                this.ribbonTab.Visible = false;
            }
        }
    }

    protected void RaiseFirstClicked()
    {
        // Does nothing with no subscribers; the sender is this tab.
        if (firstClickedHandler != null)
            firstClickedHandler(this, System.EventArgs.Empty);
    }

    protected void RaiseSecondClicked()
    {
        if (secondClickedHandler != null)
            secondClickedHandler(this, System.EventArgs.Empty);
    }

    /// <summary>
    /// Shared by all six click handlers; dist_type is the value from 0 to 5 that matches the
    /// clicked button.
    /// </summary>
    private void SetDistributionRestartType(int dist_type)
    {
        // Reads the selection afresh instead of using the range last passed to ApplyToShapes. A
        // null result means there is nothing to change, and the method returns without raising
        // events.
        Microsoft.Office.Interop.PowerPoint.ShapeRange l_shapes = ShapeSource.GetSelectedShapes();
        if (l_shapes != null)
        {
            try
            {
                using (ShapeStateTracker l_shape_range = new ShapeStateTracker(l_shapes))
                {
                    // With an invalid selection neither event fires and nothing is written,
                    // although the click handler has already updated the buttons.
                    if (l_shape_range.IsValid())
                    {
                        // The before-change event fires first and the after-change event always
                        // follows in finally. A subscriber therefore sees every start matched by
                        // an end, even if the write throws.
                        RaiseFirstClicked();
                        try
                        {
                            l_shape_range.SetDistributionRestartType(dist_type);
                        }
                        finally
                        {
                            RaiseSecondClicked();
                        }
                    }
                }
            }
            finally
            {
                // This method obtained the range itself, so it releases the COM object here on
                // every path, including exceptions. The release happens after the tracker has been
                // disposed.
                ComHelper.ReleaseComObject(l_shapes);
            }
        }
    }

    // Ribbon UI callbacks.
    private void OnDistributeHClicked(object sender, AddinExpress.MSO.IRibbonControl ctrl, bool pressed)
    {
        // pressed is the state after the click. Pressing this button clears the other five and
        // applies type 0, horizontal flat.
        if (pressed)
        {
            this.distributeHc_button.Pressed = false;
            this.distributeHm_button.Pressed = false;
            this.distributeV_button.Pressed = false;
            this.distributeVc_button.Pressed = false;
            this.distributeVm_button.Pressed = false;
            SetDistributionRestartType(0);
        }
        else
        {
            // Clicking an already pressed button would leave no choice selected. The button is
            // pressed again and no change is applied, so the group behaves like radio buttons.
            this.distributeH_button.Pressed = true;
        }
    }

    private void OnDistributeHClicked2(object sender, AddinExpress.MSO.IRibbonControl ctrl, bool pressed)
    {
        // Same pattern for type 1, horizontal centers: clear the other five, then apply.
        if (pressed)
        {
            this.distributeH_button.Pressed = false;
            this.distributeHm_button.Pressed = false;
            this.distributeV_button.Pressed = false;
            this.distributeVc_button.Pressed = false;
            this.distributeVm_button.Pressed = false;
            SetDistributionRestartType(1);
        }
        else
        {
            // Re-press on un-click so one choice always stays selected.
            this.distributeHc_button.Pressed = true;
        }
    }

    private void OnDistributeHClicked3(object sender, AddinExpress.MSO.IRibbonControl ctrl, bool pressed)
    {
        // Same pattern for type 2, horizontal margins.
        if (pressed)
        {
            this.distributeH_button.Pressed = false;
            this.distributeHc_button.Pressed = false;
            this.distributeV_button.Pressed = false;
            this.distributeVc_button.Pressed = false;
            this.distributeVm_button.Pressed = false;
            SetDistributionRestartType(2);
        }
        else
        {
            this.distributeHm_button.Pressed = true;
        }
    }

    private void OnDistributeVClicked(object sender, AddinExpress.MSO.IRibbonControl ctrl, bool pressed)
    {
        // Same pattern for type 3, vertical flat.
        if (pressed)
        {
            this.distributeH_button.Pressed = false;
            this.distributeHc_button.Pressed = false;
            this.distributeHm_button.Pressed = false;
            this.distributeVc_button.Pressed = false;
            this.distributeVm_button.Pressed = false;
            SetDistributionRestartType(3);
        }
        else
        {
            this.distributeV_button.Pressed = true;
        }
    }

    private void OnDistributeVClicked2(object sender, AddinExpress.MSO.IRibbonControl ctrl, bool pressed)
    {
        // Same pattern for type 4, vertical centers.
        if (pressed)
        {
            this.distributeH_button.Pressed = false;
            this.distributeHc_button.Pressed = false;
            this.distributeHm_button.Pressed = false;
            this.distributeV_button.Pressed = false;
            this.distributeVm_button.Pressed = false;
            SetDistributionRestartType(4);
        }
        else
        {
            this.distributeVc_button.Pressed = true;
        }
    }

    private void OnDistributeVClicked3(object sender, AddinExpress.MSO.IRibbonControl ctrl, bool pressed)
    {
        // Same pattern for type 5, vertical margins.
        if (pressed)
        {
            this.distributeH_button.Pressed = false;
            this.distributeHc_button.Pressed = false;
            this.distributeHm_button.Pressed = false;
            this.distributeV_button.Pressed = false;
            this.distributeVc_button.Pressed = false;
            SetDistributionRestartType(5);
        }
        else
        {
            this.distributeVm_button.Pressed = true;
        }
    }

    private void distributeHF_button_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
    {
        // Only Image requests are answered; other property types pass through unchanged. Major
        // versions below 15 get one picture, and 15 or later get the method whose name ends in
        // 2013.
        if (e.PropertyType == AddinExpress.MSO.ADXRibbonControlPropertyType.Image)
        {
            if (global::Lantevex.QuataTor.App.Common.VersionManager.PowerPointMajorVersion < 15)
                e.Value = PropertyValues.DistributeHorizontalFlatImage();
            else
                e.Value = PropertyValues.DistributeHorizontalFlatImage2013();
        }
    }

    private void distributeHC_button_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
    {
        // Same version switch for the horizontal centers picture.
        if (e.PropertyType == AddinExpress.MSO.ADXRibbonControlPropertyType.Image)
        {
            if (global::Lantevex.QuataTor.App.Common.VersionManager.PowerPointMajorVersion < 15)
                e.Value = PropertyValues.DistributeHorizontalCentersImage();
            else
                e.Value = PropertyValues.DistributeHorizontalCentersImage2013();
        }
    }

    private void distributeHM_button_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
    {
        // Same version switch for the horizontal margins picture.
        if (e.PropertyType == AddinExpress.MSO.ADXRibbonControlPropertyType.Image)
        {
            if (global::Lantevex.QuataTor.App.Common.VersionManager.PowerPointMajorVersion < 15)
                e.Value = PropertyValues.DistributeHorizontalMarginsImage();
            else
                e.Value = PropertyValues.DistributeHorizontalMarginsImage2013();
        }
    }

    private void distributeVF_button_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
    {
        // Same version switch for the vertical flat picture.
        if (e.PropertyType == AddinExpress.MSO.ADXRibbonControlPropertyType.Image)
        {
            if (global::Lantevex.QuataTor.App.Common.VersionManager.PowerPointMajorVersion < 15)
                e.Value = PropertyValues.DistributeVerticalFlatImage();
            else
                e.Value = PropertyValues.DistributeVerticalFlatImage2013();
        }
    }

    private void distributeVC_button_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
    {
        // Same version switch for the vertical centers picture.
        if (e.PropertyType == AddinExpress.MSO.ADXRibbonControlPropertyType.Image)
        {
            if (global::Lantevex.QuataTor.App.Common.VersionManager.PowerPointMajorVersion < 15)
                e.Value = PropertyValues.DistributeVerticalCentersImage();
            else
                e.Value = PropertyValues.DistributeVerticalCentersImage2013();
        }
    }

    private void distributeVM_button_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
    {
        // Same version switch for the vertical margins picture.
        if (e.PropertyType == AddinExpress.MSO.ADXRibbonControlPropertyType.Image)
        {
            if (global::Lantevex.QuataTor.App.Common.VersionManager.PowerPointMajorVersion < 15)
                e.Value = PropertyValues.DistributeVerticalMarginsImage();
            else
                e.Value = PropertyValues.DistributeVerticalMarginsImage2013();
        }
    }

    private sealed partial class ShapeStateTracker : System.IDisposable
    {
        /// <summary>
        /// Five shape references filled by Load from the range given to the constructor and held
        /// until Dispose calls Release.
        /// </summary>
        private Microsoft.Office.Interop.PowerPoint.Shape firstShape;
        private Microsoft.Office.Interop.PowerPoint.Shape secondShape;
        private Microsoft.Office.Interop.PowerPoint.Shape thirdShape;
        private Microsoft.Office.Interop.PowerPoint.Shape fourthShape;
        private Microsoft.Office.Interop.PowerPoint.Shape fifthShape;

        /// <summary>
        /// Load runs in the constructor, so a new tracker is ready to query. Both callers check
        /// IsValid before reading or writing the type.
        /// </summary>
        public ShapeStateTracker(Microsoft.Office.Interop.PowerPoint.ShapeRange shapes)
        {
            Load(shapes);
        }

        /// <summary>
        /// Both callers create the tracker in a using block, so Release runs here even after an
        /// exception.
        /// </summary>
        public void Dispose()
        {
            Release();
        }
    }
}
