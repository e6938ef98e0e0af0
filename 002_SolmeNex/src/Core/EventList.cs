/*
 * A List<T> whose adding, inserting, removing, clearing and moving methods raise BeforeListChanged
 * just before the base list changes and ListChanged just after. Each event carries
 * ListChangedEventArgs with the affected index. These methods hide the List<T> members rather than
 * override them. So calls made through a List<T> or IList<T> reference, the indexer setter, and
 * inherited mutators such as RemoveAll change the list without raising either event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.ComponentModel;

namespace SolmeNex.Core {
	public class EventList<T> : List<T> {
		public event ListChangedEventHandler ListChanged;
		public event ListChangedEventHandler BeforeListChanged;

		public void Add(T item) {
			if(BeforeListChanged != null)
				BeforeListChanged(this, new ListChangedEventArgs(ListChangedType.ItemAdded, this.Count));
			base.Add(item);
			if(ListChanged != null)
				ListChanged(this, new ListChangedEventArgs(ListChangedType.ItemAdded, this.Count - 1));
		}
		public void Insert(int index, T item) {
			if(BeforeListChanged != null)
				BeforeListChanged(this, new ListChangedEventArgs(ListChangedType.ItemAdded, index));
			base.Insert(index, item);
			if(ListChanged != null)
				ListChanged(this, new ListChangedEventArgs(ListChangedType.ItemAdded, index));
		}
		public void Remove(T item) {
			// The index is taken before removal so that both events can report it. For an absent
			// item it is -1: base.Remove changes nothing, and both events are still raised.
			int index = base.IndexOf(item);
			if(BeforeListChanged != null)
				BeforeListChanged(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, -1, index));
			base.Remove(item);
			if(ListChanged != null)
				ListChanged(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, -1, index));
		}
		public void RemoveAt(int index) {
			if(BeforeListChanged != null)
				BeforeListChanged(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, -1, index));
			base.RemoveAt(index);
			if(ListChanged != null)
				ListChanged(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, -1, index));
		}
		public void AddRange(IEnumerable<T> collection) {
			if(BeforeListChanged != null) {
				int newIndex = this.Count;
				// Raises one ItemAdded per item, with consecutive indexes from the current end:
				// adding two items to a list of three reports 3, then 4. The collection is
				// enumerated by Count() on every loop test, again by the base add, and again by
				// the ListChanged loop.
				for(int i = 0; i < collection.Count(); i++) {
					BeforeListChanged(this, new ListChangedEventArgs(ListChangedType.ItemAdded, newIndex));
					newIndex++;
				}
			}
			// Captured before the base add, so the first added item reports the old Count,
			// matching the first index sent beforehand.
			int addedIndex = this.Count;
			base.AddRange(collection);
			if(ListChanged != null) {
				foreach(T item in collection)
					ListChanged(this, new ListChangedEventArgs(ListChangedType.ItemAdded, addedIndex++));
			}
		}
		public void InsertRange(int index, IEnumerable<T> collection) {
			if(BeforeListChanged != null) {
				int newIndex = index;
				for(int i = 0; i < collection.Count(); i++) {
					BeforeListChanged(this, new ListChangedEventArgs(ListChangedType.ItemAdded, newIndex));
					newIndex++;
				}
			}
			base.InsertRange(index, collection);
			if(ListChanged != null) {
				int addedIndex = index;
				foreach(T item in collection)
					ListChanged(this, new ListChangedEventArgs(ListChangedType.ItemAdded, addedIndex++));
			}
		}
		public void Clear() {
			if(BeforeListChanged != null)
				BeforeListChanged(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
			base.Clear();
			if(ListChanged != null)
				ListChanged(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
		}
		public void Move(T item, int newIndex) {
			// An absent item gives -1, which ElementAt in the other Move rejects with
			// ArgumentOutOfRangeException after BeforeListChanged has already run.
			int oldIndex = base.IndexOf(item);
			this.Move(oldIndex, newIndex);
		}
		public void Move(int oldIndex, int newIndex) {
			if(BeforeListChanged != null)
				BeforeListChanged(this, new ListChangedEventArgs(ListChangedType.ItemMoved, newIndex, oldIndex));
			T item = this.ElementAt(oldIndex);
			// Removes the item at oldIndex. newIndex applies to the list after that removal, e.g.
			// moving index 1 to 3 in five items puts it in the fourth place.
			base.RemoveAt(oldIndex);
			base.Insert(newIndex, item);
			if(ListChanged != null)
				ListChanged(this, new ListChangedEventArgs(ListChangedType.ItemMoved, newIndex, oldIndex));
		}
	}
}
