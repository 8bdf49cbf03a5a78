using Microsoft.Win32;

namespace Lantevex.QuataTor.Common.Utilities.Registry
{
    /// <summary>The 32- or 64-bit view of the registry (values as <see cref="RegistryView"/>).</summary>
    public enum RegistryViewEx
    {
        Default = 0,
        Registry64 = 0x100,
        Registry32 = 0x200
    }

    public static class RegistryKeyExtensions
    {
        public static RegistryKey OpenBaseKey(RegistryHive hive, RegistryViewEx view)
        {
            return RegistryKey.OpenBaseKey(hive, (RegistryView)view);
        }
    }
}
