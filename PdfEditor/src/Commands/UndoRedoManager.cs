using System.Collections.Generic;

namespace PdfEditor.Commands
{
    /// <summary>
    /// Undo and redo history of actions that have already been carried out. It keeps at most
    /// <c>capacity</c> undo steps, dropping the oldest; recording a new action clears the redo
    /// history.
    /// </summary>
    public class UndoRedoManager
    {
        private readonly int _capacity;
        private readonly LinkedList<IUndoableAction> _undo = new();
        private readonly Stack<IUndoableAction> _redo = new();

        public UndoRedoManager(int capacity)
        {
            _capacity = capacity;
        }

        public bool CanUndo => _undo.Count > 0;
        public bool CanRedo => _redo.Count > 0;

        /// <summary>Records an action that the caller has already applied.</summary>
        public void AddExecuted(IUndoableAction action)
        {
            _undo.AddLast(action);
            while (_undo.Count > _capacity)
                _undo.RemoveFirst();
            _redo.Clear();
        }

        public void Undo()
        {
            if (_undo.Last == null) return;
            var action = _undo.Last.Value;
            _undo.RemoveLast();
            action.Undo();
            _redo.Push(action);
        }

        public void Redo()
        {
            if (_redo.Count == 0) return;
            var action = _redo.Pop();
            action.Execute();
            _undo.AddLast(action);
        }
    }
}
