/*
 * The OK button is hidden, so the dialog ends only through Cancel or an event from the view. An
 * added item sets DialogResult to OK and a showing-message request sets it to Cancel, and either
 * closes a modal dialog. The public methods pass handlers and the account manager straight to the
 * view, so callers get the same events that close the form.
 */
using System;
using System.Windows.Forms;

using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Online;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Core.Account;

namespace Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls.Forms
{
    /// <summary>
    /// A dialog around SharedShapesView; it closes once a library has been added, or when the view
    /// asks for the account dialog.
    /// </summary>
    internal sealed class AddOnlineLibraryForm : GridDialog
    {
        private readonly SharedShapesView view = new SharedShapesView();

        public AddOnlineLibraryForm(IOnlineShapeLibraryCollection onlineShapeLibraries)
            : base(Strings.AddOnlineShapeLibraryDialogTitle)
        {
            OkButton.Visible = false;
            view.AutoSize = true;
            view.SetOnlineShapeLibraries(onlineShapeLibraries);
            view.AddItemAddedHandler((s, e) => DialogResult = DialogResult.OK);
            view.AddShowingMessageHandler((s, e) => DialogResult = DialogResult.Cancel);
            // With a null label, the view spans both grid columns of the dialog.
            AddRow(null, view);
        }

        public void AddItemAddedHandler(EventHandler<ItemEventArgs<IOnlineShapeLibrary>> handler) { view.AddItemAddedHandler(handler); }
        public void AddShowingMessageHandler(EventHandler handler) { view.AddShowingMessageHandler(handler); }
        public void SetAccountManager(IAccountManager accountManager) { view.SetAccountManager(accountManager); }
    }
}
