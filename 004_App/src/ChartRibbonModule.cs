/*
 * Builds a hidden PowerPoint shape ribbon tab that holds one large toggle button. It shows the tab
 * and sets the button's pressed state from the shape range passed to ApplyToShapes, and a click
 * applies the new pressed state to the current selection. BuildRibbon must run once before
 * ApplyToShapes has any effect, and a second call throws. Each click runs its change between the
 * starting and completed notifications, whose subscribers are managed by the add/remove methods.
 * Selection state is read through the nested ShapeSelectionState, created fresh for each use and
 * disposed right after.
 */
using AddinExpress.MSO;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Lantevex.QuataTor.App.Common;
using Lantevex.QuataTor.App.Localization;
using Lantevex.QuataTor.Common;

internal sealed partial class ChartRibbonModule : IRibbonHost
{
    /// <summary>
    /// Stays null until BuildRibbon runs, so it also serves as the built flag that BuildRibbon and
    /// ApplyToShapes check.
    /// </summary>
    private ADXRibbonTab tab;

    private ADXRibbonButton toggleButton;

    /// <summary>
    /// Invoked by RaiseActionStarting. Despite their names, AddClickHandler and RemoveClickHandler
    /// edit this delegate.
    /// </summary>
    private EventHandler actionStartingHandler;

    /// <summary>
    /// Invoked by RaiseActionCompleted and edited by AddCompletedHandler and
    /// RemoveCompletedHandler.
    /// </summary>
    private EventHandler actionCompletedHandler;

    public ChartRibbonModule()
    {
    }

    /// <summary>
    /// Lock-free update: combines the handler with a snapshot of the field and stores the result
    /// only if the field still holds that snapshot. If another thread changed it first, the loop
    /// retries with the newer value, so a concurrent subscription is not lost.
    /// </summary>
    public void AddClickHandler(EventHandler handler)
    {
        EventHandler eventHandler = actionStartingHandler;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
            eventHandler = Interlocked.CompareExchange(ref actionStartingHandler, value, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    /// <summary>
    /// Same compare-and-swap loop using Delegate.Remove. Removing a handler that is not subscribed
    /// leaves the list as it was, and removing the last one sets the field to null.
    /// </summary>
    public void RemoveClickHandler(EventHandler handler)
    {
        EventHandler eventHandler = actionStartingHandler;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
            eventHandler = Interlocked.CompareExchange(ref actionStartingHandler, value, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    /// <summary>
    /// Same loop as AddClickHandler, but on the completed delegate.
    /// </summary>
    public void AddCompletedHandler(EventHandler handler)
    {
        EventHandler eventHandler = actionCompletedHandler;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
            eventHandler = Interlocked.CompareExchange(ref actionCompletedHandler, value, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    /// <summary>
    /// Same loop as RemoveClickHandler, but on the completed delegate.
    /// </summary>
    public void RemoveCompletedHandler(EventHandler handler)
    {
        EventHandler eventHandler = actionCompletedHandler;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
            eventHandler = Interlocked.CompareExchange(ref actionCompletedHandler, value, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    public void BuildRibbon(IContainer container, ImageList images)
    {
        if (tab != null)
        {
            // A second call would build a second tab, so it is refused once the tab exists.
            throw new ApplicationException("Object is in use: Unable to re-initialize the form.");
        }
        toggleButton = new ADXRibbonButton(container);
        // Parentheses in the localized text are flattened: "(" becomes a space and ")" is dropped,
        // so "Remove(All)" becomes "Remove All".
        toggleButton.Caption = QuataTorStrings.ModificationGroup_RemoveButton.Replace("(", " ").Replace(")", string.Empty);
        // A new GUID without hyphens (32 hex digits) gives every build unique control ids.
        toggleButton.Id = "ctrlid_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        // As a toggle, the button keeps a Pressed state that ApplyToShapes sets, and OnClick
        // receives the new value.
        toggleButton.ToggleButton = true;
        toggleButton.Image = 0;
        toggleButton.ImageList = images;
        toggleButton.ImageTransparentColor = Color.Transparent;
        toggleButton.Ribbons = ADXRibbons.PowerPointShape;
        toggleButton.Size = ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
        toggleButton.Enabled = true;
        toggleButton.OnClick += OnToggleClick;
        // The large image is not set here; OnTogglePropertyChanging supplies it when the ribbon
        // asks.
        toggleButton.PropertyChanging += OnTogglePropertyChanging;
        ADXRibbonGroup group = new ADXRibbonGroup(container);
        group.Caption = QuataTorStrings.SharedGroup;
        group.Id = "grpid_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        group.ImageTransparentColor = Color.Transparent;
        group.Ribbons = ADXRibbons.PowerPointShape;
        group.Controls.Add(toggleButton);
        tab = new ADXRibbonTab(container);
        tab.Caption = QuataTorStrings.TabTitle;
        // The caption is uppercased only when the major version is exactly 15.
        if (VersionManager.PowerPointMajorVersion == 15)
        {
            tab.Caption = tab.Caption.ToUpperInvariant();
        }
        tab.Context = "QuataTor";
        tab.Controls.Add(group);
        tab.Id = "tabid_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        tab.Ribbons = ADXRibbons.PowerPointShape;
        // The tab starts hidden and becomes visible only once ApplyToShapes sees a valid state.
        tab.Visible = false;
    }

    public void ApplyToShapes(ShapeRange shapes)
    {
        // Before BuildRibbon there are no controls to update, so the call does nothing.
        if (tab == null)
        {
            return;
        }
        using (ShapeSelectionState state = new ShapeSelectionState(shapes))
        {
            if (state.IsValid())
            {
                // The pressed state is updated before the tab is shown, so the button never
                // appears with a stale value.
                toggleButton.Pressed = state.IsToggled();
                tab.Visible = true;
            }
            else
            {
                tab.Visible = false;
            }
        }
    }

    protected void RaiseActionStarting()
    {
        if (actionStartingHandler != null)
        {
            actionStartingHandler(this, EventArgs.Empty);
        }
    }

    protected void RaiseActionCompleted()
    {
        if (actionCompletedHandler != null)
        {
            actionCompletedHandler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Works on the live selection, not on the range last passed to ApplyToShapes. If nothing is
    /// selected, or the state is not valid, no notification is raised.
    /// </summary>
    private void OnToggleClick(object sender, IRibbonControl control, bool pressed)
    {
        ShapeRange selection = ShapeSource.GetSelectedShapes();
        if (selection == null)
        {
            return;
        }
        try
        {
            using (ShapeSelectionState state = new ShapeSelectionState(selection))
            {
                if (state.IsValid())
                {
                    RaiseActionStarting();
                    try
                    {
                        state.SetToggled(pressed);
                    }
                    finally
                    {
                        // Runs in finally, so the completed notification follows the starting one
                        // even when SetToggled throws.
                        RaiseActionCompleted();
                    }
                }
            }
        }
        finally
        {
            // The outer finally releases the selection after the state has been disposed, on every
            // path including early exits.
            ComHelper.ReleaseComObject(selection);
        }
    }

    /// <summary>
    /// Answers the ribbon's large-image request: versions below 15 get removesync, and 15 and later
    /// get sync.
    /// </summary>
    private void OnTogglePropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs args)
    {
        if (args.PropertyType == ADXRibbonControlPropertyType.adxpLargeImage)
        {
            if (VersionManager.PowerPointMajorVersion < 15)
            {
                args.Value = PropertyValues.removesync;
            }
            else
            {
                args.Value = PropertyValues.sync;
            }
        }
    }

    private sealed partial class ShapeSelectionState : IDisposable
    {
        private Shape primaryShape;

        private Shape secondaryShape;

        /// <summary>
        /// The constructor loads the state at once, and Dispose calls Release, so instances are
        /// used inside using blocks.
        /// </summary>
        public ShapeSelectionState(ShapeRange shapes)
        {
            Load(shapes);
        }

        public void Dispose()
        {
            Release();
        }
    }
}
