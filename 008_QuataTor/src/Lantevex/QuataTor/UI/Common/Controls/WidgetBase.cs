/*
 * Lightweight UI elements that live inside a WinForms control without being controls themselves,
 * keeping bounds relative to their parent element and reaching the screen through the nearest
 * ancestor that is a Control. Coordinates are turned into display space by adding each parent's
 * location, plus the scroll offset when the parent is a CategoryHost. Active-child and focus state
 * live on that host control; these methods forward to it and filter the answer to this element's
 * subtree. Suspend counts, visibility and painting defer to ancestors. Focus traversal walks the
 * tree depth-first through FindAdjacent, and the parent link is dropped when the parent raises its
 * removed event naming this element.
 */
using System.Collections.Generic;
using Lantevex.QuataTor.UI.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System;
namespace Lantevex.QuataTor.UI.Common.Controls
{
	internal abstract class WidgetBase : ContentItem, IDisposable
	{
		protected ContentItem parent;
		private bool selected;
		/// <summary>
		/// Count of Suspend calls not yet matched by Resume; painting and Refresh do nothing while
		/// it, or any ancestor's count, is above zero.
		/// </summary>
		private int suspendCount = 0;
		private event EventHandler<ContentItemEventArgs> selectionChanged;
		private event EventHandler<ContentItemEventArgs> focusChanged;
		private event EventHandler<ContentItemEventArgs> parentRemoved;

		protected abstract void OnPaintContent(PaintEventArgs @e);

		/// <summary>
		/// Position relative to the parent element's origin, not the screen; it starts at 0,0 sized
		/// 100 by 100 until SetBoundsCore changes it.
		/// </summary>
		protected Rectangle rect = new Rectangle(0, 0, 100, 100);

		protected bool visible = true;

		protected List<ContentItem> children = new List<ContentItem>();

		public WidgetBase(ContentItem @e)
		{
			if (@e == null)
			{
				throw new ArgumentNullException("parentElement");
			}

			// Subscribing here lets HandleParentRemoved detach this element later; a null parent
			// throws before any handler is registered.
			@e.AddParentRemovedHandler(HandleParentRemoved);

			this.parent = @e;
		}

		public void AddSelectionChangedHandler(EventHandler<ContentItemEventArgs> handler)
		{
			selectionChanged += handler;
		}

		public void RemoveSelectionChangedHandler(EventHandler<ContentItemEventArgs> handler)
		{
			selectionChanged -= handler;
		}

		public void AddFocusChangedHandler(EventHandler<ContentItemEventArgs> handler)
		{
			focusChanged += handler;
		}

		public void RemoveFocusChangedHandler(EventHandler<ContentItemEventArgs> handler)
		{
			focusChanged -= handler;
		}

		public void AddParentRemovedHandler(EventHandler<ContentItemEventArgs> handler)
		{
			parentRemoved += handler;
		}

		public void RemoveParentRemovedHandler(EventHandler<ContentItemEventArgs> handler)
		{
			parentRemoved -= handler;
		}

		public ContentItem GetParent()
		{
			return parent;
		}

		public int GetWidth()
		{
			return rect.Width;
		}

		public void SetWidth(int value)
		{
			SetBoundsCore(rect.X, rect.Y, value, rect.Height);
		}

		public int GetHeight()
		{
			return rect.Height;
		}

		public void SetHeight(int value)
		{
			SetBoundsCore(rect.X, rect.Y, rect.Width, value);
		}

		public Size GetSize()
		{
			return rect.Size;
		}

		public void SetSize(Size value)
		{
			SetBoundsCore(rect.X, rect.Y, value.Width, value.Height);
		}

		public Rectangle Bounds
		{
			get
			{
				return rect;
			}
		}

		public void SetBounds(Rectangle value)
		{
			SetBoundsCore(value.X, value.Y, value.Width, value.Height);
		}

		/// <summary>
		/// Example: rect at (10,40), parent display location (0,0), parent a CategoryHost scrolled
		/// to AutoScrollPosition (0,-30), giving (10,10) on screen.
		/// </summary>
		public Rectangle GetDisplayBounds()
		{
			Rectangle b = Bounds;
			
			if (parent != null)
			{
				b.Offset(parent.GetDisplayBounds().Location);
			}
			
			if (parent is CategoryHost)
			{
				b.Offset(((CategoryHost)parent).AutoScrollPosition);
			}
			
			return b;
		}

		public Rectangle GetAbsoluteBounds()
		{
			// An element with no parent has no absolute position, so Rectangle.Empty is returned;
			// unlike GetDisplayBounds, no scroll offset is ever added.
			if (parent == null)
			{
				return Rectangle.Empty;
			}
			
			Rectangle b = Bounds;
			b.Offset(parent.GetAbsoluteBounds().Location);
			return b;
		}

		public IList<ContentItem> GetChildren()
		{
			// Callers get a read-only view, so they cannot add or remove children through it.
			return children.AsReadOnly();
		}

		/// <summary>
		/// Walks up the parent chain to the first element that is a Control; null when the chain
		/// ends without one.
		/// </summary>
		public Control GetParentControl()
		{
			if (parent is Control)
			{
				return (Control)parent;
			}
			
			if (parent != null)
			{
				return parent.GetParentControl();
			}
			
			return null;
		}

		/// <summary>
		/// The host control tracks the active child for the whole tree; it is returned only when it
		/// lies strictly below this element, so this element itself never counts.
		/// </summary>
		public ContentItem GetActiveChild()
		{
			ContentItem b = this.GetParentControl() as ContentItem;
			if (b != null)
			{
				ContentItem b2 = b.GetActiveChild();
				if (b2 != null && IsAncestorOf(b2))
				{
					return b2;
				}
			}
			return null;
		}

		public ContentItem GetLastActiveChild()
		{
			ContentItem b = this.GetParentControl() as ContentItem;
			if (b != null)
			{
				ContentItem b2 = b.GetLastActiveChild();
				if (b2 != null && IsAncestorOf(b2))
				{
					return b2;
				}
			}
			return null;
		}

		public void SetActiveChild(ContentItem @element)
		{
			ContentItem b = this.GetParentControl() as ContentItem;
			if (b != null)
			{
				b.SetActiveChild(@element);
			}
		}

		public virtual bool CanReceiveFocus()
		{
			return false;
		}

		/// <summary>
		/// Requires both that the host control has keyboard focus and that this element is the
		/// host's last active child.
		/// </summary>
		public bool Focused
		{
			get
			{
				Control b = GetParentControl();
				if (b == null)
				{
					return false;
				}
				return b.Focused && IsLastActive();
			}
		}

		/// <summary>
		/// Hidden if this element or any ancestor is hidden; SetVisible does not repaint, so
		/// callers must Refresh themselves.
		/// </summary>
		public bool IsEffectivelyVisible()
		{
			if (visible)
			{
				if (GetParent() == null)
				{
					return true;
				}
				return GetParent().IsEffectivelyVisible();
			}
			return false;
		}

		public void SetVisible(bool @show)
		{
			visible = @show;
		}

		public bool IsSuspended()
		{
			return suspendCount > 0 || (parent != null && parent.IsSuspended());
		}

		protected bool IsFirstActive()
		{
			ContentItem b = this.GetParentControl() as ContentItem;
			if (b == null)
			{
				return false;
			}
			return b.GetActiveChild() == this;
		}

		protected bool IsLastActive()
		{
			ContentItem b = this.GetParentControl() as ContentItem;
			if (b == null)
			{
				return false;
			}
			return b.GetLastActiveChild() == this;
		}

		protected bool IsSelected() { return selected; }
		/// <summary>
		/// OnSelectedChanged fires only on a real change, so repeated mouse-up or mouse-leave calls
		/// do not retrigger it.
		/// </summary>
		protected void SetSelected(bool @value) { if (value != selected) { selected = value; OnSelectedChanged(); } }

		public virtual void Dispose()
		{
		}

		/// <summary>
		/// Invalidates this element's whole display rectangle on the host, but only when that
		/// rectangle overlaps the host's client area; nothing happens while suspended or detached.
		/// </summary>
		public void Refresh()
		{
			if (!IsSuspended())
			{
				Control me_ = this.GetParentControl();
				if (me_ != null)
				{
					Rectangle b = this.GetDisplayBounds();
					if (me_.ClientRectangle.IntersectsWith(b))
					{
						me_.Invalidate(b);
					}
				}
			}
		}

		public void Update()
		{
			OnUpdate();
		}

		public void Paint(System.Windows.Forms.PaintEventArgs @e)
		{
			if (IsSuspended())
			{
				return;
			}
			
			// Skips drawing when the clip region misses this element, so subclasses never paint
			// outside a requested repaint.
			if (IsEffectivelyVisible() == false || !@e.ClipRectangle.IntersectsWith(this.GetDisplayBounds()))
			{
				return;
			}
			
			OnPaintContent(@e);
		}

		public virtual void OnMouseMove(Point @location)
		{
		}

		public virtual void OnMouseEnter()
		{
		}

		public virtual void OnMouseLeave()
		{
			SetSelected(false);
		}

		public virtual void OnMouseDown(Point @location, MouseButtons @buttons)
		{
			// Masked test, so a press with the left button plus another button still selects.
			if ((@buttons & MouseButtons.Left) == MouseButtons.Left)
			{
				SetSelected(true);
			}
		}

		public virtual void OnMouseUp(Point @location, MouseButtons @buttons)
		{
			SetSelected(false);
		}

		public virtual void OnMouseClick(Point @location, MouseButtons @buttons)
		{
		}

		public virtual void OnMouseDoubleClick(Point @location, MouseButtons @buttons)
		{
		}

		public virtual void OnKeyDown(Keys @key, Keys @modifiers)
		{
		}

		/// <summary>
		/// Descends into this element's own subtree first, then climbs to later or earlier siblings
		/// and ancestors' siblings; CanReceiveFocus is not checked here.
		/// </summary>
		public ContentItem FindNextFocusable(bool @forward)
		{
			if (parent == null)
			{
				return null;
			}
			ContentItem b = FindAdjacent(this, false, @forward);
			if (b == null)
			{
				b = FindAdjacent(this, true, @forward);
			}
			return b;
		}

		/// <summary>
		/// Takes the first child in list order whose bounds contain the point, then asks it again
		/// with the point moved into its coordinates. Example: point (30,30) and child at (20,20)
		/// sized 50 by 50 asks that child about (10,10).
		/// </summary>
		public ContentItem GetChildAt(Point @location)
		{
			ContentItem b = null;
			foreach (ContentItem current in children)
			{
				Rectangle bounds = current.Bounds;
				if (bounds.Contains(@location))
				{
					b = current;
					ContentItem element = b.GetChildAt(new Point(@location.X - b.Bounds.X, @location.Y - b.Bounds.Y));
					if (element == null)
					{
						break;
					}
					b = element;
					break;
				}
			}
			return b;
		}

		/// <summary>
		/// The rectangle is in this element's coordinates and is shifted for each child; a child is
		/// listed before its own hits.
		/// </summary>
		public IEnumerable<ContentItem> GetIntersectingWidgets(Rectangle bounds, bool recurseChildren)
		{
			List<ContentItem> list = new List<ContentItem>();
			foreach (ContentItem current in children)
			{
				Rectangle bounds2 = current.Bounds;
				if (bounds2.IntersectsWith(bounds))
				{
					list.Add(current);
					if (recurseChildren)
					{
						list.AddRange(current.GetIntersectingWidgets(new Rectangle(bounds.X - current.Bounds.X, bounds.Y - current.Bounds.Y, bounds.Width, bounds.Height), true));
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Returns true when the argument lies below this element, walking up the argument's parent
		/// chain; the argument itself never counts.
		/// </summary>
		public bool IsAncestorOf(ContentItem @descendant)
		{
			if (@descendant == null)
			{
				throw new ArgumentNullException("descendant");
			}
			
			if (@descendant.GetParent() == null)
			{
				return false;
			}
			
			if (@descendant.GetParent() == this)
			{
				return true;
			}
			
			return IsAncestorOf(@descendant.GetParent());
		}

		public void Suspend()
		{
			suspendCount++;
		}

		/// <summary>
		/// An unmatched Resume is ignored; Refresh checks IsSuspended, so invalidation only happens
		/// once the last Resume brings the count to zero and no ancestor is suspended.
		/// </summary>
		public void Resume(bool @invalidate)
		{
			if (suspendCount > 0)
			{
				suspendCount--;
				if (@invalidate)
				{
					Refresh();
				}
			}
		}

		/// <summary>
		/// Location and size are applied separately, so OnLocationChanged runs while the old size
		/// is still stored. Example: from (0,0,100,100), SetWidth(120) fires only OnSizeChanged.
		/// </summary>
		protected virtual void SetBoundsCore(int left, int top, int width, int height)
		{
			Rectangle oldBounds = rect;
			if (rect.X != left || rect.Y != top)
			{
				rect.X = left;
				rect.Y = top;
				OnLocationChanged();
			}
			if (oldBounds.Width != width || oldBounds.Height != height)
			{
				rect.Width  = width;
				rect.Height = height;
				OnSizeChanged();
			}
		}

		/// <summary>
		/// Marshals the action through the host control; without one a warning is logged and the
		/// action never runs.
		/// </summary>
		protected void InvokeOnUiThreadAsync(Action @action)
		{
			Control b = this.GetParentControl();
			if (b != null)
			{
				ControlUtils.ExecuteThreadSafeAsync(b, @action);
				return;
			}
			Logger.Warn("ControlElement.ExecuteActionThreadSafeAsync(): Could not invoke action. There is no control ({0}).", new object[]
			{
				Environment.NewLine, 
				new System.Diagnostics.StackTrace().ToString().TrimEnd()
			});
		}

		protected void InvokeOnUiThread(Action @action)
		{
			Control b = this.GetParentControl();
			if (b != null)
			{
				ControlUtils.ExecuteThreadSafe(b, @action);
				return;
			}
			Logger.Warn("ControlElement.ExecuteActionThreadSafe(): Could not invoke action. There is no control ({0}).", new object[]
			{
				Environment.NewLine, 
				new System.Diagnostics.StackTrace().ToString().TrimEnd()
			});
		}

		protected virtual void OnUpdate()
		{
		}

		protected virtual void OnLayoutInvalidated()
		{
		}

		protected virtual void OnLocationChanged()
		{
		}

		protected virtual void OnSizeChanged()
		{
		}

		protected virtual void OnSelectedChanged()
		{
		}

		protected void RaiseSelectionChanged(ContentItem @element)
		{
			if (this.selectionChanged != null)
			{
				this.selectionChanged.Invoke(this, new ContentItemEventArgs(@element));
			}
		}

		protected void RaiseFocusChanged(ContentItem @element)
		{
			ContentItem b = this.GetParentControl() as ContentItem;
			if (b != null)
			{
				ContentItem focusedElement = b.GetLastActiveChild();
				// When focus sits on the element or inside it, the loop searches forward from the
				// element for a focusable item outside its subtree, and once forward runs out it
				// restarts backward from the element. If both directions fail, the active child is
				// set to null.
				if (focusedElement == @element || (focusedElement != null && @element.IsAncestorOf(focusedElement)))
				{
					ContentItem elementRelatedTo = @element;
					bool forward = true;
					while (true)
					{
						elementRelatedTo = elementRelatedTo.FindNextFocusable(forward);
						if (elementRelatedTo == null)
						{
							if (forward)
							{
								elementRelatedTo = @element;
								forward = false;
								continue;
							}
							break;
						}
						if (!@element.IsAncestorOf(elementRelatedTo) && elementRelatedTo.CanReceiveFocus())
						{
							break;
						}
					}
					SetActiveChild(elementRelatedTo);
				}
			}
			// Listeners are told after the active child has already moved.
			if (this.focusChanged != null)
			{
				this.focusChanged.Invoke(this, new ContentItemEventArgs(@element));
			}
		}

		protected void RaiseParentRemoved(ContentItem @element)
		{
			if (this.parentRemoved != null)
			{
				this.parentRemoved.Invoke(this, new ContentItemEventArgs(@element));
			}
		}

		protected virtual void HandleParentRemoved(object @sender, ContentItemEventArgs @e)
		{
			// Only events naming this element detach it; the handler is removed from the old
			// parent before the link is cleared, after which this element counts as a root.
			if (@e.GetItem() == this)
			{
				parent.RemoveParentRemovedHandler(HandleParentRemoved);
				parent = null;
			}
		}

		/// <summary>
		/// With goUp false it returns the deepest first descendant (forward) or last descendant
		/// (backward), or null for a leaf. With goUp true it takes the next or previous sibling and
		/// then descends into it, or climbs to the parent when no sibling exists. Example: parent P
		/// with children [A,B], A having child A1. Backward from B gives A, then A1.
		/// </summary>
		private static ContentItem FindAdjacent(ContentItem @currentElement, bool @goUp, bool @forward)
		{
			ContentItem result = null;
			if (@goUp)
			{
				if (@currentElement.GetParent() == null)
				{
					return null;
				}
				
				IList<ContentItem> siblings = @currentElement.GetParent().GetChildren();
				int num = siblings.IndexOf(@currentElement);
				
				if (@forward && (num >= 0 && num < siblings.Count - 1))
				{
					result = siblings[num + 1];
				}
				else if (!@forward && num > 0)
				{
					result = siblings[num - 1];
				}
				if (result != null)
				{
					ContentItem deeper = FindAdjacent(result, false, @forward);
					if (deeper != null)
					{
						result = deeper;
					}
				}
				else
				{
					ContentItem upper = FindAdjacent(@currentElement.GetParent(), true, @forward);
					if (upper != null)
					{
						result = upper;
					}
				}
			}
			else if (!@goUp && @currentElement.GetChildren().Count > 0)
			{
				if (@forward)
				{
					result = @currentElement.GetChildren().First<ContentItem>();
				}
				else
				{
					result = @currentElement.GetChildren().Last<ContentItem>();
				}
				ContentItem deeper = FindAdjacent(result, false, @forward);
				if (deeper != null)
				{
					result = deeper;
				}
			}
			return result;
		}
	}
}
