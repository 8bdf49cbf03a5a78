using Lantevex.QuataTor.Data.Account;
using Lantevex.QuataTor.Data.Settings;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Online
{
	/// <summary>
	/// Makes the shape library repository of this installation, at the web API address of the settings.
	/// </summary>
	public class ShapeLibraryRepositoryFactory
	{
		public IShapeLibraryRepository CreateShapeLibraryRepository(string clientId)
		{
			return new ShapeLibraryRepository(new ShapeLibraryUrlBuilder(new SettingsRepository().GetWebApiUrl()), new RequestClientFactory(new LocalAccountStorage(), new DefaultEndpointResolver(), clientId));
		}
	}
}
