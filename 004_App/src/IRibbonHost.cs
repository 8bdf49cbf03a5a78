/*
 * Contract for a ribbon host: builds controls from a container and image list, raises click and
 * completion events, and acts on PowerPoint shape ranges.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Office.Interop.PowerPoint;

internal interface IRibbonHost
{
    void AddClickHandler(EventHandler handler);
    void RemoveClickHandler(EventHandler handler);
    void AddCompletedHandler(EventHandler handler);
    void RemoveCompletedHandler(EventHandler handler);
    void BuildRibbon(IContainer container, ImageList images);
    void ApplyToShapes(ShapeRange shapes);
}
