/*
 * Builds a tree that mirrors a shape and, for groups, their members, and gives each node a
 * position and size copied at wrap time that callers can change without writing to the shape. Wrap
 * creates each node and recurses into group items. The setters and GetBounds touch only the copied
 * values, while GetShapeBounds and GetSize read the live shape.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.PowerPoint;

/// <summary>
/// Using for not touching shape model.
/// </summary>
internal sealed class ShapeNode
{
    private Shape shape;

    private ShapeNode parent;

    /// <summary>
    /// The cached values start as the shape's Left, Top, Width and Height and afterwards change
    /// only through the setters.
    /// </summary>
    private float cachedStartX;

    private float cachedStartY;

    private float cachedWidth;

    private float cachedHeight;

    private List<ShapeNode> children = new List<ShapeNode>();

    /// <summary>
    /// Nodes are made only by Wrap, so every node holds a shape and its copied frame.
    /// </summary>
    private ShapeNode()
    {
    }

    internal Shape GetShape()
    {
        return this.shape;
    }

    internal void SetShape(Shape value)
    {
        this.shape = value;
    }

    internal ShapeNode GetParent()
    {
        return this.parent;
    }

    private void SetParent(ShapeNode value)
    {
        this.parent = value;
    }

    internal ReadOnlyCollection<ShapeNode> GetChildren()
    {
        return this.children.AsReadOnly();
    }

    /// <summary>
    /// Parent links are set only here, since SetParent is private.
    /// </summary>
    internal void AddChild(ShapeNode sc)
    {
        this.children.Add(sc);
        sc.SetParent(this);
    }

    internal RectangleF GetBounds()
    {
        return new RectangleF(this.GetLeft(), this.GetTop(), this.GetWidth(), this.GetHeight());
    }

    internal RectangleF GetShapeBounds()
    {
        if (this.GetShape() != null)
        {
            return new RectangleF(this.GetShape().Left, this.GetShape().Top, this.GetShape().Width, this.GetShape().Height);
        }

        return RectangleF.Empty;
    }

    internal SizeF GetSize()
    {
        // For a group, the size is the width and height stored in its tags, or 0 when a value is
        // not stored; any other shape gives SizeF.Empty.
        if (this.GetShape() != null && this.GetShape().Type == Microsoft.Office.Core.MsoShapeType.msoGroup)
        {
            ShapeTagStore shapeDescriptor = new ShapeTagStore(this.GetShape());
            return new SizeF((float)shapeDescriptor.GetWidthTag(), (float)shapeDescriptor.GetHeightTag());
        }

        return SizeF.Empty;
    }

    internal float GetLeft()
    {
        return this.cachedStartX;
    }

    internal void SetLeft(float value)
    {
        this.cachedStartX = value;
    }

    internal float GetTop()
    {
        return this.cachedStartY;
    }

    internal void SetTop(float value)
    {
        this.cachedStartY = value;
    }

    internal float GetWidth()
    {
        return this.cachedWidth;
    }

    internal void SetWidth(float value)
    {
        this.cachedWidth = value;
    }

    internal float GetHeight()
    {
        return this.cachedHeight;
    }

    internal void SetHeight(float value)
    {
        this.cachedHeight = value;
    }

    internal static ShapeNode Wrap(Shape shp)
    {
        ShapeNode instance = new ShapeNode();
        instance.SetShape(shp);
        instance.SetLeft(shp.Left);
        instance.SetTop(shp.Top);
        instance.SetWidth(shp.Width);
        instance.SetHeight(shp.Height);
        if (shp.Type == Microsoft.Office.Core.MsoShapeType.msoGroup)
        {
            GroupShapes gss = shp.GroupItems;
            try
            {
                // GroupItems is indexed from 1. Each member is wrapped recursively, so nested
                // groups form deeper levels.
                for (int i = 1; i <= gss.Count; i++)
                {
                    Shape gs = gss[i];
                    instance.AddChild(ShapeNode.Wrap(gs));
                }
            }
            finally
            {
                // Only the collection is released, and in finally, so this also happens when
                // wrapping a member throws; the member shapes stay referenced by their nodes.
                ComHelper.ReleaseComObject(gss);
            }
        }

        return instance;
    }
}
