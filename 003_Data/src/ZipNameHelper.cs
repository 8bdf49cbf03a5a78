/*
 * Builds file-system-safe names inside zip-backed storage. MakeUniqueName turns a path into a
 * single folder name and adds a counter until no such folder exists. RenameToUniqueName asks Utils
 * for a unique file name built from a tag and the file's extension. Both hold the storage's sync
 * root while they check.
 */
using System;
using System.IO;
using Lantevex.QuataTor.Common.Utilities;

// utility methods for documents and pictures hosted in zip storage
internal static class ZipNameHelper
{
    public static string MakeUniqueName(ArchiveFile storage, string path, string folder, string tag)
    {
        // Removing the slashes makes the path a single name segment, and each invalid file-name
        // character becomes '_'.
        string s = path.Replace("/", string.Empty);
        foreach (char ic in Path.GetInvalidFileNameChars())
            s = s.Replace(ic, '_');

        s = Utils.Truncate(s, 60);

        string s1 = s;

        int k = 1;

        lock (storage.GetSyncRoot())
        {
            // s1 keeps the base name, so suffixes do not pile up: if "report" exists, "report_2"
            // is tried, then "report_3". A name equal to tag is accepted even if that folder
            // exists.
            while (s != tag && storage.DirectoryExists(folder + storage.GetDirectorySeparator() + s))
                s = string.Format("{0}_{1}", s1, ++k);

            return s;
        }
    }

    public static void RenameToUniqueName(IArchiveFile p, string tag)
    {
        lock (p.GetSyncRoot())
        {
            // The leading dot is stripped because GenerateUniqueFileName is given the bare
            // extension.
            string extension = Path.GetExtension(p.FilePath);
            if (extension == null)
                extension = string.Empty;
            else
            if (extension.StartsWith("."))
                extension = extension.Remove(0, 1);

            string s = Utils.GenerateUniqueFileName(tag, extension, Path.GetDirectoryName(p.FilePath), p.FilePath);
            if (s != p.FilePath)
                p.SetFilePath(s);
        }
    }
}
