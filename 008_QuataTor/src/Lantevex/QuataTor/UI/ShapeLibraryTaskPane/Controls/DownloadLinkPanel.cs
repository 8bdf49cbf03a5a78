/*
 * The strip's look and height depend on a single path, ApplyState. It runs at construction, on
 * every real change of Expanded, and whenever the styler raises RepaintRequested. ApplyState hands
 * the link, the button and the current flag to the styler, then sets the height from the link's
 * preferred height. ExpandedChanged is raised after the new state has been applied, so listeners
 * already see the resized strip.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using ComponentFactory.Krypton.Toolkit;

namespace Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls
{
    /// <summary>
    /// The "download more shapes" strip under a local library: a link that raises Click and a
    /// button that expands or collapses the strip, both styled by LinkLabelStyler.
    /// </summary>
    internal sealed class DownloadLinkPanel : UserControl
    {
        private readonly KryptonLinkLabel link = new KryptonLinkLabel();
        private readonly KryptonButton expandButton = new KryptonButton();
        private readonly LinkLabelStyler styler = new LinkLabelStyler();
        /// <summary>
        /// Starts true, so the first ApplyState in the constructor styles the strip as expanded.
        /// </summary>
        private bool expanded = true;

        public DownloadLinkPanel()
        {
            link.Dock = DockStyle.Fill;
            link.AutoSize = false;
            // Forwards the inner link's click as the panel's own Click, so listeners subscribe on
            // the panel and never touch the link.
            link.LinkClicked += (s, e) => OnClick(e);
            expandButton.Dock = DockStyle.Right;
            expandButton.Width = 24;
            expandButton.Click += (s, e) => Expanded = !Expanded;
            // The Fill-docked link is added before the right-docked button, so dock layout places
            // the 24-pixel button first and the link takes the remaining width.
            Controls.Add(link);
            Controls.Add(expandButton);
            // Re-applies the current state whenever the styler asks, so both controls match it
            // again.
            styler.RepaintRequested += (s, e) => ApplyState();
            ApplyState();
        }

        public event EventHandler ExpandedChanged;

        public bool Expanded
        {
            get { return expanded; }
            set
            {
                // Setting the same value does nothing: no restyling and no ExpandedChanged.
                if (value != expanded)
                {
                    expanded = value;
                    ApplyState();
                    if (ExpandedChanged != null)
                    {
                        ExpandedChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Text is stored in the link's own text, not in the UserControl; Browsable makes it show
        /// in the designer.
        /// </summary>
        [Browsable(true)]
        public override string Text
        {
            get { return link.Values.Text; }
            set { link.Values.Text = value; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The styler belongs to this panel, so it is released here; base.Dispose releases
                // the child controls.
                styler.Dispose();
            }
            base.Dispose(disposing);
        }

        private void ApplyState()
        {
            styler.ApplyLinkState(link, expandButton, expanded);
            // For example, a preferred link height of 20 with 3 pixels of padding above and below
            // gives a height of 26.
            Height = link.PreferredSize.Height + Padding.Vertical;
        }
    }
}
