using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.PowerPoint;
using Lantevex.QuataTor.Common.Utilities;

/// <summary>
/// Provides access to existing <see cref="ShapeDataStore"/> objects and creates new objects.
/// </summary>
internal sealed class ShapeItemCache
{
    #region Private Fields

    /// <summary>
    /// Maps each shape id to its data object. It always holds the same items as _recentItems, up to
    /// the 50 most recent.
    /// </summary>
    private readonly Dictionary<string, ShapeDataStore> _itemMap = new Dictionary<string, ShapeDataStore>();
    /// <summary>
    /// Most recently used items are at the front, and eviction takes items from the back.
    /// </summary>
    private readonly LinkedList<ShapeDataStore> _recentItems = new LinkedList<ShapeDataStore>();

    #endregion

    #region Implementation - Public

    /// <summary>
    /// Constructor.
    /// </summary>
    public ShapeItemCache()
    {
    }

    /// <summary>
    /// Gets the <see cref="ShapeDataStore"/> for a given PowerPoint <see cref="Shape"/>.
    /// </summary>
    /// <param name="shape">PowerPoint shape.</param>
    /// <returns><see cref="ShapeDataStore"/> or <see langword="null"/>.</returns>
    public ShapeDataStore GetOrCreateItem(Shape shape)
    {
        ShapeDataStore item = null;

        string itemId = null;
        Tags tags = shape.Tags;
        try
        {
            // The id comes from the shape's tags. A shape that was never seen before, or whose
            // item was evicted, misses in the map and falls through to creation.
            itemId = tags[ShapeDataStore.ShapeControlIdKey];
        }
        finally
        {
            ComHelper.ReleaseComObject(tags);
        }

        // Try to find item in item list.
        if (itemId != null && _itemMap.TryGetValue(itemId, out item))
        {
            // "Temporarily" remove the item from the list...
            _recentItems.Remove(item);
            // ...and add it to the beginning of the list.
            _recentItems.AddFirst(item);
        }
        // Lookups that miss build a new item from the shape. A null result leaves the tags
        // untouched and returns null.
        if (item == null)
        {
            // Try to create a new item.
            if (shape.Type == Microsoft.Office.Core.MsoShapeType.msoGroup)
                item = GroupShapeData.FromShape(shape);
            else
                item = PlainShapeItem.FromShape(shape);

            if (item != null)
            {
                // Store item id in tags.
                itemId = Guid.NewGuid().ToString("N");
                tags = shape.Tags;
                try
                {
                    // Deleting before adding leaves exactly one id tag, even if the shape already
                    // carried a stale one.
                    tags.Delete(ShapeDataStore.ShapeControlIdKey);
                    tags.Add(ShapeDataStore.ShapeControlIdKey, itemId);
                }
                finally
                {
                    ComHelper.ReleaseComObject(tags);
                }

                // Add to list of items.
                if (!_itemMap.ContainsKey(itemId))
                {
                    _itemMap.Add(itemId, item);
                    _recentItems.AddFirst(item);
                    item.AddChangedHandler(new EventHandler(ShapeDataStore_Changed));
                    // Limit the item list's size.
                    if (_recentItems.Count > 50)
                    {
                        // Remove oldest item.
                        KeyValuePair<string, ShapeDataStore> oldestItem = System.Linq.Enumerable.FirstOrDefault(_itemMap, m => m.Value == _recentItems.Last.Value);
                        oldestItem.Value.RemoveChangedHandler(new EventHandler(ShapeDataStore_Changed));
                        _itemMap.Remove(oldestItem.Key);
                        _recentItems.RemoveLast();
                    }
                }
            }
        }
        return item;
    }

    /// <summary>
    /// Gets the <see cref="PlainShapeItem"/> for a given PowerPoint <see cref="Shape"/>.
    /// </summary>
    /// <param name="shape">PowerPoint shape.</param>
    /// <returns><see cref="PlainShapeItem"/> or <see langword="null"/>.</returns>
    public PlainShapeItem GetPlainItem(Shape shape)
    {
        return GetOrCreateItem(shape) as PlainShapeItem;
    }

    /// <summary>
    /// Gets a <see cref="GroupShapeData"/> for a given PowerPoint <see cref="Shape"/>.
    /// </summary>
    /// <param name="shape">PowerPoint shape.</param>
    /// <returns><see cref="GroupShapeData"/> or <see langword="null"/>.</returns>
    public GroupShapeData GetGroupItem(Shape shape)
    {
        return GetOrCreateItem(shape) as GroupShapeData;
    }

    #endregion Implementation - Public

    #region Implementation - Auxiliary

    /// <summary>
    /// Removes a changed <see cref="ShapeDataStore"/> from internal lists.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Event arguments.</param>
    private void ShapeDataStore_Changed(object sender, EventArgs e)
    {
        ShapeDataStore item = sender as ShapeDataStore;
        if (item != null)
        {
            KeyValuePair<string, ShapeDataStore> removedItem = System.Linq.Enumerable.FirstOrDefault(_itemMap, m => m.Value == item);
            // FirstOrDefault returns a default pair when no entry matches. Comparing the values
            // filters that case out.
            if (removedItem.Value == item)
            {
                _itemMap.Remove(removedItem.Key);
                _recentItems.Remove(item);
            }
        }
    }

    #endregion Implementation - Auxiliary
}
