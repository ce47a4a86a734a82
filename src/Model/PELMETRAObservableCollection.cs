/*
 * Extends ObservableCollection so that a change inside an item can be announced to listeners as a
 * collection change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace TorlaDex.Model
{
    public class PELMETRAObservableCollection<T> : ObservableCollection<T>
    {
        public PELMETRAObservableCollection() : base()
        {
        }

        public PELMETRAObservableCollection(IEnumerable<T> items) : this()
        {
            foreach (var item in items)
                base.Add(item);
        }

        //Report colleciton item changed.
        public void ReportItemChange(T item)
        {
            // Raises a Replace event with the same item as both old and new at its current index,
            // so listeners refresh that entry. Only the first matching item is reported.
            var resetArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, item, IndexOf(item));
            OnCollectionChanged(resetArgs);
        }
    }
}
