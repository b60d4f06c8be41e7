namespace Ixnetec.SignPro.Services.UndoRedoService
{
    /// <summary>
    /// A step that can be undone and, where HasRedo is true, redone.
    /// </summary>
    public interface IUndoRedoAction
    {
        bool HasRedo { get; }

        void Undo();

        void Redo();
    }

    /// <summary>
    /// A bounded stack: pushing onto a full stack drops its oldest element.
    /// </summary>
    public interface IUndoRedoStack<T>
    {
        int Count { get; }

        void Clear();

        void DeleteFirstElement();

        bool IsEmpty();

        bool IsFull();

        T Pop();

        void Push(T item);
    }

    /// <summary>
    /// The undo and redo history of one document.
    /// </summary>
    public interface IUndoRedoService
    {
        void AddAction(IUndoRedoAction action);

        void ClearAll();

        void Undo();

        void Redo();

        bool IsUndoEmpty();

        bool IsRedoEmpty();

        void ClearUndoStack();

        void ClearRedoStack();
    }
}
