/*
 * A Krypton text box that shows a grey italic placeholder, DefaultText, while it is empty and
 * unfocused. It keeps the user's real text separately in oldText, so Text never returns the
 * placeholder. InitializeDefaultText writes the placeholder into the base control under the
 * updatingValue guard. PrepareForEditing, run on focus, removes the placeholder styling and puts
 * the real text back. A disabled search icon and a clickable cancel icon swap visibility depending
 * on whether the real text is empty, and the cancel icon and Escape both clear the box.
 */
namespace Lantevex.QuataTor.App.UI.StencilView
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using ComponentFactory.Krypton.Toolkit;
    using Lantevex.QuataTor.App.UI.Properties;

    /// <summary>
    /// A text box with support for default text.
    /// </summary>
    public class SearchBox : KryptonTextBox
    {
        /// <summary>
        /// Shown only while the real text is empty; it is disabled, so it serves as an indicator
        /// rather than a button.
        /// </summary>
        private ButtonSpecAny searchIcon;
        /// <summary>
        /// Shown only while there is real text; clicking it clears the box through ClearSearch.
        /// </summary>
        private ButtonSpecAny cancelIcon;
        /// <summary>
        /// Becomes true once all text has been selected for the current focus, and is reset on
        /// Leave and on lost focus so the next focus selects again.
        /// </summary>
        private bool seenFocus;
        /// <summary>
        /// True only while the placeholder is being written into base.Text, so that OnTextChanged
        /// ignores that write.
        /// </summary>
        private bool updatingValue;
        /// <summary>
        /// Holds the user's real text, whereas base.Text may be showing the placeholder.
        /// </summary>
        private string oldText = string.Empty;
        private string defaultText = "Search";

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchBox"/> class.
        /// </summary>
        public SearchBox()
        {
            this.searchIcon = new ButtonSpecAny
                                  {
                                      Enabled = ButtonEnabled.False,
                                      Image = Resources.icon_searchbox_default
                                  };

            this.cancelIcon = new ButtonSpecAny { Image = Resources.icon_searchbox_close };
            this.cancelIcon.Click += this.CancelIcon_Click;

            this.ButtonSpecs.AddRange(new[] { this.searchIcon, this.cancelIcon });
            this.TextBox.MouseDown += this.PreTextBox_MouseDown;
            this.TextBox.GotFocus += this.PreTextBox_GotFocus;
            this.TextBox.Leave += this.PreTextBox_Leave;
            // Starts with empty real text, so the placeholder and the icon visibility are set up
            // for an empty box.
            this.Text = string.Empty;

            this.InitializeDefaultText();
        }

        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The content font is a Font this class creates in InitializeDefaultText, so it is
                // disposed here along with the control.
                if (this.StateCommon.Content.Font != null)
                    this.StateCommon.Content.Font.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Clears the text box.
        /// </summary>
        public void ClearSearch()
        {
            this.Clear();

            // When the box is focused it stays empty for typing; otherwise the placeholder is
            // shown at once, because no later lost-focus event will restore it.
            if (!this.Focused)
                this.InitializeDefaultText();
        }

        private void PreTextBox_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the first mouse press after gaining focus selects everything; later presses in
            // the same focus are left alone.
            if (!this.seenFocus)
            {
                this.SelectAll();
                this.seenFocus = true;
            }
        }

        private void PreTextBox_GotFocus(object sender, EventArgs e)
        {
            // Focus that arrives with no mouse button held, for example by Tab, selects all text
            // here; focus gained by a mouse press leaves selection to the MouseDown handler.
            if (Control.MouseButtons == MouseButtons.None)
            {
                this.TextBox.SelectAll();
                this.seenFocus = true;
            }
        }

        private void PreTextBox_Leave(object sender, EventArgs e)
        {
            this.seenFocus = false;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            // The placeholder is removed before the base raises GotFocus, so handlers see the real
            // text in normal styling.
            this.PrepareForEditing();
            base.OnGotFocus(e);
        }

        /// <summary>
        /// Gets or sets the text currently in the text box.
        /// </summary>
        public override string Text
        {
            get
            {
                // Returns the real text, never the placeholder: while "Search" is displayed, Text
                // is still "".
                return this.oldText;
            }
            set
            {
                this.oldText = value;
                // Writing base.Text goes through OnTextChanged, which copies the same value back
                // into oldText and refreshes the icons.
                base.Text = this.oldText;
            }
        }

        /// <summary>
        /// Gets or sets the default text displayed in the text box when the user is not editing.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [RefreshProperties(RefreshProperties.All)]
        [Browsable(true)]
        [Localizable(true)]
        public string DefaultText
        {
            get
            {
                return this.defaultText;
            }
            set
            {
                this.defaultText = value;
                // Reapplies the placeholder so that a new DefaultText is visible at once when the
                // box holds no real text.
                if (this.Text == string.Empty)
                    this.InitializeDefaultText();
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Placeholder writes are skipped entirely, so oldText keeps the real text and
            // subscribers receive no TextChanged for the placeholder.
            if (!this.updatingValue)
            {
                this.oldText = base.Text;
                this.UpdateButtons();
                base.OnTextChanged(e);
            }
        }

        private void UpdateButtons()
        {
            // Exactly one of the two icons is visible at any time.
            this.cancelIcon.Visible = this.Text != string.Empty;
            this.searchIcon.Visible = this.Text == string.Empty;
        }

        private void InitializeDefaultText()
        {
            // Update the colors and font
            if (this.StateCommon.Content.Font != null)
                this.StateCommon.Content.Font.Dispose();

            // The previous font is disposed just above, so each call replaces the italic font
            // rather than accumulating fonts; the colour is the palette's disabled label colour,
            // which gives the greyed look.
            this.StateCommon.Content.Font =
                new Font(
                    KryptonManager.CurrentGlobalPalette.GetContentShortTextFont(PaletteContentStyle.LabelNormalPanel,
                                                                                PaletteState.Normal),
                    FontStyle.Italic);

            this.StateCommon.Content.Color1 =
                KryptonManager.CurrentGlobalPalette.GetContentShortTextColor1(PaletteContentStyle.LabelNormalPanel,
                                                                              PaletteState.Disabled);

            // The try/finally always resets the guard, even if setting the text throws, so later
            // real edits are not ignored.
            this.updatingValue = true;
            try
            {
                base.Text = this.DefaultText;
            }
            finally
            {
                this.updatingValue = false;
            }

            // Update the buttons
            this.UpdateButtons();
        }

        /// <summary>
        /// Undoes InitializeDefaultText by dropping the italic font and grey colour overrides, then
        /// swaps the placeholder in base.Text for the real text, so "Search" becomes "" or the
        /// previously typed query.
        /// </summary>
        private void PrepareForEditing()
        {
            // Set the values back to their defaults
            if (this.StateCommon.Content.Font != null)
            {
                this.StateCommon.Content.Font.Dispose();
                this.StateCommon.Content.Font = null;
            }

            if (this.StateCommon.Content.Color1 != Color.Empty)
                this.StateCommon.Content.Color1 = Color.Empty;

            // Make sure the edit is showing the right text
            if (base.Text != this.Text)
                base.Text = this.Text;

            // Update the buttons
            this.UpdateButtons();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            // Reset so that the next focus selects all text again.
            this.seenFocus = false;

            // Change the color of the text to indicate it is not actually the contents
            if (this.Text == string.Empty)
                this.InitializeDefaultText();

            base.OnLostFocus(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape is the same as clicking the x
            if (e.KeyData == Keys.Escape)
                this.ClearSearch();

            // The base control still receives Escape after the box has been cleared.
            base.OnKeyDown(e);
        }

        private void CancelIcon_Click(object sender, EventArgs e)
        {
            this.ClearSearch();
        }
    }
}
