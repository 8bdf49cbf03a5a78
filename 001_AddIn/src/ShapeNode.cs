/*
 * Builds a tree of nodes that mirrors a PowerPoint shape and, for groups, their group items. Each
 * node holds the COM shape and a snapshot of its Left, Top, Width and Height taken when the node
 * is built. FromShape is the only way to create nodes. The caller owns the tree and must call
 * Dispose on the root, which releases every held shape recursively.
 */
using System;
using Microsoft.Office.Interop.PowerPoint;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

internal sealed class ShapeNode : IDisposable
{
  private Shape m_Shape;
  private ShapeNode m_Parent = null;
  /// <summary>
  /// Cached geometry: the setters change only these values, never the COM shape.
  /// </summary>
  private float m_Left;
  private float m_Top;
  private float m_Width;
  private float m_Height;
  private List<ShapeNode> m_Children = new List<ShapeNode>();

  private ShapeNode()
  {
  }

  public Shape GetShape()
  {
    return m_Shape;
  }
  private void SetShape(Shape m)
  {
    m_Shape = m;
  }

  public ShapeNode GetParent()
  {
    return m_Parent;
  }
  private void SetParent(ShapeNode m)
  {
    m_Parent = m;
  }

  public ReadOnlyCollection<ShapeNode> GetChildren()
  {
    return m_Children.AsReadOnly();
  }

  public float GetLeft()
  {
    return m_Left;
  }
  public void SetLeft(float m)
  {
    m_Left = m;
  }
  public float GetTop()
  {
    return m_Top;
  }
  public void SetTop(float m)
  {
    m_Top = m;
  }
  public float GetWidth()
  {
    return m_Width;
  }
  public void SetWidth(float m)
  {
    m_Width = m;
  }
  public float GetHeight()
  {
    return m_Height;
  }
  public void SetHeight(float m)
  {
    m_Height = m;
  }

  /// <returns>This call should be balanced with call to Dispose method when tree of ShapeNode objects is no more needed.</returns>
  public static ShapeNode FromShape(Shape m)
  {
    if (m == null)
    {
      throw new ArgumentNullException(nameof(m));
    }

    ShapeNode root = new ShapeNode();
    root.SetShape(m);
    root.SetLeft(m.Left);
    root.SetTop(m.Top);
    root.SetWidth(m.Width);
    root.SetHeight(m.Height);

    // GroupItems is 1-based, and each item is wrapped recursively. The items collection is
    // released in the finally block, while each child Shape stays held by its node until Dispose.
    if (m.Type == Microsoft.Office.Core.MsoShapeType.msoGroup)
    {
      GroupShapes items = m.GroupItems;
      try
      {
        for (int i = 1; i <= items.Count; i++)
        {
          Shape child = items[i];
          ShapeNode node = FromShape(child);
          node.SetParent(root);
          root.m_Children.Add(node);
        }
      }
      finally
      {
        ComHelper.ReleaseComObject(items);
      }
    }


    return root;
  }

  /// <summary>
  /// Built from the cached values, so it ignores rotation and any later change to the shape.
  /// </summary>
  public System.Drawing.RectangleF GetBounds()
  {
    return new System.Drawing.RectangleF(GetLeft(), GetTop(), GetWidth(), GetHeight());
  }

  public void Dispose()
  {
    ComHelper.ReleaseComObject(GetShape());
    foreach (var item in m_Children)
    {
      item.Dispose();
    }
  }
}
