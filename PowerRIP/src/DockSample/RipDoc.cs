/*
 * Wraps an image viewer control in a dockable document tab, forwarding scale, tree node, mouse
 * mode, fit-to-window, key events and the close notice to it. InitializeComponent builds the
 * viewer, a hidden menu whose single top item is marked to insert when merged into a parent menu,
 * a tab context menu and a tooltip, then wires the form's events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using LanmeNia;
using static JallaLor.MTreeViewCC;
using JallaLor;
using DockSample;

namespace DockSample
{
    /// <summary>
    /// Document window around a single ScrollablePictureBoxUC. Scale, tree node, mouse mode and
    /// fit-to-window pass straight through to it, so the form keeps no view state of its own.
    /// </summary>
    public class RipDoc : DockContent
    {
        private IContainer components;
        private ToolTip toolTip1;
        private ContextMenuStrip contextMenuTabPage;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem toolStripMenuItem2;
        private ToolStripMenuItem toolStripMenuItem3;
        private MenuStrip mainMenu;
        private ToolStripMenuItem toolStripMenuItem4;
        private ScrollablePictureBoxUC scrollablePictureBoxUC1;
        private ToolStripMenuItem toolStripMenuItem5;
        private ToolStripMenuItem toolStripMenuItem6;

        public RipDoc()
        {
            InitializeComponent();
            this.scrollablePictureBoxUC1.Dock = DockStyle.Fill;
            
        }

        private void RipDoc_Load(object sender, EventArgs e)
        {

        }
       

        private void RipDocForm_Closing(object sender, CancelEventArgs e)
        {

        }


        /// <summary>
        /// The viewer is told about the close before base.OnClosed raises Closed to other
        /// listeners.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            this.scrollablePictureBoxUC1.Closing();
            base.OnClosed(e);
        }
        
        
        /// <summary>
        /// Starts at 1 by 1, as set in InitializeComponent.
        /// </summary>
        public SizeF ViewScale
        {
            get
            {
                return scrollablePictureBoxUC1.ViewScale;
            }
            set
            {
                scrollablePictureBoxUC1.ViewScale = value;
            }
        }
        /// <summary>
        /// Passes straight through to the viewer's _MTreeNode, which InitializeComponent starts as
        /// null.
        /// </summary>
        public MTreeNode MTreeNode
        {
            get
            {
                return scrollablePictureBoxUC1._MTreeNode;
            }
            set
            {
                scrollablePictureBoxUC1._MTreeNode = value;
            }
        }
        private void RipDoc_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// KeyPreview is on, so the form gets key events before the focused child. Passing them on
        /// lets the viewer react whichever control has focus.
        /// </summary>
        private void RipDoc_KeyDown(object sender, KeyEventArgs e)
        {
            scrollablePictureBoxUC1.ScrollablePictureBoxUC_KeyDown(sender, e);
        }

        /// <summary>
        /// Forwarded like KeyDown, so the viewer gets each key release along with the press.
        /// </summary>
        private void RipDoc_KeyUp(object sender, KeyEventArgs e)
        {
            scrollablePictureBoxUC1.ScrollablePictureBoxUC_KeyUp(sender, e);
        }

        /// <summary>
        /// The form adds nothing here; the viewer works out the fit from its own size.
        /// </summary>
        public void FixViewToWindow()
        {
            this.scrollablePictureBoxUC1.FixViewToWindow();
        }

        /// <summary>
        /// Starts as Hand, as set in InitializeComponent.
        /// </summary>
        public JallaLor.ScrollablePictureBoxUC.MouseCaptureMode _MouseCaptureMode
        {
            get
            {
                return this.scrollablePictureBoxUC1._MouseCaptureMode;
            }
            set
            {
                this.scrollablePictureBoxUC1._MouseCaptureMode = value;
            }
        }

        /// <summary>
        /// toolTip1 and contextMenuTabPage were created with components as their container, so
        /// disposing components disposes them too; the controls in Controls are left to
        /// base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // disposing is false on the finalizer path, where managed objects must not be touched.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout stays suspended while the properties are set and resumes at the end, so sizes and
        /// docking are worked out once rather than after each assignment.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.toolTip1 = new ToolTip(this.components);
            this.contextMenuTabPage = new ContextMenuStrip(this.components);
            this.toolStripMenuItem1 = new ToolStripMenuItem();
            this.toolStripMenuItem2 = new ToolStripMenuItem();
            this.toolStripMenuItem3 = new ToolStripMenuItem();
            this.mainMenu = new MenuStrip();
            this.toolStripMenuItem4 = new ToolStripMenuItem();
            this.toolStripMenuItem5 = new ToolStripMenuItem();
            this.toolStripMenuItem6 = new ToolStripMenuItem();
            this.scrollablePictureBoxUC1 = new ScrollablePictureBoxUC();
            this.contextMenuTabPage.SuspendLayout();
            this.mainMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuTabPage
            // 
            this.contextMenuTabPage.Items.AddRange(new ToolStripItem[] {
            this.toolStripMenuItem1,
            this.toolStripMenuItem2,
            this.toolStripMenuItem3});
            this.contextMenuTabPage.Name = "contextMenuTabPage";
            this.contextMenuTabPage.Size = new Size(181, 70);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new Size(180, 22);
            this.toolStripMenuItem1.Text = "toolStripMenuItem1";
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new Size(180, 22);
            this.toolStripMenuItem2.Text = "toolStripMenuItem2";
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new Size(180, 22);
            this.toolStripMenuItem3.Text = "toolStripMenuItem3";
            // 
            // mainMenu
            // 
            this.mainMenu.Items.AddRange(new ToolStripItem[] {
            this.toolStripMenuItem4});
            this.mainMenu.Location = new Point(0, 4);
            this.mainMenu.Name = "mainMenu";
            this.mainMenu.Size = new Size(292, 24);
            this.mainMenu.TabIndex = 1;
            this.mainMenu.Text = "mainMenu";
            this.mainMenu.Visible = false;
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.DropDownItems.AddRange(new ToolStripItem[] {
            this.toolStripMenuItem5,
            this.toolStripMenuItem6});
            this.toolStripMenuItem4.MergeAction = MergeAction.Insert;
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new Size(100, 20);
            this.toolStripMenuItem4.Text = "&MDI Document";
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new Size(180, 22);
            this.toolStripMenuItem5.Text = "toolStripMenuItem5";
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            this.toolStripMenuItem6.Size = new Size(180, 22);
            this.toolStripMenuItem6.Text = "toolStripMenuItem6";
            // 
            // scrollablePictureBoxUC1
            // 
            this.scrollablePictureBoxUC1._MouseCaptureMode = JallaLor.ScrollablePictureBoxUC.MouseCaptureMode.Hand;
            this.scrollablePictureBoxUC1._MTreeNode = null;
            this.scrollablePictureBoxUC1.AllowDrop = true;
            this.scrollablePictureBoxUC1.Dock = DockStyle.Fill;
            this.scrollablePictureBoxUC1.Location = new Point(0, 4);
            this.scrollablePictureBoxUC1.Name = "scrollablePictureBoxUC1";
            this.scrollablePictureBoxUC1.Size = new Size(292, 262);
            this.scrollablePictureBoxUC1.TabIndex = 2;
            this.scrollablePictureBoxUC1.ViewScale = new SizeF(1F, 1F);
            // 
            // RipDoc
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(292, 266);
            this.Controls.Add(this.mainMenu);
            this.Controls.Add(this.scrollablePictureBoxUC1);
            this.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(162)));
            this.KeyPreview = true;
            this.MainMenuStrip = this.mainMenu;
            this.Name = "RipDoc";
            this.Padding = new Padding(0, 4, 0, 0);
            this.TabText = "RipDoc";
            this.Text = "RipDoc";
            this.Closing += new CancelEventHandler(this.RipDocForm_Closing);
            this.Load += new EventHandler(this.RipDoc_Load);
            this.Click += new EventHandler(this.RipDoc_Click);
            this.KeyDown += new KeyEventHandler(this.RipDoc_KeyDown);
            this.KeyUp += new KeyEventHandler(this.RipDoc_KeyUp);
            this.contextMenuTabPage.ResumeLayout(false);
            this.mainMenu.ResumeLayout(false);
            this.mainMenu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
