namespace Lantevex.QuataTor.App.UI.StencilView
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Event arguments for when a <see cref="StencilButton"/> has
    /// begun a drag operation.
    /// </summary>
    public class StencilButtonDragStartEventArgs : EventArgs
    {
        /// <summary>
        /// Kept as given; the constructor accepts null for either argument.
        /// </summary>
        private Stencil stencil;

        private Control control;

        /// <summary>
        /// Initializes a new instance of the <see cref="StencilButtonDragStartEventArgs"/> class.
        /// </summary>
        /// <param name="stencil">The <see cref="Stencil"/> that was clicked on.</param>
        /// <param name="control">The <see cref="Control"/> that the object was visually connected to.</param>
        public StencilButtonDragStartEventArgs(Stencil stencil, Control control)
        {
            // Both values are fixed at construction by private setters, so drag handlers receive a
            // stable stencil and control pair for the whole drag operation that follows.
            this.Stencil = stencil;
            this.Control = control;
        }

        /// <summary>
        /// Gets the <see cref="Stencil"/> that was clicked on.
        /// </summary>
        public Stencil Stencil
        {
            get { return this.stencil; }
            private set { this.stencil = value; }
        }

        /// <summary>
        /// Gets the <see cref="Control"/> that the object was visually connected to.
        /// </summary>
        public Control Control
        {
            get { return this.control; }
            private set { this.control = value; }
        }
    }
}
