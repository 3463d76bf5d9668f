using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using ControlBase;
using JallaLor;
using LanmeNia;
using RipStr;
using MTreeNode = JallaLor.MTreeViewCC.MTreeNode;
using NodeEventArgs = JallaLor.NodeHandlerNotifier.NodeEventArgs;
using NodeSelectionChangedEventDelegate = JallaLor.NodeHandlerNotifier.NodeSelectionChangedEventDelegate;
using INodeEventNotifier = JallaLor.NodeHandlerNotifier.INodeEventNotifier;

namespace DockSample
{
	/// <summary>
	/// The solution panel: hosts the job tree (Project with Edit, Printing, Printed and Garbage) and
	/// passes the main window's solution commands on to it.
	/// </summary>
	public class RipSolutionExplorerForm : ToolWindow, INodeEventNotifier
	{
		private MTreeViewCC _tree;
		private NodeSelectionChangedEventDelegate _nodeSelectionChangedEvent;

		public RipSolutionExplorerForm()
		{
			InitializeComponent();
			RipMnpRegisters._nodeHandlerNotifier.RegisterNodeNotifier(this);
		}

		public MTreeViewCC Tree
		{
			get { return _tree; }
		}

		public override bool RightToLeftLayout
		{
			get { return base.RightToLeftLayout; }
			set
			{
				base.RightToLeftLayout = value;
				_tree.RightToLeftLayout = value;
			}
		}

		public MTreeViewCC.CloseNodeDelegate _CloseNode
		{
			get { return _tree._closeNode; }
			set { _tree._closeNode = value; }
		}

		/// <summary>
		/// Index of the Printing node (the devices and their queues) under Project.
		/// </summary>
		public int DeviceNodeIndex
		{
			get { return _tree.Nodes[0].Nodes.IndexOfKey("Printing"); }
		}

		public void LoadSolution()
		{
			_tree.LoadSolution();
			_tree.Nodes[0].Expand();
		}

		/// <summary>
		/// Starts an empty tree; a failed LoadSolution may have left a half-built one behind.
		/// </summary>
		public void InitMainNodes()
		{
			_tree.Nodes.Clear();
			_tree.InitMainNodes();
		}

		public void SaveSolution()
		{
			_tree.SaveSolution();
		}

		public void AddNewMainManipulator()
		{
			_tree.AddNewMainManipulator(null, null);
		}

		/// <summary>
		/// Offers the layouts kept in the Layouts archive (the .mit files the tree saves, newest
		/// first) and opens the chosen one in Edit. A layout already in Edit is selected rather
		/// than added twice.
		/// </summary>
		public void OpenLayouts()
		{
			string dir = Path.Combine(Application.StartupPath, "Archieve", "Layouts");
			List<MTreeNode> layouts = new List<MTreeNode>();
			if (Directory.Exists(dir))
			{
				BinaryFormatter bf = new BinaryFormatter();
				foreach (string file in Directory.GetFiles(dir, "*.mit"))
				{
					try
					{
						using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
							layouts.Add((MTreeNode)bf.Deserialize(fs));
					}
					catch (Exception ex)
					{
						MiracleObject.AddLog(file + " : " + ex.Message);
					}
				}
			}
			if (layouts.Count == 0)
			{
				MessageBox.Show(this, MStrings.Layouts + " : 0", MStrings.Layouts);
				return;
			}
			layouts.Sort(MTreeViewCC.CompareLastOpenedTime);
			string[] names = new string[layouts.Count];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = (i + 1).ToString() + ". " + layouts[i].Text + "  (" + layouts[i]._LastModifiedTime.ToString("g") + ")";
			}

			ComboBoxForm f = new ComboBoxForm();
			f.Text = MStrings.Layouts;
			f._LabelText = MStrings.LayoutName;
			f._ComboItems = names;
			f._ComboSelectedItem = names[0];
			if (f.ShowDialog(this) != DialogResult.OK) return;
			int index = Array.IndexOf(names, f._ComboSelectedItem);
			if (index < 0) return;

			TreeNode edit = _tree.Nodes[0].Nodes[0];
			MTreeNode open = null;
			foreach (TreeNode n in edit.Nodes)
			{
				if (n is MTreeNode && ((MTreeNode)n).GUID == layouts[index].GUID) open = (MTreeNode)n;
			}
			if (open == null)
			{
				open = layouts[index];
				edit.Nodes.Add(open);
			}
			_tree.SelectedNode = open;
			OnNotifyNodeEvent(new NodeEventArgs(open, open, NodeEventArgs.Hapened.SelectionChanged));
		}

		private void OnNotifyNodeEvent(NodeEventArgs e)
		{
			if (_nodeSelectionChangedEvent != null)
				_nodeSelectionChangedEvent(this, e);
		}

		public event NodeSelectionChangedEventDelegate ToNodeSelectionChangedEvent
		{
			add { _nodeSelectionChangedEvent += value; }
			remove { _nodeSelectionChangedEvent -= value; }
		}

		private void InitializeComponent()
		{
			this._tree = new MTreeViewCC();
			this.SuspendLayout();
			// 
			// _tree
			// 
			this._tree.Dock = DockStyle.Fill;
			this._tree.HideSelection = false;
			this._tree.Location = new Point(0, 0);
			this._tree.Name = "_tree";
			this._tree.Size = new Size(245, 459);
			this._tree.TabIndex = 0;
			// 
			// RipSolutionExplorerForm
			// 
			this.ClientSize = new Size(245, 459);
			this.CloseButton = false;
			this.Controls.Add(this._tree);
			this.DockAreas = DockAreas.DockLeft | DockAreas.DockRight | DockAreas.Float;
			this.Name = "RipSolutionExplorerForm";
			this.ShowHint = DockState.DockLeft;
			this.TabText = "Solution Explorer";
			this.Text = "Solution Explorer";
			this.ResumeLayout(false);
		}
	}
}
