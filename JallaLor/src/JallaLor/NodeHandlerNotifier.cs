using System;
using System.Collections.Generic;

namespace JallaLor
{
	/// <summary>
	/// Joins the views of the program: every event a registered notifier raises is passed to
	/// every registered handler except the one that raised it.
	/// </summary>
	public class NodeHandlerNotifier
	{
		public class NodeEventArgs : EventArgs
		{
			public enum Hapened
			{
				SelectionChanged,
				PropertyChanged,
				SelectNode,
				ChangeOccurOnNode,
			}

			public MTreeViewCC.MyTreeNode _main;
			public MTreeViewCC.MyTreeNode _childs;
			public Hapened _hapened;

			public NodeEventArgs(MTreeViewCC.MyTreeNode main, MTreeViewCC.MyTreeNode node, Hapened hapened)
			{
				_main = main;
				_childs = node;
				_hapened = hapened;
			}
		}

		public delegate void NodeSelectionChangedEventDelegate(object sender, NodeEventArgs e);

		public interface INodeEventHandler
		{
			void FromNodeSelectionChanged(NodeEventArgs nodeEventArg);
		}

		public interface INodeEventNotifier
		{
			event NodeSelectionChangedEventDelegate ToNodeSelectionChangedEvent;
		}

		public interface INodeEventHandlerNotifier : INodeEventHandler, INodeEventNotifier
		{
		}

		List<INodeEventHandler> _handlers = new List<INodeEventHandler>();

		public void RegisterNodeNotifier(INodeEventNotifier notifier)
		{
			if (notifier == null) return;
			notifier.ToNodeSelectionChangedEvent -= PassToHandlers;
			notifier.ToNodeSelectionChangedEvent += PassToHandlers;
		}

		public void RegisterHandler(INodeEventHandler handler)
		{
			if (handler != null && !_handlers.Contains(handler)) _handlers.Add(handler);
		}

		public void UnRegisterHandler(INodeEventHandler handler)
		{
			_handlers.Remove(handler);
		}

		// The raiser handles its own change itself, so it is not told again.
		void PassToHandlers(object sender, NodeEventArgs e)
		{
			foreach (INodeEventHandler handler in _handlers.ToArray())
			{
				if (!ReferenceEquals(handler, sender)) handler.FromNodeSelectionChanged(e);
			}
		}
	}
}
