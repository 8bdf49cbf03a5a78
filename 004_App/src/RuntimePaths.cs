/*
 * Defines static names, server URLs and file paths, built once at first use from the assembly's
 * title, version and directory and from the user's Documents folder.
 */
using System;
using System.IO;

static class RuntimePaths
{
    internal static string ProfileName = "QuataTor";
    internal static string CompanyFolder = PowerPointHelper.GetAssemblyTitle();
    /// <summary>
    /// Holds the assembly version as text, which RegisterUrl appends as its version query value.
    /// </summary>
    internal static string MachineId = PowerPointHelper.GetAssemblyVersion().ToString();
    internal static string ServiceName = "Lib";
    internal static string StateFileName = "Licenses";
    internal static string DataDirectory = Path.Combine(PowerPointHelper.GetAssemblyDirectory(), "QuataTor.lic");
    internal static string TempFileName = "QuataTor.potx";

    //license
    internal static string ServerRoot = "http://www.vendor.example/licensing";
    /// <summary>
    /// Static initializers run top to bottom, so ServerRoot must stay above the URLs built from it;
    /// if moved below, it would still be null and join as empty text.
    /// </summary>
    internal static string ConfigUrl = ServerRoot + "/order/create?item=";
    internal static string StatusUrl = ServerRoot + "/browse/";
    internal static string RegisterUrl = ServerRoot + "/license/query?item=QuataTor&version=" + MachineId;
    internal static string ClientToken = "CLIENT_TOKEN_PREFIX" + ServiceName + "CLIENT_TOKEN_SEPARATOR" + ProfileName;

    /// <summary>
    /// Holds a help page URL; CookieName below likewise holds a downloads URL.
    /// </summary>
    internal static string HeaderName = "http://www.product.example/help/";
    internal static string CookieName = "https://bitbucket.org/example-user/components/downloads";

    internal static string CacheDirectory = Path.Combine(PowerPointHelper.GetAssemblyDirectory(), "Stencils");
    /// <summary>
    /// Both Documents paths share one folder named by the assembly title.
    /// </summary>
    internal static string DocumentsDataDirectory = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), CompanyFolder), "Stencils");
    internal static string DocumentsSettingsFile = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), CompanyFolder), "Settings");

    internal static int MaxAttempts = 5;
}
