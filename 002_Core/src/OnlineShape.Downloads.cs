/*
 * Per-resource flags: whether a download is running, and whether the last write changed content
 * compared with the remote version.
 */
#region Using Directives


#endregion

partial class OnlineShape
{
    #region Private Fields

    private bool _isDataUpdated;

    private bool _isDataDownloadInProgress;

    private bool _isIconDownloadInProgress;
    private bool _isIconUpdated;

    private bool _isPreviewDownloadInProgress;
    private bool _isPreviewUpdated;

    #endregion
}
