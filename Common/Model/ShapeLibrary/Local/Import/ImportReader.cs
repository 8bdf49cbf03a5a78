/*
 * Base for readers of import files. A subclass implements Read and calls the protected helpers to
 * raise Progress, ShapeRead and CategoryRead. Each helper invokes its handlers synchronously on
 * the calling thread and does nothing when there are none. Abort only sets the static flag, which
 * Read is expected to check.
 */
using System;
using Lantevex.QuataTor.Common.Utilities;

namespace Lantevex.QuataTor.Common.Model.ShapeLibrary.Local.Import
{
    public abstract class ImportReader : IImportReader
    {
        /// <summary>Shared by all readers (a reader may run another one inside it); Read clears it, Abort sets it.</summary>
        protected static SynchronizedValue<bool> isAborted = new SynchronizedValue<bool>(false);

        public event EventHandler<ProgressEventArgs> Progress;

        public event EventHandler<ItemEventArgs<ImportShape>> ShapeRead;

        public event EventHandler<ItemEventArgs<ImportCategory>> CategoryRead;

        public abstract void Read();

        public virtual void Abort()
        {
            // Because the flag is static, aborting one reader marks every reader as aborted,
            // including one running inside another.
            isAborted.Value = true;
        }

        protected void OnProgress(double progress)
        {
            // The progress value is passed on as given; its scale is set by the subclass.
            Progress?.Invoke(this, new ProgressEventArgs(progress));
        }

        protected void OnShapeRead(ImportShape shape)
        {
            ShapeRead?.Invoke(this, new ItemEventArgs<ImportShape>(shape));
        }

        protected void OnCategoryRead(ImportCategory category)
        {
            CategoryRead?.Invoke(this, new ItemEventArgs<ImportCategory>(category));
        }
    }
}
