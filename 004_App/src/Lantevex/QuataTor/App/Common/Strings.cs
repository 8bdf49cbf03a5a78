/*
 * Constant English texts for the licence dialogs and the stencil view's context menu. Being const,
 * each value is copied into every caller when it is compiled. Every menu caption is paired with a
 * tooltip of the same name plus _ToolTip.
 */
namespace Lantevex.QuataTor.App.Common
{
    /// <summary>Texts of the licence dialogs and of the stencil view's menus.</summary>
    internal static class Strings
    {
        internal const string Lifetime = "Lifetime";
        /// <summary>
        /// Versions 1 and 2 share one text, while version 3 and the absence of a version have their
        /// own.
        /// </summary>
        internal const string AddInVersion12 = "versions 1 and 2";
        internal const string AddInVersion3 = "version 3";
        internal const string AddInVersionNone = "no version";
        internal const string LicenseKey_RestoreCompleted = "Your licence has been restored.";
        internal const string LicenseKey_RestoreProblem_ServerConnectionProblem = "The licence server could not be reached. Please check your connection and try again.";
        internal const string LicenseKey_RestoreProblem_ServerException = "The licence server could not restore this licence key.";
        /// <summary>
        /// Begins with a space and ends with a question, so it reads as a follow-on when joined
        /// after one of the problem messages around it, each of which ends with a full stop.
        /// </summary>
        internal const string LicenseKey_RestoreProblem_VisitOnlineShop = " Do you want to visit the online shop?";
        internal const string LicenseKey_RestoreProblem_Unknown = "The licence could not be restored. Please check the user name and the licence key.";
        /// <summary>
        /// A new menu entry needs both constants, the caption and its _ToolTip partner, named
        /// alike.
        /// </summary>
        internal const string ItemContextMenu_Add = "Add Stencil";
        internal const string ItemContextMenu_Add_ToolTip = "Adds the selected shapes as a stencil";
        internal const string ItemContextMenu_Update = "Update Stencil";
        internal const string ItemContextMenu_Update_ToolTip = "Replaces the stencil with the selected shapes";
        internal const string ItemContextMenu_Rename = "Rename";
        internal const string ItemContextMenu_Rename_ToolTip = "Renames the item";
        internal const string ItemContextMenu_Delete = "Delete";
        internal const string ItemContextMenu_Delete_ToolTip = "Deletes the item";
        internal const string ItemContextMenu_AddCategory = "Add Category";
        internal const string ItemContextMenu_AddCategory_ToolTip = "Adds a new category";
        internal const string ItemContextMenu_Import = "Import Stencils";
        internal const string ItemContextMenu_Import_ToolTip = "Imports a category of stencils";
        internal const string ItemContextMenu_Properties = "Properties";
        internal const string ItemContextMenu_Properties_ToolTip = "Shows the item's properties";
        internal const string ItemContextMenu_Export = "Export Category";
        internal const string ItemContextMenu_Export_ToolTip = "Exports the category's stencils";
    }
}
