/*
 * Converts a shape category configuration between XML and a CategoryConfig object through the
 * XmlDocument helpers of the base serializer. Load parses the stream, checks the root element and
 * its version attribute, then reads each child element into a new CategoryConfig. Structural
 * problems and missing required fields become InvalidDataException, while optional fields that
 * fail to parse keep a default and only log a warning. Save builds the same element layout, always
 * writing the name, icon size and show-names flag and writing other fields only when they differ
 * from the defaults Load would assume, so those fields load back to equal values. Both methods
 * take their element names from the same ResourceStrings keys and share the CurrentVersion stamp.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;

/// <summary>
/// Reads and writes the XML configuration of a shape category.
/// </summary>
internal sealed class CategoryConfigSerializer : XmlConfigSerializer<ICategoryConfig>
{
    #region Fields

    /// <summary>
    /// Highest format version Load accepts and the version Save stamps on the root. It is parsed
    /// once when the type is first used, so a resource value that is not a valid version string
    /// fails type initialization rather than a single call.
    /// </summary>
    private static readonly Version CurrentVersion = new Version(ResourceStrings.Get(1128348167));

    #endregion

    #region Public Methods

    /// <summary>
    /// Loads a category configuration from the given stream.
    /// </summary>
    /// <param name="stream">Stream that contains the XML data.</param>
    /// <returns>The loaded configuration.</returns>
    /// <exception cref="InvalidDataException">If the data is not a valid category configuration.</exception>
    public override ICategoryConfig Load(Stream stream)
    {
        XmlDocument document;
        // Malformed XML surfaces as XmlException from the base helper and is rewrapped, so it
        // reaches callers as the same InvalidDataException type used for every other content
        // problem in this method.
        try
        {
            document = LoadDocument(stream);
        }
        catch (XmlException ex)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128348189), ex);
        }

        // The document indexer returns the first child element with this name, or null, so a file
        // with a different root element is rejected here.
        XmlElement root = document[ResourceStrings.Get(1128348358)];
        if (root == null)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128348375));
        }

        Version version;
        // GetAttribute returns an empty string when the attribute is missing, which the Version
        // constructor rejects with ArgumentException. Text such as "1.x" gives FormatException,
        // and a component beyond Int32 range gives OverflowException; all three become the same
        // InvalidDataException.
        try
        {
            version = new Version(root.GetAttribute(ResourceStrings.Get(1128347545)));
        }
        catch (ArgumentException ex)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128348309), ex);
        }
        catch (FormatException ex)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128348309), ex);
        }
        catch (OverflowException ex)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128348309), ex);
        }

        // Only files with a newer format version are refused; equal or older versions continue,
        // with the field defaults below filling in elements an older file lacks.
        if (version > CurrentVersion)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128347984));
        }

        CategoryConfig config = new CategoryConfig();

        // A missing id element leaves the id empty; Save omits the element for an empty id, so the
        // two stay consistent across a round trip.
        string id = string.Empty;
        XmlElement idElement = root[ResourceStrings.Get(1128348142)];
        if (idElement != null)
        {
            id = idElement.InnerText.Trim();
        }
        config.Id = id;

        string lastModifiedBy = null;
        XmlElement lastModifiedByElement = root[ResourceStrings.Get(1128348133)];
        if (lastModifiedByElement != null)
        {
            lastModifiedBy = lastModifiedByElement.InnerText.Trim();
        }
        // The fallback element is consulted only when the primary element is absent. A present but
        // empty primary element yields an empty string, which is not null, so the fallback is
        // skipped. Save writes only the primary element, so a file read through the fallback is
        // rewritten in the primary form.
        if (lastModifiedBy == null)
        {
            XmlElement legacyLastModifiedByElement = root[ResourceStrings.Get(1128348144)];
            if (legacyLastModifiedByElement != null)
            {
                lastModifiedBy = legacyLastModifiedByElement.InnerText.Trim();
            }
        }
        config.LastModifiedBy = lastModifiedBy;

        XmlElement nameElement = root[ResourceStrings.Get(1128348096)];
        // Name is required: a missing element and a name that is empty after trimming are both
        // rejected, so whitespace-only text fails at the check below. The name is cut to 128
        // characters before that check.
        if (nameElement == null)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128348117));
        }
        config.Name = TruncateText(nameElement.InnerText.Trim(), 128);
        if (config.Name == string.Empty)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128348055));
        }

        XmlElement iconSizeElement = root[ResourceStrings.Get(1128347739)];
        if (iconSizeElement == null)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128347687));
        }

        try
        {
            // The text must split on 'x' into exactly two identical strings, so "32x32" sets 32,
            // while "32x16", "32" or "32 x 32" (whose parts "32 " and " 32" differ as strings) are
            // rejected. The InvalidDataException thrown in the else branch is not one of the
            // caught types, so it passes straight out of the try.
            string[] sizeParts = iconSizeElement.InnerText.Trim().Split(new[] { 'x' });
            if (sizeParts.Length == 2 && sizeParts[0] == sizeParts[1])
            {
                config.ShapeIconSize = Convert.ToInt32(sizeParts[0]);
            }
            else
            {
                throw new InvalidDataException(ResourceStrings.Get(1128347872));
            }
        }
        catch (ArgumentException ex)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128347872), ex);
        }
        catch (FormatException ex)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128347872), ex);
        }
        catch (OverflowException ex)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128347872), ex);
        }

        // Optional boolean fields follow one pattern: the default stays when the element is
        // missing, and when its text does not parse the default is kept and a warning is logged
        // instead of failing the load. Convert.ToBoolean accepts True or False in any letter case,
        // matching what bool.ToString writes in Save.
        bool showShapeNames = true;
        XmlElement showShapeNamesElement = root[ResourceStrings.Get(1128347835)];
        if (showShapeNamesElement != null)
        {
            try
            {
                showShapeNames = Convert.ToBoolean(showShapeNamesElement.InnerText);
            }
            catch (FormatException)
            {
                Logger.Warn(ResourceStrings.Get(1128347782));
            }
        }
        config.ShowShapeNames = showShapeNames;

        // Optional text fields default to empty and are trimmed and cut to a per-field maximum:
        // 128 characters for sort key and slug, 256 for author and license, and 1024 for the two
        // links and tags.
        string sortKey = string.Empty;
        XmlElement sortKeyElement = root[ResourceStrings.Get(1128343366)];
        if (sortKeyElement != null)
        {
            sortKey = TruncateText(sortKeyElement.InnerText.Trim(), 128);
        }
        config.SortKey = sortKey;

        string slug = string.Empty;
        XmlElement slugElement = root[ResourceStrings.Get(1128343384)];
        if (slugElement != null)
        {
            slug = TruncateText(slugElement.InnerText.Trim(), 128);
        }
        config.Slug = slug;

        string author = string.Empty;
        XmlElement authorElement = root[ResourceStrings.Get(1128343341)];
        if (authorElement != null)
        {
            author = TruncateText(authorElement.InnerText.Trim(), 256);
        }
        config.Author = author;

        string authorWebsite = string.Empty;
        XmlElement authorWebsiteElement = root[ResourceStrings.Get(1128343328)];
        if (authorWebsiteElement != null)
        {
            authorWebsite = TruncateText(authorWebsiteElement.InnerText.Trim(), 1024);
        }
        config.AuthorWebsite = authorWebsite;

        string license = string.Empty;
        XmlElement licenseElement = root[ResourceStrings.Get(1128343308)];
        if (licenseElement != null)
        {
            license = TruncateText(licenseElement.InnerText.Trim(), 256);
        }
        config.License = license;

        string licenseLink = string.Empty;
        XmlElement licenseLinkElement = root[ResourceStrings.Get(1128343326)];
        if (licenseLinkElement != null)
        {
            licenseLink = TruncateText(licenseLinkElement.InnerText.Trim(), 1024);
        }
        config.LicenseLink = licenseLink;

        string description = string.Empty;
        XmlElement descriptionElement = root[ResourceStrings.Get(1128343532)];
        if (descriptionElement != null)
        {
            // Description is the only text field that is not trimmed, so its leading and trailing
            // whitespace survive. One resource string is replaced by another before the text is
            // cut to 32000 characters. Save writes it as a CDATA section, whose content InnerText
            // returns unchanged on the next load.
            description = TruncateText(
                descriptionElement.InnerText.Replace(ResourceStrings.Get(1128343546), ResourceStrings.Get(1128343538)),
                32000);
        }
        config.Description = description;

        string tags = string.Empty;
        XmlElement tagsElement = root[ResourceStrings.Get(1128343497)];
        if (tagsElement != null)
        {
            tags = TruncateText(tagsElement.InnerText.Trim(), 1024);
        }
        config.Tags = tags;

        bool isPaid = false;
        XmlElement isPaidElement = root[ResourceStrings.Get(1128343518)];
        if (isPaidElement != null)
        {
            try
            {
                isPaid = Convert.ToBoolean(isPaidElement.InnerText);
            }
            catch (FormatException)
            {
                Logger.Warn(ResourceStrings.Get(1128343505));
            }
        }
        config.IsPaid = isPaid;

        decimal cost = 0m;
        XmlElement costElement = root[ResourceStrings.Get(1128343449)];
        if (costElement != null)
        {
            try
            {
                // Cost uses the invariant culture on both load and save, so "1.50" reads as 1.50
                // regardless of the user's locale. Malformed or out-of-range text leaves it at
                // zero with a warning.
                cost = Convert.ToDecimal(costElement.InnerText, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                Logger.Warn(ResourceStrings.Get(1128343150));
            }
            catch (OverflowException)
            {
                Logger.Warn(ResourceStrings.Get(1128343150));
            }
        }
        config.Cost = cost;

        // Hash fields stay null when absent, unlike the text fields above. Save writes them
        // whenever they are not null, so an empty element round-trips as an empty string rather
        // than null.
        string iconHash = null;
        XmlElement iconHashElement = root[ResourceStrings.Get(1128343128)];
        if (iconHashElement != null)
        {
            iconHash = iconHashElement.InnerText.Trim();
        }
        config.IconHash = iconHash;

        string screenshotHash = null;
        XmlElement screenshotHashElement = root[ResourceStrings.Get(1128343081)];
        if (screenshotHashElement != null)
        {
            screenshotHash = screenshotHashElement.InnerText.Trim();
        }
        config.ScreenshotHash = screenshotHash;

        bool isPublic = false;
        XmlElement isPublicElement = root[ResourceStrings.Get(1128343092)];
        if (isPublicElement != null)
        {
            try
            {
                isPublic = Convert.ToBoolean(isPublicElement.InnerText);
            }
            catch (FormatException)
            {
                Logger.Warn(ResourceStrings.Get(1128343045));
            }
        }
        config.IsPublic = isPublic;

        bool isFeatured = false;
        XmlElement isFeaturedElement = root[ResourceStrings.Get(1128343243)];
        if (isFeaturedElement != null)
        {
            try
            {
                isFeatured = Convert.ToBoolean(isFeaturedElement.InnerText);
            }
            catch (FormatException)
            {
                Logger.Warn(ResourceStrings.Get(1128343258));
            }
        }
        config.IsFeatured = isFeatured;

        // -2 is kept when the element is absent or unreadable, and Save writes this field only for
        // values of -1 or more. So -2 round-trips as a missing element, and a stored value below
        // -2, such as -5, is also left out on save and reads back as -2.
        int trialShapesPerCategory = -2;
        XmlElement trialShapesElement = root[ResourceStrings.Get(1128343198)];
        if (trialShapesElement != null)
        {
            try
            {
                trialShapesPerCategory = Convert.ToInt32(trialShapesElement.InnerText);
            }
            catch (FormatException)
            {
                Logger.Warn(ResourceStrings.Get(1128342881));
            }
            catch (OverflowException)
            {
                Logger.Warn(ResourceStrings.Get(1128342881));
            }
        }
        config.TrialShapesPerCategory = trialShapesPerCategory;

        // Defaults to true; Save writes the element only when the value is false, so a missing
        // element and true are equivalent.
        bool isExpanded = true;
        XmlElement isExpandedElement = root[ResourceStrings.Get(1128342841)];
        if (isExpandedElement != null)
        {
            try
            {
                isExpanded = Convert.ToBoolean(isExpandedElement.InnerText);
            }
            catch (FormatException)
            {
                Logger.Warn(ResourceStrings.Get(1128342792));
            }
        }
        config.IsExpanded = isExpanded;

        // -1 is kept when the count is missing or unreadable; Save writes only counts of 0 or
        // more, so -1 round-trips as an absent element.
        int shapeCount = -1;
        XmlElement shapeCountElement = root[ResourceStrings.Get(1128342988)];
        if (shapeCountElement != null)
        {
            try
            {
                shapeCount = Convert.ToInt32(shapeCountElement.InnerText);
            }
            catch (FormatException)
            {
                Logger.Warn(ResourceStrings.Get(1128343003));
            }
            catch (OverflowException)
            {
                Logger.Warn(ResourceStrings.Get(1128343003));
            }
        }
        config.ShapeCount = shapeCount;

        return config;
    }

    /// <summary>
    /// Saves the given category configuration to the given stream.
    /// </summary>
    /// <param name="config">Configuration to save.</param>
    /// <param name="stream">Target stream.</param>
    public override void Save(ICategoryConfig config, Stream stream)
    {
        // Save builds a fresh document rather than editing a loaded one, so elements that Load
        // does not read are not carried over.
        XmlDocument document = new XmlDocument();
        XmlElement root = document.AppendChild(document.CreateElement(ResourceStrings.Get(1128348358))) as XmlElement;
        // Every saved file carries CurrentVersion, so Load's version check accepts any output of
        // this method.
        root.SetAttribute(ResourceStrings.Get(1128347545), CurrentVersion.ToString());

        if (!string.IsNullOrEmpty(config.Id))
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128348142))).InnerText = config.Id;
        }

        if (!string.IsNullOrEmpty(config.LastModifiedBy))
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128348133))).InnerText = config.LastModifiedBy;
        }

        // Name, icon size and the show-names flag are written unconditionally because Load
        // requires the first two. The icon size goes through a resource format string, and Load
        // accepts it back only if it reads as two equal parts joined by 'x'.
        root.AppendChild(document.CreateElement(ResourceStrings.Get(1128348096))).InnerText = config.Name;
        root.AppendChild(document.CreateElement(ResourceStrings.Get(1128347739))).InnerText =
            string.Format(ResourceStrings.Get(1128342943), config.ShapeIconSize);
        root.AppendChild(document.CreateElement(ResourceStrings.Get(1128347835))).InnerText = config.ShowShapeNames.ToString();

        if (!string.IsNullOrEmpty(config.SortKey))
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343366))).InnerText = config.SortKey;
        }

        if (!string.IsNullOrEmpty(config.Slug))
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343384))).InnerText = config.Slug;
        }

        if (!string.IsNullOrEmpty(config.Author))
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343341))).InnerText = config.Author;
        }

        if (!string.IsNullOrEmpty(config.AuthorWebsite))
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343328))).InnerText = config.AuthorWebsite;
        }

        if (!string.IsNullOrEmpty(config.License))
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343308))).InnerText = config.License;
        }

        if (!string.IsNullOrEmpty(config.LicenseLink))
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343326))).InnerText = config.LicenseLink;
        }

        if (!string.IsNullOrEmpty(config.Description))
        {
            XmlElement descriptionElement = document.CreateElement(ResourceStrings.Get(1128343532));
            descriptionElement.AppendChild(document.CreateCDataSection(config.Description));
            root.AppendChild(descriptionElement);
        }

        if (!string.IsNullOrEmpty(config.Tags))
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343497))).InnerText = config.Tags;
        }

        // Boolean and numeric fields are written only when they differ from the defaults Load
        // assumes (IsPaid, IsPublic and IsFeatured true, Cost non-zero), keeping the file minimal
        // while loading back to the same values.
        if (config.IsPaid)
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343518))).InnerText = config.IsPaid.ToString();
        }

        if (config.Cost != 0m)
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343449))).InnerText =
                config.Cost.ToString(CultureInfo.InvariantCulture);
        }

        if (config.IconHash != null)
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343128))).InnerText = config.IconHash;
        }

        if (config.ScreenshotHash != null)
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343081))).InnerText = config.ScreenshotHash;
        }

        if (config.IsPublic)
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343092))).InnerText = config.IsPublic.ToString();
        }

        if (config.IsFeatured)
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343243))).InnerText = config.IsFeatured.ToString();
        }

        if (config.TrialShapesPerCategory >= -1)
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343198))).InnerText = config.TrialShapesPerCategory.ToString();
        }

        if (!config.IsExpanded)
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128342841))).InnerText = config.IsExpanded.ToString();
        }

        if (config.ShapeCount >= 0)
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128342988))).InnerText = config.ShapeCount.ToString();
        }

        SaveDocument(document, stream);
    }

    #endregion
}
