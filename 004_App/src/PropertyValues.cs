/*
 * Looks up images by the name of the member asking for them. Each property and method calls Get
 * with no argument, the compiler supplies the member's own name, and one shared ResourceManager
 * returns the object stored under that key in this assembly's PropertyValues resources. Renaming a
 * member therefore changes the key it reads, so a member and its resource entry must be renamed
 * together.
 */
using System.Drawing;
using System.Resources;
using System.Runtime.CompilerServices;

/// <summary>
/// The images of the ribbon buttons and of the About dialog, by name (PropertyValues.resx; blank placeholders of the
/// sizes shown: 32 pixels for the ribbon, 16 for the subscription icons, 96 for the splash).
/// </summary>
internal static class PropertyValues
{
    /// <summary>
    /// The base name has no namespace prefix, so the embedded resources must be named exactly
    /// PropertyValues.resources. Otherwise the first lookup throws
    /// MissingManifestResourceException. Created once and used by every lookup.
    /// </summary>
    private static readonly ResourceManager images = new ResourceManager("PropertyValues", typeof(PropertyValues).Assembly);

    /// <summary>
    /// GetObject returns null for an unknown key and the cast passes null through, so a missing
    /// entry yields a null image rather than an error. An entry that is not an Image throws
    /// InvalidCastException. A caller that passes a name explicitly overrides the member name.
    /// </summary>
    private static Image Get([CallerMemberName] string name = null) => (Image)images.GetObject(name);

    /// <summary>
    /// The lower-case properties and the methods share the same lookup and differ only in syntax.
    /// </summary>
    internal static Image add => Get();
    internal static Image addsync => Get();
    internal static Image delete => Get();
    internal static Image deletesync => Get();
    internal static Image removesync => Get();
    internal static Image sync => Get();
    /// <summary>
    /// Variants such as AlignLeftImage and AlignLeftImage2013, or Choice1Image and
    /// Choice1ImageFlat, are separate entries; this class does not choose between them.
    /// </summary>
    internal static Image AlignCenterImage() => Get();
    internal static Image AlignCenterImage2013() => Get();
    internal static Image AlignLeftImage() => Get();
    internal static Image AlignLeftImage2013() => Get();
    internal static Image AlignRightImage() => Get();
    internal static Image AlignRightImage2013() => Get();
    internal static Image Choice1Image() => Get();
    internal static Image Choice1ImageFlat() => Get();
    internal static Image Choice2Image() => Get();
    internal static Image Choice2ImageFlat() => Get();
    internal static Image Choice3Image() => Get();
    internal static Image Choice3ImageFlat() => Get();
    internal static Image Choice4Image() => Get();
    internal static Image Choice4ImageFlat() => Get();
    internal static Image ColorButtonImage() => Get();
    internal static Image ColorButtonImageLegacy() => Get();
    internal static Image DistributeHorizontalCentersImage() => Get();
    internal static Image DistributeHorizontalCentersImage2013() => Get();
    internal static Image DistributeHorizontalFlatImage() => Get();
    internal static Image DistributeHorizontalFlatImage2013() => Get();
    internal static Image DistributeHorizontalMarginsImage() => Get();
    internal static Image DistributeHorizontalMarginsImage2013() => Get();
    internal static Image DistributeVerticalCentersImage() => Get();
    internal static Image DistributeVerticalCentersImage2013() => Get();
    internal static Image DistributeVerticalFlatImage() => Get();
    internal static Image DistributeVerticalFlatImage2013() => Get();
    internal static Image DistributeVerticalMarginsImage() => Get();
    internal static Image DistributeVerticalMarginsImage2013() => Get();
    internal static Image Group2007() => Get();
    internal static Image Group2013() => Get();
    internal static Image Icon_96() => Get();
    internal static Image ImageLink2007() => Get();
    internal static Image ImageLink2013() => Get();
    internal static Image Style1Image() => Get();
    internal static Image Style1ImageFlat() => Get();
    internal static Image Style2Image() => Get();
    internal static Image Style2ImageFlat() => Get();
    internal static Image Style3Image() => Get();
    internal static Image Style3ImageFlat() => Get();
    internal static Image SubscriptionColoredIco() => Get();
    internal static Image SubscriptionIconSmall() => Get();
    internal static Image TextButtonImage() => Get();
    internal static Image TextButtonImageLegacy() => Get();
    internal static Image Ungroup2007() => Get();
    internal static Image Ungroup2013() => Get();
}
