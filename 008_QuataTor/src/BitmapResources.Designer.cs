using System.CodeDom.Compiler;
using System.Diagnostics;

/// <summary>
/// A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class BitmapResources {
    private static System.Resources.ResourceManager resourceManager;
    private static System.Globalization.CultureInfo culture;

    internal BitmapResources() {
    }

    /// <summary>
    /// Returns the cached ResourceManager instance used by this class.
    /// </summary>
    internal static System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceManager, null)) {
            System.Resources.ResourceManager manager = new System.Resources.ResourceManager("QuataTor.UI.Properties.Resources", typeof(BitmapResources).Assembly);
            resourceManager = manager;
        }
        return resourceManager;
    }

    /// <summary>
    /// Returns the culture used for resource lookups.
    /// </summary>
    internal static System.Globalization.CultureInfo GetResourceCulture() {
        return culture;
    }

    /// <summary>
    /// Overrides the culture used for resource lookups.
    /// </summary>
    internal static void SetResourceCulture(System.Globalization.CultureInfo value) {
        culture = value;
    }
}
