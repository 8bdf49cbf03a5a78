using System.Collections.Generic;
using System.IO;
using Lantevex.QuataTor.Common.Utilities;

/// <summary>
/// Entries of a zip store, addressed by '/'-separated paths; implemented by ZipStore.
/// </summary>
internal interface ArchiveFile
{
    object GetSyncRoot();
    char GetDirectorySeparator();
    void EnsureArchiveOpen();
    void ReleaseZip(ProgressDelegate progress = null);
    void AddEntryFromStream(string path, Stream stream);
    Stream ReadEntry(string path);
    void RemoveEntry(string path);
    void RemoveEntries(string path);
    void RenameEntries(string path1, string path2);
    void ImportEntries(string path1, string path2, ArchiveFile other = null, ProgressDelegate progress = null);
    bool DirectoryExists(string path);
    IEnumerable<string> FindEntries(string filter);
    void ExportToFile(string path, string filePath);
    void SetPassword(string password);
    void UseStoryboardPassword();
}

/// <summary>
/// An archive that is a file on disk.
/// </summary>
internal interface IArchiveFile
{
    string FilePath { get; }
    void SetFilePath(string fileName);
    void Delete();
    object GetSyncRoot();
}
