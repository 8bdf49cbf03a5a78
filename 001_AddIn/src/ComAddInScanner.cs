/*
 * Collects the COM add-ins registered under one resolved registry path, first in the current-user
 * hive and then at the same path in the local-machine hive. Each add-in's author, keywords,
 * version and description go into a ComAddInInfo. GetComAddIns scans each hive through
 * FetchAddInList, and LogComAddIns writes the result to the verbose log. Registry failures are
 * logged as warnings and swallowed, so callers get whatever entries could be read, possibly none.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Lantevex.QuataTor.Common.Utilities.Logging;

internal static class ComAddInScanner
{
    /// <summary>
    /// Current-user entries come first, then local-machine ones; a program ID registered in both
    /// hives appears twice, told apart by the current-user flag.
    /// </summary>
    public static IList<ComAddInInfo> GetComAddIns()
    {
        List<ComAddInInfo> list = new List<ComAddInInfo>();
        // Each hive has its own try block, so failing to read one hive still lets the other be
        // scanned.
        try
        {
            using (RegistryKey c = Registry.CurrentUser.OpenSubKey(StringResolver.ResolveString(-1104246940), false))
            {
                if (c != null)
                {
                    list.AddRange(FetchAddInList(c, true));
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(StringResolver.ResolveString(-1104246950), ex);
        }
        try
        {
            using (RegistryKey m = Registry.LocalMachine.OpenSubKey(StringResolver.ResolveString(-1104246940), false))
            {
                if (m != null)
                {
                    list.AddRange(FetchAddInList(m, false));
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(StringResolver.ResolveString(-1104247022), ex);
        }
        return list;
    }
    public static void LogComAddIns()
    {
        // Returns before touching the registry unless the log level is Verbose, the highest
        // TraceLevel.
        if (Logger.LogLevel < System.Diagnostics.TraceLevel.Verbose) return;
        IList<ComAddInInfo> list = GetComAddIns();
        if (list.Count > 0)
        {
            foreach (ComAddInInfo info in list)
            {
                Logger.Verbose(StringResolver.ResolveString(-1104246841),
                    info.GetProgId(), info.GetAuthor(), info.GetVersion(), info.GetIsCurrentUser());
            }
        }
        else
        {
            Logger.Verbose(StringResolver.ResolveString(-1104246903));
        }
    }
    /// <summary>
    /// Treats every subkey name of rootKey as a program ID and adds an entry only when its subkey
    /// opens and, if it has no description, the class lookup finds its keys and a non-empty class
    /// ID.
    /// </summary>
    private static IList<ComAddInInfo> FetchAddInList(RegistryKey rootKey, bool isCurrentUser)
    {
        if (rootKey == null) throw new ArgumentNullException();
        List<ComAddInInfo> list = new List<ComAddInInfo>();
        try
        {
            string[] progids = rootKey.GetSubKeyNames();
            foreach (string progid in progids)
            {
                ComAddInInfo info = new ComAddInInfo();
                info.SetProgId(progid);
                info.SetIsCurrentUser(isCurrentUser);
                try
                {
                    using (RegistryKey ak = rootKey.OpenSubKey(progid, false))
                    {
                        if (ak == null) continue;
                        info.SetAuthor((string)ak.GetValue(StringResolver.ResolveString(-1104247697), string.Empty));
                        info.SetKeywords((string)ak.GetValue(StringResolver.ResolveString(-1104247742), string.Empty));
                        // A version value stored as anything but a 32-bit integer makes this cast
                        // throw, and likewise a non-string in the other values; the catch below
                        // logs it and drops this add-in.
                        info.SetVersion((int)ak.GetValue(StringResolver.ResolveString(-1104247728), 0));
                        info.SetDescription((string)ak.GetValue(StringResolver.ResolveString(-1104247769), string.Empty));
                    }
                    if (string.IsNullOrEmpty(info.GetDescription()))
                    {
                        // With no description, the program ID's class key yields the class ID as
                        // its default value, and the class ID's key yields the description as its
                        // default value.
                        using (RegistryKey ck = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(string.Format(StringResolver.ResolveString(-1104247754), info.GetProgId()), false))
                        {
                            if (ck == null) continue;
                            info.SetClassId((string)ck.GetValue(string.Empty, string.Empty));
                            if (string.IsNullOrEmpty(info.GetClassId())) continue;
                            using (RegistryKey cs = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(string.Format(StringResolver.ResolveString(-1104247802), info.GetClassId())))
                            {
                                if (cs == null) continue;
                                info.SetDescription((string)cs.GetValue(string.Empty, string.Empty));
                            }
                        }
                    }
                    list.Add(info);
                }
                catch (Exception ex)
                {
                    Logger.Warn(StringResolver.ResolveString(-1104247583), ex);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(StringResolver.ResolveString(-1104247593), ex);
        }
        return list;
    }
}
