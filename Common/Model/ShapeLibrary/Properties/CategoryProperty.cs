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
}
