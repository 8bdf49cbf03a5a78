/*
 * Wraps MessageBox.Show with the application's name as caption and a fixed icon per kind. The
 * overloads without an owner pass null, and the error overloads all end in one private method that
 * joins the message and its details.
 */
using System;
using System.Windows.Forms;
using Lantevex.QuataTor.Common;

namespace Lantevex.QuataTor.UI.Common.Utilities
{
    /// <summary>
    /// The application's message boxes, captioned with its name.
    /// </summary>
    public static class Dialogs
    {
        public static void ShowInfoMessageBox(string message)
        {
            ShowInfoMessageBox(null, message);
        }

        public static void ShowInfoMessageBox(IWin32Window owner, string message)
        {
            MessageBox.Show(owner, message, Consts.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult ShowQuestionMessageBox(IWin32Window owner, string message, MessageBoxButtons buttons)
        {
            return MessageBox.Show(owner, message, Consts.AppName, buttons, MessageBoxIcon.Question);
        }

        /// <summary>
        /// The exception's message is shown below the text; the callers log the exception.
        /// </summary>
        public static void ShowErrorMessageBox(IWin32Window owner, Exception exception, string message)
        {
            // A null exception gives empty details, so only the message is shown.
            ShowErrorMessageBox(owner, message, exception == null ? string.Empty : exception.Message);
        }

        public static void ShowErrorMessageBox(string message, string details)
        {
            ShowErrorMessageBox(null, message, details);
        }

        private static void ShowErrorMessageBox(IWin32Window owner, string message, string details)
        {
            // Details follow after one blank line, e.g. "Saving failed", a blank line, then "Disk
            // full"; with null or empty details the message stands alone.
            string text = string.IsNullOrEmpty(details) ? message : message + Environment.NewLine + Environment.NewLine + details;
            MessageBox.Show(owner, text, Consts.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
