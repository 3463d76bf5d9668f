/*
 * A fixed-size modal input dialog with an optional bold header, a prompt, one text box and
 * OK/Cancel. Each key press in the box goes through the static IsAllowed with the current Mask,
 * and MaskedTextBox uses the same check. The check runs against the text as it would be once the
 * selection is replaced, so typing over selected text is judged on what remains.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace ControlBase
{
	/// <summary>
	/// Small input dialog: an optional header, a prompt, one text box (masked or password) and OK/Cancel.
	/// </summary>
	public class InBox : Form
	{
		private Label _labelHeader;
		private Label _label;
		private TextBox _textBox;
		private Button _buttonOK;
		private Button _buttonCancel;
		private Mask _mask = Mask.None;

		public InBox()
		{
			_labelHeader = new Label();
			_label = new Label();
			_textBox = new TextBox();
			_buttonOK = new Button();
			_buttonCancel = new Button();

			// The bold header font is derived from the form's own font.
			_labelHeader.Font = new Font(Font, FontStyle.Bold);
			_labelHeader.SetBounds(12, 9, 300, 18);
			_labelHeader.Visible = false;
			_label.SetBounds(12, 30, 300, 18);
			_textBox.SetBounds(12, 52, 300, 20);
			_textBox.KeyPress += new KeyPressEventHandler(textBox_KeyPress);
			_buttonOK.Text = "OK";
			_buttonOK.DialogResult = DialogResult.OK;
			_buttonOK.SetBounds(156, 84, 75, 23);
			_buttonCancel.Text = "Cancel";
			_buttonCancel.DialogResult = DialogResult.Cancel;
			_buttonCancel.SetBounds(237, 84, 75, 23);

			ClientSize = new Size(324, 119);
			Controls.AddRange(new Control[] { _labelHeader, _label, _textBox, _buttonOK, _buttonCancel });
			AcceptButton = _buttonOK;
			CancelButton = _buttonCancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
		}

		public string LabelText
		{
			get { return _label.Text; }
			set { _label.Text = value; }
		}

		public string TextHeader
		{
			get { return _labelHeader.Text; }
			set
			{
				_labelHeader.Text = value;
				// A null or empty header hides the label, so only the prompt row shows above the
				// box.
				_labelHeader.Visible = !string.IsNullOrEmpty(value);
			}
		}

		public bool IsPassword
		{
			get { return _textBox.UseSystemPasswordChar; }
			set { _textBox.UseSystemPasswordChar = value; }
		}

		public string TextBoxValue
		{
			get { return _textBox.Text; }
			set { _textBox.Text = value; }
		}

		public Mask Masked
		{
			get { return _mask; }
			set { _mask = value; }
		}

		/// <summary>
		/// Whether ch may be typed into text at position pos under mask.
		/// </summary>
		public static bool IsAllowed(Mask mask, string text, int pos, char ch)
		{
			// Control characters such as backspace, and all digits, always pass. Mask.None passes
			// everything, and UNSIGNED passes nothing more than digits.
			if (char.IsControl(ch) || mask == Mask.None || char.IsDigit(ch))
				return true;
			if (ch == '-')
				return (mask == Mask.Number || mask == Mask.Decimal) && pos == 0 && text.IndexOf('-') < 0;
			string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			// Uses the current culture's separator, only when it is a single character and only
			// once. With "," the text "3,5" rejects another ','.
			return mask == Mask.Decimal && sep.Length == 1 && ch == sep[0] && text.IndexOf(ch) < 0;
		}

		private void textBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// With "-12" and the "-" selected, rest is "12" at position 0, so typing '-' again is
			// allowed.
			string rest = _textBox.Text.Remove(_textBox.SelectionStart, _textBox.SelectionLength);
			if (!IsAllowed(_mask, rest, _textBox.SelectionStart, e.KeyChar))
				e.Handled = true;
		}
	}
}
