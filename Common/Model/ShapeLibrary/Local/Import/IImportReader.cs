using System;
using Lantevex.QuataTor.Common.Utilities;

namespace Lantevex.QuataTor.Common.Model.ShapeLibrary.Local.Import
{
    /// <summary>Reads shapes (and categories) from a file to import; Read raises the events as it goes.</summary>
    public interface IImportReader
    {
        event EventHandler<ProgressEventArgs> Progress;

        event EventHandler<ItemEventArgs<ImportShape>> ShapeRead;

        event EventHandler<ItemEventArgs<ImportCategory>> CategoryRead;

        void Read();

        void Abort();
    }
}
