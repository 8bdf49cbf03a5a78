using System;
using System.Collections.Generic;
using System.IO;

using System.Linq;
using System.Xml;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Local.Import;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Local.Import
{
	/// <summary>
	/// Reads an SBSX archive in two phases: the category XML first, then the embedded slide data,
	/// whose shapes are each enriched from their own shape.xml entry.
	/// </summary>
	public class SbsxFileReader : ImportReader
	{
		#region Fields

		#region Private

		private ArchiveFile sbsxStoryboardArchive;

		/// <summary>
		/// Called with the path of the extracted temporary data file; it must return a reader whose
		/// Read raises ShapeRead and Progress events.
		/// </summary>
		private readonly Func<string, IImportReader> storyboardPptFileReaderFactory;
		/// <summary>
		/// Held only while ReadItems runs so that Abort can forward to it; it is reset to null
		/// after a normal finish.
		/// </summary>
		private IImportReader storyboardPptFileReader;

		#endregion // Private

		#endregion // Fields

		#region Constructors

		#region Public

		/// <summary>
		/// Initializes a new instance of the <see cref="SbsxFileReader" /> class.
		/// </summary>
		/// <param name="archiveStream">Stream to the Storyboard SBSX archive.</param>
		/// <param name="storyboardPptFileReaderFactory">A <see cref="Func{T,TResult}" /> delegate that returns a PPT reader instance for the specified file.</param>
		public SbsxFileReader(Stream archiveStream, Func<string, IImportReader> storyboardPptFileReaderFactory)
		{
			sbsxStoryboardArchive = new ArchiveReader(archiveStream, null);
			if (storyboardPptFileReaderFactory == null)
				throw new ArgumentNullException("storyboardPptFileReaderFactory");
			this.storyboardPptFileReaderFactory = storyboardPptFileReaderFactory;
		}

		#endregion // Public

		#endregion // Constructors

		#region Methods

		#region Public

		/// <summary>
		/// Reads all items from the data source.
		/// </summary>
		public override void Read()
		{
			// Clears any earlier abort so the same instance can be read again.
			isAborted.Value = false;
			OnProgress(0.0);

			// The storyboard password is set only for the duration of reading; the finally block
			// always clears it, even when reading throws.
			sbsxStoryboardArchive.UseStoryboardPassword();
			try
			{
				// Overall progress is split 2% for the category and 98% for the shapes; for
				// example, category progress 0.5 reports 0.01 overall.
				ProgressDelegate progress1 = ProgressFirstPart;
				ReadCategory(progress1);
				if (isAborted.Value)
					return;

				ProgressDelegate progress2 = ProgressSecondPart;
				ReadItems(progress2);
			}
			finally
			{
				sbsxStoryboardArchive.SetPassword(null);
			}

			// An aborted read returns without reporting 1.0, so listeners never see completion for
			// an aborted import.
			if (isAborted.Value)
				return;

			OnProgress(1.0);
		}

		/// <summary>
		/// Aborts reading items from the data source.
		/// </summary>
		public override void Abort()
		{
			base.Abort();
			// Copied to a local first because ReadItems may set the field to null on another
			// thread between the check and the call.
			var reader = storyboardPptFileReader;
			if (reader != null)
				reader.Abort();
		}

		#endregion // Public

		#region Private

		#region Static

		/// <summary>
		/// Extracts the PPT data file from the SBSX archive to a temporary file on disk.
		/// </summary>
		private static string ExtractDataFromSbsxArchive(ArchiveFile sbsxFileReader, ProgressDelegate progress)
		{
			// Passing NaN as the previous step starts a fresh progress sequence; each later call
			// passes back the value returned before.
			double step = progress.Invoke(0.0, double.NaN);

			// GetTempFileName creates an empty file at once, so the catch below must delete it on
			// failure; on success the caller owns and deletes it.
			var sbsTempDataFileName = Path.GetTempFileName();
			try
			{
				var stormStream = sbsxFileReader.ReadEntry("Storyboard" + sbsxFileReader.GetDirectorySeparator() + "Document" + sbsxFileReader.GetDirectorySeparator() + "Storyboard3_db.data");
				using (stormStream)
				{
					using (var tempStream = new FileStream(sbsTempDataFileName, FileMode.Create, FileAccess.Write))
					{
						long copied = 0;
						Utils.CopyStream(stormStream, tempStream, 0x8000, delegate(int bytesCopied)
						{
							// Fraction of bytes copied so far (the callback gets each chunk's size);
							// for example, 16384 of 65536 bytes reports 0.25.
							copied += bytesCopied;
							step = progress.Invoke((double)copied / (double)stormStream.Length, step);
						});
					}
				}
			}
			catch
			{
				// Removes the half-written temporary file before the exception goes on; the caller
				// never receives a path when this fails.
				File.Delete(sbsTempDataFileName);
				throw;
			}

			step = progress.Invoke(1.0, step);

			return sbsTempDataFileName;
		}

		#endregion // Static

		/// <summary>
		/// Reads categories from the SBSX archive
		/// </summary>
		/// <param name="progress">A <see cref="ProgressDelegate" /> that will be called with the progress of this method.</param>
		private void ReadCategory(ProgressDelegate progress)
		{
			double step = progress.Invoke(0.0, double.NaN);

			// Read category
			var category = new ImportCategory();
			using (var stream = sbsxStoryboardArchive.ReadEntry("Storyboard" + sbsxStoryboardArchive.GetDirectorySeparator() + "Document/DocumentInformation/category.xml"))
			{
				var settings = new XmlReaderSettings();
				// Leaves the archive stream open so the outer using block alone disposes it.
				settings.CloseInput = false;

				var document = new XmlDocument();
				using (var reader = XmlReader.Create(stream, settings))
				{
					try
					{
						document.Load(reader);
					}
					catch (XmlException exception)
					{
						// Malformed XML is reported as InvalidDataException so callers handle one
						// exception type for a corrupt archive.
						throw new InvalidDataException("The content of the SBSX archive is corrupt.", exception);
					}
				}

				if (isAborted.Value)
					return;

				step = progress.Invoke(0.6f, step);

				XmlElement categoryNode = document["category"];
				if (categoryNode == null)
					throw new InvalidDataException("The category of the SBSX archive is corrupt.");

				if (isAborted.Value)
					return;

				step = progress.Invoke(0.8f, step);

				// Names are trimmed and cut to 1024 characters; a name that is empty after
				// trimming rejects the whole archive.
				category.Name = Utils.Truncate(categoryNode.GetAttribute("name").Trim(), 1024);
				if (category.Name == string.Empty)
					throw new InvalidDataException("The category of the SBSX archive is invalid.");

				// Only the exact value "0" hides names; a missing attribute gives an empty string
				// and so shows them.
				category.ShowShapeNames = (categoryNode.GetAttribute("showShapeNames") != "0");

				if (isAborted.Value)
					return;

				// Raised only after the name has been validated and the abort check has passed.
				OnCategoryRead(category);
			}

			step = progress.Invoke(1.0, step);
		}

		/// <summary>
		/// Reads all shapes from the archive.
		/// </summary>
		/// <param name="progress">A <see cref="ProgressDelegate" /> that will be called with the progress of this method.</param>
		private void ReadItems(ProgressDelegate progress)
		{
			double step = progress.Invoke(0.0, double.NaN);

			// Extraction takes the first 4% of this phase, shape reading the next 95%; the last 1%
			// is reached only by the final call.
			var storyboardPptFileName = ExtractDataFromSbsxArchive(sbsxStoryboardArchive, delegate(double progress1)
			{
				step = progress.Invoke(progress1 * 0.04f, step);
			});

			try
			{
				// Stored in the field before Read so that a concurrent Abort can reach this
				// reader.
				storyboardPptFileReader = storyboardPptFileReaderFactory(storyboardPptFileName);
				storyboardPptFileReader.Progress += delegate(object sender, ProgressEventArgs e)
				{
					step = progress.Invoke(0.04f + e.Progress * 0.95f, step);
				};

				storyboardPptFileReader.ShapeRead += delegate(object sender, ItemEventArgs<ImportShape> e)
				{
					bool keepShape = false;
					// A failure on one shape is logged and that shape is dropped, so one bad shape
					// does not stop the import.
					try
					{
						keepShape = ReadSbsxShape(e.Item);
					}
					catch (Exception exception)
					{
						Logger.Error("Failed to read SBSX shape '{0}'.", exception, e.Item.Id);
					}
					if (keepShape)
						OnShapeRead(e.Item);
				};

				storyboardPptFileReader.Read();
			}
			finally
			{
				try
				{
					// The temporary file is deleted even when reading fails; a failed delete is
					// only logged so that it never hides the original exception.
					File.Delete(storyboardPptFileName);
				}
				catch (Exception exception)
				{
					Logger.Warn("Failed to delete temporary file '{0}'.", exception, storyboardPptFileName);
				}
			}

			// Not reached when Read throws, so the field keeps the finished reader in that case.
			storyboardPptFileReader = null;

			progress.Invoke(1.0, step);
		}

		/// <summary>
		/// Fills in the shape's name and tags from Storyboard/Document/Shapes/&lt;Id&gt;/shape.xml.
		/// Returns false, so the shape is skipped, when the name is empty after trimming.
		/// </summary>
		private bool ReadSbsxShape(ImportShape shape)
		{
			var shapeFileEntryPath = "Storyboard" + sbsxStoryboardArchive.GetDirectorySeparator() + "Document/Shapes" + sbsxStoryboardArchive.GetDirectorySeparator() + shape.Id + sbsxStoryboardArchive.GetDirectorySeparator();
			using (var stream = sbsxStoryboardArchive.ReadEntry(shapeFileEntryPath + "shape.xml"))
			{
				var settings = new XmlReaderSettings();
				settings.CloseInput = false;

				var document = new XmlDocument();
				using (var reader = XmlReader.Create(stream, settings))
				{
					try
					{
						document.Load(reader);
					}
					catch (XmlException exception)
					{
						throw new InvalidDataException("The shape of the SBSX archive is corrupt.", exception);
					}
				}

				XmlElement shapeNode = document["shape"];
				if (shapeNode == null)
					throw new InvalidDataException("The shape file of the SBSX archive is invalid.");

				// Shape names are limited to 128 characters, unlike the 1024 allowed for the
				// category name.
				shape.Name = Utils.Truncate(shapeNode.GetAttribute("name").Trim(), 128);
				if (shape.Name == string.Empty)
					return false;

				var tagList = new List<string>();
				// Tags are split on commas, trimmed, emptied entries dropped and case-insensitive
				// duplicates removed, keeping the first spelling; " A, a ,,b" becomes "A,b".
				var shapeTags = shapeNode.GetAttribute("tags").Split(',');
				var tags = from tag in shapeTags
						   select tag.Trim() into tag
						   where !string.IsNullOrEmpty(tag)
						   select tag;

				foreach (var tag in tags.Distinct(StringComparer.OrdinalIgnoreCase))
					tagList.Add(tag);

				shape.Tags = string.Join(",", tagList.ToArray());

				return true;
			}
		}

		/// <summary>
		/// A <see cref="ProgressDelegate" /> that reports the progress of the first part of the process to the user.
		/// </summary>
		/// <param name="completed">Progress of the first part of this method between 0.0 and 1.0.</param>
		private void ProgressFirstPart(double completed)
		{
			OnProgress(completed * 0.02f);
		}

		/// <summary>
		/// A <see cref="ProgressDelegate" /> that reports the progress of the second part of the process to the user.
		/// </summary>
		/// <param name="completed">Progress of the second part of this method between 0.0 and 1.0.</param>
		private void ProgressSecondPart(double completed)
		{
			OnProgress(0.02f + completed * 0.98f);
		}

		#endregion // Private

		#endregion // Methods
	}
}
