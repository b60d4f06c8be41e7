/*
 * Keeps the edit history as two bounded stacks: new actions go on the undo stack, Undo moves the
 * latest one to the redo stack, and Redo moves it back. Both stacks share one capacity, so the
 * oldest entries drop off when a stack is full.
 */
namespace Ixnetec.SignPro.Services.UndoRedoService
{
    public class UndoRedoService : IUndoRedoService
    {
        private UndoRedoStack<IUndoRedoAction> _undoStack;
        private UndoRedoStack<IUndoRedoAction> _redoStack;
        public UndoRedoService()
        {
            _undoStack = new UndoRedoStack<IUndoRedoAction>(Common.Constants.UndoRedoCapacity);
            _redoStack = new UndoRedoStack<IUndoRedoAction>(Common.Constants.UndoRedoCapacity);
        }

        public void AddAction(IUndoRedoAction action)
        {
            // Adding a new action clears the redo stack, so older redos are not replayed
            // after new edits.
            _undoStack.Push(action);
            ClearRedoStack();
        }

        public void ClearAll()
        {
            ClearUndoStack();
            ClearRedoStack();
        }

        public void Redo()
        {
            if (_redoStack.IsEmpty()) { return; }
            var action = _redoStack.Pop();
            action.Redo();
            // Pushing directly rather than through AddAction keeps the remaining redo entries, so
            // several redos can be replayed in turn.
            _undoStack.Push(action);
        }

        public void Undo()
        {
            if (_undoStack.IsEmpty()) { return; }
            var action = _undoStack.Pop();
            action.Undo();
            // An action with no redo callback is dropped after undoing, so it leaves the history
            // entirely.
            if (action.HasRedo) _redoStack.Push(action);
        }

        public bool IsUndoEmpty()
        {
            return _undoStack.IsEmpty();
        }

        public bool IsRedoEmpty()
        {
            return _redoStack.IsEmpty();
        }

        public void ClearUndoStack()
        {
            _undoStack.Clear();
        }

        public void ClearRedoStack()
        {
            _redoStack.Clear();
        }
    }
}
