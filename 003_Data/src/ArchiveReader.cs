/*
 * Reads a zip archive through Ionic.Zip from a stream handed in by the caller, which this object
 * then owns and disposes. CreateZip rewinds that stream and opens it with UTF-8 entry names and
 * the stored password. ExtractEntry either extracts a named entry through ZipStore or, given an
 * empty name, copies the whole raw stream to disk. The stream is used under the lock from
 * GetSyncRoot.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Ionic.Zip;

internal sealed class ArchiveReader : ZipStore, IDisposable
{
	public ArchiveReader(Stream stream, string password = null) : base(password)
	{
		if (stream == null)
		{
			throw new ArgumentNullException(ResourceStrings.ResolveString(1128346461));
		}
		this.innerStream = stream;
	}

	/// <summary>
	/// Idempotent: the stream is disposed once and set to null under the lock, so a second call
	/// does nothing.
	/// </summary>
	public void Dispose()
	{
		lock (this.GetSyncRoot())
		{
			if (this.innerStream != null)
			{
				this.innerStream.Dispose();
				this.innerStream = null;
			}
		}
	}

	public override void ExtractEntry(string entryName, string extractPath)
	{
		// An empty or null name means "the stream itself": its bytes are copied from the current
		// position through a 32 KB buffer, with no zip parsing.
		if (string.IsNullOrEmpty(entryName))
		{
			lock (this.GetSyncRoot())
			{
				FileStream fileStream = File.Create(extractPath);
				try
				{
					global::Lantevex.QuataTor.Common.Utilities.Utils.CopyStream(this.innerStream, fileStream, 32768, null);
				}
				finally
				{
					if (fileStream != null)
					{
						((IDisposable)fileStream).Dispose();
					}
				}
				return;
			}
		}
		base.ExtractEntry(entryName, extractPath);
	}

	protected override global::Ionic.Zip.ZipFile CreateZip()
	{
		// Rewinding is needed because earlier reads or raw copies may have moved the stream
		// position.
		this.innerStream.Seek(0L, SeekOrigin.Begin);
		global::Ionic.Zip.ZipFile result = Ionic.Zip.ZipFile.Read(this.innerStream);
		result.AlternateEncodingUsage = ZipOption.Always;
		result.AlternateEncoding = Encoding.UTF8;
		result.ParallelDeflateThreshold = -1L;
		result.UseZip64WhenSaving = Zip64Option.AsNecessary;
		result.Password = this.Password;
		return result;
	}

	protected Stream innerStream;
}
