/*
 * Each setter of Image, Zoom and ImageOpacity stores its value and calls UpdateForm. UpdateForm
 * sizes the window to the image size times the zoom, copies the opacity to the window, and
 * invalidates it. OnPaint then stretches the image over the whole client area, so the stretch is
 * exactly the zoom. A nesting counter lets callers group several setters: UpdateForm returns early
 * while it is above zero, and the ResumeUpdateForm that brings it back to zero runs the deferred
 * update.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls.DragDrop
{
    /// <summary>
    /// Borderless top-most window that shows the dragged shape's preview at a zoom and an opacity.
    /// Changes made between SuspendUpdateForm and ResumeUpdateForm are applied once.
    /// </summary>
    internal sealed class DragForm : Form
    {
        private Image image;
        private float zoom = 1f;
        private float imageOpacity = 1f;
        /// <summary>
        /// Nesting depth of SuspendUpdateForm calls; at 0, every setter updates the window at once.
        /// </summary>
        private int suspendCount;

        public DragForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            // All painting happens in OnPaint, through a back buffer, with no separate background
            // erase.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
        }

        public Image Image
        {
            get { return image; }
            set { image = value; UpdateForm(); }
        }

        public float Zoom
        {
            get { return zoom; }
            set { zoom = value; UpdateForm(); }
        }

        public float ImageOpacity
        {
            get { return imageOpacity; }
            set { imageOpacity = value; UpdateForm(); }
        }

        /// <summary>
        /// Showing this window does not activate it, so focus stays where it was during the drag.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        public void SuspendUpdateForm()
        {
            suspendCount++;
        }

        public void ResumeUpdateForm()
        {
            // A Resume with no matching Suspend is ignored. After two Suspends, the first Resume
            // leaves the count at 1 and does nothing; the second brings it to 0 and updates.
            if (suspendCount > 0 && --suspendCount == 0)
            {
                UpdateForm();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (image != null)
            {
                // With no image, nothing is drawn.
                e.Graphics.DrawImage(image, ClientRectangle);
            }
        }

        private void UpdateForm()
        {
            if (suspendCount > 0)
            {
                return;
            }

            if (image != null)
            {
                // Example: a 200x100 image at zoom 0.5 gives 100x50. The cast truncates, so at
                // zoom 0.001 both sides become 0 and are clamped to 1. With a null image the size
                // is left as it was, but the opacity is still applied.
                Size = new Size(Math.Max(1, (int)(image.Width * zoom)), Math.Max(1, (int)(image.Height * zoom)));
            }
            Opacity = imageOpacity;
            Invalidate();
        }
    }
}
