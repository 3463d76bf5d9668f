/*
 * MTreeNode is a tree-view node that wraps one MDataManipulator and keeps the node's child
 * TreeNodes in step with that manipulator's children. AddNode, RemoveNode, CombineNodes and
 * UnCombine change both sides together. Most setters write through to the manipulator and set
 * _Dirty, which stamps the modification time, walks up to the main node and releases the cached
 * thumbnail. The "Do…" setters first record an undo point on the main container node (the topmost
 * MTreeNode), so the point holds the whole layout as it was before the edit. Serialization stores
 * the manipulator with the created-from path and time, print status and last-modified time.
 */
using System;

using System.Runtime.Serialization;
using System.ComponentModel;
using System.Windows.Forms;

using System.Drawing;

using Hit;

using LanmeNia;
using GarroDex;
using RipStr;
using System.Text;
using GenericUndoRedo;
using System.Collections.Generic;


namespace JallaLor
{
    public partial class MTreeViewCC : TreeView, NodeHandlerNotifier.INodeEventHandlerNotifier
    {
        #region MTreeNode
        [Serializable]
        public partial class MTreeNode : MyTreeNode, IManipulatorOwner, ISerializable, ICloneable
        {
            /// <summary>
            /// The manipulator this node stands for. Almost every property and method reads or
            /// writes through it, and its Childs are expected to match this node's child
            /// MTreeNodes.
            /// </summary>
            internal MDataManipulator _mnp;
            /// <summary>
            /// Cached uncropped thumbnail, shared by _Thumbnail(pxCount, false) and
            /// _Thumbnail_100PX. DisposeThubnail releases it whenever _Dirty is set to true.
            /// </summary>
            System.Drawing.Image _thumbnail;
            /// <summary>
            /// Cached cropped thumbnail from _Thumbnail(pxCount, true). It is reused only while the
            /// node is not dirty, whatever pxCount the caller passes.
            /// </summary>
            System.Drawing.Image _thumbnailCropped;
            /// <summary>
            /// When false, thumbnail rendering wraps GetImage in an ActivateFor/DisposeFor pair.
            /// The Manipulator setter re-activates a replacement manipulator only if this was true.
            /// </summary>
            internal bool _isActive;
            bool _dirty;
            string _createdFromPath;
            /// <summary>
            /// Kept as text. The constructors default it to new DateTime().ToString(), which is
            /// formatted with the current culture.
            /// </summary>
            string _createdFromLastWriteTime;
            /// <summary>
            /// Written by Serialize and restored by Deserialize.
            /// </summary>
            PrintStatus _printStatus = PrintStatus.Waiting;
            /// <summary>
            /// Set to now on construction and on every _Dirty = true, and round-tripped through
            /// serialization.
            /// </summary>
            DateTime _lastModifiedTime;
            /// <summary>
            /// Undo points of a layout; made by the first Do(), not saved with the node.
            /// </summary>
            internal UndoRedoHistory<MDataManipulator> _history;

            /// <summary>
            /// mnp must not be null, because its Name is read for the base call before the body
            /// runs.
            /// </summary>
            public MTreeNode(MDataManipulator mnp) : base(mnp, mnp.Name)
            {
                _mnp = mnp;
                _createdFromPath = String.Empty;
                _createdFromLastWriteTime = new DateTime().ToString();
                _lastModifiedTime = DateTime.Now;
            }

            /// <summary>
            /// Records an undo point: a copy of the manipulator as it is before the change that
            /// follows. Called on the layout node.
            /// </summary>
            public void Do()
            {
                // The history is created lazily here, so CanUndo and CanRedo report false until
                // the first Do.
                if (_history == null) { _history = new UndoRedoHistory<MDataManipulator>(20); }
                // A clone is pushed rather than _mnp itself, so the saved point is a separate
                // object from the one the following edit changes.
                _history.Do((MDataManipulator)_mnp.Clone());
            }

            /// <summary>
            /// Guards against the null history of a node on which Do was never called.
            /// </summary>
            public bool CanUndo { get { return _history != null && _history.CanUndo; } }

            public bool CanRedo { get { return _history != null && _history.CanRedo; } }

            #region Normal Methodes

            // returns thumbnail, thumbnail may be not correct in ratio.
            //
            public System.Drawing.Image _Thumbnail(int pxCount, bool crop)
            {
                try
                {
                    // A non-positive size returns null without touching the cache or the
                    // manipulator.
                    if (pxCount < 1) { return null; }
                    // A cached image is returned only while the node is clean. A dirty node always
                    // renders again and overwrites the cache.
                    if (!_Dirty)
                    {
                        if (crop)
                        { if (_thumbnailCropped != null) { return _thumbnailCropped; } }
                        else
                        { if (_thumbnail != null) { return _thumbnail; } }
                    }
                    // dc is null here, so the block below always builds a fresh context for each
                    // render.
                    DeviceContext dc = null;
                    {
                        if (dc == null) { dc = new DeviceContext(new SizeF(1f, 1f), new SizeF(96f, 96f), Hit.LCMS.LcmsWrapper.TYPE_BGR_8, false, true); }
                    }

                    // The source size is measured at the context's initial settings, before any
                    // scaling is applied.
                    SizeF szSource = _mnp.GetDimensionPX(dc);
                    System.Drawing.Size szRequest = new System.Drawing.Size((int)szSource.Width, (int)szSource.Height);

                    {
                        // The target size comes from ComputeThumbnailSize with a
                        // pxCount-by-pxCount box and the measured source size.
                        szRequest = GarroDex.MiracleUtility.ComputeThumbnailSize(new Size(pxCount, pxCount), szRequest);
                        // Per-axis ratio of target to source, for example 100/400 = 0.25 wide and
                        // 60/200 = 0.3 high.
                        dc._viewScale = new SizeF((float)szRequest.Width / szSource.Width, (float)szRequest.Height / szSource.Height);
                        // These two lines set both axes to the smaller ratio, so the image keeps
                        // its aspect ratio. In the example both become 0.25, and the second line
                        // then changes nothing.
                        if (dc._viewScale.Width < dc._viewScale.Height) { dc._viewScale.Height = dc._viewScale.Width; }
                        if (dc._viewScale.Height < dc._viewScale.Width) { dc._viewScale.Width = dc._viewScale.Height; }
                    }
                    // The size is measured again under the new view scale, so the render rectangle
                    // matches the scaled image.
                    SizeF originalSzPX = _mnp.GetDimensionPX(dc);
                    if (crop)
                    {
                        // A side under a third of pxCount is scaled to half of pxCount. Example:
                        // pxCount 90 and a width of 20 give a factor of 90/40 = 2.25, so the width
                        // becomes 45. pxCount / 3 is integer division. Both axes of the view scale
                        // grow, and both measured sides are updated with them.
                        if (originalSzPX.Width < pxCount / 3) // if original image smaller than 1/3, show larger
                        {
                            // originalSzPX.Width is a float, so this is a float division, not an
                            // integer one.
                            float horScaleBig = pxCount / (originalSzPX.Width * 2) ;
                            dc._viewScale = new SizeF(dc._viewScale.Width * horScaleBig, dc._viewScale.Height * horScaleBig);
                            originalSzPX.Width *= horScaleBig;
                            originalSzPX.Height *= horScaleBig;
                        }
                        // This test sees the size already enlarged by the width branch. Example:
                        // pxCount 90 and 20×10 become 45×22.5, then 22.5 < 30 gives the factor
                        // 90/45 = 2, for a final 90×45.
                        if (originalSzPX.Height < pxCount / 3) // if original image smaller than 1/3, show larger
                        {
                            float verScaleBig = pxCount / (originalSzPX.Height*2);
                            dc._viewScale = new SizeF(dc._viewScale.Width * verScaleBig, dc._viewScale.Height * verScaleBig);
                            originalSzPX.Width *= verScaleBig;
                            originalSzPX.Height *= verScaleBig;
                        }
                    }
                    // Rendering needs an active manipulator. An inactive one is activated only for
                    // this render and released afterwards with the same key.
                    if (!_isActive)
                    {
                        _mnp.ActivateFor("----"); //shake Activate it is not initialized yet!
                    }
                    if (crop)
                    {
                        // The rectangle starts at the origin and covers the scaled size. The
                        // result replaces the cache for this mode.
                        _thumbnailCropped = _mnp.GetImage(new Rectangle(0, 0, (int)originalSzPX.Width, (int)originalSzPX.Height), dc); ; ; ;
                    }
                    else
                    {
                        _thumbnail = _mnp.GetImage(new Rectangle(0, 0, (int)originalSzPX.Width, (int)originalSzPX.Height), dc); ; ; ;
                    }
                    // Mirrors the activation above, so an inactive node is left inactive after
                    // rendering.
                    if (!_isActive)
                    {
                        _mnp.DisposeFor("----"); //shake Dispose it
                    }

                    if (crop) { return _thumbnailCropped; }
                    return _thumbnail;
                }
                catch (Exception Excep)
                {
                    // Any failure is logged and then rethrown to the caller. Nothing is cached in
                    // that case.
                    LanmeNia.MiracleObject.AddLog(Excep.ToString());
                    throw Excep;
                }
            }



            /// <summary>
            /// Follows the same steps as _Thumbnail(100, false) without the crop branch, but
            /// returns the cache even when the node is dirty. Because _Dirty = true nulls
            /// _thumbnail, the next read after an edit renders again.
            /// </summary>
            public System.Drawing.Image _Thumbnail_100PX  // returns thumbnail
            {
                get
                {
                    if (_thumbnail != null) { return _thumbnail; }
                    DeviceContext dc = new DeviceContext(new SizeF(1f, 1f), new SizeF(96f, 96f), Hit.LCMS.LcmsWrapper.TYPE_BGR_8, false, true);

                    SizeF szSource = _mnp.GetDimensionPX(dc);
                    System.Drawing.Size szRequest = new System.Drawing.Size((int)szSource.Width, (int)szSource.Height);

                    {
                        szRequest = GarroDex.MiracleUtility.ComputeThumbnailSize(new Size(100, 100), szRequest);
                        dc._viewScale = new SizeF((float)szRequest.Width / szSource.Width, (float)szRequest.Height / szSource.Height);
                        if (dc._viewScale.Width < dc._viewScale.Height) { dc._viewScale.Height = dc._viewScale.Width; }
                        if (dc._viewScale.Height < dc._viewScale.Width) { dc._viewScale.Width = dc._viewScale.Height; }
                    }
                    SizeF originalSzPX = _mnp.GetDimensionPX(dc);
                    // Wraps the render in the same activation pairing as _Thumbnail.
                    if (!_isActive)
                    {
                        _mnp.ActivateFor("----"); //shake Activate it is not initialized yet!
                    }
                    _thumbnail = _mnp.GetImage(new Rectangle(0, 0, (int)originalSzPX.Width, (int)originalSzPX.Height), dc); ; ; ;
                    if (!_isActive)
                    {
                        _mnp.DisposeFor("----"); //shake Dispose it
                    }
                    return _thumbnail;
                }
            }

            /// <summary>
            /// Disposes and forgets only the uncropped cache. The _Dirty setter calls it.
            /// </summary>
            private void DisposeThubnail()
            {
                if (_thumbnail != null)
                {
                    _thumbnail.Dispose();
                }
                _thumbnail = null;
            }

            /// <summary>
            /// Renders a fresh image fitted to szRqst with the same uniform-scale steps as the
            /// thumbnails. Nothing is cached, no activation is done, and the caller owns the
            /// returned image.
            /// </summary>
            public System.Drawing.Image GetImage(Size szRqst)
            {
                DeviceContext dc = new DeviceContext(new SizeF(1f, 1f), new SizeF(96f, 96f), Hit.LCMS.LcmsWrapper.TYPE_BGR_8, false, true);

                SizeF szSource = _mnp.GetDimensionPX(dc);
                System.Drawing.Size szRequest = new System.Drawing.Size((int)szSource.Width, (int)szSource.Height);

                {
                    szRequest = GarroDex.MiracleUtility.ComputeThumbnailSize(szRqst, szRequest);
                    dc._viewScale = new SizeF((float)szRequest.Width / szSource.Width, (float)szRequest.Height / szSource.Height);
                    if (dc._viewScale.Width < dc._viewScale.Height) { dc._viewScale.Height = dc._viewScale.Width; }
                    if (dc._viewScale.Height < dc._viewScale.Width) { dc._viewScale.Width = dc._viewScale.Height; }
                }
                SizeF originalSzPX = _mnp.GetDimensionPX(dc);
                return _mnp.GetImage(new Rectangle(0, 0, (int)originalSzPX.Width, (int)originalSzPX.Height), dc);
            }

            public string _CreatedFromPath
            {
                get { return _createdFromPath; }
                set { _createdFromPath = value; }
            }

            public string _CreatedFromLastWriteTime
            {
                get { return _createdFromLastWriteTime; }
                set { _createdFromLastWriteTime = value; }
            }
            /// <summary>
            /// Only stored here; the print workflow reads and sets it elsewhere.
            /// </summary>
            public MTreeViewCC.MTreeNode.PrintStatus _PrintStatus { get => _printStatus; set => _printStatus = value; }

            /// <summary>
            /// A leaf clones the whole manipulator. A parent clones its own manipulator without
            /// children, then adds cloned children through AddNode so the tree and the manipulator
            /// stay matched. Children are cloned in the manipulator's stacking order.
            /// </summary>
            public virtual object CloneOld()
            {
                // A leaf needs no child nodes, so the whole manipulator is cloned in one step.
                if (Nodes.Count < 1)
                {
                    MTreeNode node1 = new MTreeNode((MDataManipulator)_mnp.Clone());
                    return node1;
                }

                MTreeNode node = new MTreeNode((MDataManipulator)_mnp.CloneUnChild());
                // Each child node's Clone() is the overridden one, so the extended descriptions and
                // colour references are copied at every level.
                foreach (MDataManipulator m in _mnp.Childs)
                {
                    // FindNode maps each child manipulator to its tree node. If none matches, the
                    // null result makes the call throw.
                    node.AddNode((MTreeNode)FindNode(m).Clone());
                }
                return node;
            }

            public override object Clone()
            {
                // CloneOld builds the tree and manipulator copy. The extended data is then set on
                // the new top node.
                MTreeNode newNode = CloneOld() as MTreeNode;

                // The setters store the values only when the clone's manipulator is an MContainer,
                // and do nothing otherwise.
                newNode._ExtDescriptions = _ExtDescriptions;
                newNode._ExtNamedColorrefs = _ExtNamedColorrefs;

                return newNode;
            }

            // This node's original, every node knows about this!
            //
            public MTreeNode MainMnpNode
            {
                get
                {
                    // Walks up while the parent is an MTreeNode and returns the topmost one. A
                    // node directly under the TreeView, or with no parent, is its own main node.
                    if (Parent == null)
                    {
                        return this;
                    }
                    if (Parent is MTreeNode == false)
                    {
                        return this;
                    }
                    return (Parent as MTreeNode).MainMnpNode;
                }
            }

            public MDataManipulator Manipulator
            {
                get { return _mnp; }
                set
                {
                    // The lock keeps the manipulator swap and the rebuilding of the children
                    // together for callers that also lock on this node.
                    lock (this)
                    {
                        // The active state is read before the swap, so the new manipulator can be
                        // brought to the same state.
                        bool isActive = _isActive;
                        _mnp = value;
                        // Child nodes are rebuilt from scratch. Insert(0) puts them in reverse
                        // order, so the last manipulator child becomes the first node. The new
                        // child nodes start inactive.
                        Nodes.Clear();
                        if (_mnp.Childs != null)
                        {
                            foreach (MDataManipulator mnp in (_mnp as HIT).Childs)
                            {
                                Nodes.Insert(0, new MTreeNode(mnp));
                            }
                        }
                        // Registration always happens, and activation follows only if the old
                        // manipulator was active.
                        _mnp.RegisterFor("----");
                        if (isActive)
                        {
                            _mnp.ActivateFor("----");
                        }

                        // The node's name and visible text follow the manipulator's name.
                        Name = _mnp == null ? Name : _mnp.Name;
                        Text = this.Name;
                    }

                }
            }

            /// <summary>
            /// Depth-first search by reference equality that returns the first match in Nodes
            /// order. Every descendant must be an MTreeNode, because the cast result is used
            /// directly.
            /// </summary>
            public MTreeNode FindNode(MDataManipulator mnp)
            {
                if (mnp == null) { return null; }
                if (mnp == _mnp) { return this; }
                MTreeNode subnode = null;
                foreach (MyTreeNode node in Nodes)
                {
                    if ((subnode = (node as MTreeNode).FindNode(mnp)) != null)
                    {
                        return subnode;
                    }
                }
                return null;
            }

            /// <summary>
            /// Only descendants count: passing this node's own manipulator returns false, unlike
            /// FindNode.
            /// </summary>
            public bool Contains(MDataManipulator mnp)
            {
                if (mnp == null) { return false; }
                if (mnp == _mnp) { return false; }
                foreach (MyTreeNode node in Nodes)
                {
                    if ((node as MTreeNode).FindNode(mnp) != null)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// The listed nodes must be direct children. Their manipulators move into a new HIT
            /// named "Selection", which is placed at the smallest X and the smallest Y among their
            /// locations: (10,40) and (30,20) give (10,20). The group's node is then appended to
            /// this node. A null or empty list changes nothing.
            /// </summary>
            public MTreeNode CombineNodes(List<MTreeNode> list)
            {
                if (list == null) { return null; }
                if (list.Count < 1) { return null; }
                HIT newHit = new HIT(new Size(100, 100), _mnp.Resolution, PointF.Empty, null);
                newHit.Name = "Selection";

                // The start value is larger than any real location, so the first node always sets
                // both minimums.
                PointF newOrigin = new PointF(int.MaxValue, int.MaxValue);
                DeviceContextBase dc = new DeviceContextBase(new SizeF(1, 1), new SizeF(96, 96));
                foreach (MTreeNode node in list)
                {
                    MDataManipulator mnp = node._mnp;
                    PointF org = mnp.GetLocationPX(dc);
                    if (org.X < newOrigin.X) { newOrigin.X = org.X; }
                    if (org.Y < newOrigin.Y) { newOrigin.Y = org.Y; }

                    // Each manipulator is moved into the group before the group is flattened and
                    // placed.
                    newHit.AddManipulator(mnp);
                    (_mnp as HIT ).RemoveManipulator(mnp);

                }
                newHit.Flatten();
                newHit.SetLocationPX(newOrigin, dc);
                (_mnp as HIT ).AddManipulator(newHit);

                // The new node's constructor makes no child nodes for newHit. The loop below moves
                // the existing nodes across with plain Nodes calls, because their manipulators are
                // already in newHit.
                MTreeNode newNode = new MTreeNode(newHit);
                foreach (MTreeNode node in list)
                {
                    this.Nodes.Remove(node);
                    newNode.Nodes.Add(node);
                }
                this.Nodes.Add(newNode);
                return newNode;
            }

            /// <summary>
            /// Dissolves a direct child group back into this node. A group with no children, or
            /// with one child whose manipulator is not Childable, is left as it is.
            /// </summary>
            public void UnCombine(MTreeNode node)
            {
                if (node == null) { return; }
                if (node.Nodes.Count < 1) { return; }
                if (node.Nodes.Count < 2 && (node.Nodes[0] as MTreeNode).Manipulator.Childable == false) { return; }

                // Called before any location is read, so the children hold what the group pushes
                // to them.
                node.PenetrateToChilds();
                DeviceContextBase dc = new DeviceContextBase(new SizeF(1f, 1f), new SizeF(960, 960));
                // Child locations are taken as relative to the group. The group at (50,30) and a
                // child at (5,10) put the child at (55,40) in this node.
                PointF newLocation = node._mnp.GetLocationPX(dc);
                this.Nodes.Remove(node);
                (Manipulator as HIT).RemoveManipulator(node.Manipulator);

                // The children are copied first, because TreeNodeCollection.Add first removes a
                // node from its old parent.
                MTreeNode[] subnodes = new MTreeNode[node.Nodes.Count];
                node.Nodes.CopyTo(subnodes, 0);
                foreach (MTreeNode subnode in subnodes)
                {
                    // The same dc is used for reading and writing, so the offset stays in one
                    // unit.
                    PointF org = subnode._mnp.GetLocationPX(dc);
                    subnode._mnp.SetLocationPX(new PointF(org.X + newLocation.X, org.Y + newLocation.Y), dc);
                    (_mnp as HIT ).AddManipulator(subnode._mnp);
                    // Each child is added back to both the tree and this node's HIT, where it
                    // follows the existing children.
                    this.Nodes.Add(subnode);
                }
            }

            /// <summary>
            /// Iterative form of MainMnpNode, and used by the Do setters to find where undo points
            /// are stored.
            /// </summary>
            public MTreeNode FindMainContainerNode()
            {
                TreeNode node = this;
                while (node.Parent != null && node.Parent is MTreeNode)
                {
                    node = node.Parent;
                }

                return node as MTreeNode;
            }
            #region NODE METHODES

            /// <summary>
            /// Defaults are set first so that fields not found in the stream still hold values.
            /// GetString still throws if a key is missing. _lastModifiedTime keeps what Deserialize
            /// (called by the base constructor) read back.
            /// </summary>
            public MTreeNode(SerializationInfo si, StreamingContext context) : base(si, context)
            {
                _createdFromPath = String.Empty;
                _createdFromLastWriteTime = new DateTime().ToString();
                // SetChildParents runs right after the manipulator is read back, so its children
                // point to it again.
                _mnp = (MDataManipulator)si.GetValue("_mnp", typeof(MDataManipulator));
                if (_mnp != null)
                {
                    _mnp.SetChildParents();
                }

                // The stream key is "_createdFromLastWrite", not the field name; Serialize and
                // Deserialize use the same key.
                this._createdFromLastWriteTime = si.GetString("_createdFromLastWrite");
                this._createdFromPath = si.GetString("_createdFromPath");

            }
            /// <summary>
            /// Base data first, then this node's keys. Each key written here is read back in
            /// Deserialize under the same name.
            /// </summary>
            protected override void Serialize(SerializationInfo si, StreamingContext context)
            {
                base.Serialize(si, context);
                si.AddValue("_mnp", _mnp, typeof(MDataManipulator));
                si.AddValue("_createdFromLastWrite", _createdFromLastWriteTime, typeof(string));
                si.AddValue("_createdFromPath", _createdFromPath, typeof(string));
                si.AddValue("_printStatus", _printStatus, typeof(PrintStatus));
                // A failure to add the time is swallowed, so the rest still serializes.
                // Deserialize's GetDateTime then throws for that stream.
                try
                {
                    si.AddValue("_lastModifiedTime", _lastModifiedTime, typeof(DateTime));
                }
                catch { }
            }

            protected override void Deserialize(SerializationInfo serializationInfo, StreamingContext context)
            {
                base.Deserialize(serializationInfo, context);
                _mnp = (MDataManipulator)serializationInfo.GetValue("_mnp", typeof(MDataManipulator));
                if (_mnp != null)
                {
                    _mnp.SetChildParents();
                }
                this._createdFromLastWriteTime = serializationInfo.GetString("_createdFromLastWrite");
                this._createdFromPath = serializationInfo.GetString("_createdFromPath");
                // Unlike the serialization constructor's own reads, this restores the print
                // status.
                _printStatus = (PrintStatus)serializationInfo.GetValue("_printStatus", typeof(PrintStatus));

                _lastModifiedTime = serializationInfo.GetDateTime("_lastModifiedTime");
            }
            /// <summary>
            /// ISerializable entry point; it defers entirely to Serialize.
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                Serialize(info, context);
            }

        #endregion //NODE

            /// <summary>
            /// Only the header itself has the headeranchor, but there is static variables for default.
            /// and the main manipulator has get property that returns the outmost headeranchor.
            /// No other nested level has the headeranchor property.
            /// </summary>
            public MContainer.HeaderAnchorOrientation HeaderAnchor
            {
                // Below the main node, the anchor is read from the MContainer manipulator, and
                // None is returned when there is none. At the main node, None is returned if any
                // direct child is None, otherwise the view-wide default.
                get { if (MainMnpNode != this) { if (_mnp is MContainer) { return (_mnp as MContainer).HeaderAnchor; } } else { foreach (MyTreeNode node in this.Nodes) { if ((node as MTreeNode).HeaderAnchor == MContainer.HeaderAnchorOrientation.None) { return MContainer.HeaderAnchorOrientation.None; } } return MTreeViewCC._headerOrientationDefault; } return MContainer.HeaderAnchorOrientation.None; }
                // Mirrors the getter: on the main node the value is pushed to each direct child.
                // Below it, only an MContainer manipulator takes the value, and others ignore it.
                set { if (MainMnpNode != this) { if (_mnp is MContainer) { (_mnp as MContainer).HeaderAnchor = value; } } else { foreach (MyTreeNode node in this.Nodes) { (node as MTreeNode).HeaderAnchor = value; } } }
            }

            /// <summary>
            /// True for every node except a main node, which matches the HeaderAnchor rule that
            /// only nested containers hold their own anchor.
            /// </summary>
            public bool CanHeaderable
            {
                get
                {
                    if (Parent == null) { return false; }
                    if (Parent is MTreeNode == false) { return false; }
                    return true;
                }
            }


            /// <summary>
            /// Pass-through to an MContainer manipulator. For any other manipulator the getter
            /// returns null and the setter drops the value.
            /// </summary>
            public GarroDex.FileImageReader.NamedColorref[] _ExtNamedColorrefs
            {
                get 
                {
                    if (_mnp is MContainer)
                    { return (_mnp as MContainer)._ExtNamedColorrefs; }
                    return null;
                }
                set 
                {
                    if (_mnp is MContainer)
                    { (_mnp as MContainer)._ExtNamedColorrefs = value; }
                    return;
                }
            }

            /// <summary>
            /// Same MContainer-only pass-through as _ExtNamedColorrefs.
            /// </summary>
            public string[] _ExtDescriptions 
            {
                get
                {
                    if (_mnp is MContainer)
                    { return (_mnp as MContainer)._ExtDescriptions; }
                    return null;
                }
                set
                {
                    if (_mnp is MContainer)
                    { (_mnp as MContainer)._ExtDescriptions = value; }
                    return;
                }
            }

            /// <summary>
            /// Only delegates to the manipulator's static opener.
            /// </summary>
            public static GarroDex.FileImageReader Open(string obpath)
            {
                return Hit.MDataManipulator.Open(obpath);
            }

            #region Factories
            // this returns a node with a wrapper MDataManipulator and newly-brewed MDataManipulator from a specified file.
            public MTreeNode(FileImageReader fir, BackgroundWorker bgw, DoWorkEventArgs e) : base("Untitled")
            {
                // Defaults are set before the file is read, matching the other constructors.
                _createdFromPath = String.Empty;
                _createdFromLastWriteTime = new DateTime().ToString();
                _lastModifiedTime = DateTime.Now;


                // The worker and its event args are passed to the manipulator factory together.
                MDataManipulator mnp = MDataManipulator.Fabric(fir, bgw, e);
                LanmeNia.MiracleObject.AddLog("mnp geldi!");

                // The loaded manipulator is wrapped in a HIT named after this node. The wrapper
                // copies the repeat settings so it repeats like its content.
                HIT newHit = new HIT(new Size(1, 1), new SizeF(960, 960), Point.Empty, null);
                newHit.Name = this.Name;
                newHit.AddManipulator(mnp);
                newHit.RepeatVertical = mnp.RepeatVertical;
                newHit.RepeatFactor = mnp.RepeatFactor;
                newHit.Flatten();

                // No child TreeNode is made for the wrapped manipulator, so the tree has no child
                // while the manipulator has one. RemoveAllReal collects exactly such nodes.
                this._mnp = newHit;
            }

            public new static MTreeNode Fabric(object fir, BackgroundWorker worker, DoWorkEventArgs e)
            {
                // fir must be a FileImageReader, or the cast throws.
                MTreeNode tn = new MTreeNode((FileImageReader)fir, worker, e);
                return tn;
            }

            


            #endregion Factories

            // create an MTreeNode with the given name and child nodes
            //
            public MTreeNode(string name, MTreeNode[] nodes) : base(name)
            {
                // Builds an empty HIT group and adds the given nodes to it. nodes must not be
                // null, and each entry must be an MTreeNode.
                _createdFromPath = String.Empty;
                _createdFromLastWriteTime = new DateTime().ToString();
                _lastModifiedTime = DateTime.Now;
                MDataManipulator newMnp = new HIT(new Size(1, 1), new SizeF(960, 960), Point.Empty, null);
                newMnp.Name = this.Name;
                _mnp = newMnp;
                foreach (TreeNode node in nodes)
                {
                    // AddNode keeps the tree and the HIT in step and marks this new node dirty.
                    AddNode(node as MTreeNode);
                }
                // Flattened once, after all the children are in.
                _mnp.Flatten(); 
            }


            /// <summary>
            /// Adds to the tree and to the HIT side together. _mnp must be a HIT. Marking dirty
            /// also marks every ancestor.
            /// </summary>
            public new void AddNode(MTreeNode node)
            {
                this.Nodes.Add(node);
                (_mnp as HIT).AddManipulator(node._mnp);

                _Dirty = true;
            }

            public new void RemoveNode(MTreeNode node)
            {
                // Nodes that are not direct children are ignored, so the HIT is only touched for
                // real children.
                if (Nodes.Contains(node) == false) { return; }
                Nodes.Remove(node);
                (_mnp as HIT).RemoveManipulator(node._mnp);

                _Dirty = true;
            }

            /// <summary>
            /// Empties the subtree depth-first, each child before its parent unlinks it. A node
            /// with no child nodes but a manipulator that has children, such as a file-made
            /// wrapper, is added to list, which must not be null then.
            /// </summary>
            public void RemoveAllReal(ref List<MTreeNode> list)
            {

                if (Nodes.Count < 1 )
                {

                    if (Manipulator.Childs != null && Manipulator.Childs.Length > 0)
                    {
                        list.Add(this);
                    }
                }
                // Always takes Nodes[0], because each RemoveNode shifts the remaining children
                // down.
                while (Nodes.Count > 0)
                {
                    (Nodes[0] as MTreeNode).RemoveAllReal(ref list);
                    this.RemoveNode(Nodes[0] as MTreeNode);
                }
                _Dirty = true;

            }

            /// <summary>
            /// _mnp must be a HIT. The manipulator is flattened right after the push to its
            /// children.
            /// </summary>
            public void PenetrateToChilds()
            {
                (_mnp as HIT).PenetrateToChilds();
                _mnp.Flatten();
            }

            #region PROPERTIES
            /// <summary>
            /// true stamps the time, marks each ancestor up to the main node and releases the
            /// uncropped thumbnail. false clears only this node and leaves the parents and caches
            /// as they are.
            /// </summary>
            public bool _Dirty
            {
                get { return _dirty; }
                set
                {
                    _dirty = value;
                    if (value)
                    {
                        this._LastModifiedTime = DateTime.Now;
                        if (Parent is MTreeNode)
                        {
                            (Parent as MTreeNode)._Dirty = value;
                        }
                        DisposeThubnail();
                    }
                }
            }

            public DateTime _LastModifiedTime
            {
                get { return _lastModifiedTime; }
                set { _lastModifiedTime = value; }
            }


            public virtual string NameMnp
            {
                get { return _mnp.Name; }
                // Plain edit with no undo point. The manipulator, node name and visible text are
                // changed together.
                set { _mnp.Name = value; this.Name = value; Text = this.Name; _Dirty = true; }
            }

            public virtual string DoNameMnp
            {
                get { return _mnp.Name; }
                // The undo point is taken on the main container before the change, so undoing
                // restores the whole layout with the old name.
                set { this.FindMainContainerNode().Do(); _mnp.Name = _mnp.Name = value; this.Name = value; Text = this.Name; _Dirty = true; }
            }

            public virtual string Description
            {
                get { return _mnp.Description; }
                // Same as NameMnp for the description, with no undo point.
                set { _mnp.Description = _mnp.Description = value; _Dirty = true; }
            }

            public virtual string DoDescription
            {
                get { return _mnp.Description; }
                // Records the layout on the main container before the description changes.
                set { FindMainContainerNode().Do(); _mnp.Description = _mnp.Description = value; _Dirty = true; }
            }

            #endregion PROPERTIES

            #region NodeHandlers
            public virtual PointF GetLocationPX(DeviceContextBase dc)
            {
                return _mnp.GetLocationPX(dc);
            }

            /// <summary>
            /// Location setters mark the node dirty, so the thumbnails and the parents refresh.
            /// </summary>
            public virtual void SetLocationPX(PointF value, DeviceContextBase dc)
            {
                _mnp.SetLocationPX(value, dc);
                _Dirty = true;
            }

            public virtual PointF GetHeaderedLocationPX(DeviceContextBase dc)
            {
                return _mnp.GetHeaderedLocationPX(dc);
            }
            public virtual SizeF GetHeaderedDimensionPX(DeviceContextBase dc)
            {
                return _mnp.GetHeaderedDimensionPX(dc);
            }

            public virtual void SetHeaderedLocationPX(PointF value, DeviceContextBase dc)
            {
                _mnp.SetHeaderedLocationPX(value, dc);
                _Dirty = true;
            }

            public virtual PointF PysicalInlineLocationINCH
            {
                get { return _mnp.PysicalInlineLocationINCH; }
                set { _mnp.PysicalInlineLocationINCH = value; }
            }

            public virtual PointF PysicalLocationINCH
            {
                get { return _mnp.PysicalLocationINCH; }
                set { _mnp.PysicalLocationINCH = value; _Dirty = true; }
            }

            public virtual PointF PysicalLocationMM
            {
                get { return _mnp.PysicalLocationMM; }
                set { _mnp.PysicalLocationMM = value; _Dirty = true; }
            }

            public virtual PointF PysicalLocationCM
            {
                get { return _mnp.PysicalLocationCM; }
                set { _mnp.PysicalLocationCM = value; _Dirty = true; }
            }

            public virtual Size SZPysicalLocationCM
            {
                get { return _mnp.SZPysicalLocationCM; }
                set { _mnp.SZPysicalLocationCM = value; _Dirty = true; }
            }

            /// <summary>
            /// The Do variants differ from the plain setters only by taking an undo point on the
            /// main container first.
            /// </summary>
            public virtual PointF DoPysicalInlineLocationINCH
            {
                get { return _mnp.PysicalInlineLocationINCH; }
                set { FindMainContainerNode().Do(); _mnp.PysicalInlineLocationINCH = value; _Dirty = true; }
            }

            public virtual Size DoSZPysicalLocationCM
            {
                get { return _mnp.SZPysicalLocationCM; }
                set { FindMainContainerNode().Do(); _mnp.SZPysicalLocationCM = value; _Dirty = true; }
            }

            /// <summary>
            /// Hundredths are truncated after adding 0.01. A value within nine hundredths of a
            /// whole centimetre returns that whole number: 2.95 gives 3, and 3.04 gives 3. Other
            /// values keep two decimals.
            /// </summary>
            public virtual float DoPysicalXCM
            {
                get 
                {
                    float temp = PysicalLocationCM.X;
                    int num = (int)(( temp + 0.01f)*100);
                    if (((num + 9 ) / 100) != (num/ 100))
                    {
                        return ((num + 9) / 100);
                    }
                    if (((num - 9 ) / 100) != (num/ 100))
                    {
                        return (num / 100);
                    }
                    return (float)num/100; 
                }
                // Records undo, then replaces X and keeps the current Y.
                set { FindMainContainerNode().Do();
                _mnp.PysicalLocationCM = new PointF(value, _mnp.PysicalLocationCM.Y); _Dirty = true; }
            }
            /// <summary>
            /// Same rounding as DoPysicalXCM, applied to Y.
            /// </summary>
            public virtual float DoPysicalYCM
            {
                get 
                {
                    float temp = PysicalLocationCM.Y;
                    int num = (int)(( temp + 0.01f)*100);
                    if (((num + 9 ) / 100) != (num/ 100))
                    {
                        return ((num + 9) / 100);
                    }
                    if (((num - 9 ) / 100) != (num/ 100))
                    {
                        return (num / 100);
                    }
                    return (float)num/100; 
                }
                set { FindMainContainerNode().Do();
                // Replaces Y and keeps the current X.
                _mnp.PysicalLocationCM = new PointF(_mnp.PysicalLocationCM.X, value); _Dirty = true; }
            }

            public new virtual Hit.DeviceContext.IntendType _IntendType
            {
                get { return _mnp._IntendType; }
                // Writes through and marks dirty.
                set { _mnp._IntendType = value; _Dirty = true; }
            }
            #endregion NodeHandlers

            #region MDataManipulator methodes
            // This static method DOES NOT USE THE THUMBNAIL OBJECT - it uses stream directly.
            // It creates the plyramid from local file image source so it should be callled then COMPLETION of DoWork
            public static unsafe MDataPyramid CreatePyramid(IMSequentialLineReadable fir, bool createAllLayers)  // Create for GetImage()
            {
                // Copies fir row by row, top to bottom, into a new pyramid under
                // MDataPyramid._tempDirPath.
                if (fir == null) { throw new MiracleException(" invalid param", "MDataManipulator param = null!"); }

                byte* bp;
                int cx = fir.Size.Width;
                int cy = fir.Size.Height;
                MDataPyramid ret;
                ret = new MDataPyramid();
                ret.Create(MDataPyramid._tempDirPath, fir.Size, fir.PixelDesc, createAllLayers);

                // One row buffer of PixelsStride times width bytes plus 100 extra is reused for
                // every line.
                byte[] buffer = new byte[fir.PixelDesc.PixelsStride * fir.Size.Width + 100];


                // Pinning keeps bp valid while ReadLine and WriteLine use the raw pointer.
                fixed (byte* p = buffer)
                {
                    bp = p;

                    for (uint j = 0; j < cy; ++j)
                    {
                        fir.ReadLine(bp);
                        ret.WriteLine(bp, j);
                    }
                }
                return ret;
            }
            // This static method DOES NOT USE THE THUMBNAIL OBJECT - it uses stream directly.
            // It creates the plyramid from local file image source so it should be callled then COMPLETION of DoWork
            public static unsafe MDataPyramid CreatePyramid(IMSequentialLineReadable fir, bool createAllLayers // Create for GetImage()
                , BackgroundWorker worker, DoWorkEventArgs e
                )
            {
                // With a null worker this behaves like the overload above. Otherwise each row
                // checks for cancellation and reports progress.
                if (fir == null) { throw new MiracleException(" invalid param", "MDataManipulator param = null!"); }

                byte* bp;
                int cy = fir.Size.Height;
                MDataPyramid ret;
                ret = new MDataPyramid();
                // This overload writes under the configured temp path and honours createAllLayers.
                ret.Create(MDataPyramid._tempDirPath, fir.Size, fir.PixelDesc, createAllLayers);

                byte[] buffer = new byte[fir.PixelDesc.PixelsStride * fir.Size.Width + 100];

                int progress = 0;
                int progress1 = 0;
                bool cancelled = false;
                fixed (byte* p = buffer)
                {
                    bp = p;

                    for (uint j = 0; j < cy; ++j)
                    {
                        fir.ReadLine(bp);
                        ret.WriteLine(bp, j);

                        if (worker != null)
                        {
                            if (worker.CancellationPending == true)
                            {
                                // Cancellation stops the copy after the current row and sets
                                // e.Cancel for the caller.
                                e.Cancel = true;
                                cancelled = true;
                                break;
                            }
                            else
                            {
                                // Percent of rows done, truncated. It is reported only when it
                                // rises, so at most 99 reports are made. With 1000 rows, j = 10
                                // reports 1 and j = 999 reports 99.
                                progress = (int)((float)j / fir.Size.Height * 100f);
                                if (progress > progress1)
                                {
                                    progress1 = progress;
                                    worker.ReportProgress(progress);
                                    // Each report adds a 15 ms pause, about 1.5 seconds over a
                                    // full run.
                                    System.Threading.Thread.Sleep(15); // for demo.
                                }
                            }
                        }
                    }
                }
                // A cancelled pyramid is deleted and null is returned, so callers must handle
                // null.
                if (cancelled)
                {
                    if (ret != null) { ret.DeletePerminentlyFor(""); }
                    ret = null;
                }
                return ret;
            }

            /// <summary>
            /// Marks dirty first, which also marks the parents and releases the thumbnail. It
            /// returns the size from the second of two Flatten calls.
            /// </summary>
            public virtual Size Flatten()
            {
                this._Dirty = true;
                this._mnp.Flatten();
                return this._mnp.Flatten();
            }
            /// <summary>
            /// Marks dirty, then returns the manipulator's own result unchanged.
            /// </summary>
            public virtual Size FlattenHeight()
            {
                this._Dirty = true;
                Size ret = this._mnp.FlattenHeight();
                return ret;
            }
            public virtual Size FlattenBottomRight()
            {
                this._Dirty = true;
                Size ret = this._mnp.FlattenBottomRight();
                return ret;
            }

            /// <summary>
            /// Marked dirty whether or not the furnish succeeds.
            /// </summary>
            public virtual bool AutoFurnish(SizeF spaceCM)
            {
                this._Dirty = true;
                return this._mnp.AutoFurnish(spaceCM);
            }

            #region PROPERTIES
            public virtual bool Repeat
            {
                get { return _mnp.Repeat; }
                // Plain edit with no undo point.
                set { _mnp.Repeat = value; _Dirty = true; }
            }
            public virtual bool DoRepeat
            {
                get { return _mnp.Repeat; }
                // Records the layout on the main container before changing Repeat.
                set { FindMainContainerNode().Do(); _mnp.Repeat = value; _Dirty = true; }
            }

            #endregion PROPERTIES

            #endregion MDataManipulator
            #endregion Normal Methodes
        }
        #endregion

    }
}
