using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;

/// <summary>
/// Abstract _Zip_ base class.
/// </summary>
internal abstract class ZipStoreBase : IStreamStore
{
    /// <summary>
    /// The zip file.
    /// </summary>
    protected ZipFile Archive = null;

    /// <summary>
    /// The zip password.
    /// </summary>
    protected string Password = null;

    /// <summary>
    /// Opened or closed status.
    /// </summary>
    protected bool IsOpen = false;

    private object syncRoot = null;

    /// <summary>
    /// Gets the object that guards access to the zip.
    /// </summary>
    public object SyncRoot
    {
        get { return this.syncRoot; }
        private set { this.syncRoot = value; }
    }

    /// <summary>
    /// Mandatory zip folder separator is _/_.
    /// </summary>
    public char Separator
    {
        // Zip entry names always use a forward slash, whatever the host path separator is.
        get { return '/'; }
    }

    /// <summary>
    /// Each call returns a new archive that the caller owns. Open keeps it until Flush; the other
    /// members dispose theirs after one operation.
    /// </summary>
    protected abstract ZipFile OpenArchive();

    /// <summary>
    /// Initializes a new instance of the <see cref="ZipStoreBase"/> class.
    /// </summary>
    /// <param name="password">The password.</param>
    public ZipStoreBase(string password = null)
    {
        // Created once here and never replaced, so every member locks the same object.
        this.SyncRoot = new object();
        this.Password = password;
    }

    /// <summary>
    /// Opens zip.
    /// </summary>
    public void Open()
    {
        // A second Open keeps the first archive, so the source is not read again.
        lock (this.SyncRoot)
        {
            if (!this.IsOpen)
            {
                this.Archive = this.OpenArchive();
                this.IsOpen = true;
            }
        }
    }

    /// <summary>
    /// Closes zip.
    /// </summary>
    public void Flush()
    {
        // Each write member saves for itself, so closing only disposes. Afterwards each operation
        // opens and disposes its own archive.
        lock (this.SyncRoot)
        {
            if (this.Archive != null)
            {
                this.Archive.Dispose();
                this.Archive = null;
            }
            this.IsOpen = false;
        }
    }

    /// <summary>
    /// Updates the zip file entry.
    /// </summary>
    /// <param name="fileName">The file entry path.</param>
    /// <param name="stream">The new file entry content.</param>
    public void SaveStream(string fileName, Stream stream)
    {
        // Rewound so the whole stream becomes the entry; the stream must be seekable.
        stream.Seek(0, SeekOrigin.Begin);
        lock (this.SyncRoot)
        {
            // When open, the held archive is used and the null resource makes the using skip
            // Dispose. When closed, a temporary archive lives for this call only.
            using (ZipFile opened = (this.IsOpen) ? null : this.OpenArchive())
            {
                ZipFile z = opened ?? this.Archive;
                // Replaces an entry of that name or adds it. Save runs before returning, so the
                // caller may dispose the stream afterwards.
                z.UpdateEntry(fileName, stream);
                z.Save();
            }
        }
    }

    /// <summary>
    /// Gets entry content that is in a zip file, as a stream.
    /// </summary>
    /// <param name="fileName">Entry name.</param>
    /// <returns>A new stream that is the decompressed content of the zip file entry.</returns>
    public Stream GetEntry(string fileName)
    {
        MemoryStream ms = new MemoryStream();
        lock (this.SyncRoot)
        {
            using (ZipFile opened = (this.IsOpen) ? null : this.OpenArchive())
            {
                ZipFile z = opened ?? this.Archive;
                var entry = z[fileName];
                // A missing name or a directory entry throws, and the buffer is disposed first so
                // it does not leak.
                if (entry == null || entry.IsDirectory)
                {
                    ms.Dispose();
                    ms = null;
                    throw new ApplicationException(string.Format("The entry '{0}' doesn't exist in zip.", fileName));
                }
                entry.Extract(ms);
            }
        }
        // Rewound for the caller, who owns and must dispose the returned stream.
        ms.Seek(0, SeekOrigin.Begin);
        return ms;
    }

    /// <summary>
    /// Removes the entry.
    /// </summary>
    /// <param name="entryName">Name of the file entry.</param>
    public void RemoveEntry(string entryName)
    {
        lock (this.SyncRoot)
        {
            using (ZipFile opened = (this.IsOpen) ? null : this.OpenArchive())
            {
                ZipFile z = opened ?? this.Archive;
                var entry = z[entryName];
                if (entry != null) z.RemoveEntry(entry);
                z.Save();
            }
        }
    }

    /// <summary>
    /// Selects the entries that match the specified glob file name pattern.
    /// </summary>
    /// <param name="glob">The pattern that filters file names.</param>
    /// <returns>All file names in the zip that match specified file name pattern.</returns>
    public IEnumerable<string> SelectEntryNames(string glob)
    {
        IEnumerable<string> c = null;
        lock (this.SyncRoot)
        {
            using (ZipFile opened = (this.IsOpen) ? null : this.OpenArchive())
            {
                ZipFile z = opened ?? this.Archive;
                // Only the projection to names is deferred. It runs when the caller enumerates,
                // after the lock is released.
                c = from entry in z.SelectEntries("name = " + glob)
                    select entry.FileName;
            }
        }
        return c;
    }

    /// <summary>
    /// Selects the entries that match the specified selection criteria.
    /// </summary>
    /// <param name="glob">The selection criteria that filters entries.</param>
    /// <returns>All entry names in the zip that match the specified criteria.</returns>
    public IEnumerable<string> ListEntries(string glob)
    {
        IEnumerable<string> c = null;
        lock (this.SyncRoot)
        {
            using (ZipFile opened = (this.IsOpen) ? null : this.OpenArchive())
            {
                ZipFile z = opened ?? this.Archive;
                // Unlike SelectEntryNames, the argument is passed as the whole selection criteria.
                c = from entry in z.SelectEntries(glob)
                    select entry.FileName;
            }
        }
        return c;
    }
}
