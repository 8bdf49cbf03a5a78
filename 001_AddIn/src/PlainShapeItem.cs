using Microsoft.Office.Interop.PowerPoint;
using Lantevex.QuataTor.SmartExtension.Interface.SmartResize;

/// <summary>
/// Data of a shape that is not a group: the key/value pair of <see cref="ShapeDataStore"/> (an
/// extension's code and signature) and the edge anchors smart resize places it by inside its group,
/// as extensions store them through <see cref="SmartResizeShapeSettings"/>.
/// </summary>
internal sealed class PlainShapeItem : ShapeDataStore
{
    private ShapeAnchors _anchors;

    public PlainShapeItem()
        : base() { }

    public ShapeAnchors GetAnchors()
    {
        return this._anchors;
    }

    /// <summary>
    /// Returns null when the shape holds neither data nor anchors other than the default ones.
    /// </summary>
    public static PlainShapeItem FromShape(Shape shape)
    {
        PlainShapeItem item = new PlainShapeItem();
        SmartResizeShapeSettings settings = new SmartResizeShapeSettings(shape);
        item._anchors = new ShapeAnchors { Top = settings.AnchorTop, Bottom = settings.AnchorBottom, Left = settings.AnchorLeft, Right = settings.AnchorRight };
        if (item.ReadFromShape(shape) || !item._anchors.IsDefault)
            return item;
        return null;
    }
}
