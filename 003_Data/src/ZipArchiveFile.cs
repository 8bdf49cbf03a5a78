/*
 * Binds a zip store to a file on disk and adds file-level operations: moving, copying and deleting
 * the archive, and changing its recorded path. Path reads and changes in FilePath, SetFilePath,
 * MoveTo and Delete take the base store's sync root, and that lock may be a token shared with
 * other archives. Before most overridden write operations, a process-wide probe writes a small
 * password-protected zip into the target directory and checks its first bytes, throwing when a DRM
 * agent is detected. Path changes are announced through ArchiveFileChanged.
 */
using System;
using System.IO;
using System.Text;
using Ionic.Zip;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.Data.Common.Archive;

internal sealed class ZipArchiveFile : ZipStore, IArchiveFile, ArchiveFile
{
    /// <summary>
    /// FilePath, SetFilePath, MoveTo and Delete read or write this path under the sync root.
    /// </summary>
    private string _fn = string.Empty;
    /// <summary>
    /// This result is shared by every instance in the process. It stays null until a probe
    /// completes, after which it is reused as true or false.
    /// </summary>
    private static SynchronizedValue<bool?> fasooDrmState = new SynchronizedValue<bool?>(null);

    public event EventHandler ArchiveFileChanged;

    public ZipArchiveFile(string fileName, string password = null)
        : this(null, fileName, password)
    {
    }

    /// <summary>
    /// Passing a shared lock token lets several archives serialize on one object; the library
    /// archive does this with its category archives.
    /// </summary>
    public ZipArchiveFile(object fileLockToken, string fileName, string password = null)
        : base(fileLockToken, password)
    {
        if (fileName == null)
            throw new ArgumentNullException("fileName");

        _fn = fileName;
    }

    public string FilePath
    {
        get
        {
            lock (GetSyncRoot())
            {
                return _fn;
            }
        }
    }

    /// <summary>
    /// Only the recorded path changes, and the file on disk is left alone. An unchanged path
    /// returns without raising anything, and the event fires after the lock is released.
    /// </summary>
    public void SetFilePath(string fileName)
    {
        lock (GetSyncRoot())
        {
            if (fileName == _fn)
                return;
            _fn = fileName;
        }

        RaiseArchiveFileChanged();
    }

    /// <summary>
    /// The open zip is released before the move and reopened afterwards only if it was open before.
    /// The event fires while the lock is still held.
    /// </summary>
    public void MoveTo(string fileName)
    {
        lock (GetSyncRoot())
        {
            var hasChanges = false;

            // must unlock first so we can move
            if (IsArchiveOpen)
            {
                this.ReleaseZip(null);
                hasChanges = true;
            }

            File.Move(_fn, fileName);

            // make sure we are seeing the correct archive
            _fn = fileName;

            // if we had a lock before reacquire it:
            if (hasChanges)
                this.EnsureArchiveOpen();

            RaiseArchiveFileChanged();
        }
    }

    public void Delete()
    {
        lock (GetSyncRoot())
        {
            // The zip is released before the file is deleted, so the store no longer holds it
            // open.
            this.ReleaseZip(null);
            File.Delete(_fn);
        }
    }

    public override void AddEntryFromStream(string fileName, Stream content)
    {
        // The probe runs in the archive's own directory, so its test file is written where the
        // archive lives.
        ThrowIfFasooDrmInstalled(Path.GetDirectoryName(_fn));
        base.AddEntryFromStream(fileName, content);
    }

    public override void RemoveEntry(string fileName)
    {
        ThrowIfFasooDrmInstalled(Path.GetDirectoryName(_fn));
        base.RemoveEntry(fileName);
    }

    public override void RenameEntries(string oldFileName, string newFileName)
    {
        ThrowIfFasooDrmInstalled(Path.GetDirectoryName(_fn));
        base.RenameEntries(oldFileName, newFileName);
    }

    public override void ImportEntries(string entryName, string destDirectory, ArchiveFile destArchive = null , ProgressDelegate progressDelegate = null)
    {
        // The probe targets the destination's directory: this archive's when destArchive is null,
        // and the other archive's when it is a ZipArchiveFile. Other ArchiveFile types skip the
        // probe.
        if (destArchive == null || destArchive is ZipArchiveFile)
            ThrowIfFasooDrmInstalled(Path.GetDirectoryName(destArchive == null ? _fn : ((ZipArchiveFile)destArchive)._fn));
        base.ImportEntries(entryName, destDirectory, destArchive, progressDelegate);
    }

    public override void RemoveEntries(string entryName)
    {
        ThrowIfFasooDrmInstalled(Path.GetDirectoryName(_fn));
        base.RemoveEntries(entryName);
    }

    public override void CopyFile(string sourceFile, string newFileEntryName)
    {
        // An empty source means the whole archive file is copied to newFileEntryName, overwriting
        // any existing file. The zip is released around the copy as in MoveTo, and no probe runs.
        if (string.IsNullOrEmpty(sourceFile)) // copy the actual archive
            lock (GetSyncRoot())
            {
                var hasChanges = false;

                if (IsArchiveOpen)
                {
                    this.ReleaseZip(null);
                    hasChanges = true;
                }

                File.Copy(_fn, newFileEntryName, true);

                if (hasChanges)
                    this.EnsureArchiveOpen();
            }
        else
        {
            ThrowIfFasooDrmInstalled(Path.GetDirectoryName(_fn));
            base.CopyFile(sourceFile, newFileEntryName);
        }
    }

    protected override ZipFile CreateZip()
    {
        // Entry names use UTF-8 only when needed, a threshold of -1 turns off parallel deflate,
        // Zip64 is used only when sizes require it, and the store's password is applied.
        var zip = new ZipFile(_fn);
        zip.AlternateEncodingUsage = ZipOption.AsNecessary;
        zip.AlternateEncoding = Encoding.UTF8;
        zip.ParallelDeflateThreshold = -1L;
        zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
        zip.Password = Password;
        return zip;
    }

    protected void RaiseArchiveFileChanged()
    {
        var h = ArchiveFileChanged;
        if (h != null)
            h(this, EventArgs.Empty);
    }

    /// <summary>
    /// A probe that throws is logged and leaves the state null, so the probe is retried on the next
    /// call. Once a result is known it is reused, and the method throws only when that result is
    /// true.
    /// </summary>
    private static void ThrowIfFasooDrmInstalled(string archiveDir)
    {
        lock (fasooDrmState.LockToken)
        {
            // Detecting if Fasoo DRM is present on this system
            if (fasooDrmState.Value == null)
            {
                try
                {
                    // Using a random name keeps the test file from colliding with real archives in
                    // the directory.
                    var testFile = Utils.GenerateRandomFileName(archiveDir, ".zip");
                    try
                    {
                        using (var zip = new ZipFile(testFile))
                        {
                            zip.ParallelDeflateThreshold = -1L;
                            zip.Password = "dctm";
                            zip.UpdateEntry("test.txt", "dctm");
                            zip.Save();
                        }

                        using (var zipFileStream = new FileStream(testFile, FileMode.Open, FileAccess.Read))
                        {
                            // The saved file is judged by its first 24 bytes, which are compared
                            // with a fixed marker text; a file shorter than 24 bytes counts as no
                            // agent.
                            var headerBuffer = new byte[24];
                            fasooDrmState.Value = zipFileStream.Read(headerBuffer, 0, headerBuffer.Length) == headerBuffer.Length
                                                  && Encoding.UTF8.GetString(headerBuffer) ==
                                                  "Fasoo position mark file";
                        }

                        // The argument is an empty string or "not ", so the message reads either
                        // "installed:" or "installed: not ".
                        Logger.Verbose("Fasoo DRM is installed: {0}", fasooDrmState.Value.GetValueOrDefault() ? string.Empty : "not ");
                    }
                    finally
                    {
                        // The test file is removed whether the probe succeeded or threw.
                        if (File.Exists(testFile))
                            File.Delete(testFile);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Unhandled exception while testing for a Fasoo DRM Agent installation", ex);
                }
            }

            // A null state after a failed probe counts as no agent, so writes go ahead.
            if (fasooDrmState.Value ?? false)
                throw new FasooDrmException();
        }
    }
}
