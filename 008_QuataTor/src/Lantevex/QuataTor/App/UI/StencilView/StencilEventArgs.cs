/*
 * Event data that carries the Stencil or the StencilCategory an event concerns; each is set once
 * in the constructor and is read-only afterwards.
 */
namespace Lantevex.QuataTor.App.UI.StencilView
{
    using System;

    public class StencilEventArgs : EventArgs
    {
        public StencilEventArgs(Stencil stencil)
        {
            this.Stencil = stencil;
        }

        public Stencil Stencil { get; }
    }

    public class StencilCategoryEventArgs : EventArgs
    {
        public StencilCategoryEventArgs(StencilCategory stencilCategory)
        {
            this.StencilCategory = stencilCategory;
        }

        public StencilCategory StencilCategory { get; }
    }
}
