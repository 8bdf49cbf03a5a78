/*
 * Loads a config of type T from a stream and saves one to a stream.
 */
using System.IO;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Local.Config
{
	public interface IConfigRepository<T>
	{
		T Load(Stream stream);

		void Save(T config, Stream stream);
	}
}
