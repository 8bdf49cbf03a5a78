/*
 * Rows are built through GridDialog, and the rights box is filled from the static rights array in
 * the same order. A selected index therefore maps straight back to a ShapeLibraryAccessRights
 * value. OK no longer closes the dialog; it calls AddUser, which starts the library's AddUser
 * request asynchronously. Both outcomes are handed back through
 * ControlUtils.ExecuteThreadSafeAsync on this form. ShapeLibrary must be set before OK is clicked.
 */
using System;
using System.Windows.Forms;

using ComponentFactory.Krypton.Toolkit;

using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Online;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.UI.Common.Utilities;

namespace Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls.Forms
{
    /// <summary>
    /// Invites a person by name and email address into the shape library with the chosen rights.
    /// OK is enabled once a name and a valid address are entered.
    /// </summary>
    internal sealed class AddUserForm : GridDialog
    {
        /// <summary>
        /// Holds the values in Enum.GetValues order. The combo box items are added in the same
        /// order, so an index in one is the index in the other.
        /// </summary>
        private static readonly ShapeLibraryAccessRights[] rights = (ShapeLibraryAccessRights[])Enum.GetValues(typeof(ShapeLibraryAccessRights));

        private readonly KryptonTextBox nameBox = new KryptonTextBox();
        private readonly KryptonTextBox emailBox = new KryptonTextBox();
        private readonly KryptonComboBox rightsBox = new KryptonComboBox();
        private readonly KryptonLabel statusLabel = new KryptonLabel();

        public AddUserForm()
            : base(Strings.AddUserDialogTitle)
        {
            KryptonWrapLabel body = new KryptonWrapLabel();
            body.Text = Strings.AddUserBody;
            AddRow(null, body);
            AddRow(Strings.AddUserNameLabel, nameBox);
            AddRow(Strings.AddUserEmailAddressLabel, emailBox);
            AddRow(Strings.AccessRightsLabel, rightsBox);
            AddRow(null, statusLabel);

            rightsBox.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (ShapeLibraryAccessRights value in rights)
            {
                rightsBox.Items.Add(AccessRightsText.ToDisplayText(value));
            }
            // Preselects the first rights value. DropDownList allows only listed items, so the
            // user cannot type a value with no index.
            rightsBox.SelectedIndex = 0;

            OkButton.Text = Strings.AddUserButton;
            // None keeps a click on OK from closing the dialog; only the success callback sets
            // DialogResult.
            OkButton.DialogResult = DialogResult.None;
            // UpdateOkButton runs only on text changes, so the button stays disabled until the
            // user types.
            OkButton.Enabled = false;
            OkButton.Click += (s, e) => AddUser();
            nameBox.TextChanged += (s, e) => UpdateOkButton();
            emailBox.TextChanged += (s, e) => UpdateOkButton();
        }

        public IOnlineShapeLibrary ShapeLibrary { get; set; }

        private void UpdateOkButton()
        {
            // Both values are trimmed. A name of only spaces counts as empty, and an address with
            // spaces around it is checked without them.
            OkButton.Enabled = nameBox.Text.Trim().Length > 0 && Utils.IsValidEmailAddress(emailBox.Text.Trim());
        }

        /// <summary>
        /// Sends the invitation; success is confirmed and closes the dialog, a failure is reported
        /// and leaves it open.
        /// </summary>
        private void AddUser()
        {
            // Disabled while the request is pending so the invitation cannot be sent twice.
            OkButton.Enabled = false;
            statusLabel.Text = Strings.AddUserStatus;
            // Sends the same trimmed values that UpdateOkButton checked, with the rights taken
            // from the array by the combo box index.
            ShapeLibrary.AddUser(nameBox.Text.Trim(), emailBox.Text.Trim(), rights[rightsBox.SelectedIndex]).ExecuteAsync(
                () => ControlUtils.ExecuteThreadSafeAsync(this, () =>
                {
                    Dialogs.ShowInfoMessageBox(this, Strings.AddUserSuccess);
                    // Runs after the info box is dismissed; setting DialogResult closes the modal
                    // dialog.
                    DialogResult = DialogResult.OK;
                }),
                ex => ControlUtils.ExecuteThreadSafeAsync(this, () =>
                {
                    statusLabel.Text = string.Empty;
                    // Re-enables OK through the same validation instead of unconditionally, so
                    // edits made meanwhile are respected.
                    UpdateOkButton();
                    Dialogs.ShowErrorMessageBox(this, ex, Strings.AddUserFailure);
                }));
        }
    }
}
