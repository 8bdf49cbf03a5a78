/*
 * Hosts a scrollable, owner-drawn panel of ContentItem objects and acts as the root item of their
 * tree: it paints them, hit-tests the mouse, routes mouse and key input to the hovered or focused
 * item, and moves focus with the keyboard. HoveredItem and FocusedItem are the shared state.
 * SetHoveredItem and SetActiveChild are the only places that change them and raise the enter/leave
 * and focus-changing/changed notifications. A whitespace-separated filter query is parsed once
 * into lower-case terms and can trigger a relayout. Removing items goes through RaiseItemLeft and
 * then RaiseItemRemoved, which between them move focus to a surviving item.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using Lantevex.QuataTor.Common.Utilities;

internal abstract partial class ItemPanel : ScrollableControl, CategoryHost, ContentItem
{
    /// <summary>
    /// Item currently under the mouse
    /// </summary>
    protected ContentItem HoveredItem;

    /// <summary>
    /// Item that currently has the focus within this panel
    /// </summary>
    protected ContentItem FocusedItem;

    /// <summary>
    /// Item that receives the focus once a removal has finished
    /// </summary>
    private ContentItem _pendingFocusItem;

    /// <summary>
    /// Set while the filter is changed and the layout is recalculated
    /// </summary>
    protected bool IsUpdatingFilter;

    /// <summary>
    /// Application-wide message filter registered in the constructor and removed again in Dispose.
    /// </summary>
    private MouseWheelFilter _filter;
    /// <summary>
    /// Nesting count of Suspend calls; while it is above zero, PaintItems draws nothing.
    /// </summary>
    private int _suppressLayoutRequests;
    private EventHandler<ContentItemEventArgs> _itemActivated;
    private EventHandler<ContentItemEventArgs> _itemLeft;
    private EventHandler<ContentItemEventArgs> _itemRemoved;
    private EventHandler _contentChanged;
    private EventHandler<ItemEventArgs<ContentItem>> _itemFocusChanging;
    private EventHandler<ItemEventArgs<ContentItem>> _itemFocusChanged;

    /// <summary>
    /// Determine whether the scrolled area needs a new layout
    /// </summary>
    protected abstract bool ShouldRelayout(Size currentClientSize, Size autoScrollMinSize);

    /// <summary>
    /// All items owned by this panel
    /// </summary>
    protected List<ContentItem> OwnedItems = new List<ContentItem>();

    /// <summary>
    /// Items being displayed in this panel
    /// </summary>
    protected List<ContentItem> Items = new List<ContentItem>();

    /// <summary>
    /// The "query" that defines the filter of items
    /// </summary>
    private string _search = string.Empty;

    /// <summary>
    /// The terms of the query.
    /// This is here to prevent string splitting every time we're asked to filter
    /// an item
    /// </summary>
    private List<string> _searchElements = new List<string>();

    /// <summary>
    /// Scroll position seen at the last paint; OnPaint compares against it to detect that the
    /// content moved under the cursor.
    /// </summary>
    protected Point LastScrollPosition = Point.Empty;

    public ItemPanel()
    {
        // The panel draws everything itself, double-buffered, and repaints fully on resize.
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        DoubleBuffered = true;
        SetStyle(ControlStyles.ResizeRedraw, true);

        // The filter is added to the whole application, so Dispose must remove it again.
        _filter = new MouseWheelFilter(this);
        Application.AddMessageFilter(_filter);
    }

    #region Event accessors

    public void AddSelectionChangedHandler(EventHandler<ContentItemEventArgs> handler)
    {
        _itemActivated += handler;
    }

    public void RemoveSelectionChangedHandler(EventHandler<ContentItemEventArgs> handler)
    {
        _itemActivated -= handler;
    }

    public void AddFocusChangedHandler(EventHandler<ContentItemEventArgs> handler)
    {
        _itemLeft += handler;
    }

    public void RemoveFocusChangedHandler(EventHandler<ContentItemEventArgs> handler)
    {
        _itemLeft -= handler;
    }

    public void AddParentRemovedHandler(EventHandler<ContentItemEventArgs> handler)
    {
        _itemRemoved += handler;
    }

    public void RemoveParentRemovedHandler(EventHandler<ContentItemEventArgs> handler)
    {
        _itemRemoved -= handler;
    }

    public void AddContentChanged(EventHandler handler)
    {
        _contentChanged += handler;
    }

    public void RemoveContentChanged(EventHandler handler)
    {
        _contentChanged -= handler;
    }

    public void AddItemFocusChanging(EventHandler<ItemEventArgs<ContentItem>> handler)
    {
        _itemFocusChanging += handler;
    }

    public void RemoveItemFocusChanging(EventHandler<ItemEventArgs<ContentItem>> handler)
    {
        _itemFocusChanging -= handler;
    }

    public void AddItemFocusChanged(EventHandler<ItemEventArgs<ContentItem>> handler)
    {
        _itemFocusChanged += handler;
    }

    public void RemoveItemFocusChanged(EventHandler<ItemEventArgs<ContentItem>> handler)
    {
        _itemFocusChanged -= handler;
    }
    #endregion

    #region ContentItem Members
    // No parent
    public ContentItem GetParent()
    {
        // The panel is the root of the item tree, so IsAncestorOf-style walks stop here.
        return null;
    }


    public Rectangle GetAbsoluteBounds()
    {
        return GetDisplayBounds();
    }


    public Rectangle GetDisplayBounds()
    {
        // Bounds are the panel's own size at the origin, since the panel is the coordinate root
        // for its items.
        return new Rectangle(Point.Empty, Size);
    }


    public IList<ContentItem> GetChildren()
    {
        // Only the displayed items are exposed, wrapped read-only so callers cannot change the
        // panel's list.
        return Items.AsReadOnly();
    }


    public Control GetParentControl()
    {
        return null;
    }


    public ContentItem GetActiveChild()
    {
        // Returns the hovered item only while it still belongs to this panel.
        if (HoveredItem == null || HoveredItem.GetParentControl() != this)
            return null;
        return HoveredItem;
    }

    /// <summary>
    /// Centralized place to update the hovered item and raise events.
    /// </summary>
    protected void SetHoveredItem(ContentItem item)
    {
        // The old item gets OnMouseLeave before the new one gets OnMouseEnter, and nothing is
        // raised when the item is unchanged.
        if (HoveredItem != item)
        {
            if (HoveredItem != null)
                HoveredItem.OnMouseLeave();
            HoveredItem = item;
            if (HoveredItem != null)
                HoveredItem.OnMouseEnter();
        }
    }


    public virtual ContentItem GetLastActiveChild()
    {
        // Same ownership check as GetActiveChild, but applied to the focused item.
        if (FocusedItem == null || FocusedItem.GetParentControl() != this)
            return null;
        return FocusedItem;
    }


    public virtual void SetActiveChild(ContentItem item)
    {
        if (FocusedItem != item)
        {
            // Only null or a focusable item hosted by this panel is accepted; anything else is
            // ignored silently and raises no event.
            if (item == null || (item.GetParentControl() == this && item.CanReceiveFocus()))
            {
                // The changing notification fires while FocusedItem still holds the old item.
                RaiseItemFocusChanging(item);
                ContentItem oldItem = FocusedItem;
                FocusedItem = item;
                // Scroll before repainting so the new item is drawn at its visible position.
                if (FocusedItem != null)
                    ScrollItemIntoView(FocusedItem);
                // The old and new items are both repainted, so the focus visuals move from one to
                // the other.
                if (oldItem != null)
                    oldItem.Refresh();
                if (GetLastActiveChild() != null)
                    FocusedItem.Refresh();
                RaiseItemFocusChanged(item);
            }
        }
    }


    /// <summary>
    /// Gets a value indicating whether the panel cannot respond because of an updating lock
    /// </summary>
    public bool IsSuspended()
    {
        // Counts nested Suspend calls; the panel stays suspended until every one has been matched
        // by Resume.
        return _suppressLayoutRequests > 0;
    }
    #endregion

    #region Distribution to items
    public virtual void PaintItems(PaintEventArgs e)
    {
        if (IsSuspended())
            return;
        // A copy is iterated, so handlers that change Items while painting cannot break the loop.
        ContentItem[] items = Items.ToArray(); // in case we receive panel events while drawing
        foreach (ContentItem it in items)
            it.Paint(e);
    }


    /// <summary>
    /// The root has no siblings to move to, so it never offers a next focusable item.
    /// </summary>
    public ContentItem FindNextFocusable(bool setForward)
    {
        return null;
    }


    public ContentItem GetChildAt(Point point)
    {
        // Determine if it matches any of the children
        ContentItem result = null;

        // Despite the variable's name, this is the hovered item; it is checked first so that it
        // wins over overlapping items.
        ContentItem focused = GetActiveChild();
        if (focused != null && focused.IsEffectivelyVisible() && focused.GetAbsoluteBounds().Contains(point))
        {
            result = focused;
        }
        else
        {
            // Otherwise the first visible owned item whose Bounds contain the point wins, in list
            // order.
            foreach (ContentItem it in OwnedItems)
            {
                if (it != null && it.IsEffectivelyVisible())
                {
                    if (it.Bounds.Contains(point))
                    {
                        result = it;
                        break;
                    }
                }
            }
        }

        // See if we're deeper in the tree
        if (result != null)
        {
            // The point is made relative to the match, e.g. point (50,120) in an item at (10,100)
            // becomes (40,20), and the search goes one level deeper.
            Rectangle resultBounds = result.GetAbsoluteBounds();
            ContentItem child = result.GetChildAt(new Point(point.X - resultBounds.X, point.Y - resultBounds.Y));
            if (child != null)
                result = child;
        }
        return result;
    }
    #endregion

    #region Query methods

    /// <summary>
    /// Get a list of all items that intersect the specified rectangle
    /// </summary>
    /// <param name="rectangle">Rectangle specified in panel coordinates</param>
    /// <param name="recursive">If true, children of intersecting items are queried too</param>
    public IEnumerable<ContentItem> GetIntersectingWidgets(Rectangle rectangle, bool recursive)
    {
        // Only displayed items are tested, not every owned item.
        List<ContentItem> list = new List<ContentItem>();
        foreach (ContentItem it in Items)
        {
            Rectangle b = it.Bounds;
            if (b.IntersectsWith(rectangle))
            {
                list.Add(it);
                // For recursion the rectangle is moved into the child's coordinates by subtracting
                // its Bounds location.
                if (recursive)
                    list.AddRange(it.GetIntersectingWidgets(new Rectangle(rectangle.X - it.Bounds.X, rectangle.Y - it.Bounds.Y, rectangle.Width, rectangle.Height), true));
            }
        }
        return list;
    }


    public bool IsAncestorOf(ContentItem otherObject)
    {
        // Walks up the parent chain; it returns false once an item has no parent and true once the
        // parent is this panel.
        if (otherObject == null)
            throw new ArgumentNullException("otherObject");

        // Is there anything above this object?
        if (otherObject.GetParent() == null)
            return false;

        // direct parent?
        if (otherObject.GetParent() == this)
            return true;

        // otherwise, recursively see if we're a higher level ancestor
        return IsAncestorOf(otherObject.GetParent());
    }
    #endregion

    #region Invalidation suppression
    public void Suspend()
    {
        // Calls nest; each Suspend needs a matching Resume.
        _suppressLayoutRequests++;
    }


    public void Resume(bool doInvalidate)
    {
        // Extra Resume calls at a count of zero do nothing, and in that case they do not
        // invalidate either.
        if (_suppressLayoutRequests > 0)
        {
            _suppressLayoutRequests--;
            if (doInvalidate)
                Invalidate();
        }
    }
    #endregion

    #region Searching methods

    public string GetFilter()
    {
        return _search;
    }


    public void SetFilter(string search)
    {
        // Re-parsing and relayout happen only when the query text actually changes.
        if (_search != search)
        {
            _search = search;
            // The terms are cached here so item filtering does not split the string on every
            // check.
            _searchElements = ParseSearch(_search);
            RaiseContentChanged();

            // The flag stays set only while relayout may run; the finally clears it even if layout
            // throws.
            IsUpdatingFilter = true;
            try
            {
                // The subclass decides whether the new filter changes the scroll extent; the
                // scroll bars are recalculated only in that case.
                if (ShouldRelayout(Size, AutoScrollMinSize))
                {
                    // recalc scroll bars
                    PerformLayout();
                    Invalidate();
                }
            }
            finally
            {
                IsUpdatingFilter = false;
            }
        }
    }


    public IList<string> GetFilterTerms()
    {
        return _searchElements.AsReadOnly();
    }
    #endregion

    public void ScrollItemIntoView(ContentItem item)
    {
        if (item == null)
            return;

        // The visible rectangle is built in content coordinates: AutoScrollPosition is zero or
        // negative, so its negation gives the offset.
        Rectangle view = ClientRectangle;
        Point scroll = AutoScrollPosition;
        view.Offset(-scroll.X, -AutoScrollPosition.Y);
        Rectangle itemBounds = item.GetAbsoluteBounds();
        // Empty bounds or an item already fully in view leave the scroll position alone.
        if (itemBounds.IsEmpty || view.Contains(itemBounds))
            return;

        // Each axis starts at the item's location and is then adjusted. For example, with a 300 px
        // view scrolled to 100 (view 100..400), an item at 380..440 gives Y = min(440-300, 380) =
        // 140. An item at 350..800, taller than the view, gives min(500, 350) = 350, so its top
        // stays visible.
        Point target = itemBounds.Location;
        if (itemBounds.Top < view.Top)
            target.Y = itemBounds.Top;
        else if (itemBounds.Bottom > view.Bottom)
            target.Y = Math.Min(itemBounds.Bottom - view.Height, itemBounds.Top);

        if (itemBounds.Left < view.Left)
            target.X = itemBounds.Left;
        else if (itemBounds.Right > view.Right)
            target.X = Math.Min(itemBounds.Right - view.Width, itemBounds.Left);

        // The setter takes positive offsets, unlike the negative values the getter returns.
        AutoScrollPosition = target;
    }


    public void EnsureBottomVisible(ContentItem item)
    {
        // Only scrolls vertically, and only when the item's bottom is below the view; the
        // horizontal position is kept.
        Rectangle view = ClientRectangle;
        view.Offset(-AutoScrollPosition.X, -AutoScrollPosition.Y);
        Rectangle itemBounds = item.GetAbsoluteBounds();
        if (itemBounds.Bottom > view.Bottom)
            AutoScrollPosition = new Point(-AutoScrollPosition.X, Math.Min(itemBounds.Bottom - view.Height, itemBounds.Top));
    }


    /// <summary>
    /// Move forward/backward between focusable items in a panel
    /// </summary>
    /// <returns>True if focus is moved; false otherwise</returns>
    public bool MoveFocus(bool setForward)
    {
        // Starts from the focused item, or from the first displayed item when nothing is focused.
        ContentItem next = null;
        ContentItem active = GetLastActiveChild();
        if (active != null)
            next = active.FindNextFocusable(setForward);
        else if (Items.Count > 0)
            next = Items.First().FindNextFocusable(setForward);

        // Steps past items that cannot take focus until a focusable one or the end (null) is
        // reached.
        while (next != null && !next.CanReceiveFocus())
            next = next.FindNextFocusable(setForward);

        if (next != null)
        {
            SetActiveChild(next);
            return true;
        }
        return false;
    }


    /// <summary>
    /// Move focus to the first item in the panel
    /// </summary>
    internal bool FocusFirstItem()
    {
        // Descends to the deepest first child, then walks forward to the first focusable item.
        ContentItem first = Items.FirstOrDefault();
        if (first != null)
        {
            while (first.GetChildren().Count > 0)
            {
                first = first.GetChildren().First();
            }
            ContentItem next = first;
            while (!next.CanReceiveFocus())
            {
                next = next.FindNextFocusable(true);
                // The walk stops at the end of the chain, or when it comes back to the starting
                // item so it cannot cycle forever.
                if (next == null || next == first)
                    break;
            }

            if (next != null && next.CanReceiveFocus())
            {
                SetActiveChild(next);
                return true;
            }
        }
        return false;
    }

    #region Control overridden event handlers
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Displayed items are only references; owned items are disposed here because the panel
            // owns them.
            Application.RemoveMessageFilter(_filter);
            Items.Clear();
            foreach (ContentItem it in OwnedItems)
                it.Dispose();
            OwnedItems.Clear();
        }
        base.Dispose(disposing);
    }


    protected override bool ProcessDialogKey(Keys keyData)
    {
        // Navigation keys are handled only while the panel itself has keyboard focus. When no move
        // is possible the key falls through to the base class, e.g. so Tab can leave the panel.
        if (Focused)
        {
            if ((keyData == Keys.Tab) || (keyData == Keys.Right))
            {
                if (MoveFocus(true))
                    return true;
            }
            else if ((keyData == (Keys.Tab | Keys.Shift)) || (keyData == Keys.Left))
            {
                if (MoveFocus(false))
                    return true;
            }
            else if (keyData == Keys.Down)
            {
                if (FocusInDirection(NavigationDirection.Down))
                    return true;
            }
            else if (keyData == Keys.Up)
            {
                if (FocusInDirection(NavigationDirection.Up))
                    return true;
            }
            else if (keyData == Keys.PageDown)
            {
                if (FocusInDirection(NavigationDirection.PageDown))
                    return true;
            }
            else if (keyData == Keys.PageUp)
            {
                if (FocusInDirection(NavigationDirection.PageUp))
                    return true;
            }
            else if (keyData == Keys.Home)
            {
                if (FocusFirstItem())
                    return true;
            }
            else if (keyData == Keys.End)
            {
                if (FocusLastItem())
                    return true;
            }
        }
        return base.ProcessDialogKey(keyData);
    }


    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Key presses go to the focused item first, then to the normal control handling.
        ContentItem target = GetLastActiveChild();
        if (target != null)
            target.OnKeyDown(e.KeyCode, e.Modifiers);
        base.OnKeyDown(e);
    }


    protected override void OnLayout(LayoutEventArgs e)
    {
        // Only layout requests for this panel itself (or unspecified ones) resize the scroll area,
        // and never while disposing.
        if (!IsDisposed && !Disposing && (e.AffectedControl == this || e.AffectedControl == null))
        {
            if (!ShouldRelayout(Size, AutoScrollMinSize))
                return;

            // Writes the current position back, converting the negative getter value into the
            // positive setter form.
            AutoScrollPosition = new Point(-AutoScrollPosition.X, -AutoScrollPosition.Y);
            // Content height is the bottom of the last displayed item, e.g. 820 gives 150x820, or
            // the panel height when it is empty.
            AutoScrollMinSize = new Size(150, (Items.Count > 0) ? Items.Last().Bounds.Bottom : Height);
        }
        base.OnLayout(e);
    }


    /// <summary>
    /// When the content scrolled under a stationary cursor, a synthetic mouse move updates the
    /// hovered item. Recording the position stops later paints from repeating it.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        // only update when the scroll position changed, to prevent infinitely looping on this call
        if (AutoScrollPosition != LastScrollPosition)
        {
            Point location = PointToClient(Control.MousePosition);
            if (ClientRectangle.Contains(location))
                OnMouseMove(new MouseEventArgs(Control.MouseButtons, 1, location.X, location.Y, 0));
            LastScrollPosition = AutoScrollPosition;
        }

        // High-quality image scaling and compositing are combined with fast, non-antialiased shape
        // drawing for the items.
        e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
        e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;

        // Back up the current transform so it can be restored.
        System.Drawing.Drawing2D.GraphicsState state = e.Graphics.Save();

        // Items may change the transform or clip; the saved state is restored before base
        // painting.
        PaintItems(e);

        e.Graphics.Restore(state);
        base.OnPaint(e);
    }


    /// <summary>
    /// Mouse coordinates become content coordinates, e.g. at a scroll of -200, client Y 50 becomes
    /// 250.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        // get client-relative mouse position
        Point location = new Point(e.X - AutoScrollPosition.X, e.Y - AutoScrollPosition.Y);

        // Only get a new item if we're not dragging
        if (e.Button == MouseButtons.None)
            SetHoveredItem(GetChildAt(location));

        // The hovered item gets the point relative to its own Bounds; while dragging, hover is not
        // recalculated, so the item under the drag start keeps getting moves.
        ContentItem target = GetActiveChild();
        if (target != null)
            target.OnMouseMove(new Point(location.X - target.Bounds.X, location.Y - target.Bounds.Y));
        base.OnMouseMove(e);
    }


    protected override void OnMouseDown(MouseEventArgs e)
    {
        // get client-relative mouse position
        Point location = new Point(e.X - AutoScrollPosition.X, e.Y - AutoScrollPosition.Y);
        // A press sets hover and focus to the item under the cursor, then forwards the press in
        // item-local coordinates.
        ContentItem target = GetChildAt(location);
        SetHoveredItem(target);

        if (target != null)
        {
            SetActiveChild(target);
            target.OnMouseDown(new Point(location.X - target.Bounds.X, location.Y - target.Bounds.Y), e.Button);
        }

        // The panel takes keyboard focus on every click, even on empty space.
        Focus();
        base.OnMouseDown(e);
    }


    protected override void OnMouseUp(MouseEventArgs e)
    {
        // Release, click and double-click go to the hovered item chosen on press or move, not to a
        // fresh hit-test.
        ContentItem target = GetActiveChild();
        if (target != null)
        {
            // get client-relative mouse position
            Point client = new Point(e.X - AutoScrollPosition.X, e.Y - AutoScrollPosition.Y);
            target.OnMouseUp(new Point(client.X - target.Bounds.X, client.Y - target.Bounds.Y), e.Button);
        }
        base.OnMouseUp(e);
    }


    protected override void OnMouseClick(MouseEventArgs e)
    {
        // get client-relative mouse position
        Point location = new Point(e.X - AutoScrollPosition.X, e.Y - AutoScrollPosition.Y);
        ContentItem target = GetActiveChild();
        if (target != null)
            target.OnMouseClick(new Point(location.X - target.Bounds.X, location.Y - target.Bounds.Y), e.Button);
        base.OnMouseClick(e);
    }


    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
        // get client-relative mouse position
        Point location = new Point(e.X - AutoScrollPosition.X, e.Y - AutoScrollPosition.Y);
        ContentItem target = GetActiveChild();
        if (target != null)
            target.OnMouseDoubleClick(new Point(location.X - target.Bounds.X, location.Y - target.Bounds.Y), e.Button);
        base.OnMouseDoubleClick(e);
    }


    protected override void OnMouseLeave(EventArgs e)
    {
        // Clears hover so the previous item receives OnMouseLeave.
        SetHoveredItem(null);
        base.OnMouseLeave(e);
    }


    protected override void OnGotFocus(EventArgs e)
    {
        // Repaints the remembered focused item so it shows focus again, or picks the first
        // focusable item when there is none.
        ContentItem d = GetLastActiveChild();
        if (d != null)
        {
            d.Refresh();
        }
        else
        {
            // Move to first position in panel
            FocusFirstItem();
        }
        base.OnGotFocus(e);
    }


    protected override void OnLostFocus(EventArgs e)
    {
        // Repaints the focused item so its focus visuals can reflect the lost keyboard focus.
        ContentItem d = GetLastActiveChild();
        if (d != null)
            d.Refresh();
        base.OnLostFocus(e);
    }
    #endregion

    protected void ClearItems()
    {
        // Goes backwards so RemoveAt does not shift the indices still to visit. Each item is
        // announced as leaving, removed, then announced as removed, which lets focus move off it
        // first.
        for (int i = OwnedItems.Count - 1; i >= 0; i--)
        {
            ContentItem mc = OwnedItems[i];
            RaiseItemLeft(mc);
            OwnedItems.RemoveAt(i);
            RaiseItemRemoved(mc);
        }
    }


    /// <summary>
    /// Move focus to the last item in the panel
    /// </summary>
    protected bool FocusLastItem()
    {
        // Descends to the deepest last child and hands it to SetActiveChild, which still applies
        // its own focusability and ownership checks.
        ContentItem last = Items.LastOrDefault();
        if (last != null)
        {
            while (last.GetChildren().Count > 0)
            {
                last = last.GetChildren().Last();
            }

            SetActiveChild(last);
            return true;
        }
        return false;
    }


    /// <summary>
    /// Move focus to the next focusable item above or below the active one
    /// </summary>
    /// <returns>True if focus is moved; false otherwise</returns>
    protected bool FocusInDirection(NavigationDirection type)
    {
        ContentItem active = GetLastActiveChild();
        if (active != null)
        {
            // Find a point next to the active item
            Point searchPoint;
            switch (type)
            {
                case NavigationDirection.Down:
                    {
                        // The probe is 10 px in from the item's left edge and 10 px past its
                        // bottom, e.g. an item spanning Y 100..140 probes Y 150.
                        Rectangle itemBounds = active.GetAbsoluteBounds();
                        searchPoint = new Point(itemBounds.X + 10, active.GetAbsoluteBounds().Bottom + 10);
                        break;
                    }
                case NavigationDirection.Up:
                    {
                        Rectangle itemBounds = active.GetAbsoluteBounds();
                        searchPoint = new Point(itemBounds.X + 10, active.GetAbsoluteBounds().Top - 10);
                        break;
                    }
                case NavigationDirection.PageDown:
                    {
                        Rectangle itemBounds = active.GetAbsoluteBounds();
                        // Jumps one client height below the item's top, clamped to 10 px above the
                        // content end, e.g. top 100, height 400, content 1000 gives Y 500.
                        searchPoint = new Point(itemBounds.X + 10, Math.Min(active.GetAbsoluteBounds().Top + ClientSize.Height, AutoScrollMinSize.Height - 10));
                        break;
                    }
                case NavigationDirection.PageUp:
                    {
                        Rectangle itemBounds = active.GetAbsoluteBounds();
                        // Jumps one client height above the item's bottom, but never above Y 10.
                        searchPoint = new Point(itemBounds.X + 10, Math.Max(active.GetAbsoluteBounds().Bottom - ClientSize.Height, 10));
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException("type");
            }

            ContentItem result = null;
            // The probe moves in 10 px steps until it hits a focusable item or leaves the larger
            // of content size and panel size.
            while ((result == null || !result.CanReceiveFocus()) && searchPoint.X >= 0 && searchPoint.X <= Math.Max(AutoScrollMinSize.Width, Width) &&
                searchPoint.Y >= 0 && searchPoint.Y <= Math.Max(AutoScrollMinSize.Height, Height))
            {
                result = GetChildAt(searchPoint);
                if (result == null || !result.CanReceiveFocus())
                {
                    switch (type)
                    {
                        case NavigationDirection.Down:
                        case NavigationDirection.PageDown:
                            searchPoint.Y += 10;
                            break;
                        case NavigationDirection.Up:
                        case NavigationDirection.PageUp:
                            searchPoint.Y -= 10;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("type");
                    }
                }
            }

            // Landing on the active item again, e.g. with a child inside a larger item, counts as
            // no move.
            if (result != null && result.CanReceiveFocus() && active != result)
            {
                SetActiveChild(result);
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Notify that an item has been activated
    /// </summary>
    protected void RaiseItemActivated(ContentItem item)
    {
        if (_itemActivated != null)
            _itemActivated(this, new ContentItemEventArgs(item));
    }


    /// <summary>
    /// Notify that an item is leaving the panel
    /// </summary>
    protected void RaiseItemLeft(ContentItem item)
    {
        // If the focused item is leaving, find another item to take over the focus
        if (FocusedItem == item || (FocusedItem != null && item.IsAncestorOf(FocusedItem)))
        {
            // Searches forward from the leaving item for a focusable item outside its subtree,
            // then backward if the forward search reaches the end.
            ContentItem next = item;
            bool setForward = true;
            while (true)
            {
                next = next.FindNextFocusable(setForward);
                if (next == null)
                {
                    if (setForward)
                    {
                        next = item;
                        setForward = false;
                        continue;
                    }
                    break;
                }
                // make sure we don't take an item that is leaving too
                if (!item.IsAncestorOf(next) && next.CanReceiveFocus())
                    break;
            }

            // Focus is dropped now and the replacement is only remembered; RaiseItemRemoved
            // applies it after the item is gone.
            SetActiveChild(null);
            if (next != null)
                _pendingFocusItem = next;
        }

        if (_itemLeft != null)
            _itemLeft(this, new ContentItemEventArgs(item));
    }


    /// <summary>
    /// Notify that an item was removed from the panel
    /// </summary>
    protected void RaiseItemRemoved(ContentItem item)
    {
        if (_pendingFocusItem != null)
        {
            // ShouldRelayout is called before the pending item is focused, and its return value is
            // discarded; SetActiveChild then scrolls that item into view.
            ShouldRelayout(Size, AutoScrollMinSize);
            SetActiveChild(_pendingFocusItem);
            _pendingFocusItem = null;
        }

        if (_itemRemoved != null)
            _itemRemoved(this, new ContentItemEventArgs(item));
    }


    protected void RaiseContentChanged()
    {
        if (_contentChanged != null)
            _contentChanged(this, EventArgs.Empty);
    }


    protected virtual void RaiseItemFocusChanging(ContentItem item)
    {
        if (_itemFocusChanging != null)
            _itemFocusChanging(this, new ItemEventArgs<ContentItem>(item));
    }


    protected virtual void RaiseItemFocusChanged(ContentItem item)
    {
        if (_itemFocusChanged != null)
            _itemFocusChanged(this, new ItemEventArgs<ContentItem>(item));
    }


    private static List<string> ParseSearch(string search)
    {
        // Spaces and tabs separate terms unless they are inside quotes.
        char[] delimeters = new char[] { ' ', '\t' }; // treat anything whitespace as a delimeter
        List<string> partialMatch = new List<string>();

        // ignore delimiters inside quotes
        bool inQuote = false;
        char quoteChar = '"';
        StringBuilder word = new StringBuilder();
        foreach (char currentCharacter in search)
        {
            // Either quote character opens a quoted run, but only the same character closes it;
            // the other one is kept as text.
            if (currentCharacter == '"' || currentCharacter == '\'')
            {
                if (!inQuote)
                {
                    quoteChar = currentCharacter;
                    inQuote = true;
                    continue;
                }

                if (currentCharacter == quoteChar)
                {
                    inQuote = false;
                    continue;
                }
            }
            if (delimeters.Contains(currentCharacter) && !inQuote)
            {
                // end of token
                string token = word.ToString().Trim().ToLowerInvariant();
                if (token != string.Empty && !partialMatch.Contains(token))
                    partialMatch.Add(token);
                word = new StringBuilder();
            }
            else
            {
                word.Append(currentCharacter);
            }
        }

        // Flushes the final term, which also covers an unclosed quote. For example, Foo "bar baz"
        // foo yields foo and bar baz, because the second foo is a duplicate.
        string partial = word.ToString().Trim().ToLowerInvariant();
        if (partial != string.Empty && !partialMatch.Contains(partial))
            partialMatch.Add(partial);

        return partialMatch;
    }

    #region Explicit interface implementation

    Point CategoryHost.AutoScrollPosition
    {
        // Hosted items read the scroll offset through the host interface.
        get { return base.AutoScrollPosition; }
    }

    int ContentItem.GetWidth()
    {
        return base.Width;
    }

    void ContentItem.SetWidth(int value)
    {
        base.Width = value;
    }

    int ContentItem.GetHeight()
    {
        return base.Height;
    }

    void ContentItem.SetHeight(int value)
    {
        base.Height = value;
    }

    Size ContentItem.GetSize()
    {
        return base.Size;
    }

    void ContentItem.SetSize(Size value)
    {
        base.Size = value;
    }

    void ContentItem.SetBounds(Rectangle value)
    {
        base.Bounds = value;
    }

    bool ContentItem.CanReceiveFocus()
    {
        // As an item, the panel is focusable exactly when the control can be selected.
        return base.CanSelect;
    }

    bool ContentItem.IsEffectivelyVisible()
    {
        return base.Visible;
    }

    void ContentItem.SetVisible(bool value)
    {
        base.Visible = value;
    }

    void ContentItem.Refresh()
    {
        // For the panel, Refresh means repaint and Update means relayout.
        base.Invalidate();
    }

    void ContentItem.Update()
    {
        base.PerformLayout();
    }

    void ContentItem.Paint(PaintEventArgs e) { PaintItems(e); }
    /// <summary>
    /// The panel receives input as a control through the overrides above, so the item-style
    /// callbacks do nothing.
    /// </summary>
    void ContentItem.OnMouseMove(Point location) { }
    void ContentItem.OnMouseEnter() { }
    void ContentItem.OnMouseLeave() { }
    void ContentItem.OnMouseDown(Point location, MouseButtons buttons) { }
    void ContentItem.OnMouseUp(Point location, MouseButtons buttons) { }
    void ContentItem.OnMouseClick(Point location, MouseButtons buttons) { }
    void ContentItem.OnMouseDoubleClick(Point location, MouseButtons buttons) { }
    void ContentItem.OnKeyDown(Keys key, Keys modifiers) { }
    #endregion
}
