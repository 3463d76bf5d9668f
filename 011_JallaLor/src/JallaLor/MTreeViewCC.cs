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
using NodeHandlerNotifier;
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
        [NonSerialized]
        MDeviceNode.MyEventFunction _progressChangedEventHandler = null;
        MDeviceNode.MyWorkerComplatedEventFunction _runWorkerCompletedEventHandler = null;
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
        void backgroundWorker1__WorkerCompletedEventHandler(object sender, RunWorkerCompletedEventArgs e)
        {
            if(_runWorkerCompletedEventHandler!=null)
            _runWorkerCompletedEventHandler(sender,e);
            OnNotifyNodeEvent(new NodeEventArgs(null, (MyTreeNode)sender, NodeEventArgs.Hapened.PropertyChanged));
        }
        MTreeViewCC.MyTreeNode[] _selectedChildNodes;
        MTreeViewCC.MyTreeNode _selectedMainNode;
        private NodeSelectionChangedEventDelegate bg;
        public CloseNodeDelegate _closeNode;
        [NonSerialized]
        MTreeViewCC.MTreeNode _clipBoardNode;
        MTreeViewCC.MyTreeNode _currentContextNode;
        [NonSerialized]
        Color[] _colorChartLastColors;
        [NonSerialized]
        Size _colorChartLastSampleCount = new Size(5, 5);
        [NonSerialized]
        int _colorChartCellSize = 2;
        List<MTreeNode> _listDelete;
        [NonSerialized]
        List<MTreeNode> _listDeleteArchieve;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.Timer timer1;
        private static System.Windows.Forms.ImageList imageList1;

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

        public void InitMainNodes()
        {
            Nodes.Add(new MyTreeNode("Project"));//0
            Nodes[0].Nodes.Add(new MyTreeNode("Edit"));//0-0
            Nodes[0].Nodes.Add(new MyTreeNode("Printing"));//0-1
            Nodes[0].Nodes.Add(new MyTreeNode("Printed"));//0-2
            Nodes[0].Nodes.Add(new MyTreeNode("Garbage"));//0-3
        }


        public void LoadSolution()
        {
            LoadIcons();
            InitMainNodes();
            string dirPath = System.Windows.Forms.Application.StartupPath;
            MDataPyramidCollection.LoadAllPyramids(dirPath + "\\Archieve\\Prmt");
            LoadNodes(dirPath + "\\Archieve\\Layouts", Nodes[0].Nodes[0]);
            LoadNodes(dirPath + "\\Archieve\\Jobs", Nodes[0].Nodes[3]);
            LoadNodes(dirPath + "\\Archieve\\Devices", Nodes[0].Nodes[1]);
            RefreshDataNodeRelations();
        }

        public static int CompareLastOpenedTime(MTreeNode x, MTreeNode y)
        {
            return y._LastModifiedTime.CompareTo(x._LastModifiedTime);
        }

        public void SaveSolution()
        {
            List<MTreeNode> delete = new List<MTreeNode>();
            TreeNodeCollection tnc = Nodes[0].Nodes[0].Nodes;
            if (tnc.Count > _maxLayoutCount)
            {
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
                    Nodes[0].Nodes[0].Nodes.Remove(node);
                }
            }
            tnc = Nodes[0].Nodes[3].Nodes;
            delete.Clear();
            foreach (MTreeNode node in tnc)
            {
                delete.Add(node);
            }
            DeleteArchiave(delete);
            string dirPath2 = System.Windows.Forms.Application.StartupPath;
            MDataPyramidCollection.SaveAllPyramids(dirPath2 + "\\Archieve\\Prmt");
            SaveNodes(dirPath2 + "\\Archieve\\Layouts", Nodes[0].Nodes[0].Nodes);
            SaveNodes(dirPath2 + "\\Archieve\\Jobs", Nodes[0].Nodes[3].Nodes);
            SaveNodes(dirPath2 + "\\Archieve\\Devices", Nodes[0].Nodes[1].Nodes);
        }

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

                try
                {
                    fs.Close();
                }
                catch
                {

                }
            }
        }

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

        void RefreshDataNodeRelations()
        {
            try
            {
                TreeNodeCollection tnc = Nodes[0].Nodes[0].Nodes;
                List<string> idList = new List<string>();
                foreach (TreeNode tn in tnc)
                {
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
        public void DeleteDevice(MDeviceNode n)
        {
            if (n == null) return;
            if (MessageBox.Show("Cihaz kalıcı olarak silinecek." + Environment.NewLine + "Silme işlemine devam edilsinmi?", "Dikkat!", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                if (n.Running)
                {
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
                if (d.ShowPropertyDialog(Devices.Device.PropertyGridLoadType.NewDevice) == DialogResult.OK)
                {
                    MDeviceNode nn = new MDeviceNode(d);
                    Nodes[0].Nodes[1].Nodes.Add(nn);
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
        public void CostEstimate(MTreeNode node)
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
                    if (d.ShowPropertyDialog(Devices.Device.PropertyGridLoadType.Print) == DialogResult.OK)
                    {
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

        public void DoTabler(MTreeNode mTreeNode)
        {
            if (mTreeNode == null) return;
            SizeForm sf = new SizeForm();
            sf._Size = new Size(30, 30);
            if (sf.ShowDialog() == DialogResult.OK)
            {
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
                if (b >= 0 && b < (mTreeNode.PysicalDimensionsCM.Width/ 3f))
                {
                    break;
                }
                MessageBox.Show(RipStr.MStrings.Invalid + " " + RipStr.MStrings.Value + "!");
            }
            DeviceContextBase x = new DeviceContextBase(new SizeF(1f, 1f), mTreeNode.Resolution);
            SizeF dimOld = mTreeNode.GetDimensionPX(x);
            SizeF dimNew = m.GetDimensionPX(x);
            float overlay = b * x._printResolution.Width / 2.54f;
            List<MTreeNode> nodes = new List<MTreeNode>();
            float _sensPX = 0;
            do
            {
                MTreeNode mm = (MTreeNode)mTreeNode.Clone();
                mm.SetCropAddPX(new RectangleF(_sensPX, 0, dimNew.Width, dimOld.Height), x);
                nodes.Add(mm);
                _sensPX = _sensPX + dimNew.Width - overlay;
            }
            while (_sensPX < dimOld.Width);
            m.RemoveNode(mTreeNode);
            foreach (MTreeNode n in nodes)
            {
                n.ActivateFor();
                m.AddNode(n);
            }


            OnNotifyNodeEvent(new NodeEventArgs(GetMainMnp(m), GetMainMnp(m), NodeEventArgs.Hapened.PropertyChanged));
        }

        public void DoCrop(MTreeNode mTreeNode)
        {
            if (mTreeNode == null) return;
            if (mTreeNode == null) return;
            GetMainMnp(mTreeNode).Do();
            HeaderAnchorOrientation hao = mTreeNode.HeaderAnchor;
            mTreeNode.HeaderAnchor = HeaderAnchorOrientation.none;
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
                rct = new RectangleF(rct.X * resolutionOutputInstance.Width / 25.4f, rct.Y * resolutionOutputInstance.Height / 25.4f,
                rct.Width * resolutionOutputInstance.Width / 25.4f, rct.Height * resolutionOutputInstance.Height / 25.4f);

                temp.SetCropAddPX(rct, cPixelDistance);
                temp.PysicalDimensionsMM = frm._RectF.Size;

                SizeF _dimNew = temp.GetDimensionPX(cPixelInstance);
                if (pdMM.Width == frm._RectF.Size.Width)
                    temp.SetDimensionPX(new SizeF(dimOld.Width, _dimNew.Height), cPixelInstance);
                if (pdMM.Height == frm._RectF.Size.Height)
                    temp.SetDimensionPX(new SizeF(_dimNew.Width, dimOld.Height), cPixelInstance);


                temp.Repeat = true;
                temp.HeaderAnchor = hao;
                SizeF r = mTreeNode.PysicalLocationMM;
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

        public void DoFlatten(MTreeNode mTreeNode)
        {
            if (mTreeNode == null) return;
            GetMainMnp(mTreeNode).Do();
            mTreeNode.Flatten();
            OnNotifyNodeEvent(new NodeEventArgs(GetMainMnp(mTreeNode), mTreeNode, NodeEventArgs.Hapened.PropertyChanged));

        }
        #endregion

        #region TreeNode Properties

        static public HeaderAnchorOrientation HeaderOrientationDefault { get { return _headerOrientationDefault; } set { try { _headerOrientationDefault = value; } catch { LanmeNia.MiracleObject.AddLog("Container.HeaderAnchorOrientation geçersiz değere set edilmak istendi!"); } } }
    #endregion


    }
}
