using System;
using System.Collections.Generic;

namespace Lantevex.QuataTor.Common.Utilities.PropertyEvents
{
    /// <summary>Event data naming the properties that changed.</summary>
    public class PropertiesChangedEventArgs<T> : EventArgs
    {
        public PropertiesChangedEventArgs(IEnumerable<T> properties)
        {
            // Stores the sequence as passed; a lazy one is evaluated again by each reader.
            Properties = properties;
        }

        public IEnumerable<T> Properties { get; }
    }
}
