using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.Common.Utilities.PropertyEvents;
using Lantevex.QuataTor.UI.Common.Controls;
using Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls;
using Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls;
using Padding = System.Windows.Forms.Padding;

internal sealed class CategoryControl : WidgetBase
{
	#region Static Fields

	private static readonly Padding s_labelPadding = new Padding(2, 7, 2, 7);

	#endregion

	#region Instance Fields

	private readonly object _dataLock = new object();

	private Dictionary<ICategory, CategoryControl> _categoryElements = new Dictionary<ICategory, CategoryControl>();

	private bool _changed;

	private CategoryHeader _categoryHeaderElement;

	private ShapeLabelElement _categoryPlaceholderElement;

	private bool _drawRects;

	private Dictionary<IShape, TrialShapeControl> _shapeElements = new Dictionary<IShape, TrialShapeControl>();

	private ILayoutMetrics _settings;

	private bool _updateLatch;

	private ICategory _category;

	#endregion

	#region Constructors and Destructors

	/// <summary>
	/// 	Constructor.
	/// 	Initializes a new CategoryControl object.
	/// </summary>
	/// <param name="parent">Parent element (the main panel or parent Category).</param>
	/// <param name="category">Category to display</param>
	/// <param name="settings">Shape Panel Settings</param>
	public CategoryControl(ContentItem parent, ICategory category, ILayoutMetrics settings)
		: base(parent)
	{
		if (category == null)
		{
			throw new ArgumentNullException("category");
		}
		if (settings == null)
		{
			throw new ArgumentNullException("settings");
		}

		// establish data and initial settings	
		SetCategory(category);
		_settings = settings;
		// These are provisional bounds until the first layout pass sets the real size.
		SetBounds(new System.Drawing.Rectangle(0, 0, 300, 500));

		_categoryHeaderElement = new CategoryHeader(this, settings.GetRenderContext(), settings.GetCategoryIconSize() - 1);
		_categoryHeaderElement.SetText(category.Name);
		_categoryHeaderElement.AddValueChanged(new EventHandler<StateEventArgs>(CategoryHeaderValueChange));

		_categoryPlaceholderElement = new ShapeLabelElement(this, settings.GetTextRenderer());

		// hook up events
		lock (category.SyncRoot)
		{
			RebuildChildren();
			SetupEvents();
		}
		BusyIndicator el = GetParentControl() as BusyIndicator;
		if (el != null)
		{
			el.AddContentChanged(new EventHandler(HandleSearchFilterChanged));
			el.AddLayoutChanged(new EventHandler(HandleParentLayoutChanged));
		}

		SetNeedsLayout(true);
	}

	#endregion

	#region Properties

	/// <summary>
	/// 	Gets the category that this instance visually represents.
	/// </summary>
	public ICategory GetCategory()
	{
		return _category;
	}

	private void SetCategory(ICategory category)
	{
		_category = category;
	}

	public CategoryHeader GetHeader()
	{
		return _categoryHeaderElement;
	}

	#endregion

	#region Public Methods and Operators

	/// <summary>
	/// 	Gets if the category is expanded.
	/// </summary>
	internal bool GetExpanded()
	{
		return _categoryHeaderElement.GetChecked();
	}

	/// <summary>
	/// 	Warns the element that it should collapse or expand.
	/// </summary>
	/// <param name="value">
	/// 	The new value. Expand if true.
	/// </param>
	internal void SetExpanded(bool value)
	{
		if (value != _categoryHeaderElement.GetChecked())
		{
			_categoryHeaderElement.SetChecked(value);
			// When the model disagrees, only the model is updated and the method returns. The
			// relayout is left to the handlers that respond to that change.
			if (GetCategory().IsExpanded != value)
			{
				GetCategory().IsExpanded = value;
				return;
			}
			SetNeedsLayout(true);
			GetParentControl().PerformLayout();
			GetParentControl().Invalidate();
		}
	}

	/// <summary>
	/// 	Disposes of this element.
	/// </summary>
	public override void Dispose()
	{
		RemoveEvents();
		var indicator = GetParentControl() as BusyIndicator;
		if (indicator != null)
		{
			indicator.RemoveContentChanged(new EventHandler(HandleSearchFilterChanged));
			indicator.RemoveLayoutChanged(new EventHandler(HandleParentLayoutChanged));
		}
		_categoryHeaderElement.Dispose();
		_categoryPlaceholderElement.Dispose();
		foreach (KeyValuePair<ICategory, CategoryControl> categoryElement in _categoryElements)
		{
			categoryElement.Value.Dispose();
		}
		foreach (KeyValuePair<IShape, TrialShapeControl> shapeElement in _shapeElements)
		{
			shapeElement.Value.Dispose();
		}
		base.Dispose();
	}

	/// <summary>
	/// 	Gets the element for the specified category, or null if it does not exist.
	/// </summary>
	/// <param name="category">Category to get an element for.</param>
	/// <returns>Element for the category, or null if it does not exist.</returns>
	public CategoryControl GetCategoryControl(ICategory category)
	{
		CategoryControl retVal = null;
		_categoryElements.TryGetValue(category, out retVal);
		return retVal;
	}

	/// <summary>
	/// 	Gets the element for the specified shape, or null if it does not exist.
	/// </summary>
	/// <param name="shape">Shape to get an element for.</param>
	/// <returns>Element for the shape, or null if it does not exist.</returns>
	public TrialShapeControl GetShapeControl(IShape shape)
	{
		TrialShapeControl retVal = null;
		_shapeElements.TryGetValue(shape, out retVal);
		return retVal;
	}

	/// <summary>
	/// 	Starts drawing the highlight border around the children.
	/// </summary>
	public void BeginHighlight()
	{
		_drawRects = true;
		Refresh();
	}

	/// <summary>
	/// 	Stops drawing the highlight border around the children.
	/// </summary>
	public void EndHighlight()
	{
		_drawRects = false;
		Refresh();
	}

	/// <summary>
	/// 	Activates the first shape element in this element or its children that can receive the focus.
	/// </summary>
	/// <returns>Returns true if a shape element has been activated.</returns>
	internal bool FocusFirstShape()
	{
		// Finds the first child, in depth-first order through sub-categories, that can take focus,
		// and makes it the active child.
		foreach (ContentItem element in children)
		{
			if (element is CategoryControl)
			{
				if (((CategoryControl)element).FocusFirstShape())
				{
					return true;
				}
			}
			else if (element is TrialShapeControl)
			{
				TrialShapeControl shapeElement = (TrialShapeControl)element;
				if (shapeElement.CanReceiveFocus())
				{
					SetActiveChild(shapeElement);
					return true;
				}
			}
		}
		return false;
	}

	#endregion

	#region Methods

	/// <summary>
	/// 	Thread safe retrieval of the _changed variable.
	/// </summary>
	/// <returns>Value of the _changed variable.</returns>
	protected bool GetNeedsLayout()
	{
		lock (_dataLock)
		{
			return _changed;
		}
	}

	/// <summary>
	/// 	Thread safe setting of the _changed variable.
	/// </summary>
	/// <param name="value">
	/// 	Value of the _changed variable.
	/// </param>
	protected void SetNeedsLayout(bool value)
	{
		lock (_dataLock)
		{
			_changed = value;
		}

		// Dirtiness propagates up through every enclosing category, because a child's height
		// change moves everything after it.
		if (value)
		{
			var parentCategory = parent as CategoryControl;

			if (parentCategory != null)
			{
				parentCategory.SetNeedsLayout(true);
			}
		}
	}

	/// <summary>
	/// 	Does the work of figuring the string that is in the filter box.
	/// </summary>
	/// <returns>Search filter text.</returns>
	protected string GetSearchText()
	{
		Control control = GetParentControl();

		if (control is BusyIndicator)
		{
			return ((BusyIndicator)control).GetFilter();
		}

		return string.Empty;
	}

	/// <summary>
	/// 	Gets a list of words to search against.
	/// </summary>
	/// <returns>A list of strings to search against.</returns>
	protected IList<string> GetSearchTerms()
	{
		Control control = GetParentControl();

		if (control is BusyIndicator)
		{
			return ((BusyIndicator)control).GetFilterTerms();
		}

		return new List<string>();
	}

	protected override void HandleParentRemoved(object sender, ContentItemEventArgs e)
	{
		// Unsubscribes from the panel only when this control itself is the removed item, not when
		// some other item is removed.
		if (e.GetItem() == this)
		{
			var indicator = GetParentControl() as BusyIndicator;
			if (indicator != null)
			{
				indicator.RemoveContentChanged(new EventHandler(HandleSearchFilterChanged));
				indicator.RemoveLayoutChanged(new EventHandler(HandleParentLayoutChanged));
			}
		}
		base.HandleParentRemoved(sender, e);
	}

	protected override void OnUpdate()
	{
		// Cleared at the start of every pass. Only a filter change that arrives during this pass
		// can stop it.
		_updateLatch = false;

		if (GetNeedsLayout() == false)
		{
			return;
		}
		
		// Guards against a layout pass that runs before the constructor has created the header and
		// placeholder.
		if (_categoryHeaderElement == null || _categoryPlaceholderElement == null)
		{
			return;
		}

		bool hasVisibleChildren = false;

		// first build up list of elements to lay out
		children.Clear();
		_categoryHeaderElement.SetBounds(new System.Drawing.Rectangle(0, 0, GetWidth(), _categoryHeaderElement.GetHeight()));
		_categoryHeaderElement.SetVisible(true);
		children.Add(_categoryHeaderElement);

		ContentItem lastElement = _categoryHeaderElement;

		if (_categoryHeaderElement.GetChecked())
		{

			lock (GetCategory().SyncRoot)
			{
				// The placeholder depends on the category's real contents, not on the search
				// filter. A category with children that are all filtered out shows no hint.
				if (System.Linq.Enumerable.Count<ICategory>(GetCategory().Categories) == 0
					&& System.Linq.Enumerable.Count<IShape>(GetCategory().Shapes) == 0)
				{
					if (GetCategory().IsReadOnly)
					{
						_categoryPlaceholderElement.SetLabelText(Strings.EmptyCategoryMessageDefault);
					}
					else
					{
						_categoryPlaceholderElement.SetLabelText(Strings.EmptyCategoryMessageAddShape);
					}
					_categoryPlaceholderElement.SetBounds(new System.Drawing.Rectangle(
						_settings.GetCategoryIconSize() + s_labelPadding.Left,
						lastElement.Bounds.Bottom + s_labelPadding.Top,
						GetWidth() - _settings.GetCategoryIconSize() - s_labelPadding.Horizontal,
						0));
					_categoryPlaceholderElement.Update();
					_categoryPlaceholderElement.SetVisible(true);
					children.Add(_categoryPlaceholderElement);
					lastElement = _categoryPlaceholderElement;
				}
				else
				{
					_categoryPlaceholderElement.SetVisible(false);
				}

				foreach (ICategory category in GetCategory().Categories)
				{
					CategoryControl categoryElement;
					if (_categoryElements.TryGetValue(category, out categoryElement))
					{
						categoryElement.SetBounds(new System.Drawing.Rectangle(
							_settings.GetCategoryIconSize(),
							lastElement.Bounds.Bottom,
							GetWidth() - _settings.GetCategoryIconSize(),
							categoryElement.GetHeight()));
						categoryElement.Update();
						if (categoryElement.visible)
						{
							children.Add(categoryElement);
							lastElement = categoryElement;
							hasVisibleChildren = true;
						}
						// _updateLatch is set when the search filter changes in the middle of this
						// pass. Returning here leaves _changed true, so a fresh pass runs with the
						// new filter instead of finishing with stale matches.
						if (_updateLatch)
						{
							return;
						}
					}
				}

				if (_shapeElements.Count > 0)
				{
					Size size = _settings.GetFormatter().GetLayoutSize(GetCategory().ShowShapeNames, GetCategory().ShapeIconSize);

					// calculate max shape elements across
					int maxAcross = Math.Max((GetWidth() - _settings.GetCategoryIconSize() - 1) / (size.Width + 1), 1);

					int deltaX = size.Width;

					if (GetCategory().ShowShapeNames && GetWidth() - _settings.GetCategoryIconSize() > deltaX + 2)
					{
						// With names shown, the cells are stretched to fill the row evenly. In the
						// example above that is 279 / 4 - 1 = 68 pixels per cell. Without names,
						// cells keep the bare icon width.
						deltaX = (GetWidth() - _settings.GetCategoryIconSize() - 1) / maxAcross - 1;
					}

					// lay out current category
					var next = new System.Drawing.Point();
					foreach (IShape shape in GetCategory().Shapes)
					{
						TrialShapeControl shapeElement;
						if (_shapeElements.TryGetValue(shape, out shapeElement))
						{
							if (HasShapeMatch(shapeElement.GetShape()))
							{
								// The header and sub-category controls span the full width, so the
								// first shape after either of them always overflows here and
								// starts a new row.
								next.X = lastElement.Bounds.Right + 1;

								// Wraps to a new row, indented past the category icon column, 1
								// pixel below the previous element. An extra 2 pixels are added
								// when the vertical spacing setting is zero and the previous
								// element is not a header or a collapsed sub-category.
								if (next.X + deltaX > GetWidth() - 1)
								{
									int extraMargin = _settings.GetDeltaY() == 0 && next.Y == 0 && _settings.GetDeltaY() == 0 && !(lastElement is CategoryHeader) && (!(lastElement is CategoryControl) || ((CategoryControl)lastElement).GetExpanded()) ? 2 : 0;
									next.X = _settings.GetCategoryIconSize() + 1;
									next.Y = lastElement.Bounds.Bottom + 1 + extraMargin;
								}
								shapeElement.SetBounds(new System.Drawing.Rectangle(next.X, next.Y, deltaX, size.Height));
								shapeElement.SetVisible(true);
								children.Add(shapeElement);
								lastElement = shapeElement;
								hasVisibleChildren = true;
							}
							else
							{
								shapeElement.SetVisible(false);
							}
							// Same early exit as above. The visibility of the remaining shapes is
							// settled by the next pass.
							if (_updateLatch)
							{
								return;
							}
						}
					}
				}
			}
		}
		else
		{
			_categoryPlaceholderElement.SetVisible(false);
			// Iterates over a copy so the loop is not walking the dictionary itself while children
			// are hidden.
			var values = new List<CategoryControl>(_categoryElements.Values);
			foreach (CategoryControl element in values)
			{
				element.SetVisible(false);
				// This writes the child's flag directly instead of calling SetNeedsLayout. The
				// child relays itself out when it is next shown, without marking this control
				// dirty again while it is being laid out.
				element._changed = true;
				if (_updateLatch)
				{
					return;
				}
			}
			var shapes = new List<TrialShapeControl>(_shapeElements.Values);
			foreach (TrialShapeControl element in shapes)
			{
				element.SetVisible(false);
				if (_updateLatch)
				{
					return;
				}
			}
			hasVisibleChildren = HasVisibleChildren();
		}

		// Height runs to the bottom of the last placed element plus trailing space. A header adds
		// nothing, a shape adds the vertical spacing plus 2, and the placeholder adds the spacing
		// plus its 7-pixel bottom padding plus 2. Example: a last shape ending at 140 with spacing
		// 4 gives a height of 146.
		SetBounds(new System.Drawing.Rectangle(
			Bounds.X,
			Bounds.Y,
			Bounds.Width,
			lastElement.Bounds.Bottom + (lastElement is CategoryHeader ? 0 : _settings.GetDeltaY()) + (lastElement is TrialShapeControl ? 2 : 0) + (lastElement is ShapeLabelElement ? s_labelPadding.Bottom + 2 : 0)));
		// While a search is active, a category with no matching shapes anywhere below it is hidden
		// entirely. With an empty search it is always shown.
		if (!string.IsNullOrEmpty(GetSearchText()) && !hasVisibleChildren)
		{
			SetVisible(false);
		}
		else
		{
			SetVisible(true);
		}
		SetNeedsLayout(false);

		base.OnUpdate();
	}

	/// <summary>
	/// 	Main draw method of the panel element.  Draws the header, the placeholder,
	/// 	the background and all child elements.
	/// </summary>
	/// <param name="e">
	/// 	Standard draw arg.
	/// </param>
	protected override void OnPaintContent(PaintEventArgs e)
	{
		if (_categoryHeaderElement == null || _categoryPlaceholderElement == null)
		{
			return;
		}
		// Each part is painted under its own handler, so a failure is logged and the rest of the
		// category is still drawn.
		try
		{
			_categoryHeaderElement.Paint(e);
		}
		catch (Exception ex)
		{
			Logger.Error("Exception occurred when drawing the CategoryHeaderElement {0} .", ex, GetCategory() != null ? GetCategory().Name : String.Empty);
		}

		if (_categoryHeaderElement.GetChecked())
		{
			try
			{
				_categoryPlaceholderElement.Paint(e);
			}
			catch (Exception ex)
			{
				Logger.Error("Exception occurred when drawing the CategoryPlaceholderElement {0} .", ex, GetCategory() != null ? GetCategory().Name : String.Empty);
			}

			Rectangle boundsForChildren = GetDisplayBounds();
			Rectangle iconArea = new Rectangle(
				boundsForChildren.Left,
				_categoryHeaderElement.GetDisplayBounds().Bottom,
				GetWidth(),
				GetHeight() - _categoryHeaderElement.GetHeight());
			// Skips the background when the repaint region does not touch the icon area.
			if (e.ClipRectangle.IntersectsWith(iconArea))
			{
				try
				{
					_settings.CategoryPanelBackgroundDraw(iconArea, e);
				}
				catch (Exception ex)
				{
					Logger.Error("Exception occurred when drawing the CategoryPanelBackgroundElement {0} .", ex, GetCategory() != null ? GetCategory().Name : String.Empty);
				}
			}

			foreach (KeyValuePair<ICategory, CategoryControl> cat in _categoryElements)
			{
				cat.Value.Paint(e);
			}

			//
			// Draw each element that composes the shape panel
			//
			foreach (KeyValuePair<IShape, TrialShapeControl> se in _shapeElements)
			{
				TrialShapeControl shapeElement = se.Value;
				shapeElement.Paint(e);
			}

			if (_drawRects)
			{
				try
				{
					_settings.CategoryPanelBorderDraw(GetDisplayBounds(), e);
				}
				catch (Exception ex)
				{
					Logger.Error("Exception occurred when drawing the CategoryPanelBorderElement {0} .", ex, GetCategory() != null ? GetCategory().Name : String.Empty);
				}
			}
		}
	}

	protected override void OnLayoutInvalidated()
	{
		SetNeedsLayout(true);
		base.OnLayoutInvalidated();
	}

	/// <summary>
	/// 	Performs setup of the Element hierachry for this Category.
	/// </summary>
	protected void RebuildChildren()
	{
		_categoryHeaderElement.SetChecked(GetCategory().IsExpanded);

		// remove any elements and dispose of them
		while (_categoryElements.Count > 0)
		{
			// The focus notification is raised before the control is removed and disposed, so
			// focus can leave the control while it is still registered.
			KeyValuePair<ICategory, CategoryControl> element = _categoryElements.First();
			RaiseFocusChanged(element.Value);
			_categoryElements.Remove(element.Key);
			RaiseParentRemoved(element.Value);
			element.Value.Dispose();
			SetNeedsLayout(true);
		}

		while (_shapeElements.Count > 0)
		{
			KeyValuePair<IShape, TrialShapeControl> element = _shapeElements.First();
			RaiseFocusChanged(element.Value);
			_shapeElements.Remove(element.Key);
			RaiseParentRemoved(element.Value);
			element.Value.Dispose();
			SetNeedsLayout(true);
		}

		// create elements for sub categories
		lock (GetCategory().SyncRoot)
		{
			foreach (ICategory category in GetCategory().Categories)
			{
				AddCategoryControl(category);
			}

			// create elements for shapes
			foreach (IShape shape in GetCategory().Shapes)
			{
				AddShapeControl(shape);
			}
		}
	}

	/// <summary>
	/// 	Adds the CategoryControl for the given category.
	/// </summary>
	/// <param name="category">Category to create an element for.</param>
	/// <returns>The created element.</returns>
	protected CategoryControl AddCategoryControl(ICategory category)
	{
		var categoryElement = new CategoryControl(this, category, _settings);
		_categoryElements.Add(category, categoryElement);
		RaiseSelectionChanged(categoryElement);
		SetNeedsLayout(true);
		return categoryElement;
	}

	/// <summary>
	/// 	Remove CategoryControl for the given category, if necessary.
	/// </summary>
	/// <param name="category">Category to remove an element for.</param>
	/// <returns> True if the element was removed, false otherwise </returns>
	protected bool RemoveCategoryControl(ICategory category)
	{
		CategoryControl element;
		if (_categoryElements.TryGetValue(category, out element))
		{
			RaiseFocusChanged(element);
			_categoryElements.Remove(category);
			RaiseParentRemoved(element);
			element.Dispose();
			SetNeedsLayout(true);
			return true;
		}
		return false;
	}

	/// <summary>
	/// 	Adds the shape element for the given shape.
	/// </summary>
	/// <param name="shape">Shape to create an element for.</param>
	/// <returns>The created element.</returns>
	protected TrialShapeControl AddShapeControl(IShape shape)
	{
		TrialShapeControl shapeElement = new TrialShapeControl(this, shape, _settings.GetFormatter());
		_shapeElements.Add(shape, shapeElement);
		RaiseSelectionChanged(shapeElement);
		SetNeedsLayout(true);
		return shapeElement;
	}

	/// <summary>
	/// 	Remove shape element for the given shape, if necessary.
	/// </summary>
	/// <param name="shape">Shape to remove an element for.</param>
	/// <returns> True if the element was removed, false otherwise </returns>
	protected bool RemoveShapeControl(IShape shape)
	{
		TrialShapeControl element;
		if (_shapeElements.TryGetValue(shape, out element))
		{
			RaiseFocusChanged(element);
			_shapeElements.Remove(shape);
			RaiseParentRemoved(element);
			element.Dispose();
			SetNeedsLayout(true);
			return true;
		}
		return false;
	}

	/// <summary>
	/// 	Sets up all the events for this element.
	/// </summary>
	private void SetupEvents()
	{
		GetCategory().NameChanged += HandleCategoryNameChanged;
		GetCategory().PropertiesChanged += CategoryPropertiesChanged;
		GetCategory().CategoryAdded += CategoryAdded;
		GetCategory().CategoryRemoved += CategoryRemoved;
		GetCategory().CategoryOrderChanged += OrderChanged;
		GetCategory().ShapeAdded += ShapeAdded;
		GetCategory().ShapeRemoved += ShapeRemoved;
		GetCategory().ShapeOrderChanged += OrderChanged;
		GetCategory().IsExpandedChanged += HandleCategoryIsExpandedChanged;

		if (GetCategory().ShapeLibrary != null)
		{
			GetCategory().ShapeLibrary.PropertiesChanged += ShapeLibraryPropertiesChanged;
		}
	}

	/// <summary>
	/// 	Removes all events for this element.
	/// </summary>
	private void RemoveEvents()
	{
		GetCategory().NameChanged -= HandleCategoryNameChanged;
		GetCategory().PropertiesChanged -= CategoryPropertiesChanged;
		GetCategory().CategoryAdded -= CategoryAdded;
		GetCategory().CategoryRemoved -= CategoryRemoved;
		GetCategory().CategoryOrderChanged -= OrderChanged;
		GetCategory().ShapeAdded -= ShapeAdded;
		GetCategory().ShapeRemoved -= ShapeRemoved;
		GetCategory().ShapeOrderChanged -= OrderChanged;
		GetCategory().IsExpandedChanged -= HandleCategoryIsExpandedChanged;

		if (GetCategory().ShapeLibrary != null)
		{
			GetCategory().ShapeLibrary.PropertiesChanged -= ShapeLibraryPropertiesChanged;
		}
	}

	/// <summary>
	/// 	Search all children of the current category to see if any children have
	/// 	anything to show.
	/// </summary>
	/// <returns>True if there is something to show.</returns>
	private bool HasVisibleChildren()
	{
		var searchTargets = GetSearchTerms();
		
		// if there are no search targets, show all children
		if (searchTargets.Count == 0)
		{
			return true;
		}

		lock (GetCategory().SyncRoot)
		{
			// check sub categories
			foreach (ICategory category in GetCategory().Categories)
			{
				CategoryControl categoryElement;
				if (_categoryElements.TryGetValue(category, out categoryElement))
				{
					if (categoryElement.HasVisibleChildren())
					{
						return true;
					}
				}
			}

			// check shapes
			foreach (IShape shape in GetCategory().Shapes)
			{
				TrialShapeControl shapeElement;
				if (_shapeElements.TryGetValue(shape, out shapeElement))
				{
					if (HasShapeMatch(shape))
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// 	Scans search targets to see if any part of this shape contains the search text.
	/// </summary>
	/// <param name="shape">Shape to check.</param>
	/// <returns>True if we should show this shape.</returns>
	private bool HasShapeMatch(IShape shape)
	{
		var searchTargets = GetSearchTerms();

		if (searchTargets.Count > 0)
		{
			// get the list of targets we can search against
			string shapeName = shape.Name.ToLowerInvariant();
			IEnumerable<string> tags = shape.Tags.Split(',').Select((e) => e.Trim().ToLowerInvariant());
			var categoryNames = new List<string>();
			for (ICategory category = shape.Category; category != null; category = category.ParentCategory)
			{
				categoryNames.Add(category.Name.ToLowerInvariant());
			}

			// search to see if there is a match
			foreach (string s in searchTargets)
			{
				bool found = false;

				// first, see if title has match
				if (shapeName.Contains(s))
				{
					found = true;
				}
				else
				{
					// next, see if tags have match
					foreach (string t in tags)
					{
						if (t.Contains(s))
						{
							found = true;
							break;
						}
					}

					// next, scan parent categories
					if (!found)
					{
						foreach (string name in categoryNames)
						{
							if (name.Contains(s))
							{
								found = true;
								break;
							}
						}

						// claim now if not found
						if (!found)
						{
							return false;
						}
					}
				}
			}
		}
		return true;
	}

	#endregion

	#region Events

	/// <summary>
	/// 	Handles expanded/collapsed buttons.
	/// </summary>
	/// <param name="sender">
	/// 	HeaderElement object.
	/// </param>
	/// <param name="e">
	/// 	Event Args, with the user input state.
	/// </param>
	private void CategoryHeaderValueChange(object sender, StateEventArgs e)
	{						
		GetCategory().IsExpanded = _categoryHeaderElement.GetChecked();
		SetNeedsLayout(true);
		GetParentControl().PerformLayout();
		GetParentControl().Invalidate();
		// Scrolls only when the header has just been expanded by user input, not when it is
		// collapsed.
		if (_categoryHeaderElement.GetChecked() && e.GetState())
		{
			// scroll the tree to the correct position
			CategoryHost panel = GetParentControl() as CategoryHost;
			if (panel != null)
			{
				panel.EnsureBottomVisible(this);
			}
		}
	}

	/// <summary>
	/// 	Fires when the name of the category is updated.
	/// </summary>
	/// <param name="sender">
	/// 	Source object.
	/// </param>
	/// <param name="e">
	/// 	Arguments.
	/// </param>
	private void HandleCategoryNameChanged(object sender, EventArgs e)
	{
		// Model events may be raised off the UI thread, so all UI work is marshalled back
		// asynchronously.
		InvokeOnUiThreadAsync(() => _categoryHeaderElement.SetText(GetCategory().Name));
	}

	/// <summary>
	/// 	Fires when the properties of a category or all categories change
	/// 	in the shape library.
	/// </summary>
	/// <param name="sender">
	/// 	Source object.
	/// </param>
	/// <param name="e">
	/// 	Arguments.
	/// </param>
	private void CategoryPropertiesChanged(object sender, PropertiesChangedEventArgs<CategoryProperty> e)
	{
		if (e.Properties.Contains(CategoryProperty.ShowShapeNames) || e.Properties.Contains(CategoryProperty.ShapeIconSize))
		{
			// The layout is marked dirty immediately, on the raising thread. The flag is guarded
			// by _dataLock for that reason.
			SetNeedsLayout(true);

			InvokeOnUiThreadAsync(() => 
				{
					GetParentControl().PerformLayout();
					GetParentControl().Invalidate();
				});
		}
	}

	/// <summary>
	/// 	Fires when the order of the categories or shapes is updated.
	/// </summary>
	/// <param name="sender">
	/// 	Source object.
	/// </param>
	/// <param name="e">
	/// 	Arguments.
	/// </param>
	private void OrderChanged(object sender, EventArgs e)
	{
		SetNeedsLayout(true);

		InvokeOnUiThreadAsync(() =>
		                 	{
		                 		GetParentControl().PerformLayout();
		                 		GetParentControl().Invalidate();
		                 	});

	}

	/// <summary>
	/// 	Fires when the expanded state of the category is updated.
	/// </summary>
	/// <param name="sender">
	/// 	Source object.
	/// </param>
	/// <param name="e">
	/// 	Arguments.
	/// </param>
	private void HandleCategoryIsExpandedChanged(object sender, EventArgs e)
	{
		InvokeOnUiThreadAsync(() => _categoryHeaderElement.SetChecked(GetCategory().IsExpanded));
	}

	/// <summary>
	/// 	Fires when a category is added.
	/// </summary>
	/// <param name="sender">
	/// 	Source object.
	/// </param>
	/// <param name="e">
	/// 	Event arguments.
	/// </param>
	private void CategoryAdded(object sender, ItemEventArgs<ICategory> e)
	{
		InvokeOnUiThreadAsync(() =>
		                 	{
		                 		AddCategoryControl(e.Item);
		                 		GetParentControl().PerformLayout();
		                 		GetParentControl().Invalidate();
		                 	});
	}

	/// <summary>
	/// 	Fires when a category is removed.
	/// </summary>
	/// <param name="sender">
	/// 	Source object.
	/// </param>
	/// <param name="e">
	/// 	Event arguments.
	/// </param>
	private void CategoryRemoved(object sender, ItemEventArgs<ICategory> e)
	{
		InvokeOnUiThreadAsync(() =>
		                 	{
		                 		RemoveCategoryControl(e.Item);
		                 		GetParentControl().PerformLayout();
		                 		GetParentControl().Invalidate();
		                 	});
	}

	/// <summary>
	/// 	Fires when a shape is added.
	/// </summary>
	/// <param name="sender">
	/// 	Source object.
	/// </param>
	/// <param name="e">
	/// 	Event arguments.
	/// </param>
	private void ShapeAdded(object sender, ItemEventArgs<IShape> e)
	{
		InvokeOnUiThreadAsync(() =>
		                 	{
		                 		AddShapeControl(e.Item);
		                 		GetParentControl().PerformLayout();
		                 		GetParentControl().Invalidate();
		                 	});
	}

	/// <summary>
	/// 	Fires when a shape is removed.
	/// </summary>
	/// <param name="sender">
	/// 	Source object.
	/// </param>
	/// <param name="e">
	/// 	Event arguments.
	/// </param>
	private void ShapeRemoved(object sender, ItemEventArgs<IShape> e)
	{
		InvokeOnUiThreadAsync(() =>
		                 	{
		                 		RemoveShapeControl(e.Item);
		                 		GetParentControl().PerformLayout();
		                 		GetParentControl().Invalidate();
		                 	});
	}

	/// <summary>
	/// 	Fires when something in the shape library has changed
	/// </summary>
	/// <param name="sender">
	/// 	Source object.
	/// </param>
	/// <param name="e">
	/// 	Arguments
	/// </param>
	private void ShapeLibraryPropertiesChanged(object sender,
	                                           PropertiesChangedEventArgs<ShapeLibraryProperty> e)
	{
		SetNeedsLayout(true);
		InvokeOnUiThreadAsync(() =>
		                 	{
		                 		GetParentControl().PerformLayout();
		                 		GetParentControl().Invalidate();
		                 	});
	}

	/// <summary>
	/// 	Update the panel when the search filter changes.
	/// </summary>
	/// <param name="sender">
	/// 	Source object.
	/// </param>
	/// <param name="e">
	/// 	The e.
	/// </param>
	private void HandleSearchFilterChanged(object sender, EventArgs e)
	{
		if (!string.IsNullOrEmpty(GetSearchText()))
		{
			// Expanding for a search temporarily detaches the header handler. This keeps the
			// forced expansion from being written into the category's IsExpanded. When the search
			// is cleared, the stored state is restored from the model in the else branch.
			_categoryHeaderElement.RemoveValueChanged(new EventHandler<StateEventArgs>(CategoryHeaderValueChange));
			try
			{
				_categoryHeaderElement.SetChecked(true);
			}
			finally
			{
				_categoryHeaderElement.AddValueChanged(new EventHandler<StateEventArgs>(CategoryHeaderValueChange));
			}
		}
		else
		{
			_categoryHeaderElement.SetChecked(GetCategory().IsExpanded);
		}
		SetNeedsLayout(true);
		// Aborts any layout pass that is currently in progress, so that it restarts with the new
		// filter.
		_updateLatch = true;
	}

	/// <summary>
	/// 	Marks the layout as outdated when the parent's layout changes.
	/// </summary>
	/// <param name="sender">
	/// 	Source object.
	/// </param>
	/// <param name="e">
	/// 	The e.
	/// </param>
	private void HandleParentLayoutChanged(object sender, EventArgs e)
	{
		SetNeedsLayout(true);
	}
	#endregion
}
