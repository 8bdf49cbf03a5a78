using System;

internal sealed class ShapeLibraryArchiveRoutes
{
    private string lightApiPath;

    /// <summary>
    /// Guarantees a trailing slash so the name concatenates directly with the following path
    /// segment.
    /// </summary>
    public ShapeLibraryArchiveRoutes(string lightApiName)
    {
        this.lightApiPath = (lightApiName.EndsWith("/") ? lightApiName : (lightApiName + "/"));
    }

    public string __n4dd2c1732961d4ca84e47577()
    {
        return string.Format("shape-library-archives/{0}categories", this.lightApiPath);
    }

    public string __n5e717b9d98c8532eb4241067(string categoryId, string subcategoryId)
    {
        string text = string.Format(ResourceStrings.sn(1128346897), this.__n4dd2c1732961d4ca84e47577(), Uri.EscapeDataString(categoryId));
        if (!string.IsNullOrEmpty(subcategoryId))
        {
            // The subcategory is appended only when given, and is escaped like the category id.
            text += string.Format("&subcategoryId={0}", Uri.EscapeDataString(subcategoryId));
        }
        return text;
    }

    public string __n585189e54c0fa5a2448722b4()
    {
        return string.Format("shape-library-archives/{0}settings", this.lightApiPath);
    }
}
