using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Common.Utilities.PropertyEvents;
using Lantevex.QuataTor.Common;
using System.Linq;
using Lantevex.QuataTor.UI.Common.Controls;
using Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls;

/// <summary>
/// Specialized widget used to show a shape
/// </summary>
sealed class TrialShapeControl : WidgetBase
{
    /// <summary>
    /// This object used for drawing the item
    /// </summary>
    private IFormatter _shapePainter;

    /// <summary>
    /// Whether the shape is drawn highlighted
    /// </summary>
    private bool _highlighted;

    /// <summary>
    /// This is the shape connected to this control
    /// </summary>
    private IShape _shape;

    /// <summary>
    /// Initializes a new instance of the TrialShapeControl class.
    /// </summary>
    /// <param name="owner">Owner category control</param>
    /// <param name="shape">Shape</param>
    /// <param name="shapePainter">The object used to draw the shape.</param>
    public TrialShapeControl(CategoryControl owner, IShape shape, IFormatter shapePainter)
        : base(owner)
    {
        if (owner == null)
        {
            throw new ArgumentNullException("owneer");
        }

        if (shape == null)
        {
            throw new ArgumentNullException("shape");
        }

        if (shapePainter == null)
        {
            throw new ArgumentNullException("shapePainter");
        }

        this.SetShape(shape);
        this._shapePainter = shapePainter;

        // Watch for name change events, so we can repaint
        this.RegisterEvents();

        // Set the default looks
        this.rect = new Rectangle(0, 0, 120, 50);
    }

    /// <summary>
    /// The control can receive the focus while it is visible
    /// </summary>
    public override bool CanReceiveFocus()
    {
        return this.IsEffectivelyVisible();
    }

    /// <summary>
    /// Gets the shape connected to this control
    /// </summary>
    public IShape GetShape()
    {
        return this._shape;
    }

    /// <summary>
    /// Sets the shape connected to this control
    /// </summary>
    private void SetShape(IShape shape)
    {
        this._shape = shape;
    }
    
    /// <summary>
    /// This is true if the shape is within the trial shape limits
    /// </summary>
    public bool IsAvailable()
    {
        // Limits apply only once the parent busy indicator is idle; while it is busy, or without
        // such a parent, every shape counts as unlocked.
        BusyIndicator indicator = this.GetParentControl() as BusyIndicator;
        if (indicator != null && !indicator.IsBusy())
        {
            int index = this.GetShape().Index;
            // Libraries last modified by the add-in owner use per-category limits from the
            // category tree instead of the global budget.
            bool ratified = this.GetShape().Category.RootCategory.LastModifiedBy == CategoryPropertyValues.LANTEVEX_ADD_IN_OWNER;
            if (ratified)
            {
                int max = this.GetTrialShapesLimit(this.GetShape().Category);
                // A limit of -1 means no limit; otherwise the first max shapes are usable, e.g.
                // max 5 unlocks indices 0 to 4.
                return (max == -1 || index < max);
            }

            // A shape beyond the per-category or the total budget is locked whatever the other
            // categories hold.
            if (index >= this.TrialShapesPerCategory || index >= this.TrialShapesTotal)
            {
                return false;
            }

            // Counts shapes already spent in categories ahead of this one; e.g. total 10, index 3
            // and 7 spent before gives 10, so the shape is locked.
            int allowed = GetAllowedInCategories(this.GetShape().Category, this.TrialShapesTotal - index, this.TrialShapesPerCategory, true, CategoryPropertyValues.LANTEVEX_ADD_IN_OWNER);
            return (allowed + index < this.TrialShapesTotal);
        }

        return true;
    }

    /// <summary>
    /// Falls back to 0 when the shape, category or library is missing, which locks every shape.
    /// </summary>
    private int TrialShapesTotal
    {
        get
        {
            IShape shape = this.GetShape();
            if (shape != null)
            {
                ICategory category = shape.Category;
                if (category != null)
                {
                    IShapeLibrary shapeLibrary = category.ShapeLibrary;
                    if (shapeLibrary != null)
                    {
                        return shapeLibrary.TrialShapesTotal;
                    }
                }
            }
            return 0;
        }
    }

    private int TrialShapesPerCategory
    {
        get
        {
            IShape shape = this.GetShape();
            if (shape != null)
            {
                ICategory category = shape.Category;
                if (category != null)
                {
                    IShapeLibrary shapeLibrary = category.ShapeLibrary;
                    if (shapeLibrary != null)
                    {
                        return shapeLibrary.TrialShapesPerCategory;
                    }
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Releases this control
    /// </summary>
    public override void Dispose()
    {
        this.UnRegisterEvents();
        base.Dispose();            
    }

    /// <summary>
    /// Repaint when the mouse enters
    /// </summary>
    public override void OnMouseEnter()
    {
        this.Refresh();
        base.OnMouseEnter();
    }

    /// <summary>
    /// Repaint when the mouse leaves
    /// </summary>
    public override void OnMouseLeave()
    {
        this.Refresh();
        base.OnMouseLeave();
    }

    /// <summary>
    /// Draws the control highlighted
    /// </summary>
    public void Highlight()
    {
        this._highlighted = true;
        this.Refresh();
    }

    /// <summary>
    /// Draws the control normally
    /// </summary>
    public void Unhighlight()
    {
        this._highlighted = false;
        this.Refresh();
    }

    /// <summary>
    /// Called when we need to draw the shape
    /// </summary>
    ///<param name="e"> A <see cref="System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
    protected override void OnPaintContent(PaintEventArgs e)
    {
        try
        {
            // The lock state is recomputed on every paint, so it follows changes in the busy state
            // and the library.
            _shapePainter.DrawShape(this.GetParentControl(), this.GetDisplayBounds(), e, this.GetShape(), null, 1f, this.IsAvailable(), this.IsSelected(), this.IsLastActive() || this.IsFirstActive(), this.Focused, this._highlighted);
        }
        catch (Exception ex)
        {
            // Drawing errors are logged rather than thrown so one bad shape cannot break painting
            // of the whole list.
            Lantevex.QuataTor.Common.Utilities.Logging.Logger.Error("failed to draw shape {0}", ex, this.GetShape().Name);
        }
    }

    /// <summary>
    /// Repaints the control when the selection changed
    /// </summary>
    protected override void OnSelectedChanged()
    {
        this.Refresh();
        base.OnSelectedChanged();
    }

    /// <summary>
    /// This is the count of allowed shapes in the category where this shape resides
    /// </summary>
    /// <param name="category"></param>
    /// <returns></returns>
    protected int GetTrialShapesLimit(ICategory category)
    {
        // Values below -1 mean inherit from the parent category; the library's per-category value
        // ends the climb at the root.
        if (category == null)
        {
            return this.TrialShapesPerCategory;
        }
        else if(category.TrialShapesPerCategory >= -1)
            {
            return category.TrialShapesPerCategory;
        }
        else
        {
            return this.GetTrialShapesLimit(category.ParentCategory);
        }
    }

    private static int GetMinimumForCategories(ICategory category, int remaining, int max, string owner)
    {
        int total = 0;

        // Stops as soon as the remaining budget is used up, and the result never exceeds
        // remaining.
        if (remaining > 0 && max > 0)
        {
            // Categories owned by the given owner are skipped, so their shapes do not use up the
            // budget.
            if (owner == null || owner != category.LastModifiedBy)
            {
                foreach (ICategory cat in category.Categories)
                {
                    total += GetMinimumForCategories(cat, remaining - total, max, owner);
                    if (total >= remaining)
                    {
                        return remaining;
                    }
                }

                // Each category contributes at most max shapes, after its subcategories have been
                // counted.
                total += Math.Min(category.Shapes.Count(), max);
                if (total >= remaining)
                {
                    return remaining;
                }
            }
        }

        return total;
    }

    private static int GetAllowedInCategories(ICategory category, int remaining, int max, bool fromChildren, string owner)
    {
        int total = 0;

        if (remaining > 0 && max > 0 && category != null)
        {
            if (owner == null || owner != category.LastModifiedBy)
            {

                // Only the first call counts the category's own children; parent levels are
                // reached with fromChildren false, so the starting branch is not counted twice.
                if (fromChildren == true)
                {
                    //count all categories downwards
                    foreach (ICategory cat in category.Categories)
                    {
                        total += GetMinimumForCategories(cat, remaining - total, max, owner);
                        if (total >= remaining)
                        {
                            return remaining;
                        }
                    }
                }

                // count all this level
                IEnumerable<ICategory> lines = null;
                if (category.ParentCategory != null)
                {
                    lines = category.ParentCategory.Categories;
                }
                else if (category.ShapeLibrary != null)
                {
                    lines = category.ShapeLibrary.Categories;
                }

                if (lines != null)
                {
                    // Only siblings ordered before this category count, so the scan stops at the
                    // category itself.
                    foreach (ICategory cat in lines)
                    {
                        if (cat == category)
                        {
                            break;
                        }

                        total += GetMinimumForCategories(cat, remaining - total, max, owner);
                        if (total >= remaining)
                        {
                            return remaining;
                        }
                    }

                    // find amount in parent
                    total += GetAllowedInCategories(category.ParentCategory, remaining - total, max, false, owner);
                }
            }
        }

        return total;
    }

    /// <summary>
    /// Hook up events
    /// </summary>
    private void RegisterEvents()
    {
        this.GetShape().PropertiesChanged += new EventHandler<PropertiesChangedEventArgs<ShapeProperty>>(Shape_PropertiesChanged);
    }

    /// <summary>
    /// Unhook up events
    /// </summary>
    private void UnRegisterEvents()
    {
        this.GetShape().PropertiesChanged -= new EventHandler<PropertiesChangedEventArgs<ShapeProperty>>(Shape_PropertiesChanged);
    }

    /// <summary>
    /// Repaints the control when the shape changed
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="Lantevex.QuataTor.Common.Utilities.PropertyEvents.PropertiesChangedEventArgs&lt;Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties.ShapeProperty&gt;"/> instance containing the event data.</param>
    private void Shape_PropertiesChanged(object sender, PropertiesChangedEventArgs<ShapeProperty> e)
    {
        // If name or trial setting changed, then repaint
        if (e.Properties.Contains(ShapeProperty.Name) || e.Properties.Contains(ShapeProperty.TrialShapes))
        {
            // Property changes may arrive on another thread, so the repaint is marshalled to the
            // UI thread.
            this.InvokeOnUiThreadAsync(() => this.Refresh());
        }
    }
}
