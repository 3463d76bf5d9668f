/*
 * Holds types nested in MTreeViewCC: serializable tree nodes, a context menu and menu item for the
 * tree's commands, and a name-and-time pair with a newest-first comparer. Saving goes from
 * GetObjectData to the virtual Serialize. Loading goes from the serialization constructor to the
 * virtual Deserialize, so a node subclass extends either one by overriding it. MDeviceNode reads
 * its device and last print time after MyTreeNode's text, name, guid and children, and hands
 * property-grid work to Device.
 */
using Devices;
using PropertyGridEx;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;
using System.Windows.Forms;
namespace JallaLor
{
    public partial class MTreeViewCC : TreeView, NodeHandlerNotifier.INodeEventHandlerNotifier, NodeHandlerNotifier.INodeEventHandler, NodeHandlerNotifier.INodeEventNotifier
    {
        #region MMyTreeNode
        public partial class MDeviceNode : MTreeViewCC.MyTreeNode, ISerializable
        {
            private static readonly string _pathVoidPrinterImage = @"\Settings\Icons\printer-48x48.png";

            protected override void Deserialize(SerializationInfo serializationInfo, StreamingContext context)
            {
                // Base fields and child nodes are read first; the device entries come from the
                // same SerializationInfo afterwards.
                base.Deserialize(serializationInfo, context);

                _device = (Device)serializationInfo.GetValue("_device", typeof(Device));
                // GetValue throws when the key was never written, so data saved without a print
                // time loads with the current time instead of failing the whole node.
                try
                {
                    _lastPrintedTime = (DateTime)serializationInfo.GetValue("_lastPrintedTime", typeof(DateTime));
                }
                catch
                {
                    _lastPrintedTime = DateTime.Now;
                }
            }

            /// <summary>
            /// Same signature as a BackgroundWorker ProgressChanged handler; the next delegate
            /// matches RunWorkerCompleted.
            /// </summary>
            public delegate void MyEventFunction(object sender, ProgressChangedEventArgs e);

            public delegate void MyWorkerComplatedEventFunction(object sender, RunWorkerCompletedEventArgs e);

            public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
            {
                Serialize(info, context);
            }


            /// <summary>
            /// Virtual so a node subclass can replace how its properties are shown; here the grid,
            /// load type and read-only flag go straight to Device.
            /// </summary>
            public virtual void LoadPropertyGrid(PropertyGridEx.PropertyGridEx pgEx, Device.PropertyGridLoadType loadType, bool readOnly)
            {
                Device.LoadPropertyGrid(pgEx, loadType, readOnly);
            }
            public virtual DialogResult ShowPropertyDialog(Device.PropertyGridLoadType loadType)
            {
                return Device.ShowPropertyDialog(loadType);
            }

            public virtual void IsParamsOK(Device.PropertyGridLoadType loadType)
            {
                Device.IsParamsOK(loadType);
            }

        }
        #endregion
        public struct NameAndTime : IComparable<NameAndTime>
        {
            public string name;
            public DateTime dt;

            /// <summary>
            /// Orders by time only and ignores name, so two entries with equal times compare as 0
            /// whatever their names.
            /// </summary>
            public int CompareTo(NameAndTime other)
            {
                return this.dt.CompareTo(other.dt);
            }

        }

        public class MySorterClass : IComparer<NameAndTime>
        {
            /// <summary>
            /// The arguments are swapped, so a sort runs newest first: x at 10:00 and y at 11:00
            /// gives 11:00.CompareTo(10:00) = 1, which places x after y.
            /// </summary>
            public int Compare(NameAndTime x, NameAndTime y)
            {
                return y.CompareTo(x);
            }
        }

        public enum ContextMenuStripType
        {
            EditSelf,
            PrintingSelf,
            PrintedSelf,
            GarbageSelf,
            DeviceSelf,
            Edit,
            Device,
            Printed,
            Garbage
        }


        public delegate void CloseNodeDelegate(MTreeViewCC.MTreeNode n);

        /// <summary>
        /// A node of the tree. Name is kept equal to Text, as nodes are looked up by key. The node
        /// saves its own text, name, guid and children, so a saved node reads back the same on
        /// every runtime.
        /// </summary>
        [Serializable]
        public class MyTreeNode : TreeNode, ISerializable
        {
            string _guid;

            public MyTreeNode(string name) : base(name)
            {
                // TreeNode(string) fills Text only, so Name is assigned here.
                Name = name;
                // Every new node gets a fresh guid; the overload below replaces it with the
                // manipulator's GUID when one is given.
                _guid = Guid.NewGuid().ToString();
            }

            public MyTreeNode(Hit.MDataManipulator mnp, string name) : this(name)
            {
                // With a null manipulator, the fresh guid from the other constructor stays.
                if (mnp != null) _guid = mnp.GUID;
            }

            public MyTreeNode(SerializationInfo si, StreamingContext context) : base()
            {
                // Deserialize is virtual, so this call reaches the most derived override, such as
                // MDeviceNode's, which also reads its extra entries.
                Deserialize(si, context);
            }

            /// <summary>
            /// The name of the file the node is saved in.
            /// </summary>
            public virtual string GUID
            {
                get { return _guid; }
            }

            protected override void Serialize(SerializationInfo si, StreamingContext context)
            {
                si.AddValue("Text", Text);
                si.AddValue("Name", Name);
                si.AddValue("_guid", _guid);
                // The count is written first so Deserialize knows how many numbered entries to
                // read; three children become children0 to children2.
                si.AddValue("ChildCount", Nodes.Count);
                for (int i = 0; i < Nodes.Count; i++)
                {
                    // Each child is saved as a whole node, so its own children follow and the
                    // subtree is stored recursively.
                    si.AddValue("children" + i, Nodes[i], typeof(TreeNode));
                }
            }

            protected override void Deserialize(SerializationInfo si, StreamingContext context)
            {
                Text = si.GetString("Text");
                Name = si.GetString("Name");
                _guid = si.GetString("_guid");
                int count = si.GetInt32("ChildCount");
                for (int i = 0; i < count; i++)
                {
                    // Children are added in index order, so they come back in the order they were
                    // saved.
                    Nodes.Add((TreeNode)si.GetValue("children" + i, typeof(TreeNode)));
                }
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                Serialize(info, context);
            }

            /// <summary>
            /// True for the node itself and for any node below it.
            /// </summary>
            public bool Contains(TreeNode node)
            {
                // Walks up from node through its parents; a null node, or one in another branch,
                // reaches the root's null parent and returns false.
                for (TreeNode n = node; n != null; n = n.Parent)
                {
                    if (n == this) return true;
                }
                return false;
            }
        }

        public class MyContextMenuStrip : ContextMenuStrip
        {
            /// <summary>
            /// Which tree menu this is; set from the constructor.
            /// </summary>
            public ContextMenuStripType _Type;
            /// <summary>
            /// The menu's handler, so RipMainForm can hook it to the toolbar and menus it copies
            /// the items to.
            /// </summary>
            public ToolStripItemClickedEventHandler _ItemClickedFunction;

            public MyContextMenuStrip(ContextMenuStripType type)
            {
                _Type = type;
            }

            /// <summary>
            /// Closes the menu before the item's handler runs: Mono would leave it drawn, and
            /// working, behind the dialog the handler opens.
            /// </summary>
            protected override void OnItemClicked(ToolStripItemClickedEventArgs e)
            {
                Close(ToolStripDropDownCloseReason.ItemClicked);
                base.OnItemClicked(e);
            }
        }

        public class MyToolStripItem : ToolStripMenuItem
        {
            public string _SubName;
            /// <summary>
            /// A fixed-size copy of the image for the toolbar, which shows images unscaled; 32 px
            /// fits RipMainForm's 52 px toolbar with the text below.
            /// </summary>
            public System.Drawing.Image _ImageFix64;
            public bool _VisibleInToolBar;

            /// <summary>
            /// Shown on the toolbar unless the longer overload says otherwise.
            /// </summary>
            public MyToolStripItem(string subName, Keys keys, string text, System.Drawing.Image image)
                : this(subName, keys, text, image, true)
            {
            }

            public MyToolStripItem(string subName, Keys keys, string text, System.Drawing.Image image, bool visibleInToolBar)
                : base(text, image)
            {
                _SubName = subName;
                ShortcutKeys = keys;
                _VisibleInToolBar = visibleInToolBar;
                // Bitmap(image, 32, 32) scales to exactly 32 by 32 whatever the source shape; with
                // no image the field stays null.
                if (image != null) _ImageFix64 = new System.Drawing.Bitmap(image, 32, 32);
            }
        }

    }
}
