/*
 * Keeps the label's width as laid out and sets its height to what the wrapped text needs,
 * recomputing after every text or size change. AutoSize is switched off in the constructor and
 * hidden from the designer and property grid, so it stays off.
 */
using System;
using System.ComponentModel;

using ComponentFactory.Krypton.Toolkit;

sealed class AutoSizeWrapLabel : KryptonWrapLabel
{
  public AutoSizeWrapLabel()
  {
    this.AutoSize = false;
  }

  protected override void OnSizeChanged(EventArgs e)
  {
    base.OnSizeChanged(e);

    this.ResizeToFitText();
  }

  protected override void OnTextChanged(EventArgs e)
  {
    base.OnTextChanged(e);

    this.ResizeToFitText();
  }

  protected void ResizeToFitText()
  {
    // The zero height in the proposed size leaves the current width as the only constraint, so the
    // returned height is the wrapped text's height.
    var preffered = this.GetPreferredSize(new System.Drawing.Size(this.Width, 0));

    this.Height = preffered.Height;
  }

  [DefaultValue(false)]
  [EditorBrowsable(EditorBrowsableState.Never)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [Browsable(false)]
  public override bool AutoSize
  {
    get { return base.AutoSize; }
    set {  base.AutoSize = value; }
  }
}
