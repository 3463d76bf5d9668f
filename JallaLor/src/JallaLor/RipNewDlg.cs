/*
 * Labels the New layout dialog from MStrings once the designer has built it, and proposes a name
 * stamped with the current time. Name, description and size are properties that read and write the
 * controls directly, so they can be used before or after the dialog is shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RipStr;

namespace JallaLor
{
	/// <summary>
	/// The New layout dialog: name, description and size in centimetres.
	/// </summary>
	public partial class RipNewDlg : Form
	{
		public RipNewDlg()
		{
			InitializeComponent();
			Text = MStrings.New;
			labelName.Text = MStrings.Name;
			labelDescription.Text = MStrings.Description;
			labelWidth.Text = MStrings.Width + " (cm)";
			labelHeight.Text = MStrings.Height + " (cm)";
			textBoxName.Text = "Layout " + DateTime.Now.ToString("yyMMdd-HHmmss");
		}

		public Size _size
		{
			get { return new Size((int)numericUpDownWidth.Value, (int)numericUpDownHeight.Value); }
			set
			{
				// Clamps into each spin box's range (1 to 100000 from the designer), because an
				// out-of-range Value throws; for example, width 0 becomes 1.
				numericUpDownWidth.Value = Math.Max(numericUpDownWidth.Minimum, Math.Min(numericUpDownWidth.Maximum, value.Width));
				numericUpDownHeight.Value = Math.Max(numericUpDownHeight.Minimum, Math.Min(numericUpDownHeight.Maximum, value.Height));
			}
		}

		public string _name
		{
			// Spaces are trimmed only on read.
			get { return textBoxName.Text.Trim(); }
			set { textBoxName.Text = value; }
		}

		public string _description
		{
			get { return textBoxDescription.Text; }
			set { textBoxDescription.Text = value; }
		}
	}
}
