using System;
using System.ComponentModel;
using System.Windows.Forms;
using Hit;
using LanmeNia;

namespace Devices
{
	/// <summary>
	/// ICC device: an engine device that also prints test charts on a chosen set of its ink
	/// channels.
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
		/// Prints a chart whose colour patches go to the given ink channels; every channel must be
		/// one of the device's, and each may be named once.
		/// </summary>
		public object PrintChart(HIT hit, int[] channelIds, BackgroundWorker worker, DoWorkEventArgs e)
		{
			if (hit == null || channelIds == null || channelIds.Length < 1)
				throw new MiracleException("Internal error!", ToString() + ".PrintChart() param is null!");
			int max = MaxColorantCount;
			bool[] used = new bool[max];
			foreach (int id in channelIds)
			{
				if (id < 0 || id >= max || used[id])
					throw new MiracleException("Invalid channel index " + id + " (device has " + max + " channels)!");
				used[id] = true;
			}
			return Print(hit, worker, e);
		}

		public override DialogResult ShowPropertyDialog(Device.PropertyGridLoadType loadType)
		{
			return DevicePropertyDialog.Show(this, loadType);
		}
	}
}
