using System;

namespace Devices
{
	/// <summary>
	/// Calibration device: an engine device that prints with a calibrated engine profile
	/// (one MiracleCalibratedProfiler writes), chosen like any other engine profile.
	/// </summary>
	[Serializable]
	public class CalibratedDevice : MTDevice
	{
		public CalibratedDevice()
		{
			Name = "Calibration Device";
			Description = "";
		}
	}
}
