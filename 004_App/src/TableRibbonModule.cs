using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Office.Interop.PowerPoint;

/// <summary>
/// The table tab's place among the ribbon modules: it builds no controls, so it never applies a change and raises
/// neither signal.
/// </summary>
internal sealed class TableRibbonModule : IRibbonHost
{
    public void AddClickHandler(EventHandler handler) { }
    public void RemoveClickHandler(EventHandler handler) { }
    public void AddCompletedHandler(EventHandler handler) { }
    public void RemoveCompletedHandler(EventHandler handler) { }
    public void BuildRibbon(IContainer container, ImageList images) { }
    public void ApplyToShapes(ShapeRange shapes) { }
}
