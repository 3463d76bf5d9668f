using System;
using System.Windows.Forms;
using LanmeNia;
using PowerRIP;

namespace Devices
{
	/// <summary>
	/// The property dialog the devices show: the device fills the grid for the load type, and on OK
	/// it checks its parameters; a failed check is shown and the dialog opens again.
	/// </summary>
	internal static class DevicePropertyDialog
	{
		public static DialogResult Show(Device device, Device.PropertyGridLoadType loadType)
		{
			using (PropertyGridExDialog dlg = new PropertyGridExDialog())
			{
				dlg.Text = device.Name;
				device.LoadPropertyGrid(dlg._PropertyGridEx, loadType, false);
				while (dlg.ShowDialog() == DialogResult.OK)
				{
					try
					{
						device.IsParamsOK(loadType);
						return DialogResult.OK;
					}
					catch (Exception ex)
					{
						MiracleObject.AddLog(ex.Message);
						MessageBox.Show(ex.Message);
					}
				}
				return DialogResult.Cancel;
			}
		}
	}
}
