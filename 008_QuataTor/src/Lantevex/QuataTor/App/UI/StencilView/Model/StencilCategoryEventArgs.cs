namespace Lantevex.QuataTor.App.UI.StencilView.Model
{
    using System;

    /// <summary>
    /// Event arguments for <see cref="IStencilCategory"/> events.
    /// </summary>
    public class StencilCategoryEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the category reference as given; the constructor does not check it for null, so
        /// handlers should not assume one is present.
        /// </summary>
        private IStencilCategory stencilCategory;

        /// <summary>
        /// Initializes a new instance of the <see cref="StencilCategoryEventArgs"/> class.
        /// </summary>
        /// <param name="stencilCategory">The stencil category that these events belong to.</param>
        public StencilCategoryEventArgs(IStencilCategory stencilCategory)
        {
            this.StencilCategory = stencilCategory;
        }

        /// <summary>
        /// Gets the stencil category that these events belong to.
        /// </summary>
        public IStencilCategory StencilCategory
        {
            get { return this.stencilCategory; }
            private set { this.stencilCategory = value; }
        }
    }
}
