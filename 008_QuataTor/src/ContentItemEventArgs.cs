using Lantevex.QuataTor.Common.Utilities;

/// <summary>
/// Encapsulates a content item.
/// </summary>
/// <seealso cref="ItemEventArgs{T}" />
internal sealed class ContentItemEventArgs : ItemEventArgs<ContentItem> {
    /// <summary>
    /// Initializes a new instance of the <see cref="ContentItemEventArgs"/> class.
    /// </summary>
    /// <param name="item">The item.</param>
    public ContentItemEventArgs(ContentItem item) : base(item) {
    }

    /// <summary>
    /// Gets the item.
    /// </summary>
    public ContentItem GetItem() {
        return Item;
    }
}
