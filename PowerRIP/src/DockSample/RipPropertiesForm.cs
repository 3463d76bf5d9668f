/*
 * Keeps a property grid in step with the node selection passed around by
 * RipMnpRegisters._nodeHandlerNotifier, with which the form registers itself as notifier and
 * handler on construction. An event for a new node rebuilds the grid through ShowNode; an event
 * for the node already shown only refreshes the grid. When the user changes a value, the grid's
 * PropertyValueChanged handler raises a ChangeOccurOnNode event for the node through
 * ToNodeSelectionChangedEvent.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Devices;
using JallaLor;
using LanmeNia;
using RipStr;
using MyTreeNode = JallaLor.MTreeViewCC.MyTreeNode;
using MTreeNode = JallaLor.MTreeViewCC.MTreeNode;
using MDeviceNode = JallaLor.MTreeViewCC.MDeviceNode;
using NodeEventArgs = JallaLor.NodeHandlerNotifier.NodeEventArgs;
using NodeSelectionChangedEventDelegate = JallaLor.NodeHandlerNotifier.NodeSelectionChangedEventDelegate;
using INodeEventHandlerNotifier = JallaLor.NodeHandlerNotifier.INodeEventHandlerNotifier;
using INodeEventHandler = JallaLor.NodeHandlerNotifier.INodeEventHandler;
using INodeEventNotifier = JallaLor.NodeHandlerNotifier.INodeEventNotifier;

namespace DockSample
{
	/// <summary>
	/// The properties panel: follows the node selection and shows the selected node's properties,
	/// a device's own settings or a layout node's values. A value changed here is announced as a
	/// change on the node, so the views redraw it.
	/// </summary>
	public class RipPropertiesForm : ToolWindow, INodeEventHandlerNotifier, INodeEventHandler, INodeEventNotifier
	{
		private PropertyGridEx.PropertyGridEx _propertyGridEx;
		private PictureBox _pictureBox;
		/// <summary>
		/// Node the grid shows, compared by reference; null until the first event.
		/// </summary>
		private MyTreeNode _node;
		private NodeSelectionChangedEventDelegate _nodeSelectionChangedEvent;

		public RipPropertiesForm()
		{
			InitializeComponent();
			RipMnpRegisters._nodeHandlerNotifier.RegisterNodeNotifier(this);
			RipMnpRegisters._nodeHandlerNotifier.RegisterHandler(this);
		}

		/// <summary>
		/// Picture shown under the grid; hidden while there is none.
		/// </summary>
		public Image DocCommentImage
		{
			get { return _pictureBox.Image; }
			set
			{
				_pictureBox.Image = value;
				_pictureBox.Visible = value != null;
			}
		}

		public void FromNodeSelectionChanged(NodeEventArgs nodeEventArg)
		{
			// The same node keeps its grid items and only has their values redrawn.
			if (nodeEventArg._childs == _node)
			{
				_propertyGridEx.Refresh();
				return;
			}
			_node = nodeEventArg._childs;
			ShowNode();
		}

		/// <summary>
		/// A device fills the grid itself (read-only while it prints); a layout node shows its
		/// readable public values, editable where they can be set.
		/// </summary>
		private void ShowNode()
		{
			// Cleared first, so the previous node's rows are gone even if loading below throws.
			_propertyGridEx.Item.Clear();
			try
			{
				if (_node is MDeviceNode)
				{
					((MDeviceNode)_node).LoadPropertyGrid(_propertyGridEx, Device.PropertyGridLoadType.PhsicalDevice, ((MDeviceNode)_node).Running);
				}
				else if (_node is MTreeNode)
				{
					object node = _node;
					// DeclaredOnly keeps the properties declared on MTreeNode itself and leaves
					// out inherited ones.
					foreach (PropertyInfo p in typeof(MTreeNode).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
					{
						// Write-only properties and indexers cannot be shown as a single value.
						if (!p.CanRead || p.GetIndexParameters().Length > 0) continue;
						// Only strings and value types, such as numbers, bools and enums, become
						// rows.
						if (p.PropertyType != typeof(string) && !p.PropertyType.IsValueType) continue;
						// A property with no public setter is shown read-only.
						_propertyGridEx.Item.Add(p.Name, ref node, p.Name, p.GetSetMethod() == null, MStrings.Properties, p.Name, true);
					}
				}
			}
			catch (Exception ex)
			{
				// A failure is logged, and the grid keeps any rows added before it.
				MiracleObject.AddLog(ex.Message);
			}
			_propertyGridEx.ShowCustomProperties = true;
		}

		private void _propertyGridEx_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			// Nothing is raised with no node shown or no subscriber.
			if (_node == null || _nodeSelectionChangedEvent == null) return;
			// Only an MTreeNode supplies a main node; other node kinds send null.
			MyTreeNode main = _node is MTreeNode ? ((MTreeNode)_node).MainMnpNode : null;
			_nodeSelectionChangedEvent(this, new NodeEventArgs(main, _node, NodeEventArgs.Hapened.ChangeOccurOnNode));
		}

		public event NodeSelectionChangedEventDelegate ToNodeSelectionChangedEvent
		{
			add { _nodeSelectionChangedEvent += value; }
			remove { _nodeSelectionChangedEvent -= value; }
		}

		private void InitializeComponent()
		{
			this._propertyGridEx = new PropertyGridEx.PropertyGridEx();
			this._pictureBox = new PictureBox();
			this.SuspendLayout();
			// 
			// _propertyGridEx
			// 
			this._propertyGridEx.Dock = DockStyle.Fill;
			this._propertyGridEx.Location = new Point(0, 0);
			this._propertyGridEx.Name = "_propertyGridEx";
			this._propertyGridEx.Size = new Size(292, 390);
			this._propertyGridEx.TabIndex = 0;
			this._propertyGridEx.PropertyValueChanged += new PropertyValueChangedEventHandler(this._propertyGridEx_PropertyValueChanged);
			// 
			// _pictureBox
			// 
			this._pictureBox.Dock = DockStyle.Bottom;
			this._pictureBox.Location = new Point(0, 390);
			this._pictureBox.Name = "_pictureBox";
			this._pictureBox.Size = new Size(292, 64);
			this._pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
			this._pictureBox.TabStop = false;
			this._pictureBox.Visible = false;
			// 
			// RipPropertiesForm
			// 
			this.ClientSize = new Size(292, 454);
			this.Controls.Add(this._propertyGridEx);
			this.Controls.Add(this._pictureBox);
			this.Name = "RipPropertiesForm";
			this.ShowHint = DockState.DockRight;
			this.TabText = "Properties";
			this.Text = "Properties";
			this.ResumeLayout(false);
		}
	}
}
