using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LanmeNia;

namespace Devices
{
	/// <summary>
	/// Conventional device: prints through the RIP engine with one of the engine's profiles.
	/// </summary>
	[Serializable]
	public class MTDevice : OldRipDevice
	{
		[NonSerialized]
		private PropertyGridEx.CustomPropertyCollection _item;

		public MTDevice()
		{
			Name = "Conventional Device";
			Description = "";
		}

		/// <summary>
		/// The profile names the engine reports; empty when it reports none or can't be reached.
		/// </summary>
		public new List<string> Profiles
		{
			get
			{
				string[] profiles = base.Profiles;
				return profiles == null ? new List<string>() : new List<string>(profiles);
			}
		}

		/// <summary>
		/// The property items last loaded for this device (RGBDevice keeps them).
		/// </summary>
		public PropertyGridEx.CustomPropertyCollection Item
		{
			get { return _item; }
			set { _item = value; }
		}

		public override DialogResult ShowPropertyDialog(Device.PropertyGridLoadType loadType)
		{
			return DevicePropertyDialog.Show(this, loadType);
		}

		public override void IsParamsOK(Device.PropertyGridLoadType loadType)
		{
			if (string.IsNullOrEmpty(Name) || Name.Trim().Length == 0)
				throw new MiracleException("Device name is empty!");
		}
	}
}
