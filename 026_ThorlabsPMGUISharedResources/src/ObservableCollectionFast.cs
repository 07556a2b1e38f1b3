/*
 * Extends ObservableCollection so many items can be added with one change notification instead of
 * one per item. The AddRange overloads append straight to the underlying Items list and then raise
 * Count, Item[] and a single Reset. ClearWithoutNotify and AddItemWithOutNotifiy change the list
 * silently. Callers must follow them with NotifiyChange, or bound views keep showing stale
 * contents.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Thorlabs.PMGUI.SharedResources
{
    public class ObservableCollectionFast<T> : ObservableCollection<T>
    {
        public ObservableCollectionFast() : base() { }   //empty constructor

        public ObservableCollectionFast(IEnumerable<T> collection) : base(collection) { } //for List, or other IEnumerable constructor

        public ObservableCollectionFast(List<T> list) : base(list) { }   // passthru constructor

        public virtual void AddRange(List<T> collection)
        {
            // Adding through Items skips the base class's reentrancy check and per-item events.
            for (int i = 0; i < collection.Count; i++)
            {
                this.Items.Add(collection[i]);
            }
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            // Reset is raised even when nothing was added, so listeners reload the whole
            // collection after every call.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public virtual void AddRange(ObservableCollection<T> collection)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                this.Items.Add(collection[i]);
            }
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void ClearWithoutNotify()
        {
            Items.Clear();
        }

        public void AddItemWithOutNotifiy(T item )
        {
            Items.Add(item);
        }

        public void NotifiyChange()
        {
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
