/*
 * A search box that shows a grey italic placeholder while it is empty and unfocused. While empty
 * it shows a search icon, and once it holds text it shows a cancel button. The value the user
 * typed is kept in _text, apart from the text on screen, so the placeholder never appears through
 * Text. _defaultStateSetting stops OnTextChanged from copying the placeholder into _text, and
 * _writing lets Text read the inner box while its own setter runs. Escape or the cancel button
 * clear the box, and the first click or keyboard focus selects all of the text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ComponentFactory.Krypton.Toolkit;

using Resources = Lantevex.QuataTor.UI.Resources.Resources;

using Lantevex.QuataTor.Common.Localization;

internal sealed class SearchTextBox : KryptonTextBox
{
    public SearchTextBox()
    {
        buttonSearch = new ButtonSpecAny();
        // With enabled state taken from the container and no click handler, the search button
        // works as an icon only.
        buttonSearch.Enabled = ComponentFactory.Krypton.Toolkit.ButtonEnabled.Container;
        buttonSearch.Image = Resources.SearchBoxSearchIcon();

        buttonCancel = new ButtonSpecAny();
        buttonCancel.Image = Resources.SearchBoxCancelIcon();
        buttonCancel.Click += buttonCancel_Click;

        ButtonSpecs.AddRange(new[] { buttonSearch, buttonCancel });

        TextBox.MouseDown += TextBox_MouseDown;
        TextBox.GotFocus += (sender, args) =>
                            {
                                // Select-all runs here only when focus arrives with no mouse
                                // button down, such as by Tab. Mouse focus is handled in
                                // TextBox_MouseDown. Setting the flag stops that handler from
                                // selecting all of the text again on a later click.
                                if (Control.MouseButtons == MouseButtons.None)
                                {
                                    TextBox.SelectAll();
                                    _textSelected = true;
                                }
                            };
        TextBox.Leave += TextBox_Leave;
        SetDefaultTextState();
    }

    public override string Text
    {
        // While the inner box is written, Text reads the box: Mono's setter skips a value equal to Text.
        get { return _writing ? base.Text : _text; }

        set
        {
            // A value equal to the stored one is ignored, so assigning "abc" twice writes the
            // inner box only once.
            if (value != _text)
            {
                _text = value;
                _writing = true;
                try
                {
                    base.Text = _text;
                }
                finally
                {
                    _writing = false;
                }
            }
        }
    }

    public string GetDefaultText()
    {
        return _defaultText;
    }

    /// <summary>
    /// The property has a setter only, and GetDefaultText reads the value. The attributes let the
    /// designer show, serialize and localize it.
    /// </summary>
    [RefreshProperties(RefreshProperties.All), Browsable(true),
     DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Localizable(true)]
    public string DefaultText
    {
        set
        {
            if (value != _defaultText)
            {
                _defaultText = value;
                // The new placeholder is drawn at once only while the box is empty and unfocused.
                // Otherwise it appears the next time the box goes into its empty, unfocused state.
                if (String.IsNullOrEmpty(Text) && !Focused)
                    SetDefaultTextState();
            }
        }
    }

    public void ClearAndShowPlaceholder()
    {
        if (!String.IsNullOrEmpty(Text))
        {
            // Clear raises OnTextChanged, which sets _text to empty. If the box is focused it
            // stays blank so the user can type.
            Clear();
            if (!Focused)
                SetDefaultTextState();
        }
    }

    protected override void Dispose(bool disposing)
    {
        // The placeholder font was created by this control, so it is detached from the style
        // before it is disposed.
        if (disposing && StateCommon.Content.Font != null)
        {
            Font fontToDispose = StateCommon.Content.Font;
            StateCommon.Content.Font = null;
            fontToDispose.Dispose();
        }

        base.Dispose(disposing);
    }

    protected override void OnTextChanged(EventArgs e)
    {
        // While the placeholder is being written, the copy into _text is skipped and so is the
        // base event. Subscribers therefore see only real edits.
        if (!_defaultStateSetting)
        {
            // The text on screen is copied into the stored value. Typing "a" makes Text "a",
            // removes the placeholder style and shows the cancel button.
            Text = base.Text;
            if (String.IsNullOrEmpty(Text) && !Focused)
                SetDefaultTextState();
            else
            {
                ClearDefaultTextState();
                UpdateButtons();
            }
            base.OnTextChanged(e);
        }
    }

    protected override void OnGotFocus(EventArgs e)
    {
        if (String.IsNullOrEmpty(Text))
        {
            // On focus the box still shows the placeholder, so the grey style is removed and the
            // empty stored text replaces it.
            ClearDefaultTextState();

            if (base.Text != _text)
                base.Text = _text;

            UpdateButtons();
        }
        base.OnGotFocus(e);
    }

    protected override void OnLostFocus(EventArgs e)
    {
        // Resetting the flag makes the next click after focus returns select all of the text
        // again.
        _textSelected = false;
        if (String.IsNullOrEmpty(Text))
            SetDefaultTextState();
        base.OnLostFocus(e);
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // Escape is used up only when there is text to clear. Otherwise the key goes on to normal
        // processing.
        if (keyData == Keys.Escape && Text != String.Empty)
        {
            ClearAndShowPlaceholder();
            return true;
        }

        return base.ProcessCmdKey(ref msg, keyData);
    }

    private void TextBox_MouseDown(object sender, MouseEventArgs e)
    {
        if (!_textSelected)
        {
            SelectAll();
            _textSelected = true;
        }
    }

    private void TextBox_Leave(object sender, EventArgs e)
    {
        _textSelected = false;
    }

    /// <summary>
    /// Drops the placeholder's italic font and grey colour, so the text uses the palette defaults.
    /// </summary>
    private void ClearDefaultTextState()
    {
        if (StateCommon.Content.Font != null)
        {
            Font fontToDispose = StateCommon.Content.Font;
            StateCommon.Content.Font = null;
            fontToDispose.Dispose();
        }

        if (StateCommon.Content.Color1 != Color.Empty)
        {
            StateCommon.Content.Color1 = Color.Empty;
        }
    }

    private void SetDefaultTextState()
    {
        // The old font is kept and disposed only after the new italic font is in place, so the
        // style never holds a disposed font. The grey comes from the palette's disabled text
        // colour.
        Font newStateFont = StateCommon.Content.Font;
        StateCommon.Content.Font = new Font(KryptonManager.CurrentGlobalPalette.GetContentShortTextFont(PaletteContentStyle.InputControlStandalone, PaletteState.Normal), FontStyle.Italic);
        StateCommon.Content.Color1 = KryptonManager.CurrentGlobalPalette.GetContentShortTextColor1(PaletteContentStyle.InputControlStandalone, PaletteState.Disabled);
        if (newStateFont != null)
            newStateFont.Dispose();

        // The flag is cleared in finally so a failed assignment cannot leave later edits ignored.
        _defaultStateSetting = true;
        try
        {
            base.Text = GetDefaultText();
        }
        finally
        {
            _defaultStateSetting = false;
        }

        UpdateButtons();
    }

    private void UpdateButtons()
    {
        // The buttons follow the stored Text, not the text on screen, so the placeholder counts as
        // empty.
        buttonSearch.Visible = String.IsNullOrEmpty(Text);
        buttonCancel.Visible = !buttonSearch.Visible;
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {
        ClearAndShowPlaceholder();
    }

    private readonly ButtonSpecAny buttonSearch;
    private readonly ButtonSpecAny buttonCancel;
    private bool _defaultStateSetting;
    private bool _writing;
    private bool _textSelected;
    private string _text = String.Empty;
    /// <summary>
    /// The placeholder starts as a localized string until DefaultText is set.
    /// </summary>
    private string _defaultText = Strings.SearchBoxDefaultText;
}
