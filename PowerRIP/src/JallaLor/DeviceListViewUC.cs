using System;
using System.Drawing;
using System.Windows.Forms;
using RipStr;
using MTreeNode = JallaLor.MTreeViewCC.MTreeNode;
using MDeviceNode = JallaLor.MTreeViewCC.MDeviceNode;

namespace JallaLor
{
	/// <summary>
	/// Lists the print devices of the job tree with their state and queue. Their print state
	/// changes on the devices' workers, so the list is read again from the tree every second
	/// rather than told of each change.
	/// </summary>
	public class DeviceListViewUC : UserControl
	{
		private System.ComponentModel.IContainer components;
		private ListView listView1;
		private ColumnHeader columnDevice;
		private ColumnHeader columnState;
		private ColumnHeader columnJobs;
		private ColumnHeader columnDescription;
		private Timer timer1;
		private TreeView _tree;
		private int _index = -1;

		public DeviceListViewUC()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Lists the nodes under the index-th child of the tree's first node (Project), the device
		/// nodes when index is the Printing node's.
		/// </summary>
		public void InitList(TreeView tv, int index)
		{
			_tree = tv;
			_index = index;
			columnDevice.Text = MStrings.Device;
			columnJobs.Text = MStrings.JobList;
			columnDescription.Text = MStrings.Description;
			RefreshList();
			timer1.Start();
		}

		private void RefreshList()
		{
			TreeNodeCollection devices = null;
			if (_tree != null && _tree.Nodes.Count > 0 && _index >= 0 && _index < _tree.Nodes[0].Nodes.Count)
				devices = _tree.Nodes[0].Nodes[_index].Nodes;
			int count = devices == null ? 0 : devices.Count;

			listView1.BeginUpdate();
			while (listView1.Items.Count > count) listView1.Items.RemoveAt(listView1.Items.Count - 1);
			for (int i = 0; i < count; i++)
			{
				string[] row = Row(devices[i]);
				if (i >= listView1.Items.Count)
				{
					listView1.Items.Add(new ListViewItem(row));
					continue;
				}
				for (int c = 0; c < row.Length; c++)
				{
					if (listView1.Items[i].SubItems[c].Text != row[c]) listView1.Items[i].SubItems[c].Text = row[c];
				}
			}
			listView1.EndUpdate();
		}

		/// <summary>
		/// Name, state, number of queued jobs and description of one device node. The state is
		/// the printing job's name while it prints, Waiting while jobs wait, else Ready.
		/// </summary>
		private static string[] Row(TreeNode node)
		{
			MDeviceNode d = node as MDeviceNode;
			if (d == null) return new string[] { node.Text, "", "", "" };
			string state = "Ready";
			if (d.Running)
			{
				state = MTreeNode.PrintStatus.Printing.ToString() + (d.PrintingNode != null ? ": " + d.PrintingNode.Text : "");
			}
			else if (d.FirstWaitingNode != null)
			{
				state = MTreeNode.PrintStatus.Waiting.ToString();
			}
			return new string[] { d.Text, state, d.Nodes.Count.ToString(), d.Device != null ? d.Description : "" };
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			RefreshList();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.listView1 = new ListView();
			this.columnDevice = new ColumnHeader();
			this.columnState = new ColumnHeader();
			this.columnJobs = new ColumnHeader();
			this.columnDescription = new ColumnHeader();
			this.timer1 = new Timer(this.components);
			this.SuspendLayout();
			// 
			// listView1
			// 
			this.listView1.Columns.AddRange(new ColumnHeader[] {
			this.columnDevice,
			this.columnState,
			this.columnJobs,
			this.columnDescription});
			this.listView1.Dock = DockStyle.Fill;
			this.listView1.FullRowSelect = true;
			this.listView1.HideSelection = false;
			this.listView1.Location = new Point(0, 0);
			this.listView1.Name = "listView1";
			this.listView1.Size = new Size(324, 404);
			this.listView1.TabIndex = 0;
			this.listView1.View = View.Details;
			// 
			// columnDevice
			// 
			this.columnDevice.Text = "Device";
			this.columnDevice.Width = 100;
			// 
			// columnState
			// 
			this.columnState.Text = "State";
			this.columnState.Width = 100;
			// 
			// columnJobs
			// 
			this.columnJobs.Text = "Jobs";
			this.columnJobs.Width = 45;
			// 
			// columnDescription
			// 
			this.columnDescription.Text = "Description";
			this.columnDescription.Width = 120;
			// 
			// timer1
			// 
			this.timer1.Interval = 1000;
			this.timer1.Tick += new EventHandler(this.timer1_Tick);
			// 
			// DeviceListViewUC
			// 
			this.Controls.Add(this.listView1);
			this.Name = "DeviceListViewUC";
			this.Size = new Size(324, 404);
			this.ResumeLayout(false);
		}
	}
}
