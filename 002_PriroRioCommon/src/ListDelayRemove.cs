using System;
using System.Collections;
using System.Collections.Generic;

namespace PriroRio.Common
{
    /// <summary>
    /// Acts just like a normal List,  except it contains an additional method
    /// to DelayRemove.  This marks the entry as being removed,  but does not
    /// remove it until PerformRemove() gets called.
    /// </summary>
    /// <typeparam name="T">Type of list</typeparam>
    public class ListDelayRemove<T> : IList<T>
    {
        class ListItem<T1>
        {
            private bool _delayRemove;
            private T1 _item;

            public ListItem(T1 item)
            {
                _item = item;
                _delayRemove = false;
            }

            public bool DelayRemove
            {
                get
                {
                    return _delayRemove;
                }
                set
                {
                    _delayRemove = value;
                }
            }

            public T1 Item
            {
                get
                {
                    return _item;
                }
                set
                {
                    _item = value;
                }
            }
        }

        private List<ListItem<T>> _list;

        public ListDelayRemove()
        {
            _list = new List<ListItem<T>>();
        }

        public void Add(T item)
        {
            _list.Add(new ListItem<T>(item));
        }

        public void Clear()
        {
            _list.Clear();
        }

        public bool Contains(T item)
        {
            foreach (ListItem<T> i in _list)
            {
                if (i.Item.Equals(item))
                    return true;
            }
            return false;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            foreach (ListItem<T> i in _list)
            {
                array[arrayIndex++] = i.Item;
            }
        }

        public bool Remove(T item)
        {
            foreach (ListItem<T> i in _list)
            {
                if (i.Item.Equals(item))
                {
                    _list.Remove(i);
                    return true;
                }
            }
            return false;
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public int IndexOf(T item)
        {
            foreach (ListItem<T> i in _list)
            {
                if (i.Item.Equals(item))
                    return _list.IndexOf(i);
            }
            return -1;
        }

        public void Insert(int index, T item)
        {
            _list.Insert(index, new ListItem<T>(item));
        }

        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
        }

        public T this[int index]
        {
            get
            {
                return _list[index].Item;
            }
            set
            {
                _list[index] = new ListItem<T>(value);
            }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            foreach (ListItem<T> i in _list)
            {
                if (!i.DelayRemove)
                    yield return i.Item;
            }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (ListItem<T> i in _list)
            {
                if (!i.DelayRemove)
                    yield return i.Item;
            }
        }

        /// <summary>
        /// Marks an item to be removed later.  Item is still accessible
        /// through the list,  and isn't removed until PerformRemove()
        /// is called.
        /// </summary>
        /// <param name="item">Item to remove</param>
        public void DelayRemove(T item)
        {
            int index = IndexOf(item);
            if (index >= 0)
                DelayRemoveAt(index);
        }

        /// <summary>
        /// Marks an item to be removed later.  Item is still accessible
        /// through the list,  and isn't removed until PerformRemove()
        /// is called.
        /// </summary>
        /// <param name="index">Index of item to remove</param>
        public void DelayRemoveAt(int index)
        {
            _list[index].DelayRemove = true;
        }

        /// <summary>
        /// Removes all entries that are marked to be removed.
        /// </summary>
        public void PerformRemove()
        {
            int i = 0;
            while (i < _list.Count)
            {
                if (_list[i].DelayRemove)
                    _list.RemoveAt(i);
                else
                    i++;
            }
        }
    }
}
