using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Local
{
	/// <summary>
	/// Provides access to a collection of Storyboard archive files (.sbsx) in a specific location.
	/// </summary>
	public class ShapeLibraryCollectionArchive : IShapeLibraryCollectionArchive
	{
		#region Fields

		#region Private

		/// <summary>
		/// Stored without a trailing backslash so it can be compared with DirectoryInfo.FullName in
		/// GetShapeLibraries.
		/// </summary>
		private readonly string baseDirectory;
		private readonly string password;
		private readonly bool singleFile;
		private readonly string categoryFileExtension;

		#endregion // Private

		#endregion // Fields

		#region Constructors

		#region Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ShapeLibraryCollectionArchive" /> class.
		/// </summary>
		/// <param name="baseDirectory">Path to the directory containing archives.</param>
		/// <param name="filePassword">The password of the archive files. If <c>null</c> no password will be used.</param>
		/// <param name="singleFile">If <c>true</c> the archive files consists on a single .sbsx file. If <c>false</c>, the archive files is extracted to a directory.</param>
		/// <param name="categoryFileExtension">The file extension of category files (without leading '.').</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Null check done in first statement.")]
		public ShapeLibraryCollectionArchive(string baseDirectory, string filePassword, bool singleFile, string categoryFileExtension)
		{
			if (baseDirectory == null)
				throw new System.ArgumentNullException("baseDirectory");

			if (categoryFileExtension == null)
				throw new System.ArgumentNullException("categoryFileExtension");

			// Only backslashes are trimmed; a trailing forward slash stays in the path.
			this.baseDirectory = baseDirectory.TrimEnd('\\');
			password = filePassword;
			this.singleFile = singleFile;
			// A leading dot is accepted and stripped, so both ".xml" and "xml" are stored as
			// "xml".
			this.categoryFileExtension = categoryFileExtension.TrimStart('.');
		}

		#endregion // Public

		#endregion // Constructors

		#region Methods

		#region Public

		/// <summary>
		/// Creates a new empty archive pointing to a file for storing a shape library collection.
		/// </summary>
		/// <param name="name">Name of the new shape library.</param>
		/// <returns>The new empty <see cref="IShapeLibraryArchive" />.</returns>
		public IShapeLibraryArchive AddShapeLibrary(string name)
		{
			return AddShapeLibrary(name, null);
		}

		/// <summary>
		/// Creates a new empty archive pointing to a file for storing a shape library collection.
		/// </summary>
		/// <param name="name">Name of the new shape library.</param>
		/// <param name="id">ID of the new shape library or <c>null</c> to create a unique random ID.</param>
		/// <returns>The new empty <see cref="IShapeLibraryArchive" />.</returns>
		public IShapeLibraryArchive AddShapeLibrary(string name, string id)
		{
			// In single-file mode each library is an .sbsx file directly in the base directory.
			// Otherwise each library is a subdirectory holding Library.sbsx.
			string filePath;
			if (singleFile)
			{
				// A given id becomes the file name, made unique within the base directory; a null
				// or empty id gets a random name instead.
				filePath = !string.IsNullOrEmpty(id)
					? Utils.GenerateUniqueFileName(id, ".sbsx", baseDirectory, string.Empty)
					: Utils.GenerateRandomFileName(baseDirectory, ".sbsx");
			}
			else
			{
				string uniqueFileName = !string.IsNullOrEmpty(id)
					? Utils.GenerateUniqueFileName(id, string.Empty, baseDirectory, string.Empty)
					: Utils.GenerateRandomDirectoryName(baseDirectory);

				filePath = Path.Combine(uniqueFileName, "Library.sbsx");
			}

			var archive = new LocalShapeLibraryArchive(filePath, password, singleFile, categoryFileExtension);
			try
			{
				// The config is saved at once so the new library exists on disk before the archive
				// is returned.
				archive.SaveShapeLibraryConfig(new ShapeLibraryConfig { Name = name, Id = id });
			}
			catch
			{
				// We want to delete this subfolder that *may* have been created in SaveShapeLibraryConfig() to not leave artifacts behind
				// if something goes wrong. If the subfolder isn't empty, don't delete it of course.
				string directory = Path.GetDirectoryName(archive.ArchiveFileName);
				// Only an empty directory is removed, so existing content is never deleted; a
				// failed removal is logged and the original exception is rethrown.
				if (Directory.Exists(directory) && Utils.IsDirectoryEmpty(directory))
				{
					try
					{
						Directory.Delete(directory);
					}
					catch (Exception exception)
					{
						Logger.Warn("Failed to remove temporary directory '{0}'.", exception, directory);
					}
				}
				throw;
			}

			return archive;
		}

		/// <summary>
		/// Gets a list of archives in the collection directory that are potential shape library archives.
		/// </summary>
		/// <returns>A <see cref="IList{T}" /> of <see cref="IShapeLibraryArchive" />.</returns>
		public IList<IShapeLibraryArchive> GetShapeLibraries()
		{
			var archives = new List<IShapeLibraryArchive>();
			var fileNames = new List<string>();
			if (Directory.Exists(baseDirectory))
			{
				if (singleFile)
				{
					// Only top-level .sbsx files count; subdirectories are ignored in single-file
					// mode.
					var files = Directory.GetFiles(baseDirectory, "*.sbsx", SearchOption.TopDirectoryOnly);
					foreach (var fileName in files)
						fileNames.Add(fileName);
				}
				else
				{
					// Every Library.sbsx is found at any depth, but only those exactly one level
					// below the base directory are kept.
					var files = Directory.GetFiles(baseDirectory, "Library.sbsx", SearchOption.AllDirectories);
					foreach (var fileName in files)
					{
						var parentDirectoryInfo = Directory.GetParent(Path.GetDirectoryName(fileName));
						// Plain string comparison; it matches only because baseDirectory has no
						// trailing backslash and is in the same form the search returns.
						if (parentDirectoryInfo != null && parentDirectoryInfo.FullName == baseDirectory)
							fileNames.Add(fileName);
					}
				}
			}

			foreach (var fileName in fileNames)
			{
				// Archives are only wrapped here and not opened, so invalid files still appear in
				// the list.
				IShapeLibraryArchive archive = new LocalShapeLibraryArchive(fileName, password, singleFile, categoryFileExtension);
				archives.Add(archive);
			}

			return archives;
		}

		#endregion // Public

		#endregion // Methods
	}
}
