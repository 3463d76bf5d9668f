// Stands in for GenericUndoRedo, an outside generic undo/redo history library that no package
// registry serves. Only what the job tree uses: a bounded history of saved states.
using System.Collections.Generic;

namespace GenericUndoRedo
{
	/// <summary>
	/// Do records the state before a change; Undo hands back the last recorded state and keeps
	/// the current one for Redo. A new Do drops the redo states. The oldest state is dropped when
	/// more than capacity are held.
	/// </summary>
	public class UndoRedoHistory<T>
	{
		readonly int _capacity;
		readonly LinkedList<T> _undo = new LinkedList<T>();
		readonly Stack<T> _redo = new Stack<T>();

		public UndoRedoHistory(int capacity)
		{
			_capacity = capacity < 1 ? 1 : capacity;
		}

		public bool CanUndo { get { return _undo.Count > 0; } }
		public bool CanRedo { get { return _redo.Count > 0; } }

		public void Do(T state)
		{
			_undo.AddLast(state);
			if (_undo.Count > _capacity) _undo.RemoveFirst();
			_redo.Clear();
		}

		public T Undo(T current)
		{
			T state = _undo.Last.Value;
			_undo.RemoveLast();
			_redo.Push(current);
			return state;
		}

		public T Redo(T current)
		{
			T state = _redo.Pop();
			_undo.AddLast(current);
			return state;
		}

		public void Clear()
		{
			_undo.Clear();
			_redo.Clear();
		}
	}
}
