/*
 * Event data raised before a collection change, offering each constructor of
 * NotifyCollectionChangedEventArgs unchanged and adding Cancel. The base constructors check that
 * the arguments fit the action and throw ArgumentException when they do not.
 */
using System.Collections;
using System.Collections.Specialized;

namespace Solmevel.Presentation
{
    public class NotifyCollectionChangingEventArgs : NotifyCollectionChangedEventArgs
    {
        /// <summary>
        /// The base accepts only Reset for this form; ObservableCollection uses it before a clear.
        /// </summary>
        public NotifyCollectionChangingEventArgs(NotifyCollectionChangedAction action) : base(action)
        {
        }

        public NotifyCollectionChangingEventArgs(NotifyCollectionChangedAction action, IList changedItems) : base(action, changedItems)
        {
        }

        public NotifyCollectionChangingEventArgs(NotifyCollectionChangedAction action, object changedItem) : base(action, changedItem)
        {
        }

        public NotifyCollectionChangingEventArgs(NotifyCollectionChangedAction action, IList newItems, IList oldItems) : base(action, newItems, oldItems)
        {
        }

        public NotifyCollectionChangingEventArgs(NotifyCollectionChangedAction action, IList changedItems, int startingIndex) : base(action, changedItems, startingIndex)
        {
        }

        /// <summary>
        /// ObservableCollection uses this form for Add and Remove, giving the item and its index.
        /// </summary>
        public NotifyCollectionChangingEventArgs(NotifyCollectionChangedAction action, object changedItem, int index) : base(action, changedItem, index)
        {
        }

        public NotifyCollectionChangingEventArgs(NotifyCollectionChangedAction action, object newItem, object oldItem) : base(action, newItem, oldItem)
        {
        }

        public NotifyCollectionChangingEventArgs(NotifyCollectionChangedAction action, IList newItems, IList oldItems, int startingIndex) : base(action, newItems, oldItems, startingIndex)
        {
        }

        public NotifyCollectionChangingEventArgs(NotifyCollectionChangedAction action, IList changedItems, int index, int oldIndex) : base(action, changedItems, index, oldIndex)
        {
        }

        /// <summary>
        /// Used for Move: the item, its new index, then its old index.
        /// </summary>
        public NotifyCollectionChangingEventArgs(NotifyCollectionChangedAction action, object changedItem, int index, int oldIndex) : base(action, changedItem, index, oldIndex)
        {
        }

        /// <summary>
        /// Used for Replace: the new item, the old item, then their shared index.
        /// </summary>
        public NotifyCollectionChangingEventArgs(NotifyCollectionChangedAction action, object newItem, object oldItem, int index) : base(action, newItem, oldItem, index)
        {
        }

        /// <summary>
        /// Defaults to false. All handlers share one instance, so the value left when the event
        /// returns decides, and ObservableCollection skips the change if it is true.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
