using System;
using System.Drawing;
using System.Windows.Forms;
using RipStr;

namespace JallaLor
{
	/// <summary>
	/// Asks the part of a job to keep, in millimetres from its top left corner. The part always
	/// stays inside the job: each width or height can reach only the job's far edge.
	/// </summary>
	public partial class frmRipCrop : Form
	{
		float _wMM;
		float _hMM;

		public frmRipCrop(float wMM, float hMM)
		{
			InitializeComponent();
			Text = MStrings.JallaLor_Crop + " (mm)";
			labelWidth.Text = MStrings.Width;
			labelHeight.Text = MStrings.Height;
			_wMM = wMM;
			_hMM = hMM;
			numericUpDownX.Maximum = Math.Max(0m, (decimal)wMM - numericUpDownW.Minimum);
			numericUpDownY.Maximum = Math.Max(0m, (decimal)hMM - numericUpDownH.Minimum);
			numericUpDownW.Maximum = Math.Max(numericUpDownW.Minimum, (decimal)wMM);
			numericUpDownW.Value = numericUpDownW.Maximum;
			numericUpDownH.Maximum = Math.Max(numericUpDownH.Minimum, (decimal)hMM);
			numericUpDownH.Value = numericUpDownH.Maximum;
		}

		/// <summary>
		/// A width or height left at its far edge is returned exactly as the job's, so callers can
		/// tell an untouched side by comparing.
		/// </summary>
		public RectangleF _RectF
		{
			get
			{
				float x = (float)numericUpDownX.Value;
				float y = (float)numericUpDownY.Value;
				float w = numericUpDownW.Value == numericUpDownW.Maximum ? _wMM - x : (float)numericUpDownW.Value;
				float h = numericUpDownH.Value == numericUpDownH.Maximum ? _hMM - y : (float)numericUpDownH.Value;
				return new RectangleF(x, y, w, h);
			}
		}

		private void numericUpDownX_ValueChanged(object sender, EventArgs e)
		{
			numericUpDownW.Maximum = Math.Max(numericUpDownW.Minimum, (decimal)_wMM - numericUpDownX.Value);
		}

		private void numericUpDownY_ValueChanged(object sender, EventArgs e)
		{
			numericUpDownH.Maximum = Math.Max(numericUpDownH.Minimum, (decimal)_hMM - numericUpDownY.Value);
		}
	}
}
