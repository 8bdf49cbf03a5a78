/*
 * Declares the contracts of the painted item tree. ContentItem gathers an element's events,
 * geometry, children, active-child and focus state, visibility, suspension of updates, painting,
 * mouse and key input, and hit testing, and every element is disposable. CategoryHost is a
 * container with a scroll position that can bring an item's bottom edge into view.
 * NavigationDirection names four keyboard movements.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// An element of the painted item tree: a WidgetBase, or the ItemPanel control at its root.
/// </summary>
internal interface ContentItem : IDisposable
{
    /// <summary>
    /// Handlers are attached and detached through paired methods rather than event members; a
    /// handler given to an Add method is detached by passing the same handler to the matching
    /// Remove method.
    /// </summary>
    void AddSelectionChangedHandler(EventHandler<ContentItemEventArgs> handler);
    void RemoveSelectionChangedHandler(EventHandler<ContentItemEventArgs> handler);
    void AddFocusChangedHandler(EventHandler<ContentItemEventArgs> handler);
    void RemoveFocusChangedHandler(EventHandler<ContentItemEventArgs> handler);
    void AddParentRemovedHandler(EventHandler<ContentItemEventArgs> handler);
    void RemoveParentRemovedHandler(EventHandler<ContentItemEventArgs> handler);
    ContentItem GetParent();
    int GetWidth();
    void SetWidth(int value);
    int GetHeight();
    void SetHeight(int value);
    Size GetSize();
    void SetSize(Size value);
    /// <summary>
    /// Bounds is the only property here; every other value is read and written through Get and Set
    /// methods.
    /// </summary>
    Rectangle Bounds { get; }
    void SetBounds(Rectangle value);
    Rectangle GetDisplayBounds();
    Rectangle GetAbsoluteBounds();
    IList<ContentItem> GetChildren();
    Control GetParentControl();
    ContentItem GetActiveChild();
    ContentItem GetLastActiveChild();
    void SetActiveChild(ContentItem element);
    bool CanReceiveFocus();
    bool IsEffectivelyVisible();
    void SetVisible(bool show);
    bool IsSuspended();
    void Suspend();
    void Resume(bool invalidate);
    void Refresh();
    void Update();
    void Paint(PaintEventArgs e);
    void OnMouseMove(Point location);
    void OnMouseEnter();
    void OnMouseLeave();
    void OnMouseDown(Point location, MouseButtons buttons);
    void OnMouseUp(Point location, MouseButtons buttons);
    void OnMouseClick(Point location, MouseButtons buttons);
    void OnMouseDoubleClick(Point location, MouseButtons buttons);
    void OnKeyDown(Keys key, Keys modifiers);
    ContentItem FindNextFocusable(bool forward);
    ContentItem GetChildAt(Point location);
    IEnumerable<ContentItem> GetIntersectingWidgets(Rectangle bounds, bool recurseChildren);
    bool IsAncestorOf(ContentItem descendant);
}

/// <summary>
/// A scrolling container of items.
/// </summary>
internal interface CategoryHost
{
    Point AutoScrollPosition { get; }
    void EnsureBottomVisible(ContentItem item);
}

internal enum NavigationDirection
{
    Up,
    Down,
    PageUp,
    PageDown
}
