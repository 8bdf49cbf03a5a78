/*
 * Label widget whose measuring and drawing are delegated to an ITextRenderer owner. On update it
 * sets its height to the owner's measured text height for the current width, then runs the base
 * update. Painting draws the text within the display bounds.
 */
using System;
using System.Windows.Forms;
using Lantevex.QuataTor.UI.Common.Controls;

sealed class ShapeLabelElement : WidgetBase
{
    private ITextRenderer owner;
    private string text = string.Empty;

    public ShapeLabelElement(ContentItem item, ITextRenderer owner) : base(item)
    {
        if (owner == null)
        {
            throw new ArgumentNullException("owner");
        }

        this.owner = owner;
    }

    public string GetLabelText()
    {
        return text;
    }

    public void SetLabelText(string value)
    {
        text = value;
    }

    protected override void OnUpdate()
    {
        SetHeight(owner.MeasureTextHeight(rect.Width, text));
        base.OnUpdate();
    }

    protected override void OnPaintContent(PaintEventArgs e)
    {
        owner.DrawText(GetDisplayBounds(), e, text);
    }
}
