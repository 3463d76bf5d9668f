namespace JallaLor
{
	partial class MTreeViewCC
	{
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) components.Dispose();
				if (RipMnpRegisters._nodeHandlerNotifier != null) RipMnpRegisters._nodeHandlerNotifier.UnRegisterHandler(this);
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.addNewLayoutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			// The icon list is shared by every tree (GetIcon is static), so it is made once.
			if (imageList1 == null)
			{
				imageList1 = new System.Windows.Forms.ImageList();
				imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
				imageList1.ImageSize = new System.Drawing.Size(32, 32);
				imageList1.TransparentColor = System.Drawing.Color.Transparent;
			}
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.addNewLayoutToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(160, 26);
			this.contextMenuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cm_EditSelf_ItemClicked);
			// 
			// addNewLayoutToolStripMenuItem
			// 
			this.addNewLayoutToolStripMenuItem.Name = "addNewLayoutToolStripMenuItem";
			this.addNewLayoutToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
			this.addNewLayoutToolStripMenuItem.Text = "Add New Layout";
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 1000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// MTreeViewCC
			// 
			this.ContextMenuStrip = this.contextMenuStrip1;
			this.HideSelection = false;
			this.LineColor = System.Drawing.Color.Black;
			this.PathSeparator = "\\";
			this.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.MTreeViewCC_AfterSelect);
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.ToolStripMenuItem addNewLayoutToolStripMenuItem;
	}
}
