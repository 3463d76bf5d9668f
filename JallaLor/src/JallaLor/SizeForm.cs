/*
 * Asks for a width and a height in spin boxes whose limits the caller can change. _Size reads both
 * boxes as whole numbers, and on write it clamps each value through Fit. Set _MinSize and _MaxSize
 * before _Size, because _Size clamps against the limits in force at that moment.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RipStr;

namespace JallaLor
{
	/// <summary>
	/// Asks a width and a height in whole numbers (centimetres or sample counts), kept between _MinSize and _MaxSize.
	/// </summary>
	public partial class SizeForm : Form
	{
		public SizeForm()
		{
			InitializeComponent();
			labelWidth.Text = MStrings.Width;
			labelHeight.Text = MStrings.Height;
		}

		public Size _Size
		{
			get { return new Size((int)numericUpDownWidth.Value, (int)numericUpDownHeight.Value); }
			set
			{
				numericUpDownWidth.Value = Fit(numericUpDownWidth, value.Width);
				numericUpDownHeight.Value = Fit(numericUpDownHeight, value.Height);
			}
		}

		public Size _MinSize
		{
			get { return new Size((int)numericUpDownWidth.Minimum, (int)numericUpDownHeight.Minimum); }
			set
			{
				// Minimum and maximum are set separately and are not checked against each other.
				numericUpDownWidth.Minimum = value.Width;
				numericUpDownHeight.Minimum = value.Height;
			}
		}

		public Size _MaxSize
		{
			get { return new Size((int)numericUpDownWidth.Maximum, (int)numericUpDownHeight.Maximum); }
			set
			{
				numericUpDownWidth.Maximum = value.Width;
				numericUpDownHeight.Maximum = value.Height;
			}
		}

		/// <summary>
		/// Works like a clamp. With the designer range of 1 to 100000, 0 becomes 1 and 250000
		/// becomes 100000, so writing Value never throws.
		/// </summary>
		static decimal Fit(NumericUpDown n, decimal v)
		{
			return Math.Max(n.Minimum, Math.Min(n.Maximum, v));
		}
	}
}
