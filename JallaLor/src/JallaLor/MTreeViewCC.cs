/*
 * Keeps the working tree of the program: a fixed skeleton of Project with Edit, Printing, Printed
 * and Garbage below it, saved and loaded as one binary file per node, and the layout, device and
 * print commands the menus call. Layouts sit under Nodes[0].Nodes[0], devices under
 * Nodes[0].Nodes[1] with their queued jobs as children, and archived jobs under Nodes[0].Nodes[3].
 * The methods reach these branches by position, so InitMainNodes must run before any of them. A
 * timer drives each device's print queue. Every change goes out through OnNotifyNodeEvent, which
 * first makes the changed node the context node and then calls the registered views.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using LanmeNia;
using static JallaLor.NodeHandlerNotifier;
using Hit;
using GarroDex;
using PowerRIP.GalroFen;
using ControlBase;
using HeaderAnchorOrientation = Hit.MContainer.HeaderAnchorOrientation;
namespace JallaLor
{
    [Serializable]
    public partial class MTreeViewCC : TreeView, INodeEventHandlerNotifier
    {
        /// <summary>
        /// Kept here so that it can be copied to device nodes added later; [NonSerialized] keeps
        /// the delegate out of the control's serialized state.
        /// </summary>
        [NonSerialized]
        MDeviceNode.MyEventFunction _progressChangedEventHandler = null;
        MDeviceNode.MyWorkerComplatedEventFunction _runWorkerCompletedEventHandler = null;
        /// <summary>
        /// Write-only. Setting it stores the handler and copies it to each device node that exists
        /// now. A device added later gets it only when the property is set again, which is why
        /// CreateNewDevice assigns it once more.
        /// </summary>
        public MDeviceNode.MyEventFunction ProgressChangedEventHandler
        {
            set
            {
                _progressChangedEventHandler = value;
                if (DeviceNodes != null)
                {
                    foreach (MDeviceNode n in DeviceNodes)
                    {
                        n._progressChangedEventHandler = value;
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the progress handler, each device node gets the tree's own
        /// backgroundWorker1__WorkerCompletedEventHandler, not the given value. Completion
        /// therefore always passes through the tree, which calls the stored value from there and
        /// then notifies the views.
        /// </summary>
        public MDeviceNode.MyWorkerComplatedEventFunction RunWorkerCompletedEventHandler
        {
            set
            {
                _runWorkerCompletedEventHandler = value;
                if (DeviceNodes != null)
                {
                    foreach (MDeviceNode n in DeviceNodes)
                    {
                        n._runWorkerCompletedEventHandler = new MDeviceNode.MyWorkerComplatedEventFunction(backgroundWorker1__WorkerCompletedEventHandler);
                    }
                }
            }
        }
        /// <summary>
        /// Calls the stored handler, if there is one, then reports the sender as a changed node.
        /// The sender is cast to MyTreeNode, so the device node has to raise the event as itself.
        /// </summary>
        void backgroundWorker1__WorkerCompletedEventHandler(object sender, RunWorkerCompletedEventArgs e)
        {
            if(_runWorkerCompletedEventHandler!=null)
            _runWorkerCompletedEventHandler(sender,e);
            OnNotifyNodeEvent(new NodeEventArgs(null, (MyTreeNode)sender, NodeEventArgs.Hapened.PropertyChanged));
        }
        MTreeViewCC.MyTreeNode[] _selectedChildNodes;
        MTreeViewCC.MyTreeNode _selectedMainNode;
        /// <summary>
        /// Backing delegate of the ToNodeSelectionChangedEvent accessors; OnNotifyNodeEvent invokes
        /// it.
        /// </summary>
        private NodeSelectionChangedEventDelegate bg;
        public CloseNodeDelegate _closeNode;
        [NonSerialized]
        MTreeViewCC.MTreeNode _clipBoardNode;
        MTreeViewCC.MyTreeNode _currentContextNode;
        /// <summary>
        /// The corner colours last accepted by ImportFromColorChart, offered again the next time;
        /// null until the first chart is accepted.
        /// </summary>
        [NonSerialized]
        Color[] _colorChartLastColors;
        /// <summary>
        /// Sample grid size offered by the colour chart dialog; it starts at 5 by 5 and keeps the
        /// last accepted size.
        /// </summary>
        [NonSerialized]
        Size _colorChartLastSampleCount = new Size(5, 5);
        /// <summary>
        /// Cell size in cm offered by the colour chart dialog; it starts at 2 and keeps the last
        /// accepted value.
        /// </summary>
        [NonSerialized]
        int _colorChartCellSize = 2;
        List<MTreeNode> _listDelete;
        [NonSerialized]
        List<MTreeNode> _listDeleteArchieve;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.Timer timer1;
        private static System.Windows.Forms.ImageList imageList1;

        /// <summary>
        /// Registers the control with the shared notifier both as a notifier and as a handler, so
        /// it can send node events to the other views and receive theirs.
        /// </summary>
        public MTreeViewCC()
        {
            InitializeComponent();
            RipMnpRegisters._nodeHandlerNotifier.RegisterNodeNotifier(this);
            RipMnpRegisters._nodeHandlerNotifier.RegisterHandler(this);
        }

        public MTreeViewCC(string guid, string name, MDataManipulator mnp)
            : this()
        {

        }

        #region MyEvents


        void AddNewPrintDevice(object sender, ToolStripItemClickedEventArgs e)
        {

        }


        /// <summary>
        /// Only a node that is not its own main node, and whose main node's parent branch is of the
        /// Garbage type, is brought to the front inside that main node. Main nodes, and nodes that
        /// are not MTreeNode, are left alone.
        /// </summary>
        private void MTreeViewCC_AfterSelect(object sender, TreeViewEventArgs e)
        {
            MyTreeNode t = (e.Node as MyTreeNode);
            if (t == null) return;
            if (t is MTreeNode)
            {
                MTreeNode m = GetMainMnp(t as MTreeNode);
                if (m != t)
                {
                    if (GetMainMnpParentType(t as MTreeNode) == MTreeViewCC.ContextMenuStripType.Garbage)
                    {
                        (m as MTreeNode).BringToFront(t as MTreeNode);
                    }
                }
            }

        }
        #endregion
        #region Solution Construnctors & Managements

        /// <summary>
        /// Builds the skeleton that the rest of the class reaches by index: Project at Nodes[0],
        /// with Edit (layouts) at 0, Printing (devices) at 1, Printed at 2 and Garbage (job
        /// archive) at 3. A second call would add another Project at Nodes[1], which the
        /// index-based code never reads.
        /// </summary>
        public void InitMainNodes()
        {
            Nodes.Add(new MyTreeNode("Project"));//0
            Nodes[0].Nodes.Add(new MyTreeNode("Edit"));//0-0
            Nodes[0].Nodes.Add(new MyTreeNode("Printing"));//0-1
            Nodes[0].Nodes.Add(new MyTreeNode("Printed"));//0-2
            Nodes[0].Nodes.Add(new MyTreeNode("Garbage"));//0-3
        }


        /// <summary>
        /// The order matters. Icons and the skeleton come first so LoadNodes has target nodes.
        /// Pyramid data is loaded before the nodes that use it. Layouts go to Edit, jobs to Garbage
        /// and devices to Printing. The Printed branch is neither loaded here nor saved by
        /// SaveSolution.
        /// </summary>
        public void LoadSolution()
        {
            LoadIcons();
            InitMainNodes();
            string dirPath = System.Windows.Forms.Application.StartupPath;
            MDataPyramidCollection.LoadAllPyramids(dirPath + "\\Archieve\\Prmt");
            LoadNodes(dirPath + "\\Archieve\\Layouts", Nodes[0].Nodes[0]);
            LoadNodes(dirPath + "\\Archieve\\Jobs", Nodes[0].Nodes[3]);
            LoadNodes(dirPath + "\\Archieve\\Devices", Nodes[0].Nodes[1]);
            // Runs last because it drops every register ID that no loaded layout or job refers to;
            // with a branch not yet loaded it would drop IDs that branch still uses.
            RefreshDataNodeRelations();
        }

        /// <summary>
        /// Sorts newest first: the arguments are swapped, so a _LastModifiedTime of 10:00 sorts
        /// before 09:00. SaveSolution and DeleteArchiave then keep the first _maxLayoutCount
        /// entries.
        /// </summary>
        public static int CompareLastOpenedTime(MTreeNode x, MTreeNode y)
        {
            return y._LastModifiedTime.CompareTo(x._LastModifiedTime);
        }

        /// <summary>
        /// Pruning runs before saving, so the files of pruned nodes are deleted and not written
        /// again.
        /// </summary>
        public void SaveSolution()
        {
            List<MTreeNode> delete = new List<MTreeNode>();
            TreeNodeCollection tnc = Nodes[0].Nodes[0].Nodes;
            // Example: with _maxLayoutCount 20 and 23 layouts, the copy is sorted newest first and
            // its first 20 entries are removed from the list. The 3 oldest that remain are closed,
            // their files and data are deleted, and they are taken off the tree.
            if (tnc.Count > _maxLayoutCount)
            {
                // foreach casts each child to MTreeNode, so every child of Edit has to be one.
                foreach (MTreeNode node in tnc)
                {
                    delete.Add(node);
                }
                delete.Sort(new Comparison<MTreeNode>(CompareLastOpenedTime));
                delete.RemoveRange(0, _maxLayoutCount);
                string dirPath = System.Windows.Forms.Application.StartupPath;
                dirPath += "\\Archieve\\Layouts";
                foreach (MTreeNode node in delete)
                {
                    CloseNode(node);
                    DeleteNode(dirPath, node);
                    node.DeletePerminentlyFor();
                    // The nodes were first copied into 'delete', so taking them off the tree
                    // collection here does not change the list being looped over.
                    Nodes[0].Nodes[0].Nodes.Remove(node);
                }
            }
            // The job archive always goes through DeleteArchiave, which returns at once when it
            // holds no more than _maxLayoutCount jobs.
            tnc = Nodes[0].Nodes[3].Nodes;
            delete.Clear();
            foreach (MTreeNode node in tnc)
            {
                delete.Add(node);
            }
            DeleteArchiave(delete);
            string dirPath2 = System.Windows.Forms.Application.StartupPath;
            MDataPyramidCollection.SaveAllPyramids(dirPath2 + "\\Archieve\\Prmt");
            // Written to the same folders LoadSolution reads, so each branch loads back into the
            // same position.
            SaveNodes(dirPath2 + "\\Archieve\\Layouts", Nodes[0].Nodes[0].Nodes);
            SaveNodes(dirPath2 + "\\Archieve\\Jobs", Nodes[0].Nodes[3].Nodes);
            SaveNodes(dirPath2 + "\\Archieve\\Devices", Nodes[0].Nodes[1].Nodes);
        }

        /// <summary>
        /// Writes each node to a file of its own. A null or empty collection writes nothing and
        /// does not create the folder. SaveNode catches and logs its own I/O and serialization
        /// errors.
        /// </summary>
        void SaveNodes(string pathDir, TreeNodeCollection nc)
        {
            if (nc == null) return;
            if (nc.Count < 1) return;
            if (!Directory.Exists(pathDir))
                Directory.CreateDirectory(pathDir);
            StringBuilder b = new StringBuilder("File save errors" + Environment.NewLine);
            bool erE = false;
            for (int i = 0; i < nc.Count; i++)
            {

                try
                {
                    // A child that is not a MyTreeNode becomes null through 'as', and SaveNode
                    // returns at once for it.
                    SaveNode(pathDir, nc[i] as MyTreeNode); ;
                }
                catch
                {
                    b.Append(nc[i].ToString() + " unable to save!\n");
                }

            }
            if (erE)
            {
                MessageBox.Show(b.ToString());
            }
        }

        /// <summary>
        /// Writes the node to pathDir\GUID.mit with BinaryFormatter. FileMode.Create replaces any
        /// earlier file. Naming the file by GUID lets DeleteNode find it again, and two nodes with
        /// the same text don't overwrite each other. Errors are logged and the stream closed;
        /// nothing reaches the caller.
        /// </summary>
        void SaveNode(string pathDir, MyTreeNode n)
        {
            if (n == null) return;
            if (!Directory.Exists(pathDir))
                Directory.CreateDirectory(pathDir);
            string name = "";
            name = n.GUID;
            FileStream fs = null;

            BinaryFormatter bf = new BinaryFormatter();
            try
            {
                // The node's lock is held while the formatter walks the node and, through
                // MyTreeNode.Serialize, all its children, so code that locks the same node waits
                // until the write ends.
                fs = new FileStream(pathDir + "\\" + name + ".mit", FileMode.Create);
                { MyTreeNode oo = n; lock (oo) { MyTreeNode o = n; bf.Serialize(fs, o); } }

                try
                {
                    fs.Close();
                }
                catch
                {

                }
                MiracleObject.AddLog("node saved");
            }
            catch
            {
                MiracleObject.AddErr("Dahili hata!", n.Name + " kaydedilemedi!");

                // fs is still null when the FileStream constructor failed; Close then throws
                // NullReferenceException, which the empty catch absorbs.
                try
                {
                    fs.Close();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Removes the file SaveNode wrote for the node, found by its GUID. Does nothing when the
        /// node, the folder or the file is missing.
        /// </summary>
        void DeleteNode(string pathDir, MyTreeNode node)
        {
            if (node == null) return;
            if (!Directory.Exists(pathDir)) return;
            string name = node.GUID;
            if (File.Exists(pathDir + "\\" + name + ".mit"))//GUID
            {
                File.Delete(pathDir + "\\" + name + ".mit");
            }
        }

        /// <summary>
        /// Deserializes every file in the folder, whatever its extension, and appends each node to
        /// toNode in the order Directory.GetFiles returns them. A file that can't be read is
        /// deleted and listed in one message box after the loop, so it is reported once and not
        /// again on the next start.
        /// </summary>
        void LoadNodes(string pathDir, TreeNode toNode)
        {
            if (toNode == null) return;
            if (!Directory.Exists(pathDir)) return;
            string[] strFiles = Directory.GetFiles(pathDir);
            StringBuilder b = new StringBuilder("File load errors" + Environment.NewLine);
            bool erE = false;
            for (int i = 0; i < strFiles.Length; i++)
            {
                FileStream fs = null;
                BinaryFormatter bf = new BinaryFormatter();
                try
                {
                    fs = new FileStream(strFiles[i], FileMode.Open);
                    // Deserializing the stored node rebuilds its children as well, so one file
                    // brings back a whole subtree.
                    toNode.Nodes.Add((TreeNode)bf.Deserialize(fs));
                }
                catch
                {
                    try
                    {
                        File.Delete(strFiles[i]);
                    }
                    catch
                    {
                    }
                    b.Append(strFiles[i] + Environment.NewLine);
                    erE = true;
                }
                finally
                {
                    // finally closes the stream on both paths. When the FileStream constructor
                    // failed, fs is null and the empty catch absorbs the exception.
                    try
                    {
                        fs.Close();
                    }
                    catch
                    {

                    }
                }

            }
            if (erE)
            {
                MessageBox.Show(b.ToString());
            }
        }

        /// <summary>
        /// Gathers the register IDs of every layout and every archived job. Then, in both branches,
        /// it asks each reel data entry to delete permanently any register ID that no node lists.
        /// Any exception ends the pass and is only logged, so the nodes after it go unchecked.
        /// </summary>
        void RefreshDataNodeRelations()
        {
            try
            {
                TreeNodeCollection tnc = Nodes[0].Nodes[0].Nodes;
                List<string> idList = new List<string>();
                foreach (TreeNode tn in tnc)
                {
                    // A child that is not an MTreeNode becomes null through 'as'; the
                    // NullReferenceException then ends the whole pass in the catch.
                    idList.AddRange((tn as MTreeNode).GetMnpIDs);
                }
                tnc = Nodes[0].Nodes[3].Nodes;
                foreach (TreeNode tn in tnc)
                {
                    idList.AddRange((tn as MTreeNode).GetMnpIDs);
                }

                tnc = Nodes[0].Nodes[0].Nodes;
                foreach (TreeNode tn in tnc)
                {

                    List<IMScaledLineReadable> r = (tn as MTreeNode).ReelDatum;
                    if (r != null)
                        foreach (IMScaledLineReadable r2 in r)
                        {
                            if (r2 != null)
                            {
                                string[] ids = r2.GetRegisterIDs;
                                if (ids != null)
                                    foreach (string id in ids)
                                    {
                                        // idList is a plain List, so each Contains call scans it
                                        // from the start; IDs that several nodes share appear in
                                        // it more than once.
                                        if (!idList.Contains(id))
                                        {
                                            r2.DeletePerminentlyFor(id);
                                        }
                                    }
                            }
                        }

                }
                tnc = Nodes[0].Nodes[3].Nodes;
                foreach (TreeNode tn in tnc)
                {

                    List<IMScaledLineReadable> r = (tn as MTreeNode).ReelDatum;
                    if (r != null)
                        foreach (IMScaledLineReadable r2 in r)
                        {
                            if (r2 != null)
                            {
                                string[] ids = r2.GetRegisterIDs;
                                if (ids != null)
                                    foreach (string id in ids)
                                    {
                                        if (!idList.Contains(id))
                                        {
                                            r2.DeletePerminentlyFor(id);
                                        }
                                    }
                            }
                        }

                }
            }
            catch (Exception ex)
            {
                LanmeNia.MiracleObject.AddLog(ex.ToString());
            }
        }
        #endregion
        #region Device Managements
        /// <summary>
        /// Asks for confirmation first. On Yes it cancels a running device, deletes its file from
        /// the Devices folder and removes the node from the tree. It then selects Edit and reports
        /// that selection to the views. Queued jobs are children of the device node, so they leave
        /// the tree with it.
        /// </summary>
        public void DeleteDevice(MDeviceNode n)
        {
            if (n == null) return;
            if (MessageBox.Show("Cihaz kalıcı olarak silinecek." + Environment.NewLine + "Silme işlemine devam edilsinmi?", "Dikkat!", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                if (n.Running)
                {
                    // Stops the device's running work before its node and file go; the event
                    // arguments are passed as null.
                    n.cancelAsyncButton_Click(this, null);

                }
                string pathDir = System.Windows.Forms.Application.StartupPath;
                pathDir += "\\Archieve\\Devices";
                DeleteNode(pathDir, n);
                n.Parent.Nodes.Remove(n);
                SelectedNode = Nodes[0].Nodes[0];
                OnNotifyNodeEvent(new NodeEventArgs(null, Nodes[0].Nodes[0] as MTreeNode, NodeEventArgs.Hapened.SelectionChanged));
            }
        }

        /// <summary>
        /// Maps the chosen type name to a device class, shows that device's property dialog, and
        /// adds a device node under Printing only when the dialog returns OK. Cancel comes back
        /// only when the property dialog is cancelled. Cancelling the type dialog leaves d null and
        /// still returns OK, so callers count the devices again instead of testing the result.
        /// </summary>
        public DialogResult CreateNewDevice()
        {
            Devices.Device d = null;
            ComboBoxForm f = new ComboBoxForm();
            f.Text = RipStr.MStrings.Printer + " " + RipStr.MStrings.Select;
            f._ComboItems = new string[]{"ConventionalDevice",
                                             "ICCDevice",
                                             "CalibrationDevice",
                                             "WindowsPrinter",
                                             "RGBDevice"
                                         };
            f._ComboSelectedItem = "ConventionalDevice";
            f._LabelText = RipStr.MStrings.Device + " " + RipStr.MStrings.Type;
            if (f.ShowDialog() == DialogResult.OK)
            {
                if (f._ComboSelectedItem == "ConventionalDevice")
                    d = new Devices.MTDevice();
                else if (f._ComboSelectedItem == "ICCDevice")
                    d = new Devices.ModulerDevice();
                else if (f._ComboSelectedItem == "WindowsPrinter")
                    d = new Devices.WinPrintDevice();
                else if (f._ComboSelectedItem == "CalibrationDevice")
                    d = new Devices.CalibratedDevice();
                else if (f._ComboSelectedItem == "RGBDevice")
                    d = new Devices.RGBDevice();
            }
            if (d != null)
            {
                if (d.ShowPropertyDialog(Devices.Device.PropertyGridLoadType.PhsicalDevice) == DialogResult.OK)
                {
                    MDeviceNode nn = new MDeviceNode(d);
                    Nodes[0].Nodes[1].Nodes.Add(nn);
                    // Setting the stored handlers again runs both setters, which copy them to
                    // every device node, the new one included.
                    ProgressChangedEventHandler = _progressChangedEventHandler;
                    RunWorkerCompletedEventHandler = _runWorkerCompletedEventHandler;
                }
                else
                {
                    return DialogResult.Cancel;
                }
            }
            return DialogResult.OK;

        }

        /// <summary>
        /// Returns device names with the most recently printed first, through MySorterClass.
        /// Example: devices last printed at 09:00 and 10:00 come out with the 10:00 one first, so
        /// the combo box starts on the device used last. Every child of Printing has to be an
        /// MDeviceNode, or reading _LastPrintedTime from the null that 'as' gives throws.
        /// </summary>
        string[] GetDeviceNamesSorted()
        {
            NameAndTime[] nt = new NameAndTime[Nodes[0].Nodes[1].Nodes.Count];
            for (int i = 0; i < Nodes[0].Nodes[1].Nodes.Count; i++)
            {
                nt[i] = new NameAndTime();
                nt[i].name = Nodes[0].Nodes[1].Nodes[i].Text;
                nt[i].dt = (Nodes[0].Nodes[1].Nodes[i] as MDeviceNode)._LastPrintedTime;
            }
            IComparer<NameAndTime> c = new MySorterClass();
            Array.Sort<NameAndTime>(nt, c);
            string[] dn = new string[nt.Length];
            for (int i = 0; i < nt.Length; i++)
            {
                dn[i] = nt[i].name;
            }
            return dn;
        }
        #endregion
        #region Job Managements
        /// <summary>
        /// Saves the layout and its pyramid data first, makes sure a device exists, lets the user
        /// choose one, and stops with a message when the device node is running or the device
        /// reports busy. The estimator form gets a clone of the manipulator, not the layout's own
        /// instance.
        /// </summary>
        public void CostEstimate(MTreeNode node)
        {
            // Two rounds of collect and wait: the first lets finalizers run, and the second
            // reclaims what they released before the file is written.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            SaveNode(System.Windows.Forms.Application.StartupPath + "\\Archieve\\Layouts", node);
            MDataPyramidCollection.SavePyramid(System.Windows.Forms.Application.StartupPath + "\\Archieve\\Prmt", node.ReelDataKeys);
            // The first check offers to create a device. The second returns when the user
            // cancelled, since deviceNames[0] would fail on an empty array.
            if (Nodes[0].Nodes[1].Nodes.Count < 1)
            {
                CreateNewDevice();
            }
            if (Nodes[0].Nodes[1].Nodes.Count < 1)
            {
                return;
            }
            string[] deviceNames = GetDeviceNamesSorted();
            ComboBoxForm ff = new ComboBoxForm();
            ff.Text = RipStr.MStrings.Printer + " " + RipStr.MStrings.Select;
            ff._LabelText = RipStr.MStrings.Device + " " + RipStr.MStrings.Type;
            ff._ComboItems = deviceNames;
            ff._ComboSelectedItem = deviceNames[0];
            if (ff.ShowDialog() == DialogResult.OK)
            {
                // The indexer looks a node up by Name, and MyTreeNode sets Name equal to the text
                // it is created with, so the chosen text finds the node; with two devices of the
                // same name, the first match is taken.
                if ((Nodes[0].Nodes[1].Nodes[ff._ComboSelectedItem] as MDeviceNode).Running)
                {
                    MessageBox.Show("Device is busy!");
                    return;
                }
                Devices.Device d = (Nodes[0].Nodes[1].Nodes[ff._ComboSelectedItem] as MDeviceNode).Device;
                if (d != null)
                {
                    if (d.IsBusy)
                    {
                        MessageBox.Show("The device is busy!");
                        return;
                    }
                    CostEstimatorForm cf = new CostEstimatorForm();
                    cf._Create(d, (MDataManipulator)node.Manipulator.Clone());
                    cf.ShowDialog();
                }

            }

        }

        /// <summary>
        /// Works like CostEstimate up to the device choice. After the device's SendPrint property
        /// dialog returns OK, it queues a prepared clone of the layout as a child of that device
        /// node, selects the device and notifies the views. timer1_Tick starts the job once the
        /// device is idle.
        /// </summary>
        public void SendPrint(MTreeNode node)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            SaveNode(System.Windows.Forms.Application.StartupPath + "\\Archieve\\Layouts", node);
            MDataPyramidCollection.SavePyramid(System.Windows.Forms.Application.StartupPath + "\\Archieve\\Prmt", node.ReelDataKeys);
            if (Nodes[0].Nodes[1].Nodes.Count < 1)
            {
                CreateNewDevice();
            }
            if (Nodes[0].Nodes[1].Nodes.Count < 1)
            {
                return;
            }
            string[] deviceNames = GetDeviceNamesSorted();
            ComboBoxForm ff = new ComboBoxForm();
            ff.Text = RipStr.MStrings.Printer + " " + RipStr.MStrings.Select;
            ff._LabelText = RipStr.MStrings.Device + " " + RipStr.MStrings.Type;
            ff._ComboItems = deviceNames;
            ff._ComboSelectedItem = deviceNames[0];
            if (ff.ShowDialog() == DialogResult.OK)
            {
                Devices.Device d = (Nodes[0].Nodes[1].Nodes[ff._ComboSelectedItem] as MDeviceNode).Device;
                if (d != null)
                    if (d.ShowPropertyDialog(Devices.Device.PropertyGridLoadType.SendPrint) == DialogResult.OK)
                    {
                        // A clone is queued, so the layout under Edit stays open for editing. The
                        // clone is activated, flattened toward the bottom right and activated
                        // again before it is added.
                        MTreeNode o = (MTreeNode)node.Clone();
                        o.ActivateFor();
                        o.FlattenBottomRight();
                        o.ActivateFor();
                        Nodes[0].Nodes[1].Nodes[ff._ComboSelectedItem].Nodes.Add(o);
                        SelectedNode = Nodes[0].Nodes[1].Nodes[ff._ComboSelectedItem];
                        OnNotifyNodeEvent(new NodeEventArgs(null, SelectedNode as MTreeNode, NodeEventArgs.Hapened.SelectionChanged));
                    }

            }
        }

        /// <summary>
        /// Asks for a tile size (30 by 30 by default) and flattens each child. It sets each child's
        /// physical size in cm to that tile and turns repeat on. It then asks for a white space in
        /// cm and auto-furnishes the layout with it. If the second dialog is cancelled, the
        /// children keep their new size and repeat setting and no notification is sent.
        /// </summary>
        public void DoTabler(MTreeNode mTreeNode)
        {
            if (mTreeNode == null) return;
            SizeForm sf = new SizeForm();
            sf._Size = new Size(30, 30);
            if (sf.ShowDialog() == DialogResult.OK)
            {
                // The header anchor is read before the children change and written back just
                // before AutoFurnish.
                HeaderAnchorOrientation hao = mTreeNode.HeaderAnchor;
                GetMainMnp(mTreeNode).Do();
                foreach (TreeNode t in mTreeNode.Nodes)
                {
                    (t as MTreeNode).Flatten();
                    SizeF dim = (t as MTreeNode).PysicalDimensionsCM;
                    (t as MTreeNode).PysicalDimensionsCM = sf._Size;
                    (t as MTreeNode).Repeat = true;
                }
                InBox box = new InBox();
                box.Masked = ControlBase.Mask.Number;
                int b = 0;
                box.TextBoxValue = b.ToString();
                box.LabelText = RipStr.MStrings.White + " " + RipStr.MStrings.Space + " (cm)";
                if (box.ShowDialog() == DialogResult.OK)
                {
                    b = int.Parse(box.TextBoxValue);
                    mTreeNode.HeaderAnchor = hao;
                    bool b2 = mTreeNode.AutoFurnish(new Size(b, b));
                    OnNotifyNodeEvent(new NodeEventArgs(GetMainMnp(mTreeNode), GetMainMnp(mTreeNode), NodeEventArgs.Hapened.PropertyChanged));
                }
            }
        }

        /// <summary>
        /// Asks for a spacing between 0 and 30 cm and auto-furnishes the layout with it. A false
        /// result from AutoFurnish is thrown only to reach the shared message box. The views are
        /// notified in both cases.
        /// </summary>
        public void DoAutoFurnish(MTreeNode mTreeNode)
        {
            if (mTreeNode == null) return;
            SizeForm sf = new SizeForm();
            sf._MinSize = new Size(0, 0);
            sf._MaxSize = new Size(30, 30);
            sf._Size = new Size(0, 0);
            sf.Text = RipStr.MStrings.White + " " + RipStr.MStrings.Space + " (cm)";
            if (sf.ShowDialog() == DialogResult.OK)
            {
                GetMainMnp(mTreeNode).Do();
                try
                {
                    if (!mTreeNode.AutoFurnish(sf._Size))
                    {
                        throw new MiracleException("Some jobs not localized!");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

                OnNotifyNodeEvent(new NodeEventArgs(GetMainMnp(mTreeNode), GetMainMnp(mTreeNode), NodeEventArgs.Hapened.PropertyChanged));

            }

        }

        /// <summary>
        /// Splits a job that is wider than its main layout into strips as wide as the layout,
        /// overlapping by a number of cm the user enters, and replaces the job with the strips.
        /// Returns without change for a main node or for a job that already fits.
        /// </summary>
        public void AutoCrop(MTreeNode mTreeNode)
        {
            if (mTreeNode == null) return;
            MTreeNode m = GetMainMnp(mTreeNode);
            if (m == null) return;
            if (m == mTreeNode) return;
            if (m.PysicalDimensionsCM.Width >= mTreeNode.PysicalDimensionsCM.Width)
            {
                return;
            }
            InBox box = new InBox();
            box.Masked = ControlBase.Mask.Number;
            int b = 1;
            box.TextBoxValue = b.ToString();

            box.LabelText = RipStr.MStrings.Overlap + " (cm)";
            while (true)
            {
                if (box.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                if (!int.TryParse(box.TextBoxValue, out b))
                {
                    MessageBox.Show(RipStr.MStrings.Invalid + " " + RipStr.MStrings.Value + "!");
                    continue;
                }
                // An overlap is accepted when it is zero or more, under a third of the job width
                // and under the layout width, all in cm. Bad input asks again; Cancel returns with
                // nothing changed.
                if (b >= 0 && b < (mTreeNode.PysicalDimensionsCM.Width/ 3f) && b < m.PysicalDimensionsCM.Width)
                {
                    break;
                }
                MessageBox.Show(RipStr.MStrings.Invalid + " " + RipStr.MStrings.Value + "!");
            }
            DeviceContextBase x = new DeviceContextBase(new SizeF(1f, 1f), mTreeNode.Resolution);
            SizeF dimOld = mTreeNode.GetDimensionPX(x);
            SizeF dimNew = m.GetDimensionPX(x);
            // Converts the overlap from cm to pixels through the resolution per inch divided by
            // 2.54; at a _printResolution width of 720, 1 cm gives about 283.5 px.
            float overlay = b * x._printResolution.Width / 2.54f;
            List<MTreeNode> nodes = new List<MTreeNode>();
            float _sensPX = 0;
            // Trace: a job 3000 px wide, a layout 1200 px wide and a 100 px overlap give strips
            // starting at 0, 1100 and 2200, with widths 1200, 1200 and 800. The next start, 3300,
            // ends the loop. Because the overlap is smaller than the layout width, every step
            // moves forward, and do-while always makes at least one strip.
            do
            {
                MTreeNode mm = (MTreeNode)mTreeNode.Clone();
                mm.SetCropAddPX(new RectangleF(_sensPX, 0, dimNew.Width, dimOld.Height), x);
                mm.SetDimensionPX(new SizeF(Math.Min(dimNew.Width, dimOld.Width - _sensPX), dimOld.Height), x);
                nodes.Add(mm);
                _sensPX = _sensPX + dimNew.Width - overlay;
            }
            while (_sensPX < dimOld.Width);
            m.Do();
            m.RemoveNode(mTreeNode);
            foreach (MTreeNode n in nodes)
            {
                n.ActivateFor();
                m.AddNode(n);
            }


            OnNotifyNodeEvent(new NodeEventArgs(GetMainMnp(m), GetMainMnp(m), NodeEventArgs.Hapened.PropertyChanged));
        }

        /// <summary>
        /// Crops a job through frmRipCrop, working on a flattened clone made with the header anchor
        /// set to None; the original's anchor is put back at once. On OK the crop is applied to the
        /// clone, which replaces the job in its parent with repeat on and the old anchor. On Cancel
        /// the clone's data is deleted and the views get the unchanged job.
        /// </summary>
        public void DoCrop(MTreeNode mTreeNode)
        {
            if (mTreeNode == null) return;
            if (mTreeNode == null) return;
            GetMainMnp(mTreeNode).Do();
            HeaderAnchorOrientation hao = mTreeNode.HeaderAnchor;
            mTreeNode.HeaderAnchor = HeaderAnchorOrientation.None;
            MTreeNode temp = (MTreeNode)mTreeNode.Clone();

            temp.ActivateFor();
            mTreeNode.HeaderAnchor = hao;

            SizeF resolutionOutputInstance = new SizeF(1440, 1440);
            DeviceContextBase cPixelDistance = new DeviceContextBase(new SizeF(1f, 1f), resolutionOutputInstance);
            RectangleF cropRectPixel = mTreeNode.GetCropAddPX(cPixelDistance);
            temp.Flatten();
            frmRipCrop frm = new frmRipCrop(temp.PysicalDimensionsMM.Width, temp.PysicalDimensionsMM.Height);
            DeviceContextBase cPixelInstance = new DeviceContextBase(new SizeF(1f, 1f), temp._mnp.MaxResolution);
            SizeF pdMM = temp.PysicalDimensionsMM;
            SizeF dimOld = temp.GetDimensionPX(cPixelInstance);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                GetMainMnp(mTreeNode).Do();

                RectangleF rct = frm._RectF;
                // Converts the dialog's millimetres to pixels at 1440 per inch: 25.4 mm gives 1440
                // px, and 10 mm about 566.9 px.
                rct = new RectangleF(rct.X * resolutionOutputInstance.Width / 25.4f, rct.Y * resolutionOutputInstance.Height / 25.4f,
                rct.Width * resolutionOutputInstance.Width / 25.4f, rct.Height * resolutionOutputInstance.Height / 25.4f);

                temp.SetCropAddPX(rct, cPixelDistance);
                temp.PysicalDimensionsMM = frm._RectF.Size;

                SizeF _dimNew = temp.GetDimensionPX(cPixelInstance);
                // When the full width (or height) was kept, that direction gets back its pixel
                // size from before the crop, so only the cropped direction takes the newly
                // computed value.
                if (pdMM.Width == frm._RectF.Size.Width)
                    temp.SetDimensionPX(new SizeF(dimOld.Width, _dimNew.Height), cPixelInstance);
                if (pdMM.Height == frm._RectF.Size.Height)
                    temp.SetDimensionPX(new SizeF(_dimNew.Width, dimOld.Height), cPixelInstance);


                temp.Repeat = true;
                temp.HeaderAnchor = hao;
                // The parent is read before DoDeleteNode so the clone can be added to it
                // afterwards.
                TreeNode o = mTreeNode.Parent;
                DoDeleteNode(mTreeNode);
                (o as MTreeNode).AddNode(temp);

                temp.ActivateFor();
            }
            else
            {
                temp.DeletePerminentlyFor();
                temp = mTreeNode;
            }
            OnNotifyNodeEvent(new NodeEventArgs(GetMainMnp(temp), temp, NodeEventArgs.Hapened.PropertyChanged));

        }

        /// <summary>
        /// Calls Do on the job's main node, flattens the job and reports the job as changed.
        /// </summary>
        public void DoFlatten(MTreeNode mTreeNode)
        {
            if (mTreeNode == null) return;
            GetMainMnp(mTreeNode).Do();
            mTreeNode.Flatten();
            OnNotifyNodeEvent(new NodeEventArgs(GetMainMnp(mTreeNode), mTreeNode, NodeEventArgs.Hapened.PropertyChanged));

        }
        #endregion

        #region TreeNode Properties

        /// <summary>
        /// Default header anchor, held in _headerOrientationDefault; Top until something sets it.
        /// </summary>
        static public HeaderAnchorOrientation HeaderOrientationDefault { get { return _headerOrientationDefault; } set { try { _headerOrientationDefault = value; } catch { LanmeNia.MiracleObject.AddLog("Container.HeaderAnchorOrientation geçersiz değere set edilmak istendi!"); } } }
    #endregion

        #region Settings
        static HeaderAnchorOrientation _headerOrientationDefault = HeaderAnchorOrientation.Top;
        /// <summary>
        /// Number of layouts, and of archived jobs, that SaveSolution keeps; 20 until changed.
        /// </summary>
        static UInt16 _maxLayoutCount = 20;
        /// <summary>
        /// Size in cm offered by the New layout dialog; it keeps the last size accepted.
        /// </summary>
        public static Size _szLastAddedMnp = new Size(150, 200);

        /// <summary>
        /// How many layouts (and archived jobs) SaveSolution keeps; the oldest over the count are
        /// deleted. At least one is kept.
        /// </summary>
        public static UInt16 _MaxLayoutCount
        {
            get { return _maxLayoutCount; }
            set { _maxLayoutCount = value < 1 ? (UInt16)1 : value; }
        }

        /// <summary>
        /// As _MaxLayoutCount, but lowering the count asks first.
        /// </summary>
        public static UInt16 _MaxLayoutCountWithDialog
        {
            get { return _maxLayoutCount; }
            set
            {
                // Asks only when the count goes down. Example: from 20 to 10 it asks, and No
                // leaves 20; from 20 to 30 it applies directly.
                if (value < _maxLayoutCount && MessageBox.Show("The oldest layouts over " + value + " will be deleted when the program closes." + Environment.NewLine + "Continue?", "?", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
                _MaxLayoutCount = value;
            }
        }
        #endregion

        #region Notifier
        /// <summary>
        /// Subscribers are kept in bg, which OnNotifyNodeEvent invokes.
        /// </summary>
        public event NodeSelectionChangedEventDelegate ToNodeSelectionChangedEvent
        {
            add { bg += value; }
            remove { bg -= value; }
        }

        /// <summary>
        /// The views take e._childs as the selected node and copy its menu to the toolbar, so it
        /// first becomes the context node with a menu built for its present state.
        /// </summary>
        protected void OnNotifyNodeEvent(NodeEventArgs e)
        {
            // SetContextNode changes nothing for a null node or one from another tree, but bg is
            // still called.
            SetContextNode(e._childs);
            if (bg != null)
                bg(this, e);
        }

        /// <summary>
        /// A node of this tree chosen or changed in another view becomes the selected and the
        /// context node, so the toolbar copied from its menu acts on it.
        /// </summary>
        public void FromNodeSelectionChanged(NodeEventArgs nodeEventArg)
        {
            // Only a node of this tree becomes selected, and only when it differs from the present
            // selection, so AfterSelect is not raised again for a node already selected.
            if (nodeEventArg != null && SetContextNode(nodeEventArg._childs) && SelectedNode != nodeEventArg._childs)
                SelectedNode = nodeEventArg._childs;
        }

        /// <summary>
        /// Each call assigns the node the menu GetMenu builds for it, so the items match the node's
        /// current state. Returns true only for a node that belongs to this tree.
        /// </summary>
        bool SetContextNode(MyTreeNode node)
        {
            if (node == null || node.TreeView != this) return false;
            _CurrentContextNode = node;
            node.ContextMenuStrip = GetMenu(node);
            return true;
        }
        #endregion

        #region Printing queue
        /// <summary>
        /// The children of Printing, or null before the skeleton exists; the handler setters and
        /// the timer check for that null.
        /// </summary>
        public TreeNodeCollection DeviceNodes
        {
            get { return Nodes.Count > 0 ? Nodes[0].Nodes[1].Nodes : null; }
        }

        /// <summary>
        /// True when any device is running, has a waiting job or has a printing job; false with no
        /// devices.
        /// </summary>
        public bool HavePrintingOrWaiting
        {
            get
            {
                if (DeviceNodes == null) return false;
                foreach (TreeNode t in DeviceNodes)
                {
                    MDeviceNode d = t as MDeviceNode;
                    if (d != null && (d.Running || d.FirstWaitingNode != null || d.PrintingNode != null)) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The print queue pump. Each idle device moves its first printed job to the Jobs
        /// archive (Garbage) and starts its first waiting job; the jobs' colours show their state.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (DeviceNodes == null) return;
            foreach (TreeNode t in DeviceNodes)
            {
                MDeviceNode d = t as MDeviceNode;
                if (d == null) continue;
                foreach (TreeNode j in d.Nodes)
                {
                    if (!(j is MTreeNode)) continue;
                    MTreeNode.PrintStatus st = (j as MTreeNode)._PrintStatus;
                    // Printing is drawn blue, Canceled or Stoped red, and anything else in the
                    // window text colour. ForeColor is set only when it differs, so unchanged
                    // nodes are not redrawn.
                    Color c = st == MTreeNode.PrintStatus.Printing ? Color.Blue : (st == MTreeNode.PrintStatus.Canceled || st == MTreeNode.PrintStatus.Stoped) ? Color.Red : SystemColors.WindowText;
                    if (j.ForeColor != c) j.ForeColor = c;
                }
                // A running or busy device only gets its job colours updated on this tick.
                if (d.Running || d.IsBusy) continue;
                MTreeNode done = d.FirstComplatedNode as MTreeNode;
                if (done != null)
                {
                    // Each idle device moves at most one finished job to the archive per tick.
                    d.Nodes.Remove(done);
                    done.DisposeFor();
                    Nodes[0].Nodes[3].Nodes.Add(done);
                }
                MTreeNode next = d.FirstWaitingNode as MTreeNode;
                if (next == null) continue;
                // The job is marked Printing before Print is called. If Print throws, the job
                // becomes Canceled and the error is logged; the next tick draws it red.
                next._PrintStatus = MTreeNode.PrintStatus.Printing;
                try
                {
                    d.Print(next.Manipulator);
                }
                catch (Exception ex)
                {
                    next._PrintStatus = MTreeNode.PrintStatus.Canceled;
                    MiracleObject.AddLog(ex.ToString());
                }
                // Reached only when a waiting job was started or failed to start, so idle ticks
                // notify nobody.
                OnNotifyNodeEvent(new NodeEventArgs(null, d, NodeEventArgs.Hapened.PropertyChanged));
            }
        }
        #endregion

        #region Layout contents
        /// <summary>
        /// Prunes the Jobs archive to the newest _maxLayoutCount jobs, as SaveSolution prunes the
        /// layouts.
        /// </summary>
        void DeleteArchiave(List<MTreeNode> delete)
        {
            // Example: 25 archived jobs and a limit of 20. The list is sorted newest first and its
            // first 20 entries are removed from it; the 5 oldest left are deleted.
            if (delete.Count <= _maxLayoutCount) return;
            delete.Sort(new Comparison<MTreeNode>(CompareLastOpenedTime));
            delete.RemoveRange(0, _maxLayoutCount);
            foreach (MTreeNode node in delete)
                DeleteArchivedJob(node);
        }

        /// <summary>
        /// Closes a job of the Jobs archive (Garbage) or of a device's queue, deletes its file and data, and
        /// takes it off the tree (SendToGarbage detaches it from its parent).
        /// </summary>
        void DeleteArchivedJob(MTreeNode node)
        {
            // The node is closed first, then its file in the Jobs folder and its data are deleted,
            // and only then is it taken off the tree.
            CloseNode(node);
            DeleteNode(System.Windows.Forms.Application.StartupPath + "\\Archieve\\Jobs", node);
            node.DeletePerminentlyFor();
            SendToGarbage(node);
        }

        public void Import(MTreeNode node)
        {
            if (node == null) return;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = true;
            dlg.Filter = "Images|*.tif;*.tiff;*.jpg;*.jpeg;*.bmp;*.png;*.gif;*.psd;*.mif|All files|*.*";
            if (dlg.ShowDialog() == DialogResult.OK)
                Import(node, dlg.FileNames);
        }

        /// <summary>
        /// Opens each image file as a job of its own inside the layout; a file that can't be
        /// read is reported and skipped.
        /// </summary>
        public void Import(MTreeNode node, string[] paths)
        {
            // Each file has its own try, so one bad file doesn't stop the rest. The reader is
            // closed in finally even when Fabric throws. The views are notified once after all
            // files.
            GetMainMnp(node).Do();
            foreach (string path in paths)
            {
                try
                {
                    FileImageReader fir = MTreeNode.Open(path);
                    MTreeNode n;
                    try { n = MTreeNode.Fabric(fir, null, null); }
                    finally { fir.Close(); }
                    n.NameMnp = Path.GetFileName(path);
                    n._CreatedFromPath = path;
                    // Records the source path, and its last write time as text, on the new job.
                    n._CreatedFromLastWriteTime = File.GetLastWriteTime(path).ToString();
                    node.AddNode(n);
                    n.ActivateFor();
                }
                catch (Exception ex)
                {
                    MiracleObject.AddLog(ex.ToString());
                    MessageBox.Show(path + Environment.NewLine + ex.Message);
                }
            }
            OnNotifyNodeEvent(new NodeEventArgs(GetMainMnp(node), node, NodeEventArgs.Hapened.PropertyChanged));
        }

        /// <summary>
        /// Puts a copy of a job from the Jobs archive into the layout.
        /// </summary>
        public void ImportFromArchieve(MTreeNode node)
        {
            if (node == null) return;
            TreeNodeCollection jobs = Nodes[0].Nodes[3].Nodes;
            if (jobs.Count < 1) return;
            string[] names = new string[jobs.Count];
            for (int i = 0; i < jobs.Count; i++)
            {
                // Names are numbered, as in "1. Poster", so jobs with the same text stay distinct
                // and IndexOf maps the chosen entry back to its position; "2. Poster" gives index
                // 1.
                names[i] = (i + 1) + ". " + jobs[i].Text;
            }
            ComboBoxForm f = new ComboBoxForm();
            f.Text = RipStr.MStrings.JallaLor_Jobs;
            f._LabelText = RipStr.MStrings.JallaLor_Jobs;
            f._ComboItems = names;
            f._ComboSelectedItem = names[0];
            if (f.ShowDialog() != DialogResult.OK) return;
            int index = Array.IndexOf(names, f._ComboSelectedItem);
            if (index < 0) return;
            GetMainMnp(node).Do();
            // A clone is added, so the archived job stays in the archive.
            MTreeNode n = (MTreeNode)(jobs[index] as MTreeNode).Clone();
            node.AddNode(n);
            n.ActivateFor();
            OnNotifyNodeEvent(new NodeEventArgs(GetMainMnp(node), n, NodeEventArgs.Hapened.PropertyChanged));
        }

        /// <summary>
        /// Asks the four corner colours (top left, top right, bottom left, bottom right), the
        /// sample count and the cell size, then adds the chart to the layout.
        /// </summary>
        public void ImportFromColorChart(MTreeNode node)
        {
            if (node == null) return;
            // The defaults are cyan, magenta, yellow and black, or a copy of the last accepted
            // colours, so cancelling partway leaves the stored colours as they were. Cancel on any
            // of the four colour dialogs ends the whole command.
            Color[] corners = _colorChartLastColors != null ? (Color[])_colorChartLastColors.Clone() : new Color[] { Color.Cyan, Color.Magenta, Color.Yellow, Color.Black };
            ColorDialog cd = new ColorDialog();
            cd.FullOpen = true;
            for (int i = 0; i < corners.Length; i++)
            {
                cd.Color = corners[i];
                if (cd.ShowDialog() != DialogResult.OK) return;
                corners[i] = cd.Color;
            }
            SizeForm sf = new SizeForm();
            sf.Text = RipStr.MStrings.ColorChart;
            sf._MinSize = new Size(1, 1);
            sf._MaxSize = new Size(100, 100);
            sf._Size = _colorChartLastSampleCount;
            if (sf.ShowDialog() != DialogResult.OK) return;
            InBox box = new InBox();
            box.Masked = ControlBase.Mask.Number;
            box.TextBoxValue = _colorChartCellSize.ToString();
            box.LabelText = RipStr.MStrings.ColorChart + " (cm)";
            int cell;
            // The cell size has to parse and be at least 1. The stored choices change only after
            // every dialog has been accepted.
            if (box.ShowDialog() != DialogResult.OK || !int.TryParse(box.TextBoxValue, out cell) || cell < 1) return;
            _colorChartLastColors = corners;
            _colorChartLastSampleCount = sf._Size;
            _colorChartCellSize = cell;
            ImportFromColorChart(node, corners, sf._Size, cell);
        }

        /// <summary>
        /// Fills a grid of Height rows by Width columns, indexed row first; each colour is stepped
        /// from the four corners by StepColor. The chart GetHIT builds is added as a new job.
        /// Example: 5 by 5 samples give 25 cells.
        /// </summary>
        public void ImportFromColorChart(MTreeNode node, Color[] corners, Size sampleCount, int cellSizeCm)
        {
            MirUtility.ColorChart.ColorsAndSize cs = new MirUtility.ColorChart.ColorsAndSize();
            cs._clrs = new Color[sampleCount.Height, sampleCount.Width];
            for (int y = 0; y < sampleCount.Height; y++)
                for (int x = 0; x < sampleCount.Width; x++)
                    cs._clrs[y, x] = MirUtility.ColorChart.StepColor(corners, sampleCount, new Point(x, y));
            cs._cellSizeCm = cellSizeCm;
            GetMainMnp(node).Do();
            MTreeNode n = new MTreeNode(MirUtility.ColorChart.GetHIT(cs, null, null));
            node.AddNode(n);
            n.ActivateFor();
            OnNotifyNodeEvent(new NodeEventArgs(GetMainMnp(node), n, NodeEventArgs.Hapened.PropertyChanged));
        }

        /// <summary>
        /// Puts the layout back to its last undo point; the replaced state is kept for Redo.
        /// </summary>
        public void Undo(MTreeNode node)
        {
            // Returns without change for a null node or when there is nothing to undo. The current
            // manipulator is handed to the history, and the one it returns is installed.
            if (node == null || !node.CanUndo) return;
            MDataManipulator current = node.Manipulator;
            node.Manipulator = node._history.Undo(current);
            Replaced(node, current);
        }

        public void Redo(MTreeNode node)
        {
            // Mirrors Undo, taking the manipulator from the redo side of the history.
            if (node == null || !node.CanRedo) return;
            MDataManipulator current = node.Manipulator;
            node.Manipulator = node._history.Redo(current);
            Replaced(node, current);
        }

        void Replaced(MTreeNode node, MDataManipulator old)
        {
            // The replaced manipulator is disposed only while the node is active. The node is then
            // marked dirty and reported to the views as changed.
            if (node._isActive) old.DisposeFor("----");
            node._Dirty = true;
            OnNotifyNodeEvent(new NodeEventArgs(node, node, NodeEventArgs.Hapened.PropertyChanged));
        }
        #endregion
    }
}
