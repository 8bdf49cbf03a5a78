namespace Lantevex.QuataTor.App.UI.StencilView.Model
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Threading;

    /// <summary>A stencil: a named, tagged icon in a category.</summary>
    public interface IStencil
    {
        string Name { get; set; }
        Image Icon { get; }
        IEnumerable<string> Tags { get; }
        IStencilCategory Category { get; }

        event EventHandler NameChanged;
        event EventHandler IconChanged;
        event EventHandler TagsChanged;
    }

    /// <summary>A category of stencils; a user-defined one can be edited.</summary>
    public interface IStencilCategory
    {
        string Name { get; set; }
        bool IsUserDefined { get; }
        bool IsEditable { get; }
        IEnumerable<IStencil> Stencils { get; }

        event EventHandler NameChanged;
        event EventHandler IsUserDefinedChanged;
        event EventHandler<StencilEventArgs> StencilAdded;
        event EventHandler<StencilEventArgs> StencilRemoved;

        void RemoveStencil(IStencil stencil);
    }

    /// <summary>The categories the stencil view shows; its events come on any thread and are sent to SynchronizationContext.</summary>
    public interface IStencilManager
    {
        object SyncRoot { get; }
        IEnumerable<IStencilCategory> Categories { get; }
        SynchronizationContext SynchronizationContext { get; }

        event EventHandler<StencilCategoryEventArgs> CategoryAdded;
        event EventHandler<StencilCategoryEventArgs> CategoryRemoved;

        IStencilCategory AddCategory(bool isUserDefined);
        void RemoveCategory(IStencilCategory category);
    }
}
