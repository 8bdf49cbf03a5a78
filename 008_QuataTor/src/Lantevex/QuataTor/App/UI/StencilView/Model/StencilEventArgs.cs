namespace Lantevex.QuataTor.App.UI.StencilView.Model
{
    using System;

    /// <summary>
    /// Event arguments for <see cref="IStencil"/> events.
    /// </summary>
    public class StencilEventArgs : EventArgs
    {
        private IStencil stencil;

        /// <summary>
        /// Initializes a new instance of the <see cref="StencilEventArgs"/> class.
        /// </summary>
        /// <param name="stencil">The stencil that these events belong to.</param>
        public StencilEventArgs(IStencil stencil)
        {
            // Stored as passed, including null; the setter is private, so the stencil cannot
            // change after construction.
            this.Stencil = stencil;
        }

        /// <summary>
        /// Gets the stencil that these events belong to.
        /// </summary>
        public IStencil Stencil
        {
            get { return this.stencil; }
            private set { this.stencil = value; }
        }
    }
}
