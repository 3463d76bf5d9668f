/*
 * Builds the right-click menus for the project tree and carries out the command the user picks.
 * GetMenu chooses a menu from the node's kind and section: edit layouts and their items, printed
 * jobs, discarded jobs, jobs under a print device, a device itself, or the Printing section. It
 * sets each item's enabled state from current state and attaches one click handler per menu, both
 * to ItemClicked and to _ItemClickedFunction. The handlers act on _CurrentContextNode rather than
 * on the node the menu was built for, so that field must hold the right-clicked node while the
 * menu is open. Most edit commands first find the owning layout through GetMainMnpNode, which
 * splits the node's FullPath and maps the section name to a fixed child position. New layouts are
 * added under Project\Edit, selected, and announced through OnNotifyNodeEvent.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.IO.Ports;

using Hit;
using System.Drawing;
using System.Drawing.Imaging;
using Devices;
using System.Xml.Serialization;
using RipStr;
using LanmeNia;

namespace JallaLor
{
    public partial class MTreeViewCC : TreeView, NodeHandlerNotifier.INodeEventHandlerNotifier
    {
        /// <summary>
        /// Returns null for a null node and for any node that no branch matches, including a
        /// device-section job whose parent is not a device node, so callers must handle a null
        /// menu. The handlers dispatch by comparing the clicked item's text with the same strings
        /// used as labels here, so a label and its comparison must change together.
        /// </summary>
        public ContextMenuStrip GetMenu(MyTreeNode node)
        {
            if (node == null)
            {
                return null;
            }

            // Stays null unless one of the branches below builds a menu.
            MyContextMenuStrip cm = null;

            if ((object)node is MTreeNode)
            {
                ContextMenuStripType Type = GetMainMnpParentType(node as MTreeNode);
                if (Type == ContextMenuStripType.Edit)
                {
                    cm = new MyContextMenuStrip(Type);
                    cm.Items.Clear();
                    // The layout-level commands appear only when the node has a parent; the
                    // separator and item-level commands below are added either way.
                    if (node.Parent != null)
                    {
                        cm.Items.Add(new MyToolStripItem(MStrings.File, Keys.Control | Keys.O, MStrings.JallaLor_Import, GetIcon("Import.png")));
                        cm.Items.Add(new MyToolStripItem(MStrings.File, Keys.Control | Keys.Shift | Keys.O, MStrings.JallaLor_Jobs, GetIcon("Jobs.png")));
                        cm.Items.Add(new MyToolStripItem(MStrings.File, Keys.Control | Keys.Alt | Keys.O, MStrings.ColorChart, GetIcon("ColorChart.png")));
                        cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.Delete, MStrings.JallaLor_Delete, GetIcon("Delete.png")));
                        // Every enablement line targets cm.Items.Count - 1, so it must come
                        // straight after the Add it belongs to. Here Delete is enabled only when
                        // the parent is itself an MTreeNode.
                        cm.Items[cm.Items.Count - 1].Enabled = node.Parent is MTreeNode;
                        cm.Items.Add(new ToolStripSeparator());

                        // The label is the concatenation MStrings.Cost + MStrings.Estimate, and
                        // cm_EditChild_ItemClicked matches that same concatenation.
                        cm.Items.Add(new MyToolStripItem(MStrings.File, Keys.Shift | Keys.Control | Keys.P, MStrings.Cost + MStrings.Estimate, GetIcon("Printer.png"), false));
                        cm.Items.Add(new MyToolStripItem(MStrings.File, Keys.Control | Keys.O, MStrings.JallaLor_Print, GetIcon("Printer.png")));
                        cm.Items.Add(new ToolStripSeparator());

                        cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.Control | Keys.Z, MStrings.JallaLor_Undo, GetIcon("Undo.png")));
                        // GetMainMnpNode returns null below a layout's direct children (in a
                        // group); Undo and Redo are then disabled.
                        cm.Items[cm.Items.Count - 1].Enabled = GetMainMnpNode(node as MTreeNode)?.CanUndo == true;
                        cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.Control | Keys.Shift | Keys.Z, MStrings.JallaLor_Redo, GetIcon("Redo.png")));
                        cm.Items[cm.Items.Count - 1].Enabled = GetMainMnpNode(node as MTreeNode)?.CanRedo == true;
                        cm.Items.Add(new ToolStripSeparator());
                        cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.Control | Keys.H, MStrings.JallaLor_Header, GetIcon("Header.png")));

                        // AutoPlace and CreateTable are offered only when the parent is not an
                        // MTreeNode, that is, at the layout level.
                        if (!(node.Parent is MTreeNode))
                        {
                            cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.Control | Keys.Shift | Keys.F, MStrings.JallaLor_AutoPlace, GetIcon("AutoPlace.png")));
                            cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.Control | Keys.T, MStrings.CreateTable, GetIcon("CreateTable.png")));
                        }
                    }
                    cm.Items.Add(new ToolStripSeparator());

                    // Crop, Revert, Duplicate, ordering and the transforms are offered only for
                    // nodes nested inside an MTreeNode.
                    if (node.Parent is MTreeNode)
                    {
                        cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.F11, MStrings.JallaLor_Crop, GetIcon("Crop.png")));
                        cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.Control | Keys.Alt | Keys.F, MStrings.JallaLor_Revert, GetIcon("Revert.png")));
                        cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.Control | Keys.C, MStrings.Duplicate, GetIcon("Duplicate.png")));
                        cm.Items.Add(new ToolStripSeparator());
                        cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.Control | Keys.B, MStrings.JallaLor_BringToFront, GetIcon("BringToFront.png")));
                        cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.Control | Keys.Shift | Keys.B, MStrings.JallaLor_SendToBack, GetIcon("SendToBack.png")));
                        cm.Items.Add(new ToolStripSeparator());
                        // Dispatch goes by label text, so the F6 item runs DoRotate90ccw and the
                        // F7 item runs DoRotate90cw.
                        cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.F6, MStrings.JallaLor_Rotate90ccw, GetIcon("Rotate90cw.png")));
                        cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.F7, MStrings.JallaLor_Rotate90cw, GetIcon("Rotate90ccw.png")));
                        cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.F8, MStrings.JallaLor_Rotate180, GetIcon("Rotate180.png")));
                        cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.F9, MStrings.JallaLor_Mirror, GetIcon("Mirror.png")));
                        cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.F10, MStrings.JallaLor_Flip, GetIcon("Flip.png")));
                        cm.Items.Add(new ToolStripSeparator());
                        cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.F12, MStrings.JallaLor_AutoTile, GetIcon("AutoTile.png")));
                    }

                    cm.ItemClicked += new ToolStripItemClickedEventHandler(cm_EditChild_ItemClicked);
                    cm._ItemClickedFunction = cm_EditChild_ItemClicked;
                }
                else if (Type == ContextMenuStripType.Printed)
                {
                    cm = new MyContextMenuStrip(Type);
                    // This menu uses the literals "Copy" and "Paste", which
                    // cm_PrintedChild_ItemClicked compares against the same literals.
                    cm.Items.Add("Copy");
                    cm.Items.Add("Paste");
                    // Paste is enabled only after a node has been copied into _clipBoardNode.
                    cm.Items[cm.Items.Count - 1].Enabled = (_clipBoardNode != null);
                    cm.Items.Add(new ToolStripSeparator());
                    cm.Items.Add(MStrings.JallaLor_Delete);

                    cm.ItemClicked += new ToolStripItemClickedEventHandler(cm_PrintedChild_ItemClicked);
                    cm._ItemClickedFunction = cm_PrintedChild_ItemClicked;

                }
                else if (Type == ContextMenuStripType.Garbage)
                {
                    cm = new MyContextMenuStrip(Type);
                    cm.Items.Add(MStrings.JallaLor_Delete);
                    cm.ItemClicked += new ToolStripItemClickedEventHandler(cm_GarbageChild_ItemClicked);
                    cm._ItemClickedFunction = cm_GarbageChild_ItemClicked;
                }
                else if (Type == ContextMenuStripType.Device)
                {
                    // A job gets a menu only when it sits directly under a device node; otherwise
                    // cm stays null.
                    if (node.Parent is MDeviceNode)
                    {
                        cm = new MyContextMenuStrip(Type);
                        cm.Items.Add(MStrings.JallaLor_Print);
                        // Print and Delete are disabled while this job is printing. Stop follows
                        // the parent device's Running flag.
                        cm.Items[cm.Items.Count - 1].Enabled = (node as MTreeNode)._PrintStatus != MTreeNode.PrintStatus.Printing;
                        cm.Items.Add(MStrings.Stop);
                        cm.Items[cm.Items.Count - 1].Enabled = (node.Parent as MDeviceNode).Running;
                        cm.Items.Add(new ToolStripSeparator());
                        cm.Items.Add(MStrings.JallaLor_Delete);
                        cm.Items[cm.Items.Count - 1].Enabled = (node as MTreeNode)._PrintStatus != MTreeNode.PrintStatus.Printing;
                        cm.ItemClicked += new ToolStripItemClickedEventHandler(cm_DeviceChild_ItemClicked);
                        cm._ItemClickedFunction = cm_DeviceChild_ItemClicked;
                    }
                }
            }
            else if (node is MDeviceNode)
            {
                // Enablement here reads _CurrentContextNode, not node. That field must already
                // hold this device node; otherwise the as cast yields null and reading Running
                // throws.
                cm = new MyContextMenuStrip(ContextMenuStripType.DeviceSelf);
                cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.None, MStrings.Stop, GetIcon("Stop.png")));
                cm.Items[cm.Items.Count - 1].Enabled = (_CurrentContextNode as MDeviceNode).Running;
                cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.None, "Test Print", GetIcon("application_edit.png")));
                // Test Print and Delete are enabled exactly when Stop is not, so they cannot be
                // used while the device runs.
                cm.Items[cm.Items.Count - 1].Enabled = !(_CurrentContextNode as MDeviceNode).Running;
                cm.Items.Add(new MyToolStripItem(MStrings.Edit, Keys.None, MStrings.JallaLor_Delete, GetIcon("Delete.png")));
                cm.Items[cm.Items.Count - 1].Enabled = !(_CurrentContextNode as MDeviceNode).Running;
                cm.ItemClicked += new ToolStripItemClickedEventHandler(cm_Device_ItemClicked);
                cm._ItemClickedFunction = cm_Device_ItemClicked;
            }
            else if (node.Name == "Printing")
            {
                cm = new MyContextMenuStrip(ContextMenuStripType.PrintingSelf);
                cm.Items.Add("Add New Print Device");
                cm.ItemClicked += new ToolStripItemClickedEventHandler(cm_PrintingSelf_ItemClicked);
                cm._ItemClickedFunction = cm_PrintingSelf_ItemClicked;
            }

            if (cm != null)
            {
                // Every item, separators included, gets the text-above-image layout.
                foreach (ToolStripItem item in cm.Items)
                {
                    item.TextImageRelation = TextImageRelation.TextAboveImage;
                }
            }

            return cm;
        }

        void cm_PrintingSelf_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The literal must match the label added in GetMenu's Printing branch.
            if (e.ClickedItem.Text == "Add New Print Device")
            {
                CreateNewDevice();
            }
        }

        /// <summary>
        /// Matches the literal "Add New Layout" and opens the dialog overload of
        /// AddNewMainManipulator with no sender or event arguments.
        /// </summary>
        void cm_EditSelf_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Text == "Add New Layout")
            {
                AddNewMainManipulator(null, null);
            }
        }

        void cm_GarbageChild_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Text == MStrings.Copy)
            {
                Copy(_CurrentContextNode);
            }
            else if (e.ClickedItem.Text == MStrings.Paste)
            {
                Paste(_CurrentContextNode);
            }
            else if (e.ClickedItem.Text == MStrings.JallaLor_Delete)
            {
                // In the garbage section Delete removes the job through DeleteArchivedJob. In the
                // printed section Delete only moves the job to garbage through SendToGarbage.
                if (_CurrentContextNode is MTreeNode)
                {
                    DeleteArchivedJob(_CurrentContextNode as MTreeNode);
                }
                return;
            }
        }

        void cm_PrintedChild_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The printed menu has no print item: its Copy, Paste and Delete are the branches reached.
            if (e.ClickedItem.Text == "Copy")
            {
                Copy(_CurrentContextNode);
            }
            else if (e.ClickedItem.Text == "Paste")
            {
                Paste(_CurrentContextNode);
            }
            else if (MStrings.JallaLor_Print == e.ClickedItem.Text)
            {
                if (_CurrentContextNode is MTreeNode)
                {
                    SendPrint(GetMainMnpNode(_CurrentContextNode as MTreeNode));
                }
            }
            else if (MStrings.JallaLor_Delete == e.ClickedItem.Text)
            {
                if (_CurrentContextNode is MTreeNode)
                {
                    // Moves the job to the garbage section rather than deleting it.
                    SendToGarbage(_CurrentContextNode as MTreeNode);
                }
            }
        }

        void cm_EditChild_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                // Hides the menu before the command runs, so it does not stay on screen while the
                // command works.
                if (sender is ContextMenuStrip)
                {
                    (sender as ContextMenuStrip).Visible = false;
                }

                if (e.ClickedItem.Text == MStrings.JallaLor_Import)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        // Applying GetMainMnpNode twice gives the same result as once, because a
                        // layout maps to itself. For example, Project\Edit\Plan\Photo gives Plan,
                        // and Plan gives Plan again. A node nested deeper gives null both times.
                        Import(GetMainMnpNode(GetMainMnpNode(_CurrentContextNode as MTreeNode)));
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_Jobs)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        ImportFromArchieve(GetMainMnpNode(_CurrentContextNode as MTreeNode));
                    }
                }
                else if (e.ClickedItem.Text == MStrings.ColorChart)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        ImportFromColorChart(GetMainMnpNode(_CurrentContextNode as MTreeNode));
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_Undo)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        Undo(GetMainMnpNode(GetMainMnpNode(_CurrentContextNode as MTreeNode)));
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_Redo)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        Redo(GetMainMnpNode(GetMainMnpNode(_CurrentContextNode as MTreeNode)));
                    }
                }
                else if (e.ClickedItem.Text == MStrings.CreateTable)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        // CreateTable, AutoPlace, Revert, Header, ordering, Crop, AutoTile and the
                        // transforms receive the clicked node itself, not its layout.
                        DoTabler(_CurrentContextNode as MTreeNode);
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_AutoPlace)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        DoAutoFurnish(_CurrentContextNode as MTreeNode);
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_Revert)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        DoFlatten(_CurrentContextNode as MTreeNode);
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_Header)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        DoHeader(_CurrentContextNode as MTreeNode);
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_Print)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        // Print and Cost Estimate act on the layout that owns the clicked node, or
                        // on null when none is found.
                        SendPrint(GetMainMnpNode(_CurrentContextNode as MTreeNode));
                    }
                }
                else if (e.ClickedItem.Text == MStrings.Cost+MStrings.Estimate)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        CostEstimate(GetMainMnpNode(_CurrentContextNode as MTreeNode));
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_BringToFront)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        DoBringToFront(_CurrentContextNode as MTreeNode);
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_SendToBack)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        DoSendToBack(_CurrentContextNode as MTreeNode);
                    }
                }
                else if (e.ClickedItem.Text == MStrings.Copy)
                {
                    Copy(_CurrentContextNode);
                }
                else if (e.ClickedItem.Text == MStrings.Duplicate)
                {
                    // Duplicate casts with as and has no type check, so a node that is not an
                    // MTreeNode reaches CloneNode as null.
                    CloneNode(_CurrentContextNode as MTreeNode);
                }

                else if (e.ClickedItem.Text == MStrings.Paste)
                {
                    Paste(_CurrentContextNode);
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_Delete)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        DoDeleteNode(_CurrentContextNode as MTreeNode);
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_Rotate90cw)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        DoRotate90cw(_CurrentContextNode as MTreeNode);
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_Rotate90ccw)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        DoRotate90ccw(_CurrentContextNode as MTreeNode);
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_Rotate180)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        DoRotate180(_CurrentContextNode as MTreeNode);
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_Mirror)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        DoFlipHorizontal(_CurrentContextNode as MTreeNode);
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_Flip)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        DoFlipVertical(_CurrentContextNode as MTreeNode);
                    }
                }

               
                else if (e.ClickedItem.Text == MStrings.JallaLor_Crop)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        DoCrop(_CurrentContextNode as MTreeNode);
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_AutoTile)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        AutoCrop(_CurrentContextNode as MTreeNode);
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_Group)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        // Group and Ungroup act only on nodes inside a layout. When the clicked
                        // node is the layout itself, the handler returns at once.
                        MTreeNode sNode = GetMainMnpNode(_CurrentContextNode as MTreeNode);
                        if (sNode == _CurrentContextNode) return;

                        List<MTreeNode> nodes = new List<MTreeNode>();
                        foreach (MTreeNode node in _CurrentContextNode.Nodes)
                        {
                            nodes.Add(node);
                        }
                        MTreeNode rnode = ((MTreeNode)(_CurrentContextNode));
                        // The first notification reports the group before combining. The second
                        // reports the node that CombineNodes returns.
                        OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs(GetMainMnp(rnode), GetMainMnp(rnode),NodeHandlerNotifier.NodeEventArgs.Hapened.PropertyChanged));
                        rnode = sNode.CombineNodes(nodes);
                        OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs(GetMainMnp(rnode), rnode, NodeHandlerNotifier.NodeEventArgs.Hapened.PropertyChanged));
                    }
                }
                else if (e.ClickedItem.Text == MStrings.JallaLor_Ungroup)
                {
                    if (_CurrentContextNode is MTreeNode)
                    {
                        MTreeNode sNode = GetMainMnpNode(_CurrentContextNode as MTreeNode);
                        if (sNode == _CurrentContextNode) return;
                        sNode.UnCombine(_CurrentContextNode as MTreeNode);
                        // After UnCombine, the layout's last child is taken as the node to report.
                        MTreeNode rnode = sNode.Nodes[sNode.Nodes.Count - 1] as MTreeNode;
                        OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs(GetMainMnp(rnode), rnode, NodeHandlerNotifier.NodeEventArgs.Hapened.PropertyChanged));
                    }
                }
            }
            catch (Exception ex)
            {
                LanmeNia.MiracleObject.AddLog(ex.ToString());
                MessageBox.Show(ex.Message);

            }
        }

        void cm_DeviceChild_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Text == MStrings.Stop)
            {
                // Stop on a job cancels the job's parent device, not just the job. If the parent
                // is not a device, nothing happens.
                MyTreeNode node = (MyTreeNode)_CurrentContextNode.Parent;
                if (!(node is MDeviceNode)) return;
                if ((node as MDeviceNode).Running)
                {
                    (node as MDeviceNode).cancelAsyncButton_Click(null, null);
                }
            }
            else if (e.ClickedItem.Text == MStrings.JallaLor_Print)
            {
                // Print sends nothing here; it only sets the job's status to Waiting.
                if (_CurrentContextNode is MTreeNode)
                {
                    (_CurrentContextNode as MTreeNode)._PrintStatus = MTreeNode.PrintStatus.Waiting;
                }
            }
            else if (e.ClickedItem.Text == MStrings.JallaLor_Delete)
            {
                if (_CurrentContextNode is MTreeNode)
                {
                    DeleteArchivedJob(_CurrentContextNode as MTreeNode);
                }
            }
        }

        void cm_Device_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Text == MStrings.Stop)
            {
                // The Running check repeats the menu's enablement, which covers a device whose
                // state changed after the menu opened.
                if ((_CurrentContextNode as MDeviceNode).Running)
                {
                    (_CurrentContextNode as MDeviceNode).cancelAsyncButton_Click(this, null);
                }
            }
            else if (e.ClickedItem.Text == MStrings.JallaLor_Delete)
            {
                DeleteDevice(_CurrentContextNode as MDeviceNode);
            }
            else if (e.ClickedItem.Text == "Test Print")
            {
                // Test Print is refused while the device runs, even if the menu item was still
                // enabled.
                if ((_CurrentContextNode as MDeviceNode).Running) return;
                (_CurrentContextNode as MDeviceNode).PrintTestPage(); ;
            }
            return;
        }

        /// <summary>
        /// Finds the layout that owns a node by splitting FullPath on a backslash, so the tree's
        /// PathSeparator must stay "\\". FullPath is built from Text, while the string indexers
        /// look nodes up by Name, so root and layout nodes need Text equal to Name.
        /// </summary>
        private MTreeNode GetMainMnpNode(MTreeNode node)
        {
            if (node == null)
            {
                return null;
            }

            string[] nodes = node.FullPath.Split(new string[] { "\\" }, StringSplitOptions.None);
            if (nodes == null && nodes.Length < 3)
            {
                return null;
            }

            // The section segment picks a child by position rather than by key. For example,
            // "Printed" gives 2.
            int index = GetSeqondNodeIndex(nodes[1]);

            // Returns null when the third path segment, at layout level, is not an MTreeNode.
            if (!(this.Nodes[nodes[0]].Nodes[index].Nodes[nodes[2]] is MTreeNode))
            {
                return null;
            }

            TreeNode tnode = null;
            // TreeNodeCollection.Contains checks direct children only. A layout therefore returns
            // itself and a layout's direct child returns its layout, while deeper nodes match
            // nothing and give null.
            foreach (TreeNode n in this.Nodes[nodes[0]].Nodes[index].Nodes)
            {
                if (n == node || n.Nodes.Contains(node))
                {
                    tnode = n;
                    break;
                }
            }

            return tnode as MTreeNode;
        }

        /// <summary>
        /// Unlike GetMainMnpNode, this takes the third path segment directly, so it finds the
        /// layout at any depth. For example, Project\Edit\Plan\Group\Photo gives Plan.
        /// </summary>
        private MTreeNode SelectedMainMnpNode
        {
            get
            {
                // The direct cast requires the selected node to be a MyTreeNode; any other
                // TreeNode throws here.
                MyTreeNode node = (MyTreeNode)SelectedNode;
                if (node == null)
                {
                    return null;
                }
                if (!(node is MTreeNode))
                {
                    return null;
                }

                string[] nodes = node.FullPath.Split(new string[] { "\\" }, StringSplitOptions.None);
                if (nodes == null && nodes.Length < 3)
                {
                    return null;
                }

                int index = GetSeqondNodeIndex(nodes[1]);

				if (!(this.Nodes[nodes[0]].Nodes[index].Nodes[nodes[2]] is MTreeNode)) return null;
                return (MTreeNode)this.Nodes[nodes[0]].Nodes[index].Nodes[nodes[2]];

                
            }
        }

        /// <summary>
        /// Maps section names to their positions under the root: Edit 0, Printing 1, Printed 2,
        /// Garbage 3, and any other name -1. The sections must be added in this order for the
        /// lookups to land on the right node.
        /// </summary>
        int GetSeqondNodeIndex(string name)
        {
            switch (name)
            {
                case "Edit":
                    return 0;
                case "Printing":
                    return 1;
                case "Printed":
                    return 2;
                case "Garbage":
                    return 3;
            }
            return -1;
        }

        /// <summary>
        /// Opens the new-layout dialog prefilled with the last size used and remembers the size
        /// only on OK; Cancel adds nothing. Every path returns null. Exceptions are logged but not
        /// shown.
        /// </summary>
        public EventHandler AddNewMainManipulator(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                RipNewDlg dlg = new RipNewDlg();
                dlg._size = _szLastAddedMnp;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    _szLastAddedMnp = dlg._size;
                    AddNewMainManipulator(dlg._size, dlg._name, dlg._description);
                }
                return null;
            }
            catch (Exception ex)
            {
                LanmeNia.MiracleObject.AddLog(ex.ToString());
                return null;
            }
        }

        public MTreeNode AddNewMainManipulator(Size szCM, string name, string description)
        {
            // Builds the layout's HIT from the given centimetre size, which is also stored in
            // PysicalDimensionsCM, together with the name and description.
            MTreeNode newNode = new MTreeNode(new HIT(szCM, new SizeF(960, 960),
                new PointF(0, 0), null)
            {
                PysicalDimensionsCM = szCM,
                Name = name,
                Description = description
            });
            Nodes["Project"].Nodes["Edit"].Nodes.Add(newNode);
            // The new node was just appended, so it is the last child of Edit. It is selected and
            // announced with SelectionChanged, passing it as both node arguments.
            this.SelectedNode = this.Nodes["Project"].Nodes["Edit"].Nodes[Nodes["Project"].Nodes["Edit"].Nodes.Count-1];
            OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs((MyTreeNode)this.SelectedNode, (MyTreeNode)this.SelectedNode, NodeHandlerNotifier.NodeEventArgs.Hapened.SelectionChanged));
            return newNode;
        }
    }
}
