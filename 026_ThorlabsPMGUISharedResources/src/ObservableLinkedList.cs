using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Dynamic;
using System.Linq;

namespace Thorlabs.PMGUI.SharedResources
{
    /// <summary>
    /// CollectionChanged is raised only by the methods below. Inherited LinkedList members such as
    /// AddLast or Remove raise no event.
    /// </summary>
    public class ObservableLinkedList<T> : LinkedList<T>, INotifyCollectionChanged
    {
        #region Constructors

        public ObservableLinkedList() : base()
        {
        }

        /// <summary>
        /// Items are added before anyone can subscribe, so no event is raised.
        /// </summary>
        public ObservableLinkedList(IEnumerable<T> collection)
        {
            foreach (var item in collection)
                AddLast(item);
        }

        public ObservableLinkedList(List<T> list)
        {
            foreach (var item in list)
                AddLast(item);
        }

        #endregion Constructors

        #region public methods

        /// <summary>
        /// This hides LinkedList.Clear rather than overriding it. A call made through a
        /// LinkedList&lt;T&gt; reference clears the list without raising Reset.
        /// </summary>
        public virtual void Clear()
        {
            base.Clear();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Removes the first node of the LinkedList<T> (not 100% inherited from LinkedList<T>)
        /// but implemented to clean code. It raises an event that this item was removed, instead of a generic reset item
        /// since it available to get the old item.
        /// </summary>
        public void CustomRemoveFirst()
        {
            // The list must not be empty, since First is null then. The value is read before
            // removal so the Remove event can carry it.
            T firstValue = First.Value;
            RemoveFirst();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, firstValue, 0));
        }

        /// <summary>
        /// Removes the first node of the LinkedList<T> (not 100% inherited from LinkedList<T>)
        /// but implemented to clean code. It DOES NOT raise an event that this item was removed, instead of a generic reset item
        /// since it available to get the old item.
        /// </summary>
        public void CustomRemoveFirstWithOutEvemt()
        {
            // The list must not be empty, since First is null then.
            T firstValue = First.Value;
            RemoveFirst();
        }

        /// <summary>
        /// Removes the last node of the LinkedList<T> (not 100% inherited from LinkedList<T>)
        /// but implemented to clean code. It raises an event that this item was removed, instead of a generic reset item
        /// since it available to get the removed item.
        /// </summary>
        public void CustomRemoveLast()
        {
            // Count after removal equals the removed item's old index. For example, with 5 items
            // the last one was at 4, and Count is now 4.
            T lastValue = Last.Value;
            RemoveLast();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, lastValue, Count));
        }

        /// <summary>
        /// Adds a value as the last item of the LinkedList and raises a event that
        /// an item was added.
        /// </summary>
        /// <param name="item">item to be added.</param>
        public void CustomAddLast( T item)
        {
            base.AddLast(item);
            // After the add, Count - 1 is the new item's index.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, Count - 1));
        }

        /// <summary>
        /// Adds a value as the last item of the LinkedList and DOES NOT raises a event that
        /// an item was added
        /// </summary>
        /// <param name="item">item to be added.</param>
        public void CustomAddLastWithoutEvent( T item)
        {
            base.AddLast(item);
        }

        /// <summary>
        /// Adds a node containing the specified value at the start of the LinkedList<T>.
        /// </summary>
        /// <param name="item">item to be added.</param>
        public void CustomAddFirst(T item)
        {
            base.AddFirst(item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, 0));
        }

        /// <summary>
        /// Removes items at the beginning and inserts new data at the end
        /// </summary>
        /// <param name="collection">Collection to be inserted at the end of LinkedList</param>
        /// <param name="amountToBeRemoved">Number of itens to be removed at the beginning of the LinkedList</param>
        public void AppendCollectionAndRemoveAtTheBeginning(List<T> collection, int amountToBeRemoved = 0)
        {
            //insert data items at the ned of the LinkedList
            foreach (var item in collection)
                CustomAddLastWithoutEvent(item);

            //remove n items at the beginning of Linkedlist
            for (int i = 0; i < amountToBeRemoved; i++)
            {
                // This overload raises no event, so call Update afterwards. Items are appended
                // before removal, so a large amountToBeRemoved also removes new items. For
                // example, 3 items plus 2 appended, minus 4, leaves one. Removing more items than
                // the list holds throws.
                CustomRemoveFirstWithOutEvemt();
            }
        }

        /// <summary>
        /// Notfiy the customers that data have changed, this will trigger a screen refresh
        /// in clients
        /// </summary>
        public void Update()
        {
            // A Reset makes listeners rebuild their view from the whole list.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Removes items at the beginning and inserts new data at the end
        /// </summary>
        /// <param name="collection">Collection to be inserted at the end of LinkedList</param>
        /// <param name="amountToBeRemoved">Number of itens to be removed at the beginning of the LinkedList</param>
        public void AppendCollectionAndRemoveAtTheBeginning(LinkedList<T> collection, int amountToBeRemoved = 0)
        {
            //insert data items at the ned of the LinkedList
            foreach (var item in collection)
                CustomAddLastWithoutEvent(item);

            //remove n items at the beginning of Linkedlist
            for (int i = 0; i < amountToBeRemoved; i++)
            {
                CustomRemoveFirstWithOutEvemt();
            }

            // Unlike the List overload, this one raises a single Reset itself.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// base.Clear skips the Reset that Clear would raise, so only one Reset follows. Passing
        /// this list itself leaves it empty.
        /// </summary>
        public void ReplaceAllData(LinkedList<T> collection)
        {
            //clear all data
            base.Clear();

            //insert data items at the end of the LinkedList
            foreach (var item in collection)
                CustomAddLastWithoutEvent(item);

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void ReplaceAllData(List<T> collection)
        {
            //clear all data
            base.Clear();

            //insert data items at the end of the LinkedList
            foreach (var item in collection)
                CustomAddLastWithoutEvent(item);

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        #endregion public methods

        #region INotifyCollectionChanged

        public virtual event NotifyCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// Every event passes through here, and handlers run synchronously on the calling thread.
        /// </summary>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            RaiseCollectionChanged(e);
        }

        private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The event is skipped when nothing is subscribed.
            if (CollectionChanged != null)
                CollectionChanged(this, e);
        }

        #endregion
    }
}
