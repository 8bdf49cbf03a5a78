/*
 * Holds at most one cut or copied shape-library category or shape, together with a flag saying
 * whether it was cut. The getters cast the single stored object, so each returns null when the
 * other kind is held. The ClearIfDataBelongsTo overloads empty the slot when the held item is, or
 * lies under, the given library, category or shape, and report whether they cleared it.
 */
using Lantevex.QuataTor.Common;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;

internal sealed class ShapeClipboard : IShapeLibraryClipboard
{
    /// <summary>
    /// Single slot shared by categories and shapes, so setting either kind replaces whatever was
    /// held before.
    /// </summary>
    object content;
    bool contentIsCut;

    public ICategory GetCategory(out bool isCut)
    {
        // The cut flag is reported even when the content is not a category, so callers should
        // check the returned value for null first.
        isCut = this.contentIsCut;
        return (this.content as ICategory);
    }

    public IShape GetShape(out bool isCut)
    {
        isCut = this.contentIsCut;
        return (this.content as IShape);
    }

    public void SetCategory(ICategory category, bool isCut)
    {
        this.content = category;
        this.contentIsCut = isCut;
    }

    public void SetShape(IShape shape, bool isCut)
    {
        this.content = shape;
        this.contentIsCut = isCut;
    }

    public bool ContainsCategory()
    {
        return (this.content is ICategory);
    }

    public bool ContainsShape()
    {
        return (this.content is IShape);
    }

    public void Clear()
    {
        this.content = null;
        this.contentIsCut = false;
    }

    public bool ClearIfDataBelongsTo(IShapeLibrary shapeLibrary)
    {
        if (this.content == null)
        {
            return false;
        }
        ICategory storedCategory = this.content as ICategory;
        // Libraries are matched by reference equality.
        if ((storedCategory != null) && (storedCategory.ShapeLibrary == shapeLibrary))
        {
            this.Clear();
            return true;
        }
        IShape storedShape = this.content as IShape;
        // A stored shape with no category never matches a library.
        if (((storedShape != null) && (storedShape.Category != null)) && (storedShape.Category.ShapeLibrary == shapeLibrary))
        {
            this.Clear();
            return true;
        }
        return false;
    }

    public bool ClearIfDataBelongsTo(ICategory category)
    {
        if (this.content == null)
        {
            return false;
        }
        // The category itself is matched directly, before the descendant checks below.
        if (this.content == category)
        {
            this.Clear();
            return true;
        }
        ICategory storedCategory = this.content as ICategory;
        if (storedCategory != null)
        {
            if (storedCategory.IsDescendantOf(category))
            {
                this.Clear();
                return true;
            }
            return false;
        }
        IShape storedShape = this.content as IShape;
        if (storedShape != null)
        {
            if (storedShape.IsDescendantOf(category))
            {
                this.Clear();
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// There is no null check: when both the content and the argument are null, the comparison is
    /// true, so Clear runs and the method returns true.
    /// </summary>
    public bool ClearIfDataBelongsTo(IShape shape)
    {
        if (this.content == shape)
        {
            this.Clear();
            return true;
        }
        return false;
    }
}
