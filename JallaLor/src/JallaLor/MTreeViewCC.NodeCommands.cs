/*
 * Implements the node commands of a TreeView subclass: loading icons, header toggling, z-order,
 * rotation and flips, deleting, cloning, copy and paste, and stopping print jobs. The PNG files in
 * the Settings\Icons folder under the startup path go into a static image list that every instance
 * shares. Most edit commands first find the top-level node with GetMainMnp. The "Do" variants call
 * Do() on that node before they change anything. Most commands end by raising OnNotifyNodeEvent
 * with PropertyChanged or SelectionChanged. Copy and Paste share the _clipBoardNode field, and
 * clicks update _currentContextNode.
 */
using Hit;
using LanmeNia;
using GarroDex;
using RipStr;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;


namespace JallaLor
{
    public partial class MTreeViewCC : TreeView, NodeHandlerNotifier.INodeEventHandlerNotifier
    {
        /// <summary>
        /// Holds the node last clicked; OnNodeMouseClick sets it before building that node's
        /// context menu.
        /// </summary>
        MyTreeNode _CurrentContextNode
        {
            get { return _currentContextNode; }
            set { _currentContextNode = value; }
        }

        #region #. Px Head for PNG images

        /// <summary>
        /// Loads every .png file in StartupPath\Settings\Icons into the shared image list, keyed by
        /// its file name with extension. If the folder is missing, it returns without logging. A
        /// file that fails to load, or whose width or height is outside 1 to 2512, is skipped, and
        /// all such paths are written as a single log entry.
        /// </summary>
        void LoadIcons()
        {
            string path = Path.Combine(System.Windows.Forms.Application.StartupPath, "Settings", "Icons");

            if (!System.IO.Directory.Exists(path)) { return; }

            string[] paths = System.IO.Directory.GetFiles(path, "*.png");
            StringBuilder sb = new StringBuilder("File load errors" + Environment.NewLine);
            // Becomes true when at least one file failed, so the log is written only when there is
            // something to report.
            bool flag = false;

            for (int i = 0; i < paths.Length; i++)
            {
                try
                {
                    Image img = Image.FromFile(paths[i], true);

                    // Throwing here sends an out-of-range image to the same catch as an unreadable
                    // file, so it is listed and never added.
                    if (img.Width < 1 || img.Width > 2512 || img.Height < 1 || img.Height > 2512)
                    { throw new Exception(paths[i] + " -> image.Size sorunlu!"); }
                    _ImageList.Images.Add(Path.GetFileName(paths[i]), img);

                }
                catch
                {
                    sb.Append(paths[i] + Environment.NewLine);
                    flag = true;
                }
            }

            if (flag) { MiracleObject.AddLog(sb.ToString()); }
        }

        /// <summary>
        /// Static accessor over the static imageList1, so icons loaded by any instance are visible
        /// to all of them.
        /// </summary>
        public static ImageList _ImageList
        {
            get { return imageList1; }
        }

        /// <summary>
        /// Looks up an icon by its file-name key, for example "save.png". If that key is missing,
        /// it falls back to "image.png". If neither exists, or the lookup throws (the exception is
        /// logged), it returns a new blank 32x32 bitmap.
        /// </summary>
        public static Image GetIcon(string name)
        {
            try
            {
                if (_ImageList.Images.ContainsKey(name)) { return _ImageList.Images[name]; }
                if (_ImageList.Images.ContainsKey("image.png")) { return _ImageList.Images["image.png"]; }
            }
            catch (Exception ex) { MiracleObject.AddLog(ex.Message); }

            return new Bitmap(32, 32);
        }

        #endregion



        /// <summary>
        /// Toggles the header: an anchor of None becomes _headerOrientationDefault, and any other
        /// value becomes None. Unlike the other commands, it needs no parent, and a null node is
        /// ignored. Two full garbage-collection passes, each waiting for finalizers, run before the
        /// change.
        /// </summary>
        public void Header(MTreeNode mTreeNode)
        {
            if (mTreeNode == null) { return; }

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            if (mTreeNode.HeaderAnchor == MContainer.HeaderAnchorOrientation.None)
            {
                mTreeNode.HeaderAnchor = _headerOrientationDefault;
            }
            else
            {
                mTreeNode.HeaderAnchor = MContainer.HeaderAnchorOrientation.None;
            }

            OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs(GetMainMnp(mTreeNode), mTreeNode, NodeHandlerNotifier.NodeEventArgs.Hapened.PropertyChanged));
        }

        /// <summary>
        /// Requires a parent. It calls Do() on the top-level node before Header changes the anchor.
        /// </summary>
        public void DoHeader(MTreeNode mTreeNode)
        {
            if (mTreeNode == null || mTreeNode.Parent == null) { return; }

            GetMainMnp(mTreeNode).Do();
            Header(mTreeNode);
        }


        /// <summary>
        /// Needs an MTreeNode parent, because the parent performs the reordering. This method does
        /// not call Do() itself; DoBringToFront adds that step.
        /// </summary>
        public void BringToFront(MTreeNode mTreeNode)
        {
            if (mTreeNode == null || mTreeNode.Parent == null || !(mTreeNode.Parent is MTreeNode)) { return; }
            (mTreeNode.Parent as MTreeNode).BringToFront(mTreeNode);
            OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs(GetMainMnp(mTreeNode), mTreeNode, NodeHandlerNotifier.NodeEventArgs.Hapened.PropertyChanged));
        }

        /// <summary>
        /// Calls Do() on the top-level node, then delegates to BringToFront, which repeats the same
        /// parent checks.
        /// </summary>
        public void DoBringToFront(MTreeNode mTreeNode)
        {
            if (mTreeNode == null || mTreeNode.Parent == null || !(mTreeNode.Parent is MTreeNode)) { return; }
            GetMainMnp(mTreeNode).Do();


            BringToFront(mTreeNode);
        }


        /// <summary>
        /// Unlike BringToFront, this method already calls Do() on the top-level node before asking
        /// the parent to move the node back.
        /// </summary>
        public void SendToBack(MTreeNode mTreeNode)
        {
            if (mTreeNode == null || mTreeNode.Parent == null || !(mTreeNode.Parent is MTreeNode)) { return; }
            GetMainMnp(mTreeNode).Do();

            (mTreeNode.Parent as MTreeNode).SendToBack(mTreeNode);

            // Multiplying by 1f keeps the value unchanged; the statement only writes the same
            // RepeatFactor back, and only when the parent has Repeat set.
            if ((mTreeNode.Parent as MTreeNode).Repeat) { (mTreeNode.Parent as MTreeNode).RepeatFactor *= 1f; }

            OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs(GetMainMnp(mTreeNode), mTreeNode, NodeHandlerNotifier.NodeEventArgs.Hapened.PropertyChanged));
        }

        /// <summary>
        /// Calls Do() on the top-level node and then SendToBack, which calls Do() again before it
        /// moves the node.
        /// </summary>
        public void DoSendToBack(MTreeNode mTreeNode)
        {
            if (mTreeNode == null || mTreeNode.Parent == null || !(mTreeNode.Parent is MTreeNode)) { return; }
            GetMainMnp(mTreeNode).Do();


            SendToBack(mTreeNode);
        }

        /// <summary>
        /// Rotates the node 90 degrees clockwise after Do(). When the parent repeats, it also
        /// writes RepeatFactor back, as DoRotate90ccw does; the 180-degree rotation and the flips
        /// skip that step.
        /// </summary>
        public void DoRotate90cw(MTreeNode mTreeNode)
        {
            if (mTreeNode == null || mTreeNode.Parent == null || !(mTreeNode.Parent is MTreeNode)) { return; }
            GetMainMnp(mTreeNode).Do();
            mTreeNode.RotateAdd90cw();

            if ((mTreeNode.Parent as MTreeNode).Repeat) { (mTreeNode.Parent as MTreeNode).RepeatFactor *= 1f; }
            OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs(GetMainMnp(mTreeNode), mTreeNode, NodeHandlerNotifier.NodeEventArgs.Hapened.PropertyChanged));
        }

        public void DoRotate90ccw(MTreeNode mTreeNode)
        {
            if (mTreeNode == null || mTreeNode.Parent == null || !(mTreeNode.Parent is MTreeNode)) { return; }
            GetMainMnp(mTreeNode).Do();
            mTreeNode.RotateAdd90ccw();

            if ((mTreeNode.Parent as MTreeNode).Repeat) { (mTreeNode.Parent as MTreeNode).RepeatFactor *= 1f; }
            OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs(GetMainMnp(mTreeNode), mTreeNode, NodeHandlerNotifier.NodeEventArgs.Hapened.PropertyChanged));
        }

        /// <summary>
        /// Same guard and Do() step as the 90-degree rotations, but RepeatFactor is not written
        /// back.
        /// </summary>
        public void DoRotate180(MTreeNode mTreeNode)
        {
            if (mTreeNode == null || mTreeNode.Parent == null || !(mTreeNode.Parent is MTreeNode)) { return; }
            GetMainMnp(mTreeNode).Do();
            mTreeNode.RotateAdd180();
            OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs(GetMainMnp(mTreeNode), mTreeNode, NodeHandlerNotifier.NodeEventArgs.Hapened.PropertyChanged));
        }

        /// <summary>
        /// Flips through FlipHorizontalAdd after Do(), then reports PropertyChanged for the node.
        /// </summary>
        public void DoFlipHorizontal(MTreeNode mTreeNode)
        {
            if (mTreeNode == null || mTreeNode.Parent == null || !(mTreeNode.Parent is MTreeNode)) { return; }
            GetMainMnp(mTreeNode).Do();
            mTreeNode.FlipHorizontalAdd();
            OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs(GetMainMnp(mTreeNode), mTreeNode, NodeHandlerNotifier.NodeEventArgs.Hapened.PropertyChanged));
        }

        public void DoFlipVertical(MTreeNode mTreeNode)
        {
            if (mTreeNode == null || mTreeNode.Parent == null || !(mTreeNode.Parent is MTreeNode)) { return; }
            GetMainMnp(mTreeNode).Do();
            mTreeNode.FlipVerticalAdd();
            OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs(GetMainMnp(mTreeNode), mTreeNode, NodeHandlerNotifier.NodeEventArgs.Hapened.PropertyChanged));
        }





        /// <summary>
        /// Calls the cancel button's click handler directly, with null sender and args, only when
        /// the device is running. Every child is then marked Stoped whether or not a job was
        /// active, so each child is expected to be an MTreeNode.
        /// </summary>
        public void StopAllPrintFor(MDeviceNode node)
        {
            if (node.Running) { node.cancelAsyncButton_Click(null, null); }

            TreeNodeCollection Snodes = node.Nodes;

            foreach (TreeNode n in Snodes) { (n as MTreeNode)._PrintStatus = MTreeNode.PrintStatus.Stoped; }
        }

        /// <summary>
        /// Stops each device in DeviceNodes, then waits for it to stop running while pumping UI
        /// messages, so the cancel can complete on the UI thread.
        /// </summary>
        public void StopAllPrint()
        {
            foreach (TreeNode node in DeviceNodes)
            {
                MDeviceNode deviceNode = node as MDeviceNode;

                // The cast is unchecked, so every entry in DeviceNodes is expected to be an
                // MDeviceNode. Idle devices are stopped too, so their waiting jobs don't start.
                StopAllPrintFor(deviceNode);
                // The loop gives up after 202 passes of 100 ms each, about 20 seconds per device,
                // even if the device is still running.
                int idle = 0;
                while (deviceNode.Running)
                {
                    Thread.Sleep(100);
                    System.Windows.Forms.Application.DoEvents();
                    if (idle++ > 200) { break; }
                }
            }
            // After every device has been handled, runs timer1_Tick once directly with null args
            // and pumps messages, with short sleeps of 150 ms in total.
            Thread.Sleep(50);
            timer1_Tick(null, null);
            Application.DoEvents();
            Thread.Sleep(50);
            Thread.Sleep(50);
        }



        /// <summary>
        /// Deletes a node. Under an MTreeNode parent, it asks for Yes/No confirmation when the node
        /// is its own MainMnpNode. The parent's RemoveNode detaches it, each node collected by
        /// RemoveAllReal is deleted permanently, and then the node itself is. A node whose parent
        /// is not an MTreeNode, including one with no parent, is only passed to CloseNode.
        /// </summary>
        public void DeleteNode(MTreeNode node)
        {
            if (node == null) { return; }
            MyTreeNode parentNode = (MyTreeNode)node.Parent;

            if (parentNode is MTreeNode)
            {
                if ((MTreeNode)node.MainMnpNode == node)
                {
                    if (DialogResult.No == MessageBox.Show("Yerleşimi silmek istediğinizden eminmisiniz?", "?", MessageBoxButtons.YesNo)) { return; }
                }

                (parentNode as MTreeNode).RemoveNode(node);
            }
            else
            {
                CloseNode(node);
                return;
            }

            // RemoveAllReal fills this list by reference, and the null check covers the case where
            // the call replaces it.
            List<MTreeNode> mTreeNodeList = new List<MTreeNode>();
            node.RemoveAllReal(ref mTreeNodeList);

            if (mTreeNodeList != null)
            {
                foreach (MTreeNode item in mTreeNodeList)
                {
                    if (item != null) { item.DeletePerminentlyFor(); }
                }
            }

            // Children are cleared before the node's own permanent delete. The event reports the
            // parent as both the main node and the changed node.
            node.Nodes.Clear();
            node.DeletePerminentlyFor();
            OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs(parentNode, parentNode, NodeHandlerNotifier.NodeEventArgs.Hapened.PropertyChanged));
        }

        /// <summary>
        /// Works like DeleteNode, but Do() runs on the top-level node first, before the
        /// confirmation dialog, so it also runs when the user answers No.
        /// </summary>
        private void DoDeleteNode(MTreeNode node)
        {
            if (node == null) { return; }
            GetMainMnp(node).Do();
            MyTreeNode parentNode = (MyTreeNode)node.Parent;

            if (parentNode is MTreeNode)
            {
                if ((MTreeNode)node.MainMnpNode == node)
                {
                    if (DialogResult.No == MessageBox.Show("Yerleşimi silmek istediğinizden eminmisiniz?", "?", MessageBoxButtons.YesNo)) { return; }
                }

                (parentNode as MTreeNode).RemoveNode(node);
            }
            else
            {
                CloseNode(node);
                return;
            }

            List<MTreeNode> mTreeNodeList = new List<MTreeNode>();
            node.RemoveAllReal(ref mTreeNodeList);

            if (mTreeNodeList != null)
            {
                foreach (MTreeNode item in mTreeNodeList)
                {
                    if (item != null) { item.DeletePerminentlyFor(); }
                }
            }

            node.Nodes.Clear();
            node.DeletePerminentlyFor();
            OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs(parentNode, parentNode, NodeHandlerNotifier.NodeEventArgs.Hapened.PropertyChanged));
        }


        /// <summary>
        /// Forwards to the _closeNode delegate; when none is assigned, the request is ignored.
        /// </summary>
        private void CloseNode(MTreeNode n)
        {
            if (_closeNode != null) { _closeNode(n); }
        }


        /// <summary>
        /// Detaches the node and clears its subtree without confirmation. Unlike DeleteNode, it
        /// never calls DeletePerminentlyFor. The node must have a parent, because a parent that is
        /// not an MTreeNode has the node removed from its Nodes collection directly.
        /// </summary>
        public void SendToGarbage(MTreeNode mTreeNode)
        {
            if (mTreeNode == null) { return; }

            MyTreeNode parentNode = (MyTreeNode)mTreeNode.Parent;

            if (parentNode is MTreeNode) { (parentNode as MTreeNode).RemoveNode(mTreeNode); }
            else
            {
                parentNode.Nodes.Remove(mTreeNode);
            }

            List<MTreeNode> mTreeNodeList = new List<MTreeNode>();
            mTreeNode.RemoveAllReal(ref mTreeNodeList);
            mTreeNode.Nodes.Clear();
            OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs(parentNode, parentNode, NodeHandlerNotifier.NodeEventArgs.Hapened.PropertyChanged));
        }

        /// <summary>
        /// Only validates. A null node logs an error and returns, and a running device logs a busy
        /// error; nothing else happens in either case.
        /// </summary>
        public void PrintInkLimit(MDeviceNode node)
        {
            if (node == null) { MiracleObject.AddErr("PrintInkLimit() param error!", "PrintInkLimit() node == null!"); return; }
            if (node.Running) { MiracleObject.AddErr("PrintInkLimit() device busy!", "PrintInkLimit() cihaz meşgul!"); }
        }

        /// <summary>
        /// Adds clones of a node to its MainMnpNode; the main node itself and null are ignored.
        /// Do() runs before the count dialog, so it also runs on cancel or bad input. A count that
        /// does not parse aborts with a message, and any other count is clamped to 1 to 30.
        /// </summary>
        private void CloneNode(MTreeNode node)
        {
            if (node == null) { return; }
            if (node.MainMnpNode == node) { return; }


            GetMainMnp(node).Do();
            ControlBase.InBox ib = new ControlBase.InBox();
            ib.TextHeader = "Clone count?";
            ib.LabelText = "Set the clone count. ( 1 - 30)";
            ib.Masked = ControlBase.Mask.Num;
            ib.TextBoxValue = "1";
            MTreeNode parentNode = node;


            if (DialogResult.OK == ib.ShowDialog())
            {
                int cloneCount = 1;

                if (!Int32.TryParse(ib.TextBoxValue, out cloneCount))
                {
                    System.Windows.Forms.MessageBox.Show("Clone count invalid!");
                    return;
                }

                if (cloneCount > 30) { cloneCount = 30; }
                if (cloneCount < 1) { cloneCount = 1; }

                // Offsets grow by 0.3 inch per clone. Clone i (counting from 0) sits at X +
                // 0.3(i+1) and Y + 0.6(i+1), so the first is at +0.3/+0.6 and the third at
                // +0.9/+1.8. Float accumulation can add tiny rounding to these values.
                float xy = 0.3f;

                for (int i = 0; i < cloneCount; i++)
                {
                    PointF pointf = node.PysicalLocationINCH;

                    MTreeNode cloned = (MTreeNode)node.Clone();
                    cloned.PysicalLocationINCH = new PointF(pointf.X + xy, pointf.Y + (2 * xy));
                    xy += 0.3f;
                    node.MainMnpNode.AddNode(cloned);
                    (node.MainMnpNode).BringToFront(cloned);
                    cloned.ActivateFor();
                    // Assigns HeaderAnchor its own value; the statement only writes the current
                    // anchor back onto the activated clone.
                    cloned.HeaderAnchor = cloned.HeaderAnchor;
                    parentNode = node;
                }
            }

            // parentNode is always the source node, so SelectionChanged is raised for it even when
            // the dialog was cancelled.
            OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs(parentNode.MainMnpNode, parentNode, NodeHandlerNotifier.NodeEventArgs.Hapened.SelectionChanged));
        }




        /// <summary>
        /// Stores the result of Clone() rather than the node itself. Nodes that are not MTreeNodes
        /// are ignored, and the previous clipboard is kept.
        /// </summary>
        public void Copy(MyTreeNode node)
        {
            if (node == null) { return; }

            if (node is MTreeNode)
            {
                _clipBoardNode = (MTreeNode)(node as MTreeNode).Clone();
                OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs((node as MTreeNode).MainMnpNode, node, NodeHandlerNotifier.NodeEventArgs.Hapened.SelectionChanged));
            }
        }

        /// <summary>
        /// Each paste adds a fresh Clone() of the clipboard, so the clipboard node is never placed
        /// in the tree and can be pasted repeatedly. The target must be an MTreeNode.
        /// </summary>
        public void Paste(MyTreeNode toNode)
        {
            if (_clipBoardNode == null) { return; }
            if (toNode == null) { return; }
            if (!(toNode is MTreeNode)) { return; }

            (toNode as MTreeNode).AddNode((MTreeNode)_clipBoardNode.Clone());
            OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs((toNode as MTreeNode).MainMnpNode, toNode, NodeHandlerNotifier.NodeEventArgs.Hapened.SelectionChanged));
        }

        /// <summary>
        /// Ignores nodes that are not MyTreeNodes and returns without calling the base handler.
        /// Otherwise it records the context node and attaches a menu built by GetMenu for that
        /// node. For nodes that are not MTreeNodes, the main node in the event is null.
        /// </summary>
        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            if (!(e.Node is MyTreeNode)) { return; }
            _CurrentContextNode = (MyTreeNode)e.Node;
            e.Node.ContextMenuStrip = GetMenu(_CurrentContextNode);
            OnNotifyNodeEvent(new NodeHandlerNotifier.NodeEventArgs(GetMainMnp(e.Node is MTreeNode ? (MTreeNode)e.Node : null), _CurrentContextNode, NodeHandlerNotifier.NodeEventArgs.Hapened.SelectionChanged));
            base.OnNodeMouseClick(e);
        }

        /// <summary>
        /// Climbs through MTreeNode parents and returns the highest MTreeNode whose parent exists
        /// and is not an MTreeNode. For N under P under a category node, the result is P. Null is
        /// returned for a null node, or when the top MTreeNode in the chain has no parent.
        /// </summary>
        public MTreeNode GetMainMnp(MTreeNode node)
        {
            MyTreeNode mTreeNode = node;
            if ((MyTreeNode)mTreeNode == null) { return null; }
            if (mTreeNode.Parent == null) { return null; }
            if (mTreeNode.Parent is MTreeNode) { mTreeNode = GetMainMnp((mTreeNode as MTreeNode).Parent as MTreeNode); }
            return (MTreeNode)mTreeNode;
        }

        /// <summary>
        /// Derives the menu type from the ancestors. The default is Printed, and the recursive
        /// result from MTreeNode parents is kept unless the immediate parent is an MDeviceNode
        /// (Device) or is named "Edit", "Printed" or "Garbage". For example, N under P under a
        /// "Garbage" category yields Garbage. Both the node and its parent must be non-null.
        /// </summary>
        public ContextMenuStripType GetMainMnpParentType(MTreeNode node)
        {
            ContextMenuStripType mTreeNodeType = ContextMenuStripType.Printed;

            MyTreeNode tmpTreeNode = node;
            if (tmpTreeNode.Parent is MTreeNode) { mTreeNodeType = GetMainMnpParentType((tmpTreeNode as MTreeNode).Parent as MTreeNode); }
            if (tmpTreeNode.Parent is MDeviceNode) { return ContextMenuStripType.Device; }
            switch (tmpTreeNode.Parent.Name)
            {
                case "Edit": mTreeNodeType = ContextMenuStripType.Edit; break;
                case "Printed": mTreeNodeType = ContextMenuStripType.Printed; break;
                case "Garbage": mTreeNodeType = ContextMenuStripType.Garbage;
                    break;
            }
            return mTreeNodeType;
        }
    }
}
