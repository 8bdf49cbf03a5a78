namespace Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties
{
    public enum CategoryProperty
    {
        Name,
        SortKey,
        Kind,
        ShapeIconSize,
        ShowShapeNames,
        Slug,
        Author,
        AuthorWebsite,
        License,
        LicenseLink,
        Description,
        Tags,
        IsPaid,
        Cost,
        Icon,
        Screenshot,
        IsPublic,
        IsFeatured,
        TrialShapesPerCategory,
        ShapeCount
    }

    /// <summary>
    /// Values kept in category properties. LANTEVEX_ADD_IN_OWNER is the LastModifiedBy of categories
    /// downloaded from the catalogue (OnlineShapeLibrary sets it from the same hidden string).
    /// </summary>
    public static class CategoryPropertyValues
    {
        public static readonly string LANTEVEX_ADD_IN_OWNER = StringTable.Get(-456605741);
    }
}
