namespace Lantevex.QuataTor.Common.Model.ShapeLibrary
{
    /// <summary>The one category or shape copied or cut in the task pane.</summary>
    public interface IShapeLibraryClipboard
    {
        ICategory GetCategory(out bool isCut);

        IShape GetShape(out bool isCut);

        void SetCategory(ICategory category, bool isCut);

        void SetShape(IShape shape, bool isCut);

        bool ContainsCategory();

        bool ContainsShape();

        void Clear();

        bool ClearIfDataBelongsTo(IShapeLibrary shapeLibrary);

        bool ClearIfDataBelongsTo(ICategory category);

        bool ClearIfDataBelongsTo(IShape shape);
    }
}
