/*
 * Wraps undo and redo callbacks as one edit; a null undo does nothing, and a null redo means the
 * edit cannot be redone.
 */
using System;

namespace Ixnetec.SignPro.Services.UndoRedoService
{
    public class UndoRedoAction : IUndoRedoAction
    {
        private Action _undo;
        private Action _redo;

        public UndoRedoAction(Action undo, Action redo = null)
        {
            _undo = undo;
            _redo = redo;
        }

        public bool HasRedo => _redo != null;
        
        public void Redo() => _redo.Invoke();

        public void Undo() => _undo?.Invoke();
        
    }
}
