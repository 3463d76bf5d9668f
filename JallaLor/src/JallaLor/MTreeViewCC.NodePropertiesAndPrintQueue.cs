/*
 * Nested tree-node types wrap printing data and output devices. MTreeNode exposes the layout of a
 * wrapped manipulator (repeat, scale, resolution, physical size, crop, flips, rotation, stacking
 * order) by forwarding reads to _mnp and clamping most writes before storing them there, with most
 * setters also setting _Dirty. Each Do-prefixed setter first calls Do() on the node returned by
 * FindMainContainerNode and then makes the same change as its plain counterpart. MDeviceNode holds
 * a Device whose child MTreeNodes form a print queue tracked by PrintStatus. Print runs the
 * device's Print on a BackgroundWorker, and the completion handler updates the status of the node
 * currently marked Printing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using GarroDex;
using Hit;
using System.Runtime.Serialization.Formatters.Binary;
using Devices;
using LanmeNia;
using ControlBase;
using System.ComponentModel.Design;
using RipStr;
using ColorBase;


namespace JallaLor
{
	public partial class MTreeViewCC : TreeView, NodeHandlerNotifier.INodeEventHandlerNotifier
	{
		#region node
		public partial class MTreeNode : MyTreeNode, IManipulatorOwner
		{
			#region serialization
			/// <summary>
			/// The base constructor receives mnpExternal, while _mnp, which every property below
			/// reads and writes, is set to mnpEdited.
			/// </summary>
			public MTreeNode(MDataManipulator mnpExternal, MDataManipulator mnpEdited, String _name) :
				base(mnpExternal, _name)
			{
				_mnp = mnpEdited;
			}

			#endregion

			#region Scusurlar
			/// <summary>
			/// Maps the enum onto the RepeatVertical flag. Vertical gives true, and any other
			/// value, not only Horizontal, gives false.
			/// </summary>
			public RepeatOriantation DoRepeatOriantation
			{
				get
				{
					return RepeatVertical ? RepeatOriantation.Vertical : RepeatOriantation.Horizontal;
				}
				set
				{
					RepeatVertical = value == RepeatOriantation.Vertical ? true : false;
				}
			}

			/// <summary>
			/// This is static, so one default mode is shared by every node rather than kept per
			/// node.
			/// </summary>
			static RepeatFactorMode _repeatFactorModeDefault = RepeatFactorMode.Ratio;
			public static RepeatFactorMode RepeatFactorModeDefault
			{
				get
				{
					return _repeatFactorModeDefault;
				}
				set
				{
					_repeatFactorModeDefault = value;
				}
			}


			[NonSerialized()]
			static string[] _defaultRepeatFactorValues = new string[] { "1/1", "1/2", "1/3", "1/4", "2/3", "3/4" };
			/// <summary>
			/// Supplies the six fraction strings as a drop-down for DoRepeatFactorSybolized. It
			/// returns false from GetStandardValuesExclusive, so free text can still be typed, and
			/// the setter parses that text.
			/// </summary>
			public class FileNameConverter : StringConverter
			{
				public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
				{
					return true;
				}
				public override TypeConverter.StandardValuesCollection
				   GetStandardValues(ITypeDescriptorContext context)
				{
					return new StandardValuesCollection(_defaultRepeatFactorValues);
				}
				public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
				{
					return false;
				}
			}

			/// <summary>
			/// Queue state for a node under an MDeviceNode. The FirstWaitingNode, PrintingNode,
			/// FirstComplatedNode and FirstCanceledNode lookups test this value, and the worker
			/// completion handler writes it.
			/// </summary>
			public enum PrintStatus
			{
				Waiting = 0,
				Printing = 1,
				Canceled = 2,
				Pauseed = 3,
				Stoped = 4,
				Complated = 5,
			}

			public enum RepeatFactorMode
			{
				Ratio = 0,
				cm = 1,
				px = 2,
			}

			public enum RepeatOriantation
			{
				Vertical = 0,
				Horizontal = 1,
			}

			public virtual int RepeatFactorPX
			{
				get
				{
					return _mnp.RepeatFactorPX;
				}
				set
				{
					_mnp.RepeatFactorPX = value;
				}
			}
			/// <summary>
			/// Unlike the other repeat and scale setters, neither this setter nor RepeatFactorPX
			/// sets _Dirty.
			/// </summary>
			public virtual int DoRepeatFactorPX
			{
				get
				{
					return RepeatFactorPX;
				}
				set
				{
					FindMainContainerNode().Do();
					RepeatFactorPX = value;
				}
			}
			public virtual float RepeatFactorCM
			{
				get
				{
					return _mnp.RepeatFactorCM;
				}
				set
				{
					_mnp.RepeatFactorCM = value;
				}
			}
			public virtual float DoRepeatFactorCM
			{
				get
				{
					return RepeatFactorCM;
				}
				set
				{
					FindMainContainerNode().Do();
					RepeatFactorCM = value;
				}
			}
			/// <summary>
			/// The getter shows the stored fraction as a percentage, so 0.5 reads as "50". The
			/// setter accepts either a listed fraction or such a percentage.
			/// </summary>
			[TypeConverter(typeof(FileNameConverter))]
			public string DoRepeatFactorSybolized
			{
				get
				{
					return (RepeatFactor * 100).ToString();
				}
				set
				{
					var r = true;
					if (value == "1/1")
					{
						// "1/1" stores 0, the same result the RepeatFactor setter would give for
						// 1, since only the fractional part is kept.
						DoRepeatFactor = 0;
						return;
					}

					if (value == "1/2")
					{
						DoRepeatFactor = 0.5f;
						return;
					} 
					
					if (value == "1/3")
					{
						DoRepeatFactor = 0.33334f;
						return;
					}
					 
					if (value == "1/4")
					{
						DoRepeatFactor = 0.25f;
						return;
					}
					 
					if (value == "2/3")
					{
						DoRepeatFactor = 0.666667f;
						return;
					}
					 

					if (value == "3/4")
					{
						DoRepeatFactor = 0.75f;
						return;
					}

					// Any other text is read as a percentage. "50" gives 0.5, "150" gives 1.5,
					// which is stored as 0.5, and unparsable text gives 0.
					float ff = 0;
					r = float.TryParse(value, out ff);
					if (!r) ff = 0;
					DoRepeatFactor = ff / 100f;
				}
			}
			
			/// <summary>
			/// Gives null when there is no manipulator, and "" when it is not an MContainer or has
			/// no child names. Otherwise each name is followed by ", ", so {"a","b"} gives "a, b,
			/// ".
			/// </summary>
			public string Includes
			{
				get
				{
					if (_mnp == null)
						return null;
					if (!(_mnp is MContainer))
						return "";
					string[] s = (_mnp as MContainer).ChildNames;
					if (s == null)
						return "";
					var sb = new StringBuilder();
					for (int i = 0; i < s.Length; i++)
					{
						sb.Append(s[i] + ", ");
					}
					return sb.ToString();
				}
			}

			public virtual bool RepeatVertical
			{
				get
				{
					return _mnp.RepeatVertical;
				}
				set
				{
					_mnp.RepeatVertical = value;
					_Dirty = true;
				}
			}
			public virtual bool DoRepeatVertical
			{
				get
				{
					return _mnp.RepeatVertical;
				}
				set
				{
					FindMainContainerNode().Do();
					_mnp.RepeatVertical = value;
					_Dirty = true;
				}
			}

			/// <summary>
			/// The setter keeps only the fractional part, value - (int)value. 1.25 stores 0.25, and
			/// -0.3 stays -0.3 because the cast truncates toward zero.
			/// </summary>
			public virtual float RepeatFactor
			{
				get
				{
					return _mnp.RepeatFactor;
				}
				set
				{
					_mnp.RepeatFactor = value - (int)value;
					_Dirty = true;
				}
			}
			public virtual float DoRepeatFactor
			{
				get
				{
					return _mnp.RepeatFactor;
				}
				set
				{
					FindMainContainerNode().Do();
					_mnp.RepeatFactor = value - (int)value;
					_Dirty = true;
				}
			}

			/// <summary>
			/// Each axis is clamped to the range 1 to 2147483 before it is stored. The upper clamp
			/// is applied first, then the lower one.
			/// </summary>
			public virtual SizeF Resolution
			{
				get
				{
					return _mnp.Resolution;
				}
				set
				{
					float mx = 2147483f;
					if (value.Width > mx)
						value.Width = mx;

					if (value.Height > mx)
						value.Height = mx;

					mx = 1;
					if (value.Width < mx)
						value.Width = mx;

					if (value.Height < mx)
						value.Height = mx;

					_mnp.Resolution = value;
					_Dirty = true;
				}
			}
			/// <summary>
			/// Each axis is clamped to the range 0.015625 (1/64) to 63.
			/// </summary>
			public virtual SizeF Scale
			{
				get
				{
					return _mnp.Scale;
				}
				set
				{
					float mx = 63f;
					if (value.Width > mx)
						value.Width = mx;

					if (value.Height > mx)
						value.Height = mx;

					mx = 0.015625f;
					if (value.Width < mx)
						value.Width = mx;

					if (value.Height < mx)
						value.Height = mx;

					_mnp.Scale = value;
					_Dirty = true;
				}
			}
			/// <summary>
			/// Unlike Scale, this setter passes the size to _mnp without clamping it.
			/// </summary>
			public virtual SizeF DoScale
			{
				get
				{
					return _mnp.Scale;
				}
				set
				{
					FindMainContainerNode().Do();
					_mnp.Scale = value;
					_Dirty = true;
				}
			}
			/// <summary>
			/// Clamps the width to the range 0.015625 to 63 and rebuilds the SizeF with the current
			/// height. DoScaleHeight mirrors this for the height.
			/// </summary>
			public virtual float DoScaleWidth
			{
				get
				{
					return _mnp.Scale.Width;
				}
				set
				{
					FindMainContainerNode().Do();
					float mx = 63f;
					if (value > mx)
						value = mx;

					mx = 0.015625f;
					if (value < mx)
						value = mx;

					_mnp.Scale = new SizeF(value, _mnp.Scale.Height);
					_Dirty = true;
				}
			}
			public virtual float DoScaleHeight
			{
				get
				{
					return _mnp.Scale.Height;
				}
				set
				{
					FindMainContainerNode().Do();
					float mx = 63f;
					if (value > mx)
						value = mx;

					mx = 0.015625f;
					if (value < mx)
						value = mx;

					_mnp.Scale = new SizeF(_mnp.Scale.Width, value);
					_Dirty = true;
				}
			}
			public virtual SizeF GetDimensionPX(DeviceContextBase dc)
			{
				return _mnp.GetDimensionPX(dc);
			}
			public virtual void SetDimensionPX(SizeF value, DeviceContextBase dc)
			{
				_mnp.SetDimensionPX(value, dc);
				_Dirty = true;
			}
			public virtual void SetDimensionPXForScale(SizeF value, DeviceContextBase dc)
			{
				_mnp.SetDimensionPXForScale(value, dc);
				_Dirty = true;
			}
			public virtual RectangleF GetRectanglePX(DeviceContextBase dc)
			{
				return _mnp.GetRectanglePX(dc);
			}
			/// <summary>
			/// The location is set before the size, and each call goes through the manipulator with
			/// the same device context.
			/// </summary>
			public virtual void SetRectanglePX(RectangleF rcF, DeviceContextBase dc)
			{
				SetLocationPX(rcF.Location, dc);
				SetDimensionPX(rcF.Size, dc);
				_Dirty = true;
			}

			/// <summary>
			/// Each axis is clamped to the range 0.020078741 to 39370.08 inches.
			/// </summary>
			public virtual SizeF PysicalDimensionsINCH
			{
				get
				{

					return _mnp.PysicalDimensionsINCH;
				}
				set
				{
					const float mx = 39370.08f;
					if (value.Width > mx)
						value.Width = mx;

					if (value.Height > mx)
						value.Height = mx;

					const float mn = 0.020078741f;
					if (value.Width < mn)
						value.Width = mn;

					if (value.Height < mn)
						value.Height = mn;

					_mnp.PysicalDimensionsINCH = value;
					_Dirty = true;
				}
			}
			/// <summary>
			/// Each axis is clamped to the range 0.51 to 1,000,000 millimetres.
			/// </summary>
			public virtual SizeF PysicalDimensionsMM
			{
				get
				{
					return _mnp.PysicalDimensionsMM;
				}
				set
				{
					const float mx = 10f * 100f * 1000f;
					if (value.Width > mx)
						value.Width = mx;

					if (value.Height > mx)
						value.Height = mx;

					const float mn = 0.51f;
					if (value.Width < mn)
						value.Width = mn;

					if (value.Height < mn)
						value.Height = mn;

					_mnp.PysicalDimensionsMM = value;
					_Dirty = true;
				}
			}
			/// <summary>
			/// Each axis is clamped to the range 0.051 to 100000 centimetres.
			/// </summary>
			public virtual SizeF PysicalDimensionsCM
			{
				get
				{
					return _mnp.PysicalDimensionsCM;
				}
				set
				{
					const float mx = 100000f;
					if (value.Width > mx)
						value.Width = mx;

					if (value.Height > mx)
						value.Height = mx;

					const float mn = 0.051f;
					if (value.Width < mn)
						value.Width = mn;

					if (value.Height < mn)
						value.Height = mn;

					_mnp.PysicalDimensionsCM = value;
					_Dirty = true;
				}
			}

			/// <summary>
			/// The getter truncates each axis toward zero at two decimals by subtracting the
			/// fractional part of value*100, divided by 100. For example, 12.3456 gives 1234.56,
			/// which removes 0.0056 and leaves about 12.34. The setter goes through the clamping
			/// PysicalDimensionsCM setter.
			/// </summary>
			public virtual SizeF PysicalDimensionsCM__
			{
				get
				{
					SizeF sc = PysicalDimensionsCM;
					sc.Width = sc.Width - ((sc.Width * 100) - (int)(sc.Width * 100)) / 100f;
					sc.Height = sc.Height - ((sc.Height * 100) - (int)(sc.Height * 100)) / 100f;
					return sc;
				}
				set
				{
					PysicalDimensionsCM = value;
				}
			}
			public virtual SizeF DoPysicalDimensionsCM__
			{
				get
				{
					SizeF sc = PysicalDimensionsCM;
					sc.Width = sc.Width - ((sc.Width * 100) - (int)(sc.Width * 100)) / 100f;
					sc.Height = sc.Height - ((sc.Height * 100) - (int)(sc.Height * 100)) / 100f;
					return sc;
				}
				set
				{
					FindMainContainerNode().Do();
					PysicalDimensionsCM = value;
				}
			}
			/// <summary>
			/// The getter adds 0.01 and works in hundredths. Near a whole centimetre it snaps to
			/// that integer, so 20.95 gives ii 2096, and 2105/100 differs from 20, which returns
			/// 21. Likewise 20.05 gives ii 2006, and 1997/100 differs from 20, which returns 20.
			/// Any other value returns ii/100f.
			/// </summary>
			public virtual float DoPysicalWidthCM__
			{
				get
				{
					float dd = PysicalDimensionsCM.Width;
					int ii = (int)((dd + 0.01f) * 100);
					if ((ii + 9) / 100 != ii / 100)
						return (ii + 9) / 100;

					if ((ii - 9) / 100 != ii / 100)
						return ii / 100;

					return ii / 100f;
				}
				set
				{
					var itr = FindMainContainerNode();
					itr.Do();
					float ff = 0;
					// 0.01 is added to the width only when this node is itself the main container
					// node. The height setter adds nothing.
					if (this == itr)
						ff = 0.01f;
					PysicalDimensionsCM = new SizeF(value + ff, PysicalDimensionsCM.Height);
				}
			}
			public virtual float DoPysicalHeightCM__
			{
				get
				{
					float dd = PysicalDimensionsCM.Height;
					int ii = (int)((dd + 0.01f) * 100);
					if ((ii + 9) / 100 != ii / 100)
						return (ii + 9) / 100;

					if ((ii - 9) / 100 != ii / 100)
						return ii / 100;

					return ii / 100f;
				}
				set
				{
					FindMainContainerNode().Do();
					PysicalDimensionsCM = new SizeF(PysicalDimensionsCM.Width, value);
				}
			}


			/// <summary>
			/// The WithRepeat setters set Repeat to true after Do() and before storing the new
			/// size. Their getters match those of the plain __ properties.
			/// </summary>
			public virtual SizeF DoPysicalDimensionsCM__WithRepeat
			{
				get
				{
					SizeF sc = PysicalDimensionsCM;
					sc.Width = sc.Width - ((sc.Width * 100) - (int)(sc.Width * 100)) / 100f;
					sc.Height = sc.Height - ((sc.Height * 100) - (int)(sc.Height * 100)) / 100f;
					return sc;
				}
				set
				{
					FindMainContainerNode().Do();
					Repeat = true;
					PysicalDimensionsCM = value;
				}
			}
			public virtual float DoPysicalWidthCM__WithRepeat
			{
				get
				{
					float dd = PysicalDimensionsCM.Width;
					int ii = (int)((dd + 0.01f) * 100);
					if ((ii + 9) / 100 != ii / 100)
						return (ii + 9) / 100;

					if ((ii - 9) / 100 != ii / 100)
						return ii / 100;

					return ii / 100f;
				}
				set
				{
					FindMainContainerNode().Do();
					Repeat = true;
					PysicalDimensionsCM = new SizeF(value, PysicalDimensionsCM.Height);
				}
			}
			public virtual float DoPysicalHeightCM__WithRepeat
			{
				get
				{
					float dd = PysicalDimensionsCM.Height;
					int ii = (int)((dd + 0.01f) * 100);
					if ((ii + 9) / 100 != ii / 100)
						return (ii + 9) / 100;

					if ((ii - 9) / 100 != ii / 100)
						return ii / 100;

					return ii / 100f;
				}
				set
				{
					FindMainContainerNode().Do();
					Repeat = true;
					PysicalDimensionsCM = new SizeF(PysicalDimensionsCM.Width, value);
				}
			}

			/// <summary>
			/// The getter uses the same two-decimal truncation as PysicalDimensionsCM__, but
			/// applies it to the ForScale dimensions.
			/// </summary>
			public virtual SizeF PysicalDimensionsCMForScale__
			{
				get
				{
					SizeF sc = PysicalDimensionsCMForScale;
					sc.Width = sc.Width - ((sc.Width * 100) - (int)(sc.Width * 100)) / 100f;
					sc.Height = sc.Height - ((sc.Height * 100) - (int)(sc.Height * 100)) / 100f;
					return sc;
				}
				set
				{
					PysicalDimensionsCMForScale = value;
				}
			}

			public virtual SizeF DoPysicalDimensionsCMForScale__
			{
				get
				{
					SizeF sc = PysicalDimensionsCMForScale;
					sc.Width = sc.Width - ((sc.Width * 100) - (int)(sc.Width * 100)) / 100f;
					sc.Height = sc.Height - ((sc.Height * 100) - (int)(sc.Height * 100)) / 100f;
					return sc;
				}
				set
				{
					FindMainContainerNode().Do();
					PysicalDimensionsCMForScale = value;
				}
			}



			/// <summary>
			/// Clamped to the same inch range as PysicalDimensionsINCH, but stored in the ForScale
			/// dimensions of the manipulator. The MM and CM ForScale setters below also reuse the
			/// ranges of their plain counterparts.
			/// </summary>
			public virtual SizeF PysicalDimensionsINCHForScale
			{
				get
				{
					return _mnp.PysicalDimensionsINCHForScale;
				}
				set
				{
					const float mx = 39370.08f;
					if (value.Width > mx)
						value.Width = mx;

					if (value.Height > mx)
						value.Height = mx;

					const float mn = 0.020078741f;
					if (value.Width < mn)
						value.Width = mn;

					if (value.Height < mn)
						value.Height = mn;

					_mnp.PysicalDimensionsINCHForScale = value;
					_Dirty = true;
				}
			}
			public virtual SizeF PysicalDimensionsMMForScale
			{
				get
				{
					return _mnp.PysicalDimensionsMMForScale;
				}
				set
				{
					const float mx = 10f * 100f * 1000f;
					if (value.Width > mx)
						value.Width = mx;

					if (value.Height > mx)
						value.Height = mx;

					const float mn = 0.51f;
					if (value.Width < mn)
						value.Width = mn;

					if (value.Height < mn)
						value.Height = mn;

					_mnp.PysicalDimensionsMMForScale = value;
					_Dirty = true;
				}
			}
			public virtual SizeF PysicalDimensionsCMForScale
			{
				get
				{
					return _mnp.PysicalDimensionsCMForScale;
				}
				set
				{
					const float mx = 100000f;
					if (value.Width > mx)
						value.Width = mx;

					if (value.Height > mx)
						value.Height = mx;

					const float mn = 0.051f;
					if (value.Width < mn)
						value.Width = mn;

					if (value.Height < mn)
						value.Height = mn;

					_mnp.PysicalDimensionsCMForScale = value;
					_Dirty = true;
				}
			}

			/// <summary>
			/// Normalises a rectangle dragged backwards. X=50 with Width=-20 becomes X=30 with
			/// Width=20, and the height is handled the same way before the manipulator receives it.
			/// </summary>
			public virtual void SetCropAddPX(RectangleF value, DeviceContextBase dc)
			{
				if (value.Width < 0)
				{
					value.Width *= -1;
					value.X -= value.Width;
				}

				if (value.Height < 0)
				{
					value.Height *= -1;
					value.Y -= value.Height;
				}

				_mnp.SetCropAddPX(value, dc);
				_Dirty = true;
			}
			public virtual RectangleF GetCropAddPX(DeviceContextBase dc)
			{
				return _mnp.GetCropAddPX(dc);
			}
			/// <summary>
			/// Reorders the manipulator first, then moves the tree node to index 0. SendToBack
			/// moves it to the end of Nodes instead.
			/// </summary>
			public virtual void BringToFront(MTreeNode node)
			{
				_mnp.BringToFront(node.Manipulator);
				this.Nodes.Remove(node);
				this.Nodes.Insert(0, node);
				_Dirty = true;
			}
			public virtual void SendToBack(MTreeNode node)
			{
				_mnp.SendToBack(node.Manipulator);
				this.Nodes.Remove(node);
				this.Nodes.Add(node);
				_Dirty = true;
			}
			public virtual void FlipVerticalAdd()
			{
				_mnp.FlipVerticalAdd();
				_Dirty = true;
			}
			public virtual void FlipHorizontalAdd()
			{
				_mnp.FlipHorizontalAdd();
				_Dirty = true;
			}
			public virtual void MirrorWithHeader()
			{
				_mnp.MirrorWithHeader();
				_Dirty = true;
			}
			public virtual void RotateAdd180()
			{
				_mnp.RotateAdd180();
				_Dirty = true;
			}
			public virtual void RotateAdd90cw()
			{
				_mnp.RotateAdd90cw();
				_Dirty = true;
			}
			public virtual void RotateAdd90ccw()
			{
				_mnp.RotateAdd90ccw();
				_Dirty = true;
			}
			/// <summary>
			/// RegisterFor, DeletePerminentlyFor, DisposeFor and ActivateFor all pass the same
			/// fixed key string to the manipulator.
			/// </summary>
			public virtual void RegisterFor()
			{
				_mnp.RegisterFor("----");
			}
			/// <summary>
			/// DisposeFor runs first, so the node is deactivated and its history is cleared before
			/// the manipulator's permanent delete is called.
			/// </summary>
			public virtual void DeletePerminentlyFor()
			{
				DisposeFor();
				_mnp.DeletePerminentlyFor("----");
			}
			public virtual void DisposeFor()
			{
				// ActivateFor sets _isActive back to true. A null _history is skipped.
				_isActive = false;
				if (_history != null)
					_history.Clear();
				_mnp.DisposeFor("----");
			}
			public virtual void ActivateFor()
			{
				_isActive = true;
				_mnp.ActivateFor("----");
			}

			/// <summary>
			/// Never returns null, because a null list from the manipulator is replaced with a new
			/// empty list. ReelDataKeys and GetMnpIDs follow the same rule.
			/// </summary>
			public virtual List<IMScaledLineReadable> ReelDatum
			{
				get
				{
					List<IMScaledLineReadable> list = null;
					list = _mnp.ReelDatum;
					if (list == null)
						list = new List<IMScaledLineReadable>();
					return list;
				}
			}

			public virtual List<string> ReelDataKeys
			{
				get
				{
					List<string> list = null;
					list = _mnp.ReelDataKeys;
					if (list == null)
						list = new List<string>();
					return list;
				}
			}

			public virtual string[] GetRegisterIDs
			{
				get
				{
					return _mnp.GetRegisterIDs;
				}
			}

			public virtual List<string> GetMnpIDs
			{
				get
				{
					List<string> list = new List<string>();
					list = _mnp.GetMnpIDs;
					if (list == null)
						list = new List<string>();
					return list;
				}
			}

			public virtual int RegisterCount
			{
				get
				{
					return _mnp.RegisterCount;
				}
			}



			public virtual Image GetImage(Rectangle rc, DeviceContext dc)
			{
				return _mnp.GetImage(rc, dc);
			}
			public virtual Image GetThumbnail(Size szBound)
			{
				return _mnp.GetThumbnail(szBound);
			}

			/// <summary>
			/// Forwards the raw pixel buffer pointer, stride and region straight to the
			/// manipulator. The buffer is supplied and sized by the caller.
			/// </summary>
			public virtual unsafe System.Drawing.Size ReadRegion(byte* p, uint stride, Rectangle rc, DeviceContext dc)
			{
				return _mnp.ReadRegion(p, stride, rc, dc);
			}

			public virtual unsafe int ReadLine(byte* p, uint line, uint x, uint count, DeviceContext dcm)
			{
				return _mnp.ReadLine(p, line, x, count, dcm);
			}
			public virtual unsafe int ReadLine(byte* p, uint line, uint x1, uint x2, bool vert, DeviceContext dc)
			{
				return _mnp.ReadLine(p, line, x1, x2, vert, dc);
			}

			/// <summary>
			/// Disposes only the wrapped manipulator. The tree node itself is left in place.
			/// </summary>
			public void Dispose()
			{
				_mnp.Dispose();
			}
			#endregion
		}


		[Serializable()]
		public partial class MDeviceNode : MyTreeNode
		{
			/// <summary>
			/// None of the worker state is serialized. After deserialization the worker exists only
			/// once Print calls InitializeBackgoundWorker.
			/// </summary>
			[NonSerialized()]
			private System.ComponentModel.BackgroundWorker backgroundWorker1;
			[NonSerialized()]
			bool _running;
			[NonSerialized()]// NOT Serializable
			public MyEventFunction _progressChangedEventHandler;

			[NonSerialized()]// NOT Serializable
			public MyWorkerComplatedEventFunction _runWorkerCompletedEventHandler;

			#region Background Bathod Methods
			/// <summary>
			/// A new worker is built on each call. The direct call with 0 progress sends an initial
			/// report to _progressChangedEventHandler before any work starts. The ProgressChanged
			/// subscription is made only if that handler is already set at this point.
			/// </summary>
			void InitializeBackgoundWorker()
			{
				this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
				this.backgroundWorker1.WorkerReportsProgress = true;
				this.backgroundWorker1.WorkerSupportsCancellation = true;
				this.backgroundWorker1_ProgressChanged(null, new ProgressChangedEventArgs(0, new object()));
				this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
				this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);

				if (_progressChangedEventHandler != null)
				{
					this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
				}

			}

			/// <summary>
			/// CancelAsync only requests cancellation, and the work must check it through the
			/// worker handed to the device's Print. The two sleeps block the calling thread for
			/// about 200 ms.
			/// </summary>
			public void cancelAsyncButton_Click(object sender, EventArgs e)
			{
				// Cancel the asynchronous operation.
				this.backgroundWorker1.CancelAsync();
				System.Threading.Thread.Sleep(100);
				System.Threading.Thread.Sleep(100);
			}

			private void backgroundWorker1_ProgressChanged(object sender,
				System.ComponentModel.ProgressChangedEventArgs e)
			{
				if (_progressChangedEventHandler != null)
				{
					_progressChangedEventHandler.Invoke(this, e);
				}
			}

			/// <summary>
			/// Runs on the worker thread. The argument is the manipulator from Print, and the
			/// worker and event args are passed to the device so it can report progress and see
			/// cancellation. Its return value becomes e.Result.
			/// </summary>
			private void backgroundWorker1_DoWork(object sender,
				System.ComponentModel.DoWorkEventArgs e)
			{
				System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
				e.Result = _device.Print(e.Argument, worker, e);
			}

			private void backgroundWorker1_RunWorkerCompleted(
				object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
			{
				// The node is found by its Printing status, so this updates the first child marked
				// Printing, if there is one.
				var nd = PrintingNode;

				// _running is cleared before the callbacks so that a new Start, including one made
				// from _runWorkerCompletedEventHandler, does not throw.
				_running = false;
				// First, handle the case where an exception was thrown.
				if (e.Error != null)
				{
					if (nd != null)
						(nd as MTreeNode)._PrintStatus = MTreeNode.PrintStatus.Canceled;
					MessageBox.Show(e.Error.Message);
				}
				else if (e.Cancelled)
				{
					// Next, handle the case where the user canceled 
					// the operation.
					// Note that due to a race condition in 
					// the DoWork event handler, the Cancelled
					// flag may not have been set, even though
					// CancelAsync was called.
					if (nd != null)
						(nd as MTreeNode)._PrintStatus = MTreeNode.PrintStatus.Canceled;
				}
				else
				{
					// Finally, handle the case where the operation succeeded.
					if (nd != null)
						(nd as MTreeNode)._PrintStatus = MTreeNode.PrintStatus.Complated;
				}

				// The external callback runs after the node's status has been updated, so it sees
				// the final state.
				if (_runWorkerCompletedEventHandler != null)
				{
					_runWorkerCompletedEventHandler.Invoke(this, e);
				}
			}
			#endregion

			public bool Running
			{
				get { return _running; }
			}

			/// <summary>
			/// Only one job can run at a time, and a second Start throws while _running is set. The
			/// flag is raised before RunWorkerAsync so that a call arriving during start-up also
			/// throws.
			/// </summary>
			public void Start(object argument)
			{

				if (_running)
					throw new MiracleException("Internal error!", "MTFunc çalışıyorken yeni atama yapılıyor!");
				_running = true;
				this.backgroundWorker1.RunWorkerAsync(argument);

			}

			/// <summary>
			/// Records the print time. A fresh worker is built only when none is running. If a job
			/// is already running, Start throws instead.
			/// </summary>
			public void Print(MDataManipulator mnp)
			{
				_lastPrintedTime = DateTime.Now;
				if (!_running)
					InitializeBackgoundWorker();

				Start(mnp);
			}
			/// <summary>
			/// Any failure here is caught and shown in a message box rather than thrown.
			/// </summary>
			public void PrintTestPage()
			{
				try
				{
					if (IsBusy)
					{
						MessageBox.Show("Device is busy!");
						return;
					}

					if (!(Device is MTDevice) && !(Device is ModulerDevice))
						throw new Exception("Cihaz-tipi test baskısı için uygun değil!");                    
                    // The test page variant depends on whether the device reports exactly 8
                    // colorants.
                    var testPage = GarroDex.TestPageSub.GetTestPage(Device.MaxColorantCount == 8);
						var bm = testPage;

					var image = new MSImage(bm);

					// The manipulator takes its resolution from the bitmap, and its DirectData
					// intent is set before it is cloned.
					MDataManipulator mnp = new MDataManipulator(image, new SizeF(bm.HorizontalResolution, bm.VerticalResolution), new PointF(), null);
					mnp._IntendType = DeviceContext.IntendType.DirectData;


					// Four clones of the test manipulator are placed on a 100000×100000 canvas at
					// 96 dpi. AutoFurnish and Flatten are then called in that order before
					// printing.
					var hit = new HIT(new System.Drawing.Size(100000, 100000), new SizeF(96f, 96f), new PointF(0, 0), null);

					hit.AddManipulator(mnp.Clone() as MDataManipulator);
					hit.AddManipulator(mnp.Clone() as MDataManipulator);
					hit.AddManipulator(mnp.Clone() as MDataManipulator);
					hit.AddManipulator(mnp.Clone() as MDataManipulator); 
					   
					hit.AutoFurnish(new SizeF(1, 1));
					hit.Flatten();
					   
						// An MTDevice is wrapped in a new ModulerDevice, cast through
						// OldRipDevice, so that PrintChart is always called on a ModulerDevice.
						ModulerDevice dev = null;
						if(Device is ModulerDevice)
							dev = (ModulerDevice)Device;
						else
							dev = new ModulerDevice((OldRipDevice)(MTDevice)Device);
	 
					if (dev.Mirror)
					{
						bm.RotateFlip(RotateFlipType.RotateNoneFlipX);
					}

					// Builds the identity colorant list 0..MaxColorantCount-1, so 8 colorants give
					// ids 0 to 7.
					int[] ids = new int[Device.MaxColorantCount];
					for (int i = 0; i < ids.Length; i++)
					{
						ids[i] = i;
					}

					dev.PrintChart(hit, ids, null, null);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}

			public override string GUID
			{
				get { return _device.GUID; }
			}

			public Device Device
			{
				get
				{
					return _device;
				}
			}

			public string Description
			{
				get
				{
					return _device.Description;
				}
				set
				{
					_device.Description = value;
				}
			}

			private Device _device;

			public DateTime _LastPrintedTime
			{
				get
				{
					return _lastPrintedTime;
				}
			}
			DateTime _lastPrintedTime = DateTime.Now;
			 
			/// <summary>
			/// A null device gives the node the name "null" instead of throwing. Members that read
			/// _device, such as GUID and Description, still dereference it.
			/// </summary>
			public MDeviceNode(Device dev)
				: base(dev != null ? dev.Name : "null")
			{
				_device = dev;
				Name = dev != null ? dev.Name : "null";
			}

	 
			/// <summary>
			/// While a job is running and the node has children, returns the first child's
			/// thumbnail. Otherwise loads the placeholder image from the application start-up path.
			/// </summary>
			public Image GetThumbnail(Size szBound)
			{
				if (_running && Nodes.Count > 0)
				{
					return (Nodes[0] as MTreeNode).GetThumbnail(szBound);
				}
				else
					return Image.FromFile(Application.StartupPath + _pathVoidPrinterImage);
			}

			public bool IsBusy
			{
				get
				{ 
					return _device.IsBusy;
				}
			}

			/// <summary>
			/// These lookups scan Nodes in order, skip children that are not MTreeNode, and return
			/// the first match or null.
			/// </summary>
			public MyTreeNode FirstWaitingNode
			{
				get
				{
					foreach (MyTreeNode nd in Nodes)
					{
						if (nd is MTreeNode)
							if ((nd as MTreeNode)._PrintStatus == MTreeNode.PrintStatus.Waiting)
								return nd;
					}
					return null;
				}
			}
			public MyTreeNode FirstComplatedNode
			{
				get
				{
					foreach (MyTreeNode nd in Nodes)
					{
						if (nd is MTreeNode)
							if ((nd as MTreeNode)._PrintStatus == MTreeNode.PrintStatus.Complated)
								return nd;
					}
					return null;
				}
			}
			/// <summary>
			/// Both Canceled and Stoped count as canceled here.
			/// </summary>
			public MyTreeNode FirstCanceledNode
			{
				get
				{
					foreach (MyTreeNode nd in Nodes)
					{
						if (nd is MTreeNode)
							if (((nd as MTreeNode)._PrintStatus == MTreeNode.PrintStatus.Canceled) || ((nd as MTreeNode)._PrintStatus == MTreeNode.PrintStatus.Stoped))
								return nd;
					}
					return null;
				}
			}
			public MyTreeNode PrintingNode
			{
				get
				{
					foreach (MyTreeNode nd in Nodes)
					{
						if(nd is MTreeNode)
							if ((nd as MTreeNode)._PrintStatus == MTreeNode.PrintStatus.Printing)
								return nd;
					}
					return null;
				}
			}

			#region serialization
			/// <summary>
			/// Only _device is read back, so _lastPrintedTime keeps its initializer value from
			/// construction time.
			/// </summary>
			public MDeviceNode(SerializationInfo si, StreamingContext context)
				: base(si, context)
			{
				_device = (Device)si.GetValue("_device", typeof(Device));
			}

			/// <summary>
			/// The base data is written first, then the device and the last print time.
			/// </summary>
			protected override void Serialize(SerializationInfo si, StreamingContext context)
			{
				base.Serialize(si, context);
				si.AddValue("_device", _device, typeof(Device));
				si.AddValue("_lastPrintedTime", _lastPrintedTime, typeof(DateTime));
			}
			#endregion
		}
		#endregion
	}
}
