/*
 * Adds what an online library needs on top of a local one: a server id, a public flag, the time of
 * the last update and an update interval. It also raises events around an update, a cancelable
 * BeforeUpdate, start, progress, end with a bool and error with the exception. SuspendUpdate and
 * ResumeUpdate pair up, and ScheduleUpdate can reset the schedule.
 */
using System;
using System.ComponentModel;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Requests;

namespace Lantevex.QuataTor.Common.Model.ShapeLibrary.Online
{
    public interface IOnlineShapeLibrary : IShapeLibrary
    {
        event CancelEventHandler BeforeUpdate;

        event EventHandler UpdateStart;

        event EventHandler<ProgressEventArgs> UpdateProgress;

        event EventHandler<ItemEventArgs<bool>> UpdateEnd;

        event EventHandler<ItemEventArgs<Exception>> UpdateError;

        /// <summary>
        /// The cancelable arguments carry the shape, so a handler can decide for each icon.
        /// </summary>
        event EventHandler<CancelItemEventArgs<IShape>> BeforeShapeIconDownload;

        string Id { get; }

        bool IsPublic { get; }

        DateTime LastUpdated { get; }

        int UpdateInterval { get; set; }

        void SuspendUpdate();

        void ResumeUpdate();

        void ScheduleUpdate(bool reset = false);

        /// <summary>
        /// fetch defaults to false; the request completes when the update does.
        /// </summary>
        IRequest Update(bool fetch = false);

        IRequest ValidatePassword();

        /// <summary>
        /// Copies a root category into the given library, replacing existing content when overwrite
        /// is true, and returns the new category.
        /// </summary>
        IRequest<ICategory> DownloadRootCategory(ICategory category, IShapeLibrary shapeLibrary, bool overwrite);

        IRequest AddUser(string name, string emailAddress, ShapeLibraryAccessRights accessRights);
    }
}
