using System.ComponentModel;
using System.Windows.Forms;
using Devices;
using Hit;
using RipStr;

namespace PowerRIP.GalroFen
{
	/// <summary>
	/// Runs a device's CostEstimate of a layout on a background worker and shows what comes back:
	/// the device's cost text, or the device's own message when it can not estimate.
	/// </summary>
	public partial class CostEstimator : UserControl
	{
		private Device _device;

		public CostEstimator()
		{
			InitializeComponent();
			lblResult.Text = MStrings.Result;
		}

		public void Create(Device device, MDataManipulator mnp)
		{
			_device = device;
			txtResult.Text = MStrings.Calculate + "...";
			progressBar1.Value = 0;
			backgroundWorker1.RunWorkerAsync(mnp);
		}

		/// <summary>
		/// Asks a running estimate to stop; the device checks the request between lines.
		/// </summary>
		public void CancelAllPrint()
		{
			if (backgroundWorker1.IsBusy)
				backgroundWorker1.CancelAsync();
		}

		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			e.Result = _device.CostEstimate(e.Argument, (BackgroundWorker)sender, e);
		}

		private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			progressBar1.Value = System.Math.Max(0, System.Math.Min(100, e.ProgressPercentage));
		}

		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
				txtResult.Text = e.Error.Message;
			else if (e.Cancelled)
				txtResult.Text = MStrings.Stop;
			else
			{
				progressBar1.Value = 100;
				txtResult.Text = _device.CostEstimateStr;
			}
		}
	}
}
