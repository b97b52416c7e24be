using System;
using System.Collections;
using System.Collections.Generic;

namespace RensaVel.CoreUnitySystems.Utility.Collections {
    /// <summary>
    /// Walks an IList by index while letting the caller remove elements during the walk. RemoveAt
    /// moves Index so that the next call to Next() lands on the element that slid into the removed
    /// slot.
    /// </summary>
    public class MutableIterator {
        public MutableIterator() {}

        public int Index { get; private set; }

        public int Count {
            get
            {
                return _list == null ? 0 : _list.Count;
            }
        }

        /// <summary>
        /// Replaces any earlier list and restarts at index 0, so one iterator can be reused for
        /// several lists.
        /// </summary>
        public void Begin (IList list) {
            if (list == null) {
                throw new System.ArgumentNullException("list", "The list can't be null.");
            }
            _list = list;
            Index = 0;
        }

        /// <summary>
        /// Returns false before Begin and after Reset or Clear, because no list is attached then.
        /// </summary>
        public bool IsValid () {
            if (_list == null) {
                return false;
            }
            return Index < Count;
        }

        public void Next () {
            ++Index;
        }

        /// <summary>
        /// Removing at or before the cursor steps Index back by one. For example, with Index at 2,
        /// RemoveAt(1) sets Index to 1, still on the same element. Removing index 0 while Index is
        /// 0 sets Index to -1, and Next() then returns it to 0. With no list or an empty list this
        /// does nothing.
        /// </summary>
        public void RemoveAt (int i) {
            if (_list != null && _list.Count > 0) {
                _list.RemoveAt(i);
                if (i <= Index) {
                    --Index;
                }
            }
        }

        public void Clear () {
            // Note that _list can't be null at this point, it will throw an exception.
            _list.Clear();
            // Clearing also detaches the list, so Begin must be called again before iterating.
            Reset();
        }

        /// <summary>
        /// Detaches the list; Count then reports 0 and IsValid returns false.
        /// </summary>
        public void Reset () {
            _list = null;
            Index = 0;
        }

        IList _list;
    }

    /// <summary>Represents a collection of values in the order they were added. Duplicate entries are not allowed.</summary>
    /// <typeparam name="T">The Type of the element in the set</typeparam>
    public class OrderedSet<T>: ICollection<T> {
        /// <summary>
        /// The comparer alone decides what counts as a duplicate; the linked list only keeps the
        /// order.
        /// </summary>
        public OrderedSet(IEqualityComparer<T> comparer) {
            _dictionary = new Dictionary<T, LinkedListNode<T>>(comparer);
            _linkedList = new LinkedList<T>();
        }
        
        public OrderedSet(): this(EqualityComparer<T>.Default) {
        }

        #region ICollection<T> explicit implementation
        void ICollection<T>.Add(T item) {
            Add(item);
        }
        #endregion ICollection<T> explicit implementation

        #region IEnumerable explicit implementation
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
        #endregion IEnumerable explicit implementation

        #region ICollection<T> implementation
        /// <summary>Gets a value indicating whether the set is read-only. This is always false</summary>
        public bool IsReadOnly {
            get {return _dictionary.IsReadOnly;}
        }

        /// <summary>Gets the number of elements contained in the set.</summary>
        public int Count {
            get {return _dictionary.Count;}
        }
        #endregion ICollection<T> implementation

        #region Public API
        /// <summary>Gets the first LinkedListNode in the OrderedSet or null if the OrderedSet is empty.</summary>
        public LinkedListNode<T> First {
            get {return _linkedList.First;}
        }

        /// <summary>Gets the last LinkedListNode in the OrderedSet or null if the OrderedSet is empty.</summary>
        public LinkedListNode<T> Last {
            get {return _linkedList.Last;}
        }

        /// <summary>Clears the OrderedSet, making the count 0.</summary>
        public void Clear() {
            _linkedList.Clear();
            _dictionary.Clear();
        }
        
        /// <summary>Removed the item from the OrderedSet if it's in it.</summary>
        /// <param name="item">The item to remove</param>
        public bool Remove (T item) {
            LinkedListNode<T> node;
            bool found = _dictionary.TryGetValue(item, out node);
            if (!found) {
                return false;
            }
            // Both containers must drop the item, or Count, Contains and enumeration would
            // disagree.
            _dictionary.Remove(item);
            _linkedList.Remove(node);
            return true;
        }
        
        /// <summary>Gets an enumerator that can iterate through the set in order added.</summary>
        /// <returns>Returns an enumerator to iterate through the set.</returns>
        public IEnumerator<T> GetEnumerator() {
            // Enumeration follows insertion order. Adding or removing items during a foreach makes
            // the LinkedList enumerator throw.
            return _linkedList.GetEnumerator();
        }
        
        /// <summary>Determines whether the OrderedSet contains a specific value.</summary>
        /// <param name="item">The object to locate in the OrderedSet.</param>
        /// <returns>True if <paramref name="item"/> is found in the OrderedSet; otherwise false</returns>
        public bool Contains (T item) {
            return _dictionary.ContainsKey(item);
        }

        /// <summary>Copies the elements of the set to the specified one-dimensional Array,
        /// starting at the specified array index.</summary>
        /// <param name="array">The one-dimensional Array that is the destination of the elements copied from the OrderedSet.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo (T[] array, int arrayIndex) {
            // Elements are copied in insertion order.
            _linkedList.CopyTo(array, arrayIndex);
        }

        /// <summary>Adds the item to the end of the OrderedSet if it doesn't already exist else it does nothing.</summary>
        /// <param name="item">The item to add.</param>
        /// <returns>True if the item was added, False if the item already existed in the OrderedSet.</returns>
        public bool Add (T item) {
            if (_dictionary.ContainsKey(item)) {
                return false;
            }
            LinkedListNode<T> node = _linkedList.AddLast(item);
            // The dictionary check above must come before AddLast, otherwise a duplicate node
            // would be appended to the list.
            _dictionary.Add(item, node);
            return true;
        }
        #endregion Public API

        /// <summary>
        /// The dictionary maps each item to its list node, so Contains and Remove need no list
        /// scan; the list keeps insertion order. Every change must update both.
        /// </summary>
        readonly IDictionary<T, LinkedListNode<T>> _dictionary;
        readonly LinkedList<T> _linkedList;
    }

    /// <summary>
    /// A queue-like data structure that allows you to insert elements according to a priority value.
    /// It makes it easy for you to pop-off elements in descending order according to their priority. 
    /// </summary>
    public class PriorityLinkedList<T>: IEnumerable<ElementPriorityPair<T>> {
        public PriorityLinkedList() {
            _list = new LinkedList<ElementPriorityPair<T>>();
        }

        #region IEnumerable explicit implementation
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
        #endregion IEnumerable explicit implementation

        #region Public API
        /// <summary>Gets the number of nodes actually contained in the PriorityLinkedList.</summary>
        public int Count {
            get {return _list.Count;}
        }

        /// <summary>Inserts the specified element into list according to its priority.
        /// The first item added with a certain priority will be the first one removed when Popping.</summary>
        /// <param name="element">The element to insert.</param>
        /// <param name="priority">The priority of the insertion.</param>
        public void Add (T element, int priority) {
            // Null elements are rejected, so for reference types a null from Pop can only mean the
            // list was empty.
            if (element == null) {
                throw new System.ArgumentNullException("element", "The element can't be null.");
            }

            // Insertion is a linear scan from the highest priority down, so Add costs O(n).
            LinkedListNode<ElementPriorityPair<T>> node = _list.First;
            ElementPriorityPair<T> new_node = new ElementPriorityPair<T>(element, priority);
            while (node != null) {
                // The strict greater-than places a new element after existing ones of equal
                // priority. For example, adding A(5), B(5), C(7) gives the order C, A, B.
                if (priority > node.Value.Priority) {
                    _list.AddBefore(node, new_node);
                    return;
                }
                node = node.Next;
            }
            _list.AddLast(new_node);
        }
        
        /// <summary>Removes the first occurrence of a specific object from the List according to the priority specified when entered.</summary>
        /// <param name="element">The element to remove.</param>
        /// <returns>True if item was successfully removed from the List; otherwise, false.</returns>
        public bool Remove (T element) {
            if (element == null) {
                return false;
            }

            LinkedListNode<ElementPriorityPair<T>> node = _list.First;
            while (node != null) {
                // Matching uses object.Equals and ignores priority; the first match from the
                // high-priority end is removed.
                if (object.Equals(node.Value.Element, element)) {
                    _list.Remove(node);
                    return true;
                }
                node = node.Next;
            }
            return false;
        }
        
        /// <summary>Gets an enumerator that can iterate through the list.</summary>
        /// <returns>Returns an enumerator to iterate through the list.</returns>
        public IEnumerator<ElementPriorityPair<T>> GetEnumerator() {
            return _list.GetEnumerator();
        }

        /// <summary>Pops an element off the list.</summary>
        /// <returns>Returns the element with the highest priority or null if the list is empty.</returns>
        public T Pop() {
            LinkedListNode<ElementPriorityPair<T>> node = _list.First;
            if (node == null) {
                // For value types this default is indistinguishable from a stored default value,
                // so check Count first.
                return default(T);
            }
            _list.RemoveFirst();
            return node.Value.Element;
        }

        /// <summary>
        /// Returns the highest-priority node without removing it, or null when the list is empty.
        /// </summary>
        public LinkedListNode<ElementPriorityPair<T>> First()
        {
            return _list.First;
        }

        #endregion Public API
        
        readonly LinkedList<ElementPriorityPair<T>> _list;
    }
}
