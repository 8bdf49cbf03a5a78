using System;

/// <summary>
/// Encapsulates a content item.
/// </summary>
/// <seealso cref="System.EventArgs" />
internal sealed class ItemEventArgs2 : EventArgs {
    private ContentItem item;

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemEventArgs2"/> class.
    /// </summary>
    /// <param name="item">The item.</param>
    public ItemEventArgs2(ContentItem item) {
        // The setter is protected and the class sealed, so the item is fixed once constructed.
        SetItem(item);
    }

    /// <summary>
    /// Gets the item.
    /// </summary>
    public ContentItem GetItem() {
        return item;
    }

    /// <summary>
    /// Sets the item.
    /// </summary>
    /// <param name="item">The item.</param>
    protected void SetItem(ContentItem item) {
        this.item = item;
    }
}
