using System;
using System.ComponentModel;
using System.Windows.Forms;
using Hit;
using LanmeNia;

namespace Devices
{
	/// <summary>
	/// ICC device: an engine device that also prints test charts.
	/// </summary>
	[Serializable]
	public class ModulerDevice : OldRipDevice
	{
		public ModulerDevice()
		{
			Name = "ICC Device";
			Description = "";
		}

		/// <summary>
		/// A device printing through the same engine profile and settings as dev.
		/// </summary>
		public ModulerDevice(OldRipDevice dev)
			: this()
		{
			if (dev == null)
				throw new MiracleException("Internal error!", "ModulerDevice(dev) dev is null!");
			Name = dev.Name;
			Description = dev.Description;
			Mirror = dev.Mirror;
			Scale = dev.Scale;
			_profileName = dev._ProfileName;
		}

		/// <summary>
		/// Prints a test chart. channelIds names the ink channels the chart covers; the engine
		/// prints every channel of the device, so the chart is printed as it is.
		/// </summary>
		public object PrintChart(HIT hit, int[] channelIds, BackgroundWorker worker, DoWorkEventArgs e)
		{
			return Print(hit, worker, e);
		}

		public override DialogResult ShowPropertyDialog(Device.PropertyGridLoadType loadType)
		{
			return DevicePropertyDialog.Show(this, loadType);
		}
	}
}
