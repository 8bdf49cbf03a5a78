/*
 * Wraps a DotNetZip archive that subclasses supply through CreateZip, and exposes file-like
 * operations on its entries. While the archive is open (from EnsureArchiveOpen until ReleaseZip),
 * operations share Archive, and small writes are staged in memory until a size limit or a read
 * forces a save. While it is closed, each operation creates a temporary ZipFile, saves it if it
 * changed it, and disposes it. After any save of the open archive, Archive is disposed and
 * recreated from storage. Archive, IsArchiveOpen, _saved and _stagedBytes are all guarded by
 * _locker.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using Ionic.Zip;

using Lantevex.QuataTor.Common.Utilities;

// an entity that is hosted in zip storage,
// i.e. located in certain path of zip file
internal abstract class ZipStore : ArchiveFile
{
    /// <summary>
    /// Byte limit for staged in-memory entries, 5 MiB (5 × 1024 × 1024). AddEntryFromStream saves
    /// directly once a new stream would exceed it, and ImportEntries saves in batches of about this
    /// size.
    /// </summary>
    private const long StagedSizeLimit = 5242880L;

    /// <summary>
    /// Non-null only between EnsureArchiveOpen and ReleaseZip, and replaced by a fresh CreateZip
    /// result after every save made while open.
    /// </summary>
    protected ZipFile Archive;
    /// <summary>
    /// Set at construction or through SetPassword; ExportToFile applies it to the archive it
    /// writes.
    /// </summary>
    protected string Password;
    protected bool IsArchiveOpen;

    /// <summary>
    /// Bytes copied into Archive as staged entries since the last save; reset to 0 on open and on
    /// every save.
    /// </summary>
    private long _stagedBytes;
    private object _locker;
    /// <summary>
    /// False while Archive holds staged entries that are not written yet; every method that reads
    /// or changes entries saves first.
    /// </summary>
    private bool _saved = true;

    public ZipStore(string key = null) : this((object)null, key) { }
    /// <summary>
    /// A shared locker lets several stores serialize on one lock; without one the store gets a
    /// private lock object.
    /// </summary>
    public ZipStore(object locker, string key = null)
    {
        if (locker != null)
            _locker = locker;
        else
            _locker = new object();

        Password = key;
    }

    public object GetSyncRoot()
    {
        return _locker;
    }

    public char GetDirectorySeparator() { return '/'; } // zip internally uses '/' as a delimiter

    // get Zip file object, it is created if it is not open
    // zip file must be closed (disposed) as soon as possible after use (see ReleaseZip())
    public void EnsureArchiveOpen()
    {
        // Calling this again while the archive is open does nothing; a fresh open starts with no
        // staged bytes.
        lock (_locker)
        {
            if (!IsArchiveOpen) // open
            {
                Archive = CreateZip();
                IsArchiveOpen = true;

                _stagedBytes = 0;
            }
        }
    }

    public void ReleaseZip(ProgressDelegate progress = null)
    {
        // A no-op delegate lets the code below report progress without null checks.
        if (progress == null)
            progress = new ProgressDelegate(dummyProgress);

        lock (_locker)
        {
            // The value returned by Invoke is kept and passed back as the previous progress on
            // later calls.
            double lastProgress = ProgressDelegateExtensions.Invoke(progress, 0, double.NaN);

            if (Archive != null)
            {
                if (!_saved)
                {
                    EventHandler<SaveProgressEventArgs> evt = (object sender, SaveProgressEventArgs e) =>
                    {
                        // Saving reports 0.99 of the range; 1 is reported only after disposal. For
                        // example, 3 of 4 entries saved reports 3/4 × 0.99 = 0.7425.
                        if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry &&
                            e.EntriesTotal > 0)
                            ProgressDelegateExtensions.Invoke(progress, (double)e.EntriesSaved / e.EntriesTotal * 0.99f, lastProgress);
                    };

                    Archive.SaveProgress += evt;

                    try
                    {
                        Archive.Save();
                    }
                    finally
                    {
                        // The handler is detached even when Save throws.
                        Archive.SaveProgress -= evt;
                    }

                    _saved = true;
                    _stagedBytes = 0;
                }

                Archive.Dispose();
                Archive = null;
            }

            // Cleared even when no archive was created, so the next EnsureArchiveOpen opens a new
            // one.
            IsArchiveOpen = false;

            ProgressDelegateExtensions.Invoke(progress, 1, lastProgress);
        }
    }

    public virtual void AddEntryFromStream(string path, Stream stream)
    {
        // The whole stream is written from its start, so the stream must support seeking.
        stream.Seek(0, SeekOrigin.Begin);

        lock (_locker)
        {
            // A temporary zip is made only when the archive is closed; the finally block disposes
            // it.
            ZipFile zip = IsArchiveOpen ? null : CreateZip();

            try
            {
                ZipFile z = zip == null ? Archive : zip;

                // Writes straight to storage when closed or when staging would overflow: with 4
                // MiB staged, a 2 MiB stream gives 6 MiB > 5 MiB, so Save writes this entry
                // together with all staged ones and the counter restarts at 0.
                if (!IsArchiveOpen || _stagedBytes + stream.Length > StagedSizeLimit)
                {
                    z.UpdateEntry(path, stream);
                    z.Save();

                    // The open archive is recreated so that it reflects the file just saved.
                    if (IsArchiveOpen)
                    {
                        // recreate file
                        Archive.Dispose();
                        Archive = CreateZip();
                        z = Archive;
                    }

                    _saved = true;
                    _stagedBytes = 0;
                }
                else
                {
                    // copy stream to avoid locking 
                    // issue with decompressed content
                    MemoryStream copy = new MemoryStream();
                    // DotNetZip reads an UpdateEntry source stream only when Save runs, so a
                    // private copy keeps the staged entry valid after the caller closes or reuses
                    // its stream.
                    Utils.CopyStream(stream, copy, 32768, null);
                    copy.Seek(0, SeekOrigin.Begin);
                    z.UpdateEntry(path, copy);

                    _saved = false;
                    // The copy's length is counted, since the copy is what stays in memory until
                    // the next save.
                    _stagedBytes += copy.Length;
                }
            }
            finally
            {
                if (zip != null)
                    zip.Dispose();
            }
        }
    }

    // read entry from zip (decompress)
    public Stream ReadEntry(string path)
    {
        // The result is a MemoryStream owned by the caller, positioned at 0, or null when the name
        // is missing or is a directory.
        MemoryStream stream = new MemoryStream();

        lock (_locker)
        {
            ZipFile zip = IsArchiveOpen ? null : CreateZip();

            try
            {
                ZipFile z = zip == null ? Archive : zip;

                // Staged entries are written first, so the lookup and extraction run against the
                // saved archive.
                if (!_saved)
                {
                    z.Save();

                    if (IsArchiveOpen)
                    {
                        // recreate file
                        Archive.Dispose();
                        Archive = CreateZip();
                        z = Archive;
                    }

                    _saved = true;
                    _stagedBytes = 0;
                }

                // process with zip
                ZipEntry entry = z[path];

                // Only the exact entry name is looked up; a folder path gives null rather than its
                // contents.
                if (entry == null || entry.IsDirectory)
                {
                    stream.Dispose();
                    return null;
                }

                entry.Extract(stream);
            }
            finally
            {
                if (zip != null)
                    zip.Dispose();
            }
        }

        // Rewound after extraction so the caller reads from the first byte.
        stream.Seek(0, SeekOrigin.Begin);

        return stream;
    }

    /// <summary>
    /// Staged entries are flushed even if nothing is removed; a missing or directory path changes
    /// nothing further.
    /// </summary>
    public virtual void RemoveEntry(string path)
    {
        lock (_locker)
        {
            ZipFile zip = IsArchiveOpen ? null : CreateZip();

            try
            {
                ZipFile z = zip == null ? Archive : zip;

                if (!_saved)
                {
                    z.Save();

                    if (IsArchiveOpen)
                    {
                        // recreate file
                        Archive.Dispose();
                        Archive = CreateZip();
                        z = Archive;
                    }

                    _saved = true;
                    _stagedBytes = 0;
                }

                ZipEntry entry = z[path];

                if (entry != null && !entry.IsDirectory)
                {
                    z.RemoveEntry(path);
                    z.Save();

                    if (IsArchiveOpen)
                    {
                        // recreate file
                        Archive.Dispose();
                        Archive = CreateZip();
                        z = Archive;
                    }

                    _saved = true;
                    _stagedBytes = 0;
                }
            }
            finally
            {
                if (zip != null)
                    zip.Dispose();
            }
        }
    }

    public virtual void RenameEntries(string path1, string path2)
    {
        // Trailing separators are stripped, so "img/" and "img" select the same entries.
        path1 = normalizePath(path1);
        path2 = normalizePath(path2);

        lock (_locker)
        {
            // the zip object is not refreshed after changing files,
            // so pending changes are saved and the zip is recreated
            // right before its contents are listed
            if (IsArchiveOpen)
            {
                Archive.Save();
                Archive.Dispose();
                _saved = true;
                _stagedBytes = 0;

                Archive = CreateZip();
            }

            ZipFile zip = IsArchiveOpen ? null : CreateZip();

            try
            {
                ZipFile z = zip == null ? Archive : zip;
                // Selects every entry in folder path1 or below it, matching folder names without
                // regard to case.
                ICollection<ZipEntry> entries = SelectEntries(z, path1 + '/' + '*', path1);

                if (entries.Count > 0)
                {
                    foreach (ZipEntry entry in entries)
                        entry.FileName = path2 + entry.FileName.Remove(0, path1.Length);

                    z.Save();

                    if (IsArchiveOpen)
                    {
                        // recreate file
                        Archive.Dispose();
                        Archive = CreateZip();
                        z = Archive;
                    }
                }
            }
            finally
            {
                if (zip != null)
                    zip.Dispose();
            }
        }
    }

    // path1 and path2 should not start from slash; they are relative to the respective storage root folder
    public virtual void ImportEntries(string path1, string path2, ArchiveFile other = null, ProgressDelegate progress = null)
    {
        // Copies the entries under path1 in this store to path2, either within this store or into
        // other when other is a different ZipStore. Progress runs from 0 to 0.02 for listing, and
        // the rest is shared per entry: 0.4 when the entry is copied into memory and 0.6 when it
        // is saved.
        if (progress == null)
            progress = new ProgressDelegate(dummyProgress);

        double lastProgress = ProgressDelegateExtensions.Invoke(progress, 0, double.NaN);

        path1 = normalizePath(path1);
        path2 = normalizePath(path2);

        ZipStore other1 = null;
        if (other != null && other != this)
        {
            other1 = other as ZipStore;
            if (other1 == null) // other type is expected, we don't support copy from another type
                throw new ArgumentException("invalid type", "other");
        }

        lock (_locker)
        {
            ZipFile z = IsArchiveOpen ? null : CreateZip();

            try
            {
                // The target store's zip is created fresh from its own storage and disposed in the
                // finally block below.
                ZipFile z1 = other1 != null ? other1.CreateZip() : z;

                try
                {
                    ZipFile zx = z ?? Archive;

                    if (!_saved) // temporary copy needed to read non-compressed zip contents
                    {
                        zx.Save();

                        if (IsArchiveOpen)
                        {
                            // recreate file
                            Archive.Dispose();
                            Archive = CreateZip();
                            zx = Archive;
                        }

                        _saved = true;
                        _stagedBytes = 0;
                    }

                    ZipFile zy = z1 ?? zx;

                    // The list is built before copying, so entries written into the same archive
                    // during the loop are not visited again.
                    ICollection<ZipEntry> entries = SelectEntries(zx, path1 + '/' + '*', path1);

                    lastProgress = ProgressDelegateExtensions.Invoke(progress, 0.02f, lastProgress);

                    long len = 0;
                    int fromEntry = 0, entriesSaved = 0;

                    foreach (ZipEntry entry in entries)
                    {
                        MemoryStream stream = new MemoryStream();

                        // After this archive is recreated, the entry is looked up again in the new ZipFile.
                        (other1 == null && zy != zx ? zy[entry.FileName] : entry).Extract(stream);
                        // Each entry is fully buffered in memory until its batch is saved.
                        stream.Seek(0, SeekOrigin.Begin);

                        // The relative name is mapped under path2: "a/x/y.png" goes from "a" to
                        // "b" as "b/x/y.png"; from "" to "b" it becomes "b/x.png"; and from "a" to
                        // "" it becomes "/x.png", which the next step trims to "x.png".
                        string path = path2 + (path1.Length == 0 ?
                            GetDirectorySeparator() + entry.FileName :
                            entry.FileName.Remove(0, path1.Length));

                        if (path.StartsWith("/"))
                            path = path.Remove(0, 1);

                        zy.UpdateEntry(path, stream);
                        ++entriesSaved;

                        len += stream.Length;

                        // Each batch is saved once more than 5 MiB has been buffered, which bounds
                        // memory use.
                        if (len > StagedSizeLimit)
                        {
                            // During a batch save, p interpolates the saved count from fromEntry
                            // to entriesSaved.
                            saveZip(zy, fromEntry,
                                (double p) => lastProgress = ProgressDelegateExtensions.Invoke(progress, 0.02f + (entriesSaved * 0.4f + (fromEntry + (entriesSaved - fromEntry) * p) * 0.6f) / entries.Count * 0.98f, lastProgress));

                            // Only this store's open Archive is recreated; a temporary or foreign
                            // zip stays in use.
                            if (zy == Archive && IsArchiveOpen)
                            {
                                // recreate zz file
                                Archive.Dispose();
                                Archive = CreateZip();
                                zy = Archive;
                            }

                            fromEntry = entriesSaved;
                            len = 0;
                        }
                        else
                        {
                            // With 10 entries, 5 copied and none saved, this reports 0.02 + (5 ×
                            // 0.4 + 0) / 10 × 0.98 = 0.216.
                            lastProgress = ProgressDelegateExtensions.Invoke(progress, 0.02f + (entriesSaved * 0.4f + fromEntry * 0.6f) / entries.Count * 0.98f, lastProgress);
                        }
                    }

                    // Saves the final partial batch; with no entries, nothing is saved and
                    // progress jumps to 1.
                    if (fromEntry < entriesSaved)
                    {
                        saveZip(zy, fromEntry,
                            (double p) => lastProgress = ProgressDelegateExtensions.Invoke(progress, 0.02f + (entriesSaved * 0.4f + (fromEntry + (entriesSaved - fromEntry) * p) * 0.6f) / entries.Count * 0.98f, lastProgress));

                        if (zy == Archive && IsArchiveOpen)
                        {
                            // recreate zz file
                            Archive.Dispose();
                            Archive = CreateZip();
                            zy = Archive;
                        }
                    }
                }
                finally
                {
                    if (z1 != null)
                        z1.Dispose();
                }
            }
            finally
            {
                if (z != null)
                    z.Dispose();
            }
        }

        // The final progress is reported after the lock is released.
        ProgressDelegateExtensions.Invoke(progress, 1.0f, lastProgress);
    }

    // deletes folder or single entry 
    public virtual void RemoveEntries(string path)
    {
        lock (_locker)
        {
            ZipFile zip = IsArchiveOpen ? null : CreateZip();

            try
            {
                ZipFile z = zip == null ? Archive : zip;

                if (!_saved)
                {
                    z.Save();

                    if (IsArchiveOpen)
                    {
                        // recreate file
                        Archive.Dispose();
                        Archive = CreateZip();
                        z = Archive;
                    }

                    _saved = true;
                    _stagedBytes = 0;
                }

                // Collects every entry in folder path or below it, and removes them all with a
                // single save.
                ICollection<ZipEntry> entries = SelectEntries(z, path + '/' + '*', path);

                if (entries.Count > 0)
                {
                    z.RemoveEntries(entries);
                    z.Save();

                    if (IsArchiveOpen)
                    {
                        // recreate file
                        Archive.Dispose();
                        Archive = CreateZip();
                        z = Archive;
                    }
                }
            }
            finally
            {
                if (zip != null)
                    zip.Dispose();
            }
        }
    }

    public IEnumerable<string> ListEntries(string path, bool recursive)
    {
        lock (_locker)
        {
            ZipFile zip = IsArchiveOpen ? null : CreateZip();

            try
            {
                ZipFile z = zip == null ? Archive : zip;

                // With recursive false, only entries directly in folder path are returned;
                // directory entries are left out.
                return SelectEntries(z, path + '/' + '*', path,
                    recursive).Where(e => !e.IsDirectory).Select(e => e.FileName);
            }
            finally
            {
                if (zip != null)
                    zip.Dispose();
            }
        }
    }

    public bool EntryExists(string path)
    {
        lock (_locker)
        {
            ZipFile zip = IsArchiveOpen ? null : CreateZip();

            try
            {
                ZipFile z = zip == null ? Archive : zip;
                // Directory entries do not count as existing files.
                ZipEntry entry = z[path];

                return entry != null && !entry.IsDirectory;
            }
            finally
            {
                if (zip != null)
                    zip.Dispose();
            }
        }
    }

    public bool DirectoryExists(string path)
    {
        lock (_locker)
        {
            ZipFile zip = IsArchiveOpen ? null : CreateZip();

            try
            {
                ZipFile z = zip == null ? Archive : zip;

                // Any entry in the folder or below it, including a directory entry, makes the
                // folder exist.
                return SelectEntries(z, path + '/' + '*', path).Count > 0;
            }
            finally
            {
                if (zip != null)
                    zip.Dispose();
            }
        }
    }

    // wildcards may be used to select entries, for example
    // @"drawing*/*.png" will return all pictures 
    // located in root folders starting with "drawing"
    public IEnumerable<string> FindEntries(string filter)
    {
        lock (_locker)
        {
            ZipFile zip = IsArchiveOpen ? null : CreateZip();

            try
            {
                ZipFile z = zip == null ? Archive : zip;

                // wildcard might have been provided, for instance "drawings*";
                // a pattern prefix is added to match entries on all levels
                if (filter.IndexOf("/") == -1) // first folder name is not qualified
                    filter = "*/" + filter + "*";
                // entry names never start with '/', so a pattern that does matches nothing
                filter = filter.TrimStart('/');

                return z.SelectEntries(filter).Where(e => !e.IsDirectory).Select(e => e.FileName);
            }
            finally
            {
                if (zip != null)
                    zip.Dispose();
            }
        }
    }

    public virtual void ExportToFile(string path, string filePath)
    {
        lock (_locker)
        {
            // A new archive at filePath is configured and saved empty before any entries are
            // copied into it.
            ZipFile zip1 = new ZipFile(filePath);

            try
            {
                // A threshold of -1 turns off parallel deflate; names are always encoded as UTF-8,
                // and Zip64 is used only when sizes need it.
                zip1.ParallelDeflateThreshold = -1;
                zip1.AlternateEncodingUsage = ZipOption.Always;
                zip1.AlternateEncoding = System.Text.Encoding.UTF8;
                zip1.UseZip64WhenSaving = Zip64Option.AsNecessary;
                zip1.Password = Password;
                zip1.Save();

                string str = (path.Length > 0 ? path + GetDirectorySeparator() : string.Empty) + '*';

                ZipFile zip = IsArchiveOpen ? null : CreateZip();

                try
                {
                    ZipFile z = zip == null ? Archive : zip;

                    if (!_saved)
                    {
                        z.Save();

                        if (IsArchiveOpen)
                        {
                            // recreate file
                            Archive.Dispose();
                            Archive = CreateZip();
                            z = Archive;
                        }

                        _saved = true;
                        _stagedBytes = 0;
                    }

                    // copy here
                    foreach (ZipEntry en in z.SelectEntries(str).Where(e => !e.IsDirectory))
                    {
                        // The source entry is extracted only when zip1.Save runs, which is why the
                        // source zip is disposed only after that save.
                        WriteDelegate writer = (string entry, Stream s) => // copy from zip into zip1
                        {
                            en.Extract(s);
                        };

                        // path separator for zip is always '/'
                        string entryName = path.Length > 0 ? en.FileName.Remove(0, path.Length + 1) : en.FileName;
                        // The folder prefix and its separator are removed: "docs/a/b.txt" is
                        // exported as "a/b.txt".
                        zip1.AddEntry(entryName, writer);
                    }

                    zip1.Save();
                }
                finally
                {
                    if (zip != null)
                        zip.Dispose();
                }
            }
            finally
            {
                zip1.Dispose();
            }
        }
    }

    public virtual void ExtractEntry(string path, string extractPath)
    {
        // The whole entry is loaded into memory through ReadEntry; File.Create then creates or
        // overwrites the target file.
        using (Stream stream = ReadEntry(path))
        using (FileStream file = File.Create(extractPath))
            Utils.CopyStream(stream, file, 32768, null);
    }

    public virtual void CopyFile(string path, string newPath)
    {
        // Goes through ReadEntry, which flushes staged entries, and AddEntryFromStream, which
        // stages or saves the copy according to the size limit.
        using (Stream stream = ReadEntry(path))
            AddEntryFromStream(newPath, stream);
    }

    public void SetPassword(string password)
    {
        // Set under the lock, so it cannot change in the middle of an operation.
        lock (_locker)
            Password = password;
    }

    // The password of Storyboard .sbsx archives is not in the project; null reads archives saved without one.
    private const string StoryboardPassword = null;

    public void UseStoryboardPassword()
    {
        SetPassword(StoryboardPassword);
    }

    /// <summary>
    /// Each call returns a new ZipFile over the backing storage, and the caller disposes it.
    /// </summary>
    protected abstract ZipFile CreateZip();

    /// <summary>
    /// Returns the folder part of the name, with '\' treated as '/': "a/b/c.png" gives "a/b", and
    /// "c.png" gives "".
    /// </summary>
    private static string zipPathFolder(ZipEntry entry)
    {
        string s = entry.FileName;
        s = s.Replace('\\', '/');

        int i = s.LastIndexOf('/');

        if (i >= 0)
            s = s.Remove(i);
        else
            s = string.Empty;

        return s;
    }

    /// <summary>
    /// Returns the last name segment: "a/b/c.png" gives "c.png".
    /// </summary>
    private static string zipPathFile(ZipEntry entry)
    {
        string s = entry.FileName;
        s = s.Replace('\\', '/');

        int i = s.LastIndexOf('/');

        if (i >= 0)
            s = s.Remove(0, i + 1);

        return s;
    }

    private static ICollection<ZipEntry> SelectEntries(ZipFile zip, string path, string path1, bool recursive = true)
    {
        List<ZipEntry> entries = new List<ZipEntry>();

        // entry names never start with '/': a path built on an empty folder ("/name") means "name"
        path1 = path1.Replace('\\', '/').TrimStart('/');
        // Trailing slashes are removed so the comparisons below see "img" rather than "img/".
        while (path1.EndsWith("/"))
            path1 = path1.Remove(path1.Length - 1);

        // The pattern is quoted, as DotNetZip takes names with spaces; a quote inside a name would end it, so it
        // matches as '?', and the folder check below keeps only the entries of path1.
        foreach (ZipEntry entry in zip.SelectEntries("name = '" + path.TrimStart('/').Replace('\'', '?') + "'"))
        {
            string p = zipPathFolder(entry);

            // An empty folder keeps every match; folder names are compared without regard to case.
            if (path1.Length == 0
                || string.Compare(p, path1, true) == 0
                || (recursive && p.StartsWith(path1 + '/', StringComparison.InvariantCultureIgnoreCase))
                )
            {
                entries.Add(entry);
            }
        }

        return entries;
    }

    /// <summary>
    /// Saves zip while reporting progress in two phases. Entries before fromEntry get a 0.08 share,
    /// weighted by their fraction of zip.Count, and the rest covers the new entries. Everything
    /// stays below 0.99 until the final 1.
    /// </summary>
    private static void saveZip(ZipFile zip, int fromEntry, ProgressDelegate progress)
    {
        double lastProgress = ProgressDelegateExtensions.Invoke(progress, 0, double.NaN);
        int totalEntries = 0;

        EventHandler<SaveProgressEventArgs> saveProgress = (object sender, SaveProgressEventArgs e) =>
        {
            // Guards the divisions by zip.Count below.
            if (zip.Count > 0)
            {
                if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry ||
                    e.EventType == ZipProgressEventType.Saving_EntryBytesRead)
                {
                    // Keeps the last positive saved count for events that report none.
                    if (e.EntriesSaved > 0)
                        totalEntries = e.EntriesSaved;

                    // p is the fraction of the current entry's bytes transferred, or 0 when the
                    // total is unknown.
                    float p = e.TotalBytesToTransfer > 0 ? (float)e.BytesTransferred / e.TotalBytesToTransfer : 0;

                    // With Count 100 and fromEntry 50, totalEntries 75 and p 0 give (0.04 + 25/50
                    // × 0.96) × 0.99 = 0.5148.
                    if (totalEntries < fromEntry) // read from zip in parallel with writing into zip1
                    {
                        if (fromEntry > 0)
                            lastProgress = ProgressDelegateExtensions.Invoke(progress, (double)((totalEntries + p) / fromEntry * 0.08f * ((float)fromEntry / zip.Count) * 0.99f), lastProgress);
                    }
                    else // totalEntries >= fromEntry, writing only, just need to keep progress going
                        lastProgress = ProgressDelegateExtensions.Invoke(progress, (double)((0.08f * ((float)fromEntry / zip.Count) +
                            (float)(totalEntries - fromEntry + p) / (zip.Count - fromEntry) * (1 - 0.08f * ((float)fromEntry / zip.Count))) * 0.99f), lastProgress);
                }
            }
        };

        zip.SaveProgress += saveProgress;

        try
        {
            zip.Save();
        }
        finally
        {
            // Detached even when Save throws, because the same ZipFile may be saved again later.
            zip.SaveProgress -= saveProgress;
        }

        ProgressDelegateExtensions.Invoke(progress, 1.0f, lastProgress);
    }

    private static string normalizePath(string path)
    {
        // Strips every trailing '/' or '\': "a/b//" becomes "a/b", and "/" becomes "".
        while (path.EndsWith("/") || path.EndsWith("\\"))
            path = path.Remove(path.Length - 1);

        return path;
    }

    /// <summary>
    /// Stands in when no progress delegate is given.
    /// </summary>
    private static void dummyProgress(double d)
    { }
}
