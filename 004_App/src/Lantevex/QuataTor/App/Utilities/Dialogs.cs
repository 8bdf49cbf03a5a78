/*
 * Shows message boxes titled with RuntimePaths.ProfileName and hands URLs to Utils.Execute;
 * neither class keeps any state.
 */
using System.Windows.Forms;
using Lantevex.QuataTor.Common.Utilities;

namespace Lantevex.QuataTor.App.Utilities
{
    /// <summary>The message boxes of this generation.</summary>
    internal static class Dialogs
    {
        internal static void ShowInfoMessage(string text) => MessageBox.Show(text, RuntimePaths.ProfileName, MessageBoxButtons.OK, MessageBoxIcon.Information);

        /// <summary>
        /// Details go below the text after a blank line, so text "Failed" with details "Timeout"
        /// shows "Failed\n\nTimeout"; null details shows the text alone.
        /// </summary>
        internal static void ShowErrorMessage(string text, string details = null) =>
            MessageBox.Show(details == null ? text : text + "\n\n" + details, RuntimePaths.ProfileName, MessageBoxButtons.OK, MessageBoxIcon.Error);

        /// <summary>
        /// Returns the button the user pressed, from the set the caller passes.
        /// </summary>
        internal static DialogResult ShowQuestionMessage(string text, MessageBoxButtons buttons) => MessageBox.Show(text, RuntimePaths.ProfileName, buttons, MessageBoxIcon.Question);
    }

    /// <summary>Opens web pages and files with the program the system associates with them (Common's Utils.Execute).</summary>
    internal static class ArrayExtremes
    {
        /// <summary>
        /// The title and text are ignored; only the url reaches Utils.Execute.
        /// </summary>
        internal static void OpenUrl(string url, string title = null, string text = null) => Utils.Execute(url);

        internal static void StartProcess(string url) => Utils.Execute(url);
    }
}
