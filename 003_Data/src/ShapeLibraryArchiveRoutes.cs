/*
 * Builds relative routes for the shape library archive API under a per-API path segment; e.g. the
 * name "lite" gives "shape-library-archives/lite/categories".
 */
using System;

internal sealed class ShapeLibraryArchiveRoutes
{
    private string lightApiPath;

    public ShapeLibraryArchiveRoutes(string lightApiName)
    {
        // A missing trailing slash is added, so "lite" and "lite/" give the same routes.
        this.lightApiPath = (lightApiName.EndsWith("/") ? lightApiName : (lightApiName + "/"));
    }

    public string GetCategoriesRoute()
    {
        return string.Format("shape-library-archives/{0}categories", this.lightApiPath);
    }

    public string GetCategoryArchiveRoute(string categoryId, string subcategoryId)
    {
        string text = string.Format(ResourceStrings.sn(1128346897), this.GetCategoriesRoute(), Uri.EscapeDataString(categoryId));
        if (!string.IsNullOrEmpty(subcategoryId))
        {
            // Both IDs are escaped with Uri.EscapeDataString; subcategoryId is appended as an
            // extra query parameter only when non-empty.
            text += string.Format("&subcategoryId={0}", Uri.EscapeDataString(subcategoryId));
        }
        return text;
    }

    public string GetSettingsRoute()
    {
        return string.Format("shape-library-archives/{0}settings", this.lightApiPath);
    }
}
