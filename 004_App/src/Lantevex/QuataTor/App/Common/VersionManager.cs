using AddinExpress.MSO;

namespace Lantevex.QuataTor.App.Common
{
    /// <summary>The host's Office version, which picks the 2007-2010 or the 2013 look.</summary>
    internal static class VersionManager
    {
        internal static int PowerPointMajorVersion => ADXAddinModule.CurrentInstance?.HostMajorVersion ?? 0;
    }
}
