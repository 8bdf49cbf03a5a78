using System;
using System.Collections.Generic;

namespace Lantevex.QuataTor.App.Common.Utilities
{
    /// <summary>An item a search text is matched against.</summary>
    public interface IFilterable
    {
        IEnumerable<string> FilterStrings { get; }

        event EventHandler FilterStringsChanged;
    }
}
