/*
 * Stores files in a zip archive through DotNetZip, with subclasses supplying the ZipFile through
 * OpenZipFileToWrite. Every public operation runs under LockObject. It uses either a ZipFile
 * opened for that one call and disposed afterwards, or, between LockZipFile and ReleaseZipFile,
 * the shared zip field. In that held mode AddFile may keep small files as unsaved in-memory
 * entries, tracked by lastWriteFlag and writtenSize, and later reads, deletes and moves save them
 * first. After a save in held mode the field is disposed and reopened through OpenZipFileToWrite.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Lantevex.QuataTor.Common.Utilities;

#endregion

// ReSharper disable once CheckNamespace
namespace Lantevex.QuataTor.Data.Common.Archive {
	internal abstract class ZipArchive : IArchive {
		protected ZipFile zip;
		protected string password;
		/// <summary>
		/// True between LockZipFile and ReleaseZipFile; while true, zip is the instance every
		/// operation uses instead of opening its own.
		/// </summary>
		protected bool usingTempFile;

		/// <summary>
		/// Bytes of entries added in memory since the last save, compared against
		/// MaxSizeToCacheZipInMemory.
		/// </summary>
		private long writtenSize;
		/// <summary>
		/// False while in-memory entries are unsaved; operations that read or restructure the
		/// archive save first when it is false.
		/// </summary>
		private bool lastWriteFlag = true;
		/// <summary>
		/// 5242880 bytes is 5 MiB: the cap on cached bytes in AddFile and the batch size in
		/// MoveDirectory.
		/// </summary>
		private const uint MaxSizeToCacheZipInMemory = 5242880;

		/// <summary>
		/// A caller-supplied lock object lets several instances serialize on one monitor; null
		/// gives each instance its own.
		/// </summary>
		public ZipArchive(object lockObj, string password = null) {
			LockObject = lockObj ?? new object();
			this.password = password;
		}

		public ZipArchive(string password = null) : this(null, password) { }

		protected abstract ZipFile OpenZipFileToWrite();

		public object LockObject { get; private set; }

		public char DirectorySeparator { get { return '/'; } }

		/// <summary>
		/// Repeated calls while held do nothing, so the open instance and its pending entries are
		/// kept.
		/// </summary>
		public void LockZipFile() {
			lock (LockObject) {
				if (!usingTempFile) {
					zip = OpenZipFileToWrite();
					usingTempFile = true;
					writtenSize = 0;
				}
			}
		}

		/// <summary>
		/// Saves pending entries, then disposes zip and returns to per-call mode; with no held zip
		/// it only reports 0 and 1.
		/// </summary>
		public void ReleaseZipFile(ProgressDelegate progress = null) {
			progress = progress ?? new ProgressDelegate(p => { });
			lock (LockObject) {
				double progress1 = ProgressDelegateExtensions.Invoke(progress, 0, double.NaN);
				if (zip != null) {
					if (!lastWriteFlag) {
						// Entry progress is scaled to 0.99, leaving the final step for the closing
						// report: 30 of 60 entries saved reports 0.495.
						EventHandler<SaveProgressEventArgs> saveProgressHandler = (sender, e) => {
							if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry && e.EntriesTotal > 0)
								ProgressDelegateExtensions.Invoke(progress, (double)e.EntriesSaved / e.EntriesTotal * 0.99f, progress1);
						};
						zip.SaveProgress += (saveProgressHandler);
						try {
							zip.Save();
						}
						finally {
							zip.SaveProgress -= (saveProgressHandler);
						}
						lastWriteFlag = true;
						writtenSize = 0;
					}
					zip.Dispose();
					zip = null;
				}
				usingTempFile = false;
				progress1 = ProgressDelegateExtensions.Invoke(progress, 1, progress1);
			}
		}

		/// <summary>
		/// The stream is rewound and, in held mode, its Length is read, so it must be seekable.
		/// </summary>
		public virtual void AddFile(string filePath, Stream inputStream) {
			inputStream.Seek(0, SeekOrigin.Begin);
			lock (LockObject) {
				using (var tempZip = usingTempFile ? null : OpenZipFileToWrite()) {
					ZipFile ziptowrite = tempZip ?? zip;
					// Per-call mode always saves at once. Held mode caches until the total would
					// pass the cap: with 4 MiB cached, a 2 MiB file makes 6 MiB > 5 MiB, so this
					// file and every cached entry are saved together.
					if (!usingTempFile || writtenSize + inputStream.Length > MaxSizeToCacheZipInMemory) {
						ziptowrite.UpdateEntry(filePath, inputStream);
						ziptowrite.Save();
						if (usingTempFile) {
							zip.Dispose();
							zip = OpenZipFileToWrite();
							ziptowrite = zip;
						}
						lastWriteFlag = true;
						writtenSize = 0;
					}
					else {
						// DotNetZip reads an entry's stream when Save runs, so the content is
						// copied here rather than keeping the caller's stream until then.
						MemoryStream msToZip = new MemoryStream();
						Utils.CopyStream(inputStream, msToZip);
						msToZip.Seek(0, SeekOrigin.Begin);
						ziptowrite.UpdateEntry(filePath, msToZip);
						lastWriteFlag = false;
						writtenSize += msToZip.Length;
					}
				}
			}
		}

		/// <summary>
		/// Returns a new MemoryStream at position 0 that the caller owns, or null when the path is
		/// missing or names a directory.
		/// </summary>
		public Stream GetFile(string filePath) {
			MemoryStream ms = new MemoryStream();
			lock (LockObject) {
				using (var tempZip = usingTempFile ? null : OpenZipFileToWrite()) {
					ZipFile fileToRead = tempZip ?? zip;
					// Pending in-memory entries are saved and zip reopened before the lookup; the
					// same block opens most operations below.
					if (!lastWriteFlag) {
						fileToRead.Save();
						if (usingTempFile) {
							zip.Dispose();
							zip = OpenZipFileToWrite();
							fileToRead = zip;
						}
						lastWriteFlag = true;
						writtenSize = 0;
					}
					ZipEntry entry = fileToRead[(filePath)];
					if (entry == null || entry.IsDirectory) {
						ms.Dispose();
						ms = null;
						return null;
					}
					entry.Extract(ms);
				}
			}
			ms.Seek(0, SeekOrigin.Begin);
			return ms;
		}

		/// <summary>
		/// Removes only a file entry; a missing path or a directory path leaves the archive
		/// unchanged.
		/// </summary>
		public virtual void DeleteFile(string filePath) {
			lock (LockObject) {
				using (var tempZip = usingTempFile ? null : OpenZipFileToWrite()) {
					ZipFile fileToDelete = tempZip ?? zip;
					if (!lastWriteFlag) {
						fileToDelete.Save();
						if (usingTempFile) {
							zip.Dispose();
							zip = OpenZipFileToWrite();
							fileToDelete = zip;
						}
						lastWriteFlag = true;
						writtenSize = 0;
					}
					ZipEntry entry = fileToDelete[(filePath)];
					if (entry != null && !entry.IsDirectory) {
						fileToDelete.RemoveEntry(filePath);
						fileToDelete.Save();
						if (usingTempFile) {
							zip.Dispose();
							zip = OpenZipFileToWrite();
							fileToDelete = zip;
						}
						lastWriteFlag = true;
						writtenSize = 0;
					}
				}
			}
		}

		/// <summary>
		/// In held mode the archive is saved and reopened first, whether or not entries were
		/// pending.
		/// </summary>
		public virtual void RenameDirectory(string path, string newPath) {
			path = TrimPath(path);
			newPath = TrimPath(newPath);
			lock (LockObject) {
				if (usingTempFile) {
					zip.Save();
					zip.Dispose();
					lastWriteFlag = true;
					writtenSize = 0;
					zip = OpenZipFileToWrite();
				}
				using (var tempZip = usingTempFile ? null : OpenZipFileToWrite()) {
					ZipFile fileToRename = tempZip ?? zip;
					var entries = GetEntriesInPath(fileToRename, ("*"), path, true);
					if (entries.Count > 0) {
						foreach (ZipEntry e in entries) {
							// The old prefix is replaced by length: path "a/b" and newPath "c"
							// turn "a/b/x.txt" into "c/x.txt".
							e.FileName = (newPath + e.FileName.Remove(0, path.Length));
						}
						fileToRename.Save();
						if (usingTempFile) {
							zip.Dispose();
							zip = OpenZipFileToWrite();
							fileToRename = zip;
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies each entry under path to newPath, in this archive or another ZipArchive; other
		/// IArchive types raise ArgumentException. Progress gives 2% to setup and the remaining 98%
		/// to the entries.
		/// </summary>
		public virtual void MoveDirectory(string path, string newPath, IArchive destinationArchive = null,
			ProgressDelegate progress = null) {
			progress = progress ?? new ProgressDelegate(p => { });
			double progress1 = ProgressDelegateExtensions.Invoke(progress, 0, double.NaN);

			path = TrimPath(path);
			newPath = TrimPath(newPath);
			ZipArchive otherZA = null;
			if (destinationArchive != null && destinationArchive != this) {
				otherZA = destinationArchive as ZipArchive;
				if (otherZA == null)
					throw new ArgumentException(("Not supported"), ("destinationArchive"));
			}
			lock (LockObject) {
				using (var thisZo = usingTempFile ? null : OpenZipFileToWrite())
				using (var otherZo = otherZA != null ? otherZA.OpenZipFileToWrite() : thisZo) {
					ZipFile thisZtw = thisZo ?? zip;
					if (!lastWriteFlag) {
						thisZtw.Save();
						if (usingTempFile) {
							zip.Dispose();
							zip = OpenZipFileToWrite();
							thisZtw = zip;
						}
						lastWriteFlag = true;
						writtenSize = 0;
					}
					ZipFile otherZtw = otherZo ?? thisZtw;
					var entries = GetEntriesInPath(thisZtw, ("*"), path, true);
					progress1 = ProgressDelegateExtensions.Invoke(progress, 0.02f, progress1);
					int entriesAdded = 0;
					int entriesWritten = 0;
					long bytes = 0;
					// Each entry's share of the 98% is 40% for extraction and 60% for writing;
					// during a save, entries between entriesWritten and entriesAdded advance by p.
					// With 10 entries, 4 added and none written: 0.02 + 1.6 / 10 * 0.98 = 0.1768.
					ProgressDelegate saveProgress = p => {
						progress1 = ProgressDelegateExtensions.Invoke(progress,
							0.02f + (entriesAdded * 0.4f + (entriesWritten + (entriesAdded - entriesWritten) * p) * 0.6f) / entries.Count * 0.98f,
							progress1);
					};
					foreach (ZipEntry e in entries) {
						MemoryStream msToZip = new MemoryStream();
						e.Extract(msToZip);
						msToZip.Seek(0, SeekOrigin.Begin);
						// With an empty path the separator is inserted: newPath "b" maps "x.txt"
						// to "b/x.txt". An empty newPath gives "/x.txt", whose leading slash is
						// stripped next.
						string nPath = newPath + ((path.Length == 0)
							? DirectorySeparator + e.FileName
							: e.FileName.Remove(0, path.Length));
						if (nPath.StartsWith(("/")))
							nPath = nPath.Remove(0, 1);
						otherZtw.UpdateEntry(nPath, msToZip);
						entriesAdded++;
						bytes += msToZip.Length;
						// A batch is saved once more than 5 MiB has been extracted since the last
						// save.
						if (bytes > MaxSizeToCacheZipInMemory) {
							SaveZipFile(otherZtw, entriesWritten, saveProgress);
							// The held zip is not reopened when it is also the source, because the
							// remaining entries to extract belong to that instance.
							if (otherZtw == zip && usingTempFile && otherZtw != thisZtw) {
								zip.Dispose();
								zip = OpenZipFileToWrite();
								otherZtw = zip;
							}
							entriesWritten = entriesAdded;
							bytes = 0;
						}
						else {
							progress1 = ProgressDelegateExtensions.Invoke(progress,
								0.02f + (entriesAdded * 0.4f + entriesWritten * 0.6f) / entries.Count * 0.98f,
								progress1);
						}
					}
					// Saves the final partial batch; extraction is finished, so the held zip can
					// be reopened here.
					if (entriesWritten < entriesAdded) {
						SaveZipFile(otherZtw, entriesWritten, saveProgress);
						if (otherZtw == zip && usingTempFile) {
							zip.Dispose();
							zip = OpenZipFileToWrite();
							otherZtw = zip;
						}
					}
				}
			}
			progress1 = ProgressDelegateExtensions.Invoke(progress, 1, progress1);
		}

		/// <summary>
		/// Trailing separators are trimmed by GetEntriesInPath, and an empty path selects and
		/// removes every entry.
		/// </summary>
		public virtual void DeleteDirectory(string path) {
			lock (LockObject) {
				using (var tempZip = usingTempFile ? null : OpenZipFileToWrite()) {
					ZipFile fileToRemove = tempZip ?? zip;
					if (!lastWriteFlag) {
						fileToRemove.Save();
						if (usingTempFile) {
							zip.Dispose();
							zip = OpenZipFileToWrite();
							fileToRemove = zip;
						}
						lastWriteFlag = true;
						writtenSize = 0;
					}
					var entries = GetEntriesInPath(fileToRemove, ("*"), path, true);
					if (entries.Count > 0) {
						fileToRemove.RemoveEntries(entries);
						fileToRemove.Save();
						if (usingTempFile) {
							zip.Dispose();
							zip = OpenZipFileToWrite();
							fileToRemove = zip;
						}
					}
				}
			}
		}

		/// <summary>
		/// Directory entries are left out; with recursive false only files directly under path are
		/// listed.
		/// </summary>
		public IEnumerable<string> ListFiles(string path, bool recursive) {
			lock (LockObject) {
				using (var tempZip = usingTempFile ? null : OpenZipFileToWrite()) {
					return GetEntriesInPath(tempZip ?? zip, ("*"), path, recursive).Where(e => !e.IsDirectory).Select(e => e.FileName);
				}
			}
		}

		public bool FileExists(string filePath) {
			lock (LockObject) {
				using (var tempZip = usingTempFile ? null : OpenZipFileToWrite()) {
					ZipEntry entry = (tempZip ?? zip)[filePath];
					return entry != null && !entry.IsDirectory;
				}
			}
		}

		/// <summary>
		/// Also true when only the directory's own entry exists, since "a/" has entry path "a".
		/// </summary>
		public bool DirectoryExists(string path) {
			lock (LockObject) {
				using (var tempZip = usingTempFile ? null : OpenZipFileToWrite()) {
					return GetEntriesInPath(tempZip ?? zip, ("*"), path, true).Count > 0;
				}
			}
		}

		public IEnumerable<string> Search(string pattern) {
			lock (LockObject) {
				using (var tempZip = usingTempFile ? null : OpenZipFileToWrite()) {
					var tmpZip = tempZip;
					if (tempZip == null)
						tmpZip = zip;
					if (pattern.IndexOf(("/")) == -1)
						pattern = ("**/") + pattern + ("/**");
					return tmpZip.SelectEntries(pattern).Where(e => !e.IsDirectory).Select(e => e.FileName);
				}
			}
		}

		/// <summary>
		/// Writes the files under path to a new zip at fileName with the path prefix removed, using
		/// the same password.
		/// </summary>
		public virtual void ExportToZip(string path, string fileName) {
			lock (LockObject) {
				ZipFile exported = new ZipFile(fileName);
				try {
					exported.ParallelDeflateThreshold = -1;
					exported.AlternateEncodingUsage = ZipOption.AsNecessary;
					exported.AlternateEncoding = System.Text.Encoding.UTF8;
					exported.UseZip64WhenSaving = Zip64Option.AsNecessary;
					exported.Password = password;
					// The empty archive is saved once before any entries are added.
					exported.Save();
					string filter = ("**") + (path.Length > 0 ? path + DirectorySeparator : String.Empty) + ("**");
					using (var tempZip = usingTempFile ? null : OpenZipFileToWrite()) {
						ZipFile zipToExport = tempZip ?? zip;
						if (!lastWriteFlag) {
							zipToExport.Save();
							if (usingTempFile) {
								zip.Dispose();
								zip = OpenZipFileToWrite();
								zipToExport = zip;
							}
							lastWriteFlag = true;
							writtenSize = 0;
						}
						// The filter only preselects; StartsWith then keeps entries whose leading
						// prefix is path, ignoring case. Path "docs" keeps "docs/a.txt" as "a.txt"
						// but not "old/docs/a.txt".
						foreach (ZipEntry e in from e in zipToExport.SelectEntries(filter) where !e.IsDirectory && (path.Length == 0 || e.FileName.StartsWith(path + DirectorySeparator, StringComparison.InvariantCultureIgnoreCase)) select e) {
							// A per-iteration copy, so each delegate extracts its own entry.
							var e1 = e;
							string fName = (path.Length > 0) ? e1.FileName.Remove(0, path.Length + 1) : e1.FileName;
							// The delegate runs during exported.Save, which therefore stays inside
							// the using block while the source ZipFile is open.
							exported.AddEntry(fName, delegate(string entryName, Stream stream) { e1.Extract(stream); });
						}
						exported.Save();
					}
				}
				finally {
					exported.Dispose();
				}
			}
		}

		#region Static helpers

		/// <summary>
		/// Directory part with separators normalized: "a/b/c.txt" gives "a/b", "a/b/" gives "a/b",
		/// and "c.txt" gives "".
		/// </summary>
		static string GetEntryPath(ZipEntry item) {
			string path = item.FileName;
			path = path.Replace('\\', '/');
			var lastSlashIndex = path.LastIndexOf('/');
			if (lastSlashIndex >= 0) {
				path = path.Remove(lastSlashIndex);
			}
			else {
				path = string.Empty;
			}
			return path;
		}

		/// <summary>
		/// Text after the last separator: "a/b/c.txt" gives "c.txt", and a directory entry "a/"
		/// gives "".
		/// </summary>
		static string GetEntryName(ZipEntry item) {
			string path = item.FileName;
			path = path.Replace('\\', '/');
			var lastSlashIndex = path.LastIndexOf('/');
			if (lastSlashIndex >= 0) {
				path = path.Remove(0, lastSlashIndex + 1);
			}
			return path;
		}

		/// <summary>
		/// Matches an entry whose directory equals path, ignoring case, or with recursive set lies
		/// below it; an empty path matches all entries. For path "a" without recursion, "a/x" and
		/// "a/" match but "a/b/y" does not.
		/// </summary>
		static ICollection<ZipEntry> GetEntriesInPath(ZipFile zip, string wildcard, string path, bool recursive) {
			var list = new List<ZipEntry>();
			path = path.Replace('\\', '/');
			while (path.EndsWith(("/")))
				path = path.Remove(path.Length - 1);
			foreach (ZipEntry e in zip.SelectEntries(wildcard)) {
				string entryPath = GetEntryPath(e);
				if (path.Length == 0 || (string.Compare(entryPath, path, true) == 0)
					|| (recursive && entryPath.StartsWith(path + "/", StringComparison.InvariantCultureIgnoreCase))) {
					list.Add(e);
				}
			}
			return list;
		}

		/// <summary>
		/// Entries already written before this batch get 8% of their share of the bar. With Count
		/// 10 and entriesWritten 5, that span is 0.04, and after 7 saved the value is (0.04 + 2 / 5
		/// * 0.96) * 0.99 = 0.41976.
		/// </summary>
		static void SaveZipFile(ZipFile zip, int entriesWritten, ProgressDelegate progress) {
			double progress1 = ProgressDelegateExtensions.Invoke(progress, 0, double.NaN);
			int entriesWrittenCopy = 0;
			EventHandler<SaveProgressEventArgs> handler = (sender, e) => {
				if (zip.Count > 0 && (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry ||
					e.EventType == ZipProgressEventType.Saving_EntryBytesRead)) {
					if (e.EntriesSaved > 0)
						entriesWrittenCopy = e.EntriesSaved;
					float entryProgress = e.TotalBytesToTransfer > 0 ? (float)e.BytesTransferred / e.TotalBytesToTransfer : 0;
					if (entriesWrittenCopy < entriesWritten) {
						if (entriesWritten > 0) {
							progress1 = ProgressDelegateExtensions.Invoke(progress, (((entriesWrittenCopy + entryProgress) / entriesWritten) * 0.08f *
								(entriesWritten / (float)zip.Count) * 0.99f), progress1);
						}
					}
					else {
						progress1 = ProgressDelegateExtensions.Invoke(progress, (0.08f * (entriesWritten / (float)zip.Count) + ((entriesWrittenCopy - entriesWritten + entryProgress)
							/ (zip.Count - entriesWritten)) * (1 - 0.08f * (entriesWritten / (float)zip.Count))) * 0.99f, progress1);
					}
				}
			};

			zip.SaveProgress += handler;
			try {
				zip.Save();
			}
			finally {
				zip.SaveProgress -= handler;
			}
			progress1 = ProgressDelegateExtensions.Invoke(progress, 1, progress1);
		}

		/// <summary>
		/// Strips every trailing separator of either kind: "a/b//" gives "a/b", and "/" gives "".
		/// </summary>
		static string TrimPath(string path) {
			while (path.EndsWith("/") || path.EndsWith("\\")) {
				path = path.Remove(path.Length - 1);
			}
			return path;
		}

		#endregion
	}
}
