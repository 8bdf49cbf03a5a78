using System.IO;
using Ionic.Zip;

/// <summary>
/// Zip read from a stream.
/// </summary>
internal sealed class StreamZipStore : ZipStoreBase
{
    private Stream sourceStream = null;

    /// <summary>
    /// Zip read from a stream.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="password">The password.</param>
    public StreamZipStore(Stream stream, string password = null)
        : base(password)
    {
        this.SetSourceStream(stream);
    }

    /// <summary>
    /// Gets the stream.
    /// </summary>
    /// <returns>The source stream.</returns>
    public Stream GetSourceStream()
    {
        return this.sourceStream;
    }

    /// <summary>
    /// Sets the stream.
    /// </summary>
    /// <param name="stream">The source stream.</param>
    public void SetSourceStream(Stream stream)
    {
        // Replacing the stream leaves an archive already held by Open reading the old one until
        // Flush.
        this.sourceStream = stream;
    }

    protected override ZipFile OpenArchive()
    {
        // Rewound because earlier reads or saves leave the position elsewhere.
        this.GetSourceStream().Seek(0, SeekOrigin.Begin);
        var archive = ZipFile.Read(this.GetSourceStream());
        archive.Password = this.Password;
        return archive;
    }
}
