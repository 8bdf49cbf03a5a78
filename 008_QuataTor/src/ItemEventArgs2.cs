using Lantevex.QuataTor.Common.Utilities;

/// <summary>
/// Encapsulates a content item.
/// </summary>
/// <seealso cref="ItemEventArgs{T}" />
internal sealed class ItemEventArgs2 : ItemEventArgs<ContentItem> {
    /// <summary>
    /// Initializes a new instance of the <see cref="ItemEventArgs2"/> class.
    /// </summary>
    /// <param name="item">The item.</param>
    public ItemEventArgs2(ContentItem item) : base(item) {
    }

    /// <summary>
    /// Gets the item.
    /// </summary>
    public ContentItem GetItem() {
        return Item;
    }
}
