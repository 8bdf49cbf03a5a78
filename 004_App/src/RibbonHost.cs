/*
 * Combines thirteen ribbon modules behind one object. The constructor creates them in a fixed
 * order and subscribes to each module's before-change and after-change events. It re-raises those
 * as its own Activated and Deactivated events, with itself as sender. BuildRibbons and
 * UpdateRibbons pass one call on to every module in that same list order, so each module receives
 * the same container and image list, or the same shape selection. The handler fields are updated
 * without locks through compare-and-swap loops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

internal sealed class RibbonHost
{
    /// <summary>
    /// Filled once in the constructor and not changed anywhere else in this class. Its order
    /// decides the order in which modules build their ribbons and receive selection updates.
    /// </summary>
    private IList<IRibbonHost> items = new System.Collections.Generic.List<IRibbonHost>();

    /// <summary>
    /// Combined delegate for Activated; null while nobody is subscribed.
    /// </summary>
    private EventHandler activatedHandler;
    private EventHandler deactivatedHandler;

    /// <summary>
    /// Constructor.
    /// </summary>
    public RibbonHost()
    {
        items.Add(new PositionalRibbonModule(ButtonPosition.Left));
        items.Add(new PositionalRibbonModule(ButtonPosition.Center));
        items.Add(new PositionalRibbonModule(ButtonPosition.Right));
        items.Add(new ShapeActionRibbon());
        items.Add(new ColorRibbonModule());
        items.Add(new NotesRibbonModule());
        items.Add(new ToggleRibbon());
        items.Add(new TextRibbonModule());
        items.Add(new SixToggleTab());
        items.Add(new PictureRibbonModule());
        items.Add(new TableRibbonModule());
        items.Add(new ChartRibbonModule());
        items.Add(new TripleToggleTab());

        foreach (IRibbonHost item in items)
        {
            // Every module's before-change event goes to OnItemActivated and its after-change
            // event to OnItemDeactivated. A subscriber to this host therefore hears about a change
            // in any of the thirteen modules without knowing which one made it.
            item.AddClickHandler(new System.EventHandler(this.OnItemActivated));
            item.AddCompletedHandler(new System.EventHandler(this.OnItemDeactivated));
        }
    }


    /// <summary>
    /// Installs event handler raised before a module applies a change.
    /// </summary>
    /// <param name="e"></param>
    public void add_Activated(System.EventHandler e)
    {
        EventHandler l_pre;
        EventHandler l_snapshot;
        do
        {
            // Lock-free subscribe: read the current delegate, build the combined one, and publish
            // it only if the field still holds the value read. If another thread changed it in
            // between, CompareExchange returns that newer value and the loop retries with it.
            l_pre = this.activatedHandler;
            EventHandler l_post = (EventHandler)System.Delegate.Combine(l_pre, e);
            l_snapshot = System.Threading.Interlocked.CompareExchange(ref this.activatedHandler, l_post, l_pre);
        } while (l_snapshot != l_pre);
    }

    /// <summary>
    /// Removes event handler raised before a module applies a change.
    /// </summary>
    /// <param name="e"></param>
    public void remove_Activated(System.EventHandler e)
    {
        EventHandler l_pre;
        EventHandler l_snapshot;
        do
        {
            l_pre = this.activatedHandler;
            // Delegate.Remove drops the last occurrence of e from the invocation list, or returns
            // the list unchanged if e is absent, so removing an unknown handler does nothing.
            EventHandler l_post = (EventHandler)System.Delegate.Remove(l_pre, e);
            l_snapshot = System.Threading.Interlocked.CompareExchange(ref this.activatedHandler, l_post, l_pre);
        } while (l_snapshot != l_pre);
    }


    /// <summary>
    /// Installs event handler raised after a module applied a change.
    /// </summary>
    /// <param name="e"></param>
    public void add_Deactivated(System.EventHandler e)
    {
        EventHandler l_pre;
        EventHandler l_snapshot;
        do
        {
            l_pre = this.deactivatedHandler;
            EventHandler l_post = (EventHandler)System.Delegate.Combine(l_pre, e);
            l_snapshot = System.Threading.Interlocked.CompareExchange(ref this.deactivatedHandler, l_post, l_pre);
        } while (l_snapshot != l_pre);
    }

    /// <summary>
    /// Removes event handler raised after a module applied a change.
    /// </summary>
    /// <param name="e"></param>
    public void remove_Deactivated(System.EventHandler e)
    {
        EventHandler l_pre;
        EventHandler l_snapshot;
        do
        {
            l_pre = this.deactivatedHandler;
            EventHandler l_post = (EventHandler)System.Delegate.Remove(l_pre, e);
            l_snapshot = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.deactivatedHandler, l_post, l_pre);
        } while (l_snapshot != l_pre);
    }


    /// <summary>
    /// Sets up the ribbon UI of all modules.
    /// </summary>
    public void BuildRibbons(System.ComponentModel.IContainer components, ImageList images)
    {
        foreach (IRibbonHost item in items)
        {
            // Each module receives the same container and image list. If a module throws, the loop
            // stops and the modules after it stay unbuilt.
            item.BuildRibbon(components, images);
        }
    }


    /// <summary>
    /// Updates UI components according to selected shape.
    /// </summary>
    /// <param name="shapes"></param>
    public void UpdateRibbons(Microsoft.Office.Interop.PowerPoint.ShapeRange shapes)
    {
        foreach (IRibbonHost item in items)
        {
            // The range is passed as-is to every module, and this method does not release it, so
            // the caller keeps ownership.
            item.ApplyToShapes(shapes);
        }
    }

    protected void RaiseActivated()
    {
        // The sender is this host rather than the module that raised the change, and nothing
        // happens when no handler is attached.
        if (activatedHandler != null)
            activatedHandler(this, EventArgs.Empty);
    }

    protected void RaiseDeactivated()
    {
        if (deactivatedHandler != null)
            deactivatedHandler(this, EventArgs.Empty);
    }

    private void OnItemActivated(object sender, EventArgs e)
    {
        // The module's sender and arguments are dropped; subscribers receive this host as sender
        // with empty arguments.
        RaiseActivated();
    }

    private void OnItemDeactivated(object sender, EventArgs e)
    {
        RaiseDeactivated();
    }
}
