/*
 * A GridDialog with three rows: an editable name, a read-only id, and a label that shows the
 * rights as display text. Callers fill it through the setters before showing it and read the
 * trimmed name back afterwards. The form itself never touches a library.
 */
using ComponentFactory.Krypton.Toolkit;

using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;

namespace Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls.Forms
{
    /// <summary>
    /// Shows a shared library's name, id and the user's rights; the name can be edited unless the
    /// library is read-only.
    /// </summary>
    internal sealed class LibraryPropertiesForm : GridDialog
    {
        private readonly KryptonTextBox nameBox = new KryptonTextBox();
        private readonly KryptonTextBox idBox = new KryptonTextBox();
        private readonly KryptonLabel rightsLabel = new KryptonLabel();

        public LibraryPropertiesForm()
            : base(Strings.ShapeLibrarySettingsDialogTitle)
        {
            // The id can be seen and selected but never edited.
            idBox.ReadOnly = true;
            AddRow(Strings.NameLabel, nameBox);
            AddRow(Strings.ShapeLibrarySettingsIdLabel, idBox);
            AddRow(Strings.AccessRightsLabel, rightsLabel);
        }

        /// <summary>
        /// Trimmed, so a name of only spaces comes back empty; the caller decides what that means.
        /// </summary>
        public string GetLibraryName() { return nameBox.Text.Trim(); }
        public void SetLibraryName(string value) { nameBox.Text = value; }
        public void SetLibraryId(string value) { idBox.Text = value; }
        public void SetLibraryAccessRights(ShapeLibraryAccessRights value) { rightsLabel.Text = AccessRightsText.ToDisplayText(value); }
        /// <summary>
        /// Affects only the name box; the id box is read-only regardless.
        /// </summary>
        public void SetIsLibraryReadOnly(bool value) { nameBox.ReadOnly = value; }
    }
}
