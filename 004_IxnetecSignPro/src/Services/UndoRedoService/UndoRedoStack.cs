/*
 * A bounded last-in-first-out stack built on a List whose end is the top; once the list's capacity
 * is reached, each push drops the oldest item at index 0.
 */
namespace Ixnetec.SignPro.Services.UndoRedoService
{
    using System.Collections.Generic;

    class UndoRedoStack<T> : IUndoRedoStack<T>
    {
        private readonly List<T> _items;

        public UndoRedoStack(int capacity)
        {
            _items = new List<T>(capacity);
        }

        public int Count
        {
            get
            {
                return _items.Count;
            }
        }

        public void Clear()
        {
            _items.Clear();
        }

        public void DeleteFirstElement()
        {
            if (_items.Count > 0)
            {
                _items.RemoveAt(0);
            }
        }

        public bool IsEmpty()
        {
            return _items.Count == 0;
        }

        public bool IsFull()
        {
            return _items.Count == _items.Capacity;
        }

        public T Pop()
        {
            if (_items.Count > 0)
            {
                var item = _items[_items.Count - 1];
                _items.RemoveAt(_items.Count - 1);
                return item;
            }
            // Popping an empty stack returns the type's default value instead of throwing, which
            // is null for reference types such as actions.
            return default(T);
        }

        public void Push(T item)
        {
            // Example: with capacity 3 holding A, B, C, pushing D removes A and leaves B, C, D, so
            // the list's capacity never grows.
            if (_items.Count == _items.Capacity)
            {
                DeleteFirstElement();
            }
            _items.Add(item);
        }
    }
}
