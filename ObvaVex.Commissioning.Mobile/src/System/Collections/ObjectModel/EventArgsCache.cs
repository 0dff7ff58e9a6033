/*
 * Keeps one shared, preallocated instance of each common change-notification argument, so
 * collections can reuse it instead of allocating a new one per notification.
 */
namespace System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

// Provides a cache for commonly used event args.
static class EventArgsCache
{
    internal static readonly PropertyChangedEventArgs CountPropertyChanged = new("Count");
    /// <summary>
    /// "Item[]" stands for the indexer as a whole, not for one indexed element.
    /// </summary>
    internal static readonly PropertyChangedEventArgs IndexerPropertyChanged = new("Item[]");
    internal static readonly NotifyCollectionChangedEventArgs ResetCollectionChanged = new(NotifyCollectionChangedAction.Reset);
}
