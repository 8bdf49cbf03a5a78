/*
 * Shows one shape library as a list section: a fixed header with the library name, then either an
 * empty-message footer or one CategoryPanel per public, unpaid category, stacked in library order.
 * Library and category events can arrive on any thread. They are passed to the UI thread, where
 * they add or remove cached panels in the groups dictionary and ask the parent control to lay out
 * and repaint. Each such change sets the needs-relayout flag. OnUpdate then rebuilds the children
 * list from that cache, filters it by the parent's search terms and resizes the panel to fit.
 * Dispose must run to detach the handlers attached to the library and its categories.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Online;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.PropertyEvents;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.WebApi.Exceptions;
using Lantevex.QuataTor.UI.Common.Controls;

namespace Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls;

[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "None.")]
internal sealed class ShapeLibraryPanel : WidgetBase
{
	/// <summary>
	/// Guards only the needs-relayout flag, which can be written off the UI thread, as the
	/// order-changed handler does before it passes work to the UI thread.
	/// </summary>
	private readonly object syncRoot = new object();
	private bool needsRelayout;
	private CategoryHeader header;
	private ShapeLabelElement footer;
	/// <summary>
	/// Set by the parent's content-changed event and cleared when OnUpdate starts. If it turns true
	/// mid-layout, OnUpdate stops early and leaves the relayout flag set, so the next update starts
	/// over.
	/// </summary>
	private bool contentChanged;
	private IStyleProvider styles;
	private IShapeLibrary shapeLibrary;
	/// <summary>
	/// Cache of panels keyed by category, holding only categories that passed the public and unpaid
	/// test. The same panel object is reused across layouts while filtering hides and shows it.
	/// </summary>
	private Dictionary<ICategory, CategoryPanel> groups = new Dictionary<ICategory, CategoryPanel>();
	
	public ShapeLibraryPanel(ShapeLibraryListPanel owner, IShapeLibrary shapeLibrary,
	                         IStyleProvider stylesCache): base(owner)
	{
		if (shapeLibrary == null)
		{
			throw new ArgumentNullException(Strings.InvalidParameterMessageFormat);
		}
		
		if (stylesCache == null)
		{
			throw new ArgumentNullException(Strings.InvalidParameterMessageFormat);
		}
		
		this.SetShapeLibrary(shapeLibrary);
		this.styles = stylesCache;
		
		// Placeholder size only; OnUpdate replaces the height with the stacked height of the
		// header and the placed children.
		this.SetBounds(new Rectangle(0, 0, 300, 500));

		// The header is fixed: it cannot expand or be selected, and it only shows the library
		// name, which the name-changed handler refreshes.
		this.header = new CategoryHeader(this, stylesCache.GetContext(), 0);
		this.header.SetExpandable(false);
		this.header.SetSelectable(false);
		this.header.SetText(shapeLibrary.Name);

		this.footer = new ShapeLabelElement(this, stylesCache.GetTextRenderer());

		// Building the panels and attaching the handlers inside the library's lock keeps other
		// holders of that lock from changing the categories between the snapshot and the
		// subscriptions.
		lock (shapeLibrary.SyncRoot)
		{
			this.RebuildCategoryPanels();

			shapeLibrary.NameChanged += this.OnShapeLibraryNameChanged;
			shapeLibrary.CategoryAdded += this.OnShapeLibraryCategoryAdded;
			shapeLibrary.CategoryRemoved += this.OnShapeLibraryCategoryRemoved;
			shapeLibrary.CategoryOrderChanged += this.OnShapeLibraryCategoriesOrderChanged;
			// Only online libraries get the update handlers, which drive the owner's status line
			// during a server update.
			if (shapeLibrary is IOnlineShapeLibrary)
			{
				((IOnlineShapeLibrary)shapeLibrary).UpdateStart += this.OnUpdateStart;
				((IOnlineShapeLibrary)shapeLibrary).UpdateProgress += this.OnUpdateProgress;
				((IOnlineShapeLibrary)shapeLibrary).UpdateEnd += this.OnUpdateEnd;
				((IOnlineShapeLibrary)shapeLibrary).UpdateError += this.OnUpdateError;
			}
		}

		// The parent's content-changed event marks this panel for relayout; HandleParentRemoved
		// detaches this handler again.
		Control parent = this.GetParentControl();
		if (parent is ItemPanel)
		{
			((ItemPanel)parent).AddContentChanged(new EventHandler(this.OnParentContentChanged));
		}
		this.SetNeedsRelayout(true);
	}
	
	/// <summary>
	/// Left 2, Top 7, Right 2, Bottom 7. It is used only around the empty-library footer, whose
	/// width becomes the panel width minus 4.
	/// </summary>
	private static readonly Padding StdMargin = new Padding(2, 7, 2, 7);
	
	public IShapeLibrary GetShapeLibrary()
	{
		return this.shapeLibrary;
	}

	private void SetShapeLibrary(IShapeLibrary value)
	{
		this.shapeLibrary = value;
	}
	
	public bool FocusFirstCategory()
	{
		// Walks the laid-out children rather than the cache, so only categories shown by the last
		// layout can take focus; returns false when none can.
		foreach (ContentItem item in this.children)
		{
			
			if (item is CategoryPanel)
			{
				CategoryPanel categoryPanel = (CategoryPanel)item;
				if (categoryPanel.CanReceiveFocus())
				{
					this.SetActiveChild(categoryPanel);
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns an empty string when this panel is not hosted in an ItemPanel, which the visibility
	/// check in OnUpdate treats as no active search.
	/// </summary>
	protected string GetSearchText()
	{
		ItemPanel parent = this.GetParentControl() as ItemPanel;
		if (parent != null)
		{
			return parent.GetFilter();
		}
		else
		{
			return string.Empty;
		}
	}
	
	/// <summary>
	/// An empty list makes IsCategoryMatched accept every category.
	/// </summary>
	protected IList<string> GetSearchTerms()
	{
		ItemPanel parent = this.GetParentControl() as ItemPanel;
		if (parent != null)
		{
			return parent.GetFilterTerms();
		}
		else
		{
			return new List<string>();
		}
	}
	
	/// <summary>
	/// Reads the flag under syncRoot because handlers may write it from another thread.
	/// </summary>
	protected bool GetNeedsRelayout()
	{
		bool _result;
		lock (this.syncRoot)
		{
			_result = this.needsRelayout;
		}
		return _result;
	}
	
	protected void SetNeedsRelayout(bool value)
	{
		lock (this.syncRoot)
		{
			this.needsRelayout = value;
		}
	}
	
	/// <summary>
	/// Detaches, under the same library lock, the handlers that the constructor,
	/// RebuildCategoryPanels and the category-added handler attached. Categories already removed
	/// were detached by the removed handler.
	/// </summary>
	public override void Dispose()
	{
		if (this.GetShapeLibrary() != null)
		{
			lock (this.GetShapeLibrary().SyncRoot)
			{
				this.GetShapeLibrary().NameChanged -= this.OnShapeLibraryNameChanged;
				this.GetShapeLibrary().CategoryAdded -= this.OnShapeLibraryCategoryAdded;
				this.GetShapeLibrary().CategoryRemoved -= this.OnShapeLibraryCategoryRemoved;
				this.GetShapeLibrary().CategoryOrderChanged -= this.OnShapeLibraryCategoriesOrderChanged;
				if (this.GetShapeLibrary() is IOnlineShapeLibrary)
				{
					((IOnlineShapeLibrary)this.GetShapeLibrary()).UpdateStart -= this.OnUpdateStart;
					((IOnlineShapeLibrary)this.GetShapeLibrary()).UpdateProgress -= this.OnUpdateProgress;
					((IOnlineShapeLibrary)this.GetShapeLibrary()).UpdateEnd -= this.OnUpdateEnd;
					((IOnlineShapeLibrary)this.GetShapeLibrary()).UpdateError -= this.OnUpdateError;
				}
				// Every category now in the library had its property handler attached, whether or
				// not it has a panel, so all of them are detached.
				foreach (ICategory category in this.GetShapeLibrary().Categories)
				{
					category.PropertiesChanged -= this.OnShapeLibraryCategoryPropertyChanged;
				}
			}
		}
		
		base.Dispose();
	}
	
	protected override void HandleParentRemoved(object sender, ContentItemEventArgs e)
	{
		// The base handler runs for any removed item; only this panel's own removal detaches it
		// from the parent. A new delegate with the same target and method compares equal, so the
		// removal finds the one added in the constructor.
		if (e.GetItem() == this)
		{
			ItemPanel parent = this.GetParentControl() as ItemPanel;
			if (parent != null)
			{
				parent.RemoveContentChanged(new EventHandler(this.OnParentContentChanged));
			}
		}
		base.HandleParentRemoved(sender, e);
	}
	
	protected override void OnUpdate()
	{
		// Cleared first so that only a parent content change raised during this layout triggers
		// the early return below.
		this.contentChanged = false;
		
		if (!this.needsRelayout)
		{
			return;
		}
		
		if (this.header == null)
		{
			return;
		}

		// Children is rebuilt from scratch on each layout: the header first, then the footer or
		// the matching cached panels, each placed at the bottom of the one before.
		this.children.Clear();

		this.header.SetBounds(new Rectangle(0, 0, this.GetWidth(), this.header.GetHeight()));
		this.header.SetVisible(true);
		this.children.Add(this.header);

		WidgetBase currentItem = this.header;
		lock (this.GetShapeLibrary().SyncRoot)
		{
			// The same public and unpaid test used when panels are created; an eligible category
			// with no cached panel is skipped below.
			IEnumerable<ICategory> filteredCategories = this.GetShapeLibrary().Categories.Where(item => item.IsPublic && !item.IsPaid);
			// With no eligible category, the footer shows the empty message under the header, at y
			// = header bottom + 7 and width = panel width - 4. Its Update runs before its bottom
			// is read.
			if (filteredCategories.Count() == 0)
			{
				this.footer.SetLabelText(Strings.EmptyDownloadDialog);
				this.footer.SetBounds(new Rectangle(StdMargin.Left, this.header.Bounds.Bottom + StdMargin.Top, this.GetWidth() - StdMargin.Horizontal, 0));
				this.footer.SetVisible(true);
				this.footer.Update();
				this.children.Add(this.footer);
				currentItem = this.footer;
			}
			else
			{
				this.footer.SetVisible(false);
			}
			foreach (ICategory category in filteredCategories)
			{
				
				CategoryPanel group = null;
				if (this.groups.TryGetValue(category, out group))
				{
					// A panel that doesn't match the search stays cached but hidden and is left
					// out of children, so the next matching panel moves up into its place.
					if (this.IsCategoryMatched(group.GetCategory()))
					{
						group.SetBounds(new Rectangle(0, currentItem.Bounds.Bottom, this.GetWidth(), group.GetHeight()));
						group.Update();
						group.SetVisible(true);
						this.children.Add(group);
						currentItem = group;
					}
					else
					{
						group.SetVisible(false);
					}
					// A parent content change during this loop ends the layout with the relayout
					// flag still set, so the next update replaces this partial result.
					if (this.contentChanged)
					{
						return;
					}
				}
			}
		}
		
		int x = this.Bounds.X;
		int y = this.Bounds.Y;
		int width = this.Bounds.Width;
		// Height is the bottom of the last placed item. For example, a 30-pixel header and one
		// 100-pixel panel give 130, plus 1 for a trailing CategoryPanel; a trailing footer adds 7
		// + 2 instead.
		int height = currentItem.Bounds.Bottom;
		if (currentItem is CategoryPanel)
		{
			height++;
		}
		height += (currentItem is ShapeLabelElement ? (StdMargin.Bottom + 2) : 0);
		
		this.SetBounds(new Rectangle(x, y, width, height));
		
		// While a search is active, a last item that isn't a category panel means nothing matched,
		// so the whole library section hides.
		if (!string.IsNullOrEmpty(this.GetSearchText()) && !(currentItem is CategoryPanel))
		{
			this.SetVisible(false);
		}
		else
		{
			this.SetVisible(true);
		}

		// The flag is cleared only after a full layout.
		this.SetNeedsRelayout(false);
		base.OnUpdate();
	}
	
	protected override void OnPaintContent(PaintEventArgs e)
	{
		this.header.Paint(e);
		this.footer.Paint(e);
		
		// Paints every cached panel, not just those placed in children by the last layout.
		foreach (CategoryPanel group in this.groups.Select(pair => pair.Value))
		{
			group.Paint(e);
		}
	}

	protected override void OnLayoutInvalidated()
	{
		this.SetNeedsRelayout(true);
		base.OnLayoutInvalidated();
	}
	
	/// <summary>
	/// For each cached panel, raises focus-changed before dropping it from the cache and
	/// parent-removed after, then creates panels again for the eligible categories.
	/// </summary>
	protected void RebuildCategoryPanels()
	{
		while(this.groups.Count > 0)
		{
			KeyValuePair<ICategory, CategoryPanel> pair = this.groups.First();
			
			this.RaiseFocusChanged(pair.Value);
			
			this.groups.Remove(pair.Key);
			
			this.RaiseParentRemoved(pair.Value);
			this.SetNeedsRelayout(true);
		}
		lock (this.GetShapeLibrary().SyncRoot)
		{
			foreach (ICategory category in this.GetShapeLibrary().Categories)
			{
				if (category.IsPublic && !category.IsPaid)
				{
					this.AddCategoryPanel(category);
				}
				// Every category gets the property handler, eligible or not, so a later change to
				// its name or kind can add or remove its panel.
				category.PropertiesChanged += this.OnShapeLibraryCategoryPropertyChanged;
			}
		}
	}
	
	/// <summary>
	/// An existing panel is returned unchanged; only a new panel raises selection-changed and marks
	/// a relayout.
	/// </summary>
	protected CategoryPanel AddCategoryPanel(ICategory category)
	{
		CategoryPanel group = null;
		
		if (!this.groups.TryGetValue(category, out group))
		{
			group = new CategoryPanel(this, category, this.styles.GetPalette());
			this.groups.Add(category, group);
			
			this.RaiseSelectionChanged(group);
			this.SetNeedsRelayout(true);
		}
		
		return group;
	}
	
	/// <summary>
	/// Returns false when the category has no panel, and the removal handler then skips the layout
	/// request.
	/// </summary>
	protected bool RemoveCategoryPanel(ICategory category)
	{
		CategoryPanel group;
		if (this.groups.TryGetValue(category, out group))
		{

			this.RaiseFocusChanged(group);

			this.groups.Remove(category);

			this.RaiseParentRemoved(group);
			this.SetNeedsRelayout(true);
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// A category matches when every search term appears in its lowercased name or in one of its
	/// comma-separated, trimmed and lowercased tags; the terms are compared as given. For terms arr
	/// and flow, name Arrows and tags "Flow, Basic", arr is found in arrows and flow in the tag
	/// flow, so it matches. A term found in neither returns false at once.
	/// </summary>
	private bool IsCategoryMatched(ICategory category)
	{
		IList<string> filteredList = this.GetSearchTerms();
		if (filteredList.Count > 0)
		{
			string _itemText = category.Name.ToLowerInvariant();
			IEnumerable<string> tags = category.Tags.Split(new char[] { ',' }).Select(str => str.Trim().ToLowerInvariant());
			foreach (string filterString in filteredList)
			{
				bool found = false;
				if (_itemText.Contains(filterString))
				{
					found = true;
				}
				else
				{
					foreach (string tag in tags)
					{
						if (tag.Contains(filterString))
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						return false;
					}
				}
			}
			return true;
		}
		else
		{
			return true;
		}
	}
	
	private void OnShapeLibraryNameChanged(object sender, EventArgs e)
	{
		// Library events can arrive off the UI thread, so the header text is set on the UI thread.
		this.InvokeOnUiThreadAsync(() =>
		                           {
		                           	this.header.SetText(this.GetShapeLibrary().Name);
		                           });
	}
	
	private void OnShapeLibraryCategoryAdded(object sender, ItemEventArgs<ICategory> e)
	{
		// Only eligible categories get a panel, but every added category gets the property
		// handler, so a later change in eligibility is seen.
		if (e.Item.IsPublic && !e.Item.IsPaid)
		{
			Action action = delegate()
			{
				this.AddCategoryPanel(e.Item);
				this.GetParentControl().PerformLayout();
				this.GetParentControl().Invalidate();
			};
			this.InvokeOnUiThreadAsync(action);
		}
		e.Item.PropertiesChanged += this.OnShapeLibraryCategoryPropertyChanged;
	}
	
	private void OnShapeLibraryCategoryRemoved(object sender, ItemEventArgs<ICategory> e)
	{
		// The handler is detached on the raising thread, while the panel removal and the layout
		// run on the UI thread.
		e.Item.PropertiesChanged -= this.OnShapeLibraryCategoryPropertyChanged;
		this.InvokeOnUiThreadAsync(() =>
		                           {
		                           	if (this.RemoveCategoryPanel(e.Item))
		                           	{
		                           		this.GetParentControl().PerformLayout();
		                           		this.GetParentControl().Invalidate();
		                           	}
		                           });
	}
	
	private void OnShapeLibraryCategoriesOrderChanged(object sender, EventArgs e)
	{
		// A change in order needs no panel changes, only a relayout. The flag is set here and the
		// layout request runs on the UI thread.
		this.SetNeedsRelayout(true);
		this.InvokeOnUiThread(() =>
		                      {
		                      	this.GetParentControl().PerformLayout();
		                      	this.GetParentControl().Invalidate();
		                      });
	}
	
	private void OnUpdateStart(object sender, EventArgs e)
	{
		// Shows the status at progress 0 and pumps pending messages with Application.DoEvents so
		// the status is drawn at once.
		this.InvokeOnUiThread(() =>
		                      {
		                      	((ShapeLibraryListPanel)this.parent).ShowStatus(string.Format(Strings.UpdateFromServerStatus, 0.0f),
		                      	                                                string.Empty, false);
		                      	Application.DoEvents();
		                      });
	}
	
	private void OnUpdateProgress(object sender, ProgressEventArgs e)
	{
		// Each progress event formats its progress value into the same status text, posted without
		// waiting.
		this.InvokeOnUiThreadAsync(() =>
		                           {
		                           	((ShapeLibraryListPanel)this.parent).ShowStatus(string.Format(Strings.UpdateFromServerStatus, e.Progress),
		                           	                                                string.Empty, false);
		                           });
	}
	
	private void OnUpdateEnd(object sender, ItemEventArgs<bool> e)
	{
		// Only when the event's flag is true does this clear the status, and it focuses the
		// owner's first item when nothing was active before.
		if (e.Item)
		{
			this.InvokeOnUiThread(() =>
			                      {
			                      	ShapeLibraryListPanel parentForm = (ShapeLibraryListPanel)this.parent;
			                      	ContentItem item = parentForm.GetLastActiveChild();
			                      	if (item == null)
			                      	{
			                      		parentForm.FocusFirstItem();
			                      	}
			                      	parentForm.ShowStatus(string.Empty, string.Empty, false);
			                      	Application.DoEvents();
			                      });
		}
	}
	
	private void OnUpdateError(object sender, ItemEventArgs<Exception> e)
	{
		this.InvokeOnUiThreadAsync(() =>
		                           {
		                           	string message;
		                           	// A server error asking for a user password gets its own
		                           	// message; any other failure gets the generic one.
		                           	if (e.Item is WebApiServerException &&
		                           	    ((WebApiServerException)e.Item).Error ==
		                           	    WebApiServerError.UserPasswordRequiredError)
		                           	{
		                           		message = Strings.UpdateFromServerFailureInvalidPassword;
		                           	}
		                           	else
		                           	{
		                           		message = Strings.UpdateFromServerFailure;
		                           	}
		                           	
		                           	string explanation = string.Empty;
		                           	// A Web API exception shows its own message as the detail, and
		                           	// the archive-layer exception shows a formatted notice with
		                           	// the application name. Any other exception shows no detail.
		                           	if (e.Item is WebApiException)
		                           	{
		                           		explanation = e.Item.Message;
		                           	}
		                           	else if (e.Item is Lantevex.QuataTor.Data.Common.Archive.FasooDrmException)
		                           	{
		                           		explanation =
		                           			string.Format(Strings.FasooDrmDetected,
		                           			              Lantevex.QuataTor.Common.Consts.AppName);
		                           	}
		                           	
		                           	((ShapeLibraryListPanel)this.parent).ShowStatus(message,
		                           	                                                explanation, true);
		                           });
	}

	private void OnShapeLibraryCategoryPropertyChanged(object sender, PropertiesChangedEventArgs<CategoryProperty> e)
	{
		// Only name or kind changes check eligibility again. AddCategoryPanel and
		// RemoveCategoryPanel change nothing when the panel is already present or already gone.
		if (e.Properties.Contains(CategoryProperty.Name) || e.Properties.Contains(CategoryProperty.Kind))
		{
			Action action = delegate
			{
				lock (this.GetShapeLibrary().SyncRoot)
				{
					// The sender is taken as the changed category; a sender of any other type
					// still leads to the relayout below.
					ICategory category = sender as ICategory;
					if (category != null)
					{
						if (category.IsPublic && !category.IsPaid)
						{
							this.AddCategoryPanel(category);
						}
						else
						{
							this.RemoveCategoryPanel(category);
						}
					}
					this.GetParentControl().PerformLayout();
					this.GetParentControl().Invalidate();
				}
			};
			this.InvokeOnUiThreadAsync(action);
		}
	}
	
	private void OnParentContentChanged(object sender, EventArgs e)
	{
		// Sets the relayout flag so the next OnUpdate lays out again, and sets contentChanged so a
		// layout already running stops early.
		this.SetNeedsRelayout(true);
		this.contentChanged = true;
	}
}
