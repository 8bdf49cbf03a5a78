/*
 * Provides a PowerPoint ribbon tab whose three toggle buttons act as a radio group for alignment:
 * 0 is left, 1 is center and 2 is right. BuildRibbon must run once first and creates the buttons,
 * an Align group and a hidden tab. ApplyToShapes reads the alignment of a valid selection through
 * ShapeTracker, presses the matching button and shows the tab; otherwise it hides the tab. A click
 * clears the other two buttons, and SetAlign writes the value between the before-change and
 * after-change events that RibbonHost subscribes to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.PowerPoint;
using Drawing = System.Drawing;


internal sealed partial class TripleToggleTab
    : IRibbonHost
{
    /// <summary>
    /// Assigned only after every button in BuildRibbon, so a non-null tab means all three buttons
    /// exist. ApplyToShapes relies on that.
    /// </summary>
    private ADXRibbonTab ribbonTab;
    /// <summary>
    /// Created in BuildRibbon; alignment values 0, 1 and 2 map to these three buttons in
    /// declaration order.
    /// </summary>
    private ADXRibbonButton alignLeftButton;
    private ADXRibbonButton alignCenterButton;
    private ADXRibbonButton alignRightButton;
    /// <summary>
    /// Invoked just before an alignment is written to the selection.
    /// </summary>
    private EventHandler firstClickedHandler;
    /// <summary>
    /// Invoked after the write attempt, even if it throws, because SetAlign raises it from finally.
    /// </summary>
    private EventHandler secondClickedHandler;

    /// <summary>
    /// Constructor.
    /// </summary>
    public TripleToggleTab()
    {
    }

    /// <summary>
    /// Installs event handler raised before a button change is applied.
    /// </summary>
    /// <param name="e"></param>
    public void AddClickHandler(System.EventHandler e)
    {
        EventHandler l_pre;
        EventHandler l_snapshot;
        do
        {
            // Compare-and-swap loop: the combined delegate is published only if no other thread
            // replaced the field meanwhile; otherwise the loop retries.
            l_pre = this.firstClickedHandler;
            EventHandler l_post = (EventHandler)System.Delegate.Combine(l_pre, e);
            l_snapshot = System.Threading.Interlocked.CompareExchange(ref this.firstClickedHandler, l_post, l_pre);
        } while (l_snapshot != l_pre);
    }

    /// <summary>
    /// Removes event handler raised before a button change is applied.
    /// </summary>
    /// <param name="e"></param>
    public void RemoveClickHandler(System.EventHandler e)
    {
        EventHandler l_pre;
        EventHandler l_snapshot;
        do
        {
            l_pre = this.firstClickedHandler;
            // Removing an absent handler leaves the delegate as it was.
            EventHandler l_post = (EventHandler)System.Delegate.Remove(l_pre, e);
            l_snapshot = System.Threading.Interlocked.CompareExchange(ref this.firstClickedHandler, l_post, l_pre);
        } while (l_snapshot != l_pre);
    }

    /// <summary>
    /// Installs event handler raised after a button change is applied.
    /// </summary>
    /// <param name="e"></param>
    public void AddCompletedHandler(System.EventHandler e)
    {
        EventHandler l_pre;
        EventHandler l_snapshot;
        do
        {
            l_pre = this.secondClickedHandler;
            // Same lock-free loop for the after-change delegate.
            EventHandler l_post = (EventHandler)System.Delegate.Combine(l_pre, e);
            l_snapshot = System.Threading.Interlocked.CompareExchange(ref this.secondClickedHandler, l_post, l_pre);
        } while (l_snapshot != l_pre);
    }

    /// <summary>
    /// Removes event handler raised after a button change is applied.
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
            l_snapshot = System.Threading.Interlocked.CompareExchange(ref this.secondClickedHandler, l_post, l_pre);
        } while (l_snapshot != l_pre);
    }

    /// <summary>
    /// Sets up the ribbon tab with its toggle buttons.
    /// </summary>
    /// <param name="components"></param>
    /// <param name="images"></param>
    public void BuildRibbon(System.ComponentModel.IContainer components, ImageList images)
    {
        // The tab is assigned last, so a non-null tab means a completed build. A second call is
        // refused, while a build that threw midway can be retried.
        if (this.ribbonTab != null) throw new System.ApplicationException("Install has been called already.");
        this.alignLeftButton = new ADXRibbonButton(components);
        this.alignLeftButton.Caption = "Align left";
        // The GUID suffix, 32 hex digits without dashes, makes the Id unique for each build and
        // instance.
        this.alignLeftButton.Id = ("adxRibbonButton_alignLeftButton" + System.Guid.NewGuid().ToString().Replace("-", string.Empty));
        this.alignLeftButton.ToggleButton = true;
        this.alignLeftButton.Image = 0;
        this.alignLeftButton.ImageList = images;
        this.alignLeftButton.ImageTransparentColor = System.Drawing.Color.Transparent;
        this.alignLeftButton.Ribbons = ADXRibbons.msrPowerPointPresentation;
        this.alignLeftButton.Size = ADXRibbonXControlSize.Large;
        this.alignLeftButton.Enabled = true;
        // OnClick passes the state after the click; the three handlers keep exactly one button
        // pressed.
        this.alignLeftButton.OnClick += OnAlignLeft;
        // The image shown is chosen by this handler per major version, not by index 0 of the image
        // list.
        this.alignLeftButton.PropertyChanging += alignLeftButton_PropertyChanging;

        this.alignCenterButton = new ADXRibbonButton(components);
        this.alignCenterButton.Caption = "Align center";
        this.alignCenterButton.Id = ("adxRibbonButton_alignCenterButton" + System.Guid.NewGuid().ToString().Replace("-", string.Empty));
        this.alignCenterButton.ToggleButton = true;
        this.alignCenterButton.Image = 0;
        this.alignCenterButton.ImageList = images;
        this.alignCenterButton.ImageTransparentColor = System.Drawing.Color.Transparent;
        this.alignCenterButton.Ribbons = ADXRibbons.msrPowerPointPresentation;
        this.alignCenterButton.Size = ADXRibbonXControlSize.Large;
        this.alignCenterButton.Enabled = true;
        this.alignCenterButton.OnClick += OnAlignCenter;
        this.alignCenterButton.PropertyChanging += alignCenterButton_PropertyChanging;

        this.alignRightButton = new ADXRibbonButton(components);
        this.alignRightButton.Caption = "Align right";
        this.alignRightButton.Id = ("adxRibbonButton_alignRightButton" + System.Guid.NewGuid().ToString().Replace("-", string.Empty));
        this.alignRightButton.ToggleButton = true;
        this.alignRightButton.Image = 0;
        this.alignRightButton.ImageList = images;
        this.alignRightButton.ImageTransparentColor = System.Drawing.Color.Transparent;
        this.alignRightButton.Ribbons = ADXRibbons.msrPowerPointPresentation;
        this.alignRightButton.Size = ADXRibbonXControlSize.Large;
        this.alignRightButton.Enabled = true;
        this.alignRightButton.OnClick += OnAlignRight;
        this.alignRightButton.PropertyChanging += alignRightButton_PropertyChanging;

        ADXRibbonGroup l_group = new ADXRibbonGroup(components);
        l_group.Caption = "Align";
        // The group Id also gets a GUID suffix and so changes on every build.
        l_group.Id = ("adxRibbonGroup_NFu1jKivOkC5wKczO596ReQ" + System.Guid.NewGuid().ToString().Replace("-", string.Empty));
        l_group.ImageTransparentColor = System.Drawing.Color.Transparent;
        l_group.Ribbons = ADXRibbons.msrPowerPointPresentation;
        l_group.Controls.Add(this.alignLeftButton);
        l_group.Controls.Add(this.alignCenterButton);
        l_group.Controls.Add(this.alignRightButton);

        this.ribbonTab = new ADXRibbonTab(components);
        this.ribbonTab.Caption = "Shape";
        // Upper-cased only at major version exactly 15, giving "SHAPE".
        if (global::Lantevex.QuataTor.App.Common.VersionManager.PowerPointMajorVersion == 15)
        {
            this.ribbonTab.Caption = this.ribbonTab.Caption.ToUpperInvariant();
        }
        this.ribbonTab.Context = "ppRSTabVisibleIfShape";
        this.ribbonTab.Controls.Add(l_group);
        this.ribbonTab.Id = ("RibbonTab2010_drawTab" + System.Guid.NewGuid().ToString().Replace("-", string.Empty));
        this.ribbonTab.Ribbons = ADXRibbons.msrPowerPointPresentation;
        // Hidden until ApplyToShapes sees a valid selection.
        this.ribbonTab.Visible = false;
    }

    /// <summary>
    /// Updates toggle button state and shows/hides the whole tab depending on selected shape.
    /// </summary>
    /// <param name="shapes"></param>
    public void ApplyToShapes(Microsoft.Office.Interop.PowerPoint.ShapeRange shapes)
    {
        // Before BuildRibbon there is nothing to update, so selection changes are ignored.
        if (this.ribbonTab == null) return;
        // The tracker is disposed even if GetAlign throws. The passed range is not released here;
        // that stays with the caller.
        using (ShapeTracker l_shapes = new ShapeTracker(shapes))
        {
            if (l_shapes.IsValid())
            {
                // For example, 1 presses only Align center. A value outside 0 to 2 leaves all
                // three unpressed.
                int l_align = l_shapes.GetAlign();
                this.alignLeftButton.Pressed = (l_align == 0);
                this.alignCenterButton.Pressed = (l_align == 1);
                this.alignRightButton.Pressed = (l_align == 2);

                this.ribbonTab.Visible = true;
            }
            else
            {
                // Hiding the tab leaves the pressed states as they were until the next valid
                // selection.
                this.ribbonTab.Visible = false;
            }

        }
    }

    /// <summary>
    /// Raised before a change is applied.
    /// </summary>
    protected void RaiseFirstClicked()
    {
        if (firstClickedHandler != null)
            firstClickedHandler(this, System.EventArgs.Empty);
    }

    /// <summary>
    /// Raised after a change is applied.
    /// </summary>
    protected void RaiseSecondClicked()
    {
        if (secondClickedHandler != null)
            secondClickedHandler(this, System.EventArgs.Empty);
    }

    /// <summary>
    /// align is 0, 1 or 2, supplied by the click handlers.
    /// </summary>
    private void SetAlign(int align)
    {
        // Fetches the current selection rather than reusing the one last shown. A null result
        // leaves everything unchanged, and no events fire.
        Microsoft.Office.Interop.PowerPoint.ShapeRange l_shapes = ShapeSource.GetSelectedShapes();
        if (l_shapes != null)
        {
            try
            {
                using (ShapeTracker l_shape_range = new ShapeTracker(l_shapes))
                {
                    if (l_shape_range.IsValid())
                    {
                        // The events are paired: the after-change event fires in finally, so it
                        // follows the before-change event even when SetAlign throws.
                        RaiseFirstClicked();
                        try
                        {
                            l_shape_range.SetAlign(align);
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
                // The range was obtained here, so it is released here on every path, after the
                // tracker's Dispose has run.
                ComHelper.ReleaseComObject(l_shapes);
            }
        }
    }

    // Ribbon UI callbacks.

    private void OnAlignLeft(object sender, AddinExpress.MSO.IRibbonControl ctrl, bool pressed)
    {
        // Pressing left clears center and right, then applies 0.
        if (pressed)
        {
            this.alignCenterButton.Pressed = false;
            this.alignRightButton.Pressed = false;
            SetAlign(0);
        }
        else
        {
            // Un-clicking the pressed button re-presses it and applies nothing, so one alignment
            // always stays selected.
            this.alignLeftButton.Pressed = true;
        }
    }

    private void OnAlignRight(object sender, AddinExpress.MSO.IRibbonControl ctrl, bool pressed)
    {
        if (pressed)
        {
            // Pressing right clears left and center, then applies 2.
            this.alignLeftButton.Pressed = false;
            this.alignCenterButton.Pressed = false;
            SetAlign(2);
        }
        else
        {
            this.alignRightButton.Pressed = true;
        }
    }

    private void OnAlignCenter(object sender, AddinExpress.MSO.IRibbonControl ctrl, bool pressed)
    {
        if (pressed)
        {
            // Pressing center clears left and right, then applies 1.
            this.alignLeftButton.Pressed = false;
            this.alignRightButton.Pressed = false;
            SetAlign(1);
        }
        else
        {
            this.alignCenterButton.Pressed = true;
        }
    }

    private void alignLeftButton_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
    {
        // Answers only Image requests. Versions below 15 get one picture, and 15 or later get the
        // method ending in 2013.
        if (e.PropertyType == AddinExpress.MSO.ADXRibbonControlPropertyType.Image)
        {
            if (global::Lantevex.QuataTor.App.Common.VersionManager.PowerPointMajorVersion < 15)
                e.Value = PropertyValues.AlignLeftImage();
            else
                e.Value = PropertyValues.AlignLeftImage2013();
        }
    }

    private void alignRightButton_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
    {
        // Same version switch for the right-align picture.
        if (e.PropertyType == AddinExpress.MSO.ADXRibbonControlPropertyType.Image)
        {
            if (global::Lantevex.QuataTor.App.Common.VersionManager.PowerPointMajorVersion < 15)
                e.Value = PropertyValues.AlignRightImage();
            else
                e.Value = PropertyValues.AlignRightImage2013();
        }
    }

    private void alignCenterButton_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
    {
        // Same version switch for the center-align picture.
        if (e.PropertyType == AddinExpress.MSO.ADXRibbonControlPropertyType.Image)
        {
            if (global::Lantevex.QuataTor.App.Common.VersionManager.PowerPointMajorVersion < 15)
                e.Value = PropertyValues.AlignCenterImage();
            else
                e.Value = PropertyValues.AlignCenterImage2013();
        }
    }

    private sealed partial class ShapeTracker : System.IDisposable
    {
        /// <summary>
        /// Three shape references filled by Load and held until Dispose calls Release.
        /// </summary>
        private Microsoft.Office.Interop.PowerPoint.Shape firstShape;
        private Microsoft.Office.Interop.PowerPoint.Shape secondShape;
        private Microsoft.Office.Interop.PowerPoint.Shape thirdShape;

        /// <summary>
        /// Load runs at construction, and callers check IsValid before GetAlign or SetAlign.
        /// </summary>
        public ShapeTracker(Microsoft.Office.Interop.PowerPoint.ShapeRange shapes)
        {
            Load(shapes);
        }

        /// <summary>
        /// Opaque gray: red, green and blue are each 127, and the three-argument FromArgb sets
        /// alpha to 255.
        /// </summary>
        private static readonly System.Drawing.Color GrayColor = System.Drawing.Color.FromArgb(127, 127, 127);

        /// <summary>
        /// Callers use a using block, so Release runs even after an exception.
        /// </summary>
        public void Dispose()
        {
            Release();
        }
    }
}
