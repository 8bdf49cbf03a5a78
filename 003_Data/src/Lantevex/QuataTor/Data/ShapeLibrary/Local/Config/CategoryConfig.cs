/*
 * A mutable settings record for one category, filled by constructors with defaults.
 * CategoryArchive builds it from a name in AddSubCategory, and ClearOnlineConfig resets many of
 * its properties.
 */
namespace Lantevex.QuataTor.Data.ShapeLibrary.Local.Config
{
    public class CategoryConfig : ICategoryConfig
    {
        /// <summary>
        /// Chains to the named constructor, so all defaults are set in one place.
        /// </summary>
        public CategoryConfig()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Defaults to an icon size of 32 with shape names shown.
        /// </summary>
        public CategoryConfig(string name)
            : this(name, 32, true)
        {
        }

        /// <summary>
        /// Properties not set here keep their type defaults: Id, SortKey, Slug and the other
        /// strings start null, booleans start false and Cost starts at zero. ShapeCount starts at
        /// -1, the same value ClearOnlineConfig restores.
        /// </summary>
        public CategoryConfig(string name, int shapeIconSize, bool showShapeNames)
        {
            Name = name;
            ShapeIconSize = shapeIconSize;
            ShowShapeNames = showShapeNames;
            IconHash = null;
            ScreenshotHash = null;
            IsExpanded = true;
            ShapeCount = -1;
            TrialShapesPerCategory = -2;
        }

        #region Managed Local Config

        public string Id { get; set; }

        public string LastModifiedBy { get; set; }

        #endregion

        #region ILocalConfig

        public string Name { get; set; }
        public int ShapeIconSize { get; set; }
        public bool ShowShapeNames { get; set; }

        public string SortKey { get; set; }

        public string Slug { get; set; }

        public string Author { get; set; }

        public string AuthorWebsite { get; set; }

        public string License { get; set; }

        public string LicenseLink { get; set; }

        public string Description { get; set; }

        public string Tags { get; set; }

        public bool IsPaid { get; set; }

        public decimal Cost { get; set; }

        public string IconHash { get; set; }

        public string ScreenshotHash { get; set; }

        public bool IsPublic { get; set; }

        public bool IsFeatured { get; set; }

        public int TrialShapesPerCategory { get; set; }

        public bool IsExpanded { get; set; }

        public int ShapeCount { get; set; }

        #endregion
    }
}
