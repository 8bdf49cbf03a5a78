using System;
using Lantevex.QuataTor.SmartExtension.Interface.Controls;
using ComponentFactory.Krypton.Toolkit;
using System.Windows.Forms;

/// <summary>
/// Represents a label that can be added to a content pattern
/// </summary>
sealed class LabelAdapter : ControlBase, IDisposable, IControl, ILabel
{
    /// <summary>
    /// The label we are wrapping
    /// </summary>
    private KryptonLabel _label;

    /// <summary>
    /// Initializes a new instance of the LabelAdapter class.
    /// </summary>
    public LabelAdapter(KryptonLabel label)
    {
        // The wrapped label is required because every property forwards straight to it.
        if (label == null)
        {
            throw new ArgumentNullException("label");
        }

        this._label = label;
    }

    /// <summary>
    /// Gets or sets the margin around the label
    /// </summary>
    public Padding Margin
    {
        get
        {
            // No state is kept here; margin and text always come from the wrapped label.
            return this._label.Margin;
        }
        set
        {
            this._label.Margin = value;
        }
    }

    /// <summary>
    /// Gets or sets the text being displayed
    /// </summary>
    public string Text
    {
        get
        {
            return this._label.Text;
        }
        set
        {
            this._label.Text = value;
        }
    }
}
