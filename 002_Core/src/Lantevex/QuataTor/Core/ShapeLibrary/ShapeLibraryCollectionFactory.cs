using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Local;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Online;
using Lantevex.QuataTor.Data.ShapeLibrary.Local;
using Lantevex.QuataTor.Data.ShapeLibrary.Online;

namespace Lantevex.QuataTor.Core.ShapeLibrary
{
	/// <summary>
	/// Creates <see cref="ILocalShapeLibraryCollection"/> objects and related objects.
	/// </summary>
	public class ShapeLibraryCollectionFactory
	{
		/// <summary>
		/// One clipboard and the two cache providers are shared by every collection this factory
		/// creates.
		/// </summary>
		private readonly IShapeLibraryClipboard _shapeLibraryClipboard;

		private int _trialShapesTotal;
		private int _trialShapesPerCategory;
		private ICategoryCacheProvider _categoryPreviewCacheProvider;
		private IShapeCacheProvider _shapePreviewCacheProvider;
		private AccountCredentials _accountCredentials;
		private string _clientId;
		private bool _savePreviewImages;
		private bool _saveDataFiles;

		/// <summary>
		/// Initializes a new instance of the <see cref="ShapeLibraryCollectionFactory" /> class.
		/// </summary>
		/// <param name="synchronizationContext">
		/// Synchronization context to use for raising events on the context-appropriate thread.
		/// </param>
		/// <param name="trialShapesTotal">
		/// The trial shapes total. This value has to change over time.
		/// </param>
		/// <param name="trialShapesPerCategory">
		/// The trial shapes per category. This value has to change over time.
		/// </param>
		/// <param name="accountCredentials">The <see cref="AccountCredentials"/> to use for shape library archives.</param>
		/// <param name="clientId">The client identifier to use when connecting to services.</param>
		/// <param name="savePreviewImages">if set to <c>true</c> downloaded images are saved otherwise keep them in memory only.</param>
		/// <param name="saveDataFiles">if set to <c>true</c> downloaded data files are saved otherwise keep them in memory only.</param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public ShapeLibraryCollectionFactory(
			SynchronizationContext synchronizationContext,
			int trialShapesTotal,
			int trialShapesPerCategory,
			AccountCredentials accountCredentials,
			string clientId,
			bool savePreviewImages,
			bool saveDataFiles)
		{
			_trialShapesTotal = trialShapesTotal;
			_trialShapesPerCategory = trialShapesPerCategory;
			_categoryPreviewCacheProvider = new ShapeLibraryPreviewCache(synchronizationContext);
			_shapePreviewCacheProvider = new CacheManager(synchronizationContext);
			_accountCredentials = accountCredentials;
			_clientId = clientId;
			_savePreviewImages = savePreviewImages;
			_saveDataFiles = saveDataFiles;
			_shapeLibraryClipboard = new ShapeClipboard();
		}

		/// <summary>
		/// Creates a new <see cref="ILocalShapeLibraryCollection" /> object.
		/// </summary>
		/// <param name="baseDirectory">The base directory.</param>
		/// <param name="clientId">The client identifier.</param>
		/// <param name="importDirectory">The import directory.</param>
		/// <param name="importBackupDirectory">The import backup directory.</param>
		/// <returns>A new <see cref="ILocalShapeLibraryCollection" /> object.</returns>
		public ILocalShapeLibraryCollection CreateLocalShapeLibraryCollection(
			string baseDirectory,
			string clientId,
			string importDirectory,
			string importBackupDirectory)
		{
			// The local collection takes its client identifier from the argument, while online and
			// download collections use the one given to the constructor.
			var localRepository = new ShapeLibraryCollectionArchive(
				baseDirectory,
				"AD52ABDE0D254C89A2B07C89E78A14AF",
				false,
				"1A7F16443D43432A9E337644706F6BC9");

			return new LocalShapeLibraryCollection(
				localRepository,
				_trialShapesTotal,
				_trialShapesPerCategory,
				_categoryPreviewCacheProvider,
				_shapePreviewCacheProvider,
				_shapeLibraryClipboard,
				clientId,
				importDirectory,
				importBackupDirectory);
		}

		/// <summary>
		/// Creates a new <see cref="OnlineShapeLibraryCollection"/> object.
		/// </summary>
		/// <param name="baseDirectory">The base directory.</param>
		/// <returns>A new <see cref="OnlineShapeLibraryCollection"/> object.</returns>
		public IOnlineShapeLibraryCollection CreateOnlineShapeLibraryCollection(string baseDirectory)
		{
			// Each collection kind uses its own archive identifier, so local, online and download
			// archives are kept apart within a base directory.
			var localRepository = new ShapeLibraryCollectionArchive(
				baseDirectory,
				"64268B027B7D42C88D67380042773DBB",
				false,
				"1A7F16443D43432A9E337644706F6BC9");

			var shapeLibraryRepositoryFactory = new ShapeLibraryRepositoryFactory();
			IShapeLibraryRepository serverRepository =
				shapeLibraryRepositoryFactory.CreateShapeLibraryRepository(_clientId);

			return new OnlineShapeLibraryCollection(
				localRepository,
				serverRepository,
				_categoryPreviewCacheProvider,
				_shapePreviewCacheProvider,
				_shapeLibraryClipboard,
				false,
				_accountCredentials,
				_savePreviewImages,
				_saveDataFiles,
				_trialShapesTotal,
				_trialShapesPerCategory);
		}

		/// <summary>
		/// Creates a new <see cref="OnlineShapeLibraryCollection" /> object for download purpose.
		/// </summary>
		/// <param name="baseDirectory">The base directory.</param>
		/// <returns>A new <see cref="OnlineShapeLibraryCollection"/> object for download purpose.</returns>
		public IOnlineShapeLibraryCollection CreateDownloadShapeLibraryCollection(string baseDirectory)
		{
			// The download collection passes true where the others pass false, and uses empty
			// credentials instead of the account credentials.
			var localRepository = new ShapeLibraryCollectionArchive(
				baseDirectory,
				"B35D84D289B94B458D773276021A4096",
				true,
				"1A7F16443D43432A9E337644706F6BC9");

			var shapeLibraryRepositoryFactory = new ShapeLibraryRepositoryFactory();
			IShapeLibraryRepository serverRepository =
				shapeLibraryRepositoryFactory.CreateShapeLibraryRepository(_clientId);

			return new OnlineShapeLibraryCollection(
				localRepository,
				serverRepository,
				_categoryPreviewCacheProvider,
				_shapePreviewCacheProvider,
				_shapeLibraryClipboard,
				true,
				new AccountCredentials(),
				_savePreviewImages,
				_saveDataFiles,
				_trialShapesTotal,
				_trialShapesPerCategory);
		}
	}
}
