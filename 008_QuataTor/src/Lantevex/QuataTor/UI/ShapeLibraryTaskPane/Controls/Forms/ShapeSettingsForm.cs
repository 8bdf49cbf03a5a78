/*
 * A GridDialog prefilled with the given name and tags; after OK the caller reads both back
 * trimmed, and the form neither splits nor checks the tags.
 */
using ComponentFactory.Krypton.Toolkit;

using Lantevex.QuataTor.Common.Localization;

namespace Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls.Forms
{
    /// <summary>
    /// Edits a shape's name and its comma-separated search tags.
    /// </summary>
    internal sealed class ShapeSettingsForm : GridDialog
    {
        private readonly KryptonTextBox nameBox = new KryptonTextBox();
        private readonly KryptonTextBox tagsBox = new KryptonTextBox();

        public ShapeSettingsForm(string name, string tags)
            : base(Strings.ShapeSettingsDialogTitle)
        {
            nameBox.Text = name;
            tagsBox.Text = tags;
            AddRow(Strings.NameLabel, nameBox);
            AddRow(Strings.TagsLabel, tagsBox);
        }

        /// <summary>
        /// A name of only spaces comes back empty, which ShowShapeSettings treats as keeping the
        /// old name.
        /// </summary>
        public string GetShapeName() { return nameBox.Text.Trim(); }
        public string GetTags() { return tagsBox.Text.Trim(); }
    }
}
