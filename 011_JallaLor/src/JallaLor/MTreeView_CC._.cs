using Devices;
using PropertyGridEx;
using SerializingUtility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Utility;
namespace JallaLor
{
    public partial class MTreeViewCC : TreeView, NodeHandlerNotifier.INodeEventHandlerNotifier, NodeHandlerNotifier.INodeEventHandler, NodeHandlerNotifier.INodeEventNotifier
    {
        #region MMyTreeNode
        public partial class MDeviceNode : MTreeViewCC.MyTreeNode, ISerializable
        {
            /// <summary>
            /// Relative to the application folder, with a leading backslash so it can be appended
            /// to that folder path.
            /// </summary>
            private static readonly string _pathVoidPrinterImage = @"\Settings\Icons\printer-48x48.png";

            protected override void Deserialize(SerializationInfo serializationInfo, StreamingContext context)
            {
                base.Deserialize(serializationInfo, context);

                // Read after base.Deserialize so the base node state is restored first; the key
                // must match the name written by Serialize.
                _device = (Device)serializationInfo.GetValue("_device", typeof(Device));
                // A stored state lacking "_lastPrintedTime" makes GetValue throw; the catch falls
                // back to the load time instead of failing the whole node.
                try
                {
                    _lastPrintedTime = (DateTime)serializationInfo.GetValue("_lastPrintedTime", typeof(DateTime));
                }
                catch
                {
                    _lastPrintedTime = DateTime.Now;
                }
            }

            public delegate void MyEventFunction(object sender, ProgressChangedEventArgs e);

            public delegate void MyWorkerComplatedEventFunction(object sender, RunWorkerCompletedEventArgs e);

            public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
            {
                // Routes ISerializable through the same Serialize path the node uses, keeping
                // write keys matched to those Deserialize reads.
                Serialize(info, context);
            }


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

            public int CompareTo(NameAndTime other)
            {
                // Orders by time alone and ignores the name, so equal times compare as equal
                // whatever the names.
                return this.dt.CompareTo(other.dt);
            }

        }

        public class MySorterClass : IComparer<NameAndTime>
        {
            public int Compare(NameAndTime x, NameAndTime y)
            {
                // Swaps the arguments so sorting with this comparer puts the newest time first:
                // 10:00 sorts before 09:00.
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

    }
}
