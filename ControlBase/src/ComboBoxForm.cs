/*
 * A fixed-size modal selection dialog built in code: a prompt, a drop-down that only allows
 * picking from its list, and OK/Cancel buttons whose DialogResult closes the form. Callers set the
 * prompt and items before showing it, then read the chosen index or item once it returns OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ControlBase
{
	/// <summary>
	/// Small selection dialog: a prompt, one drop-down list and OK/Cancel.
	/// </summary>
	public class ComboBoxForm : Form
	{
		private Label _label;
		private ComboBox _comboBox;
		private Button _buttonOK;
		private Button _buttonCancel;

		public ComboBoxForm()
		{
			_label = new Label();
			_comboBox = new ComboBox();
			_buttonOK = new Button();
			_buttonCancel = new Button();

			_label.SetBounds(12, 9, 300, 18);
			// DropDownList stops free typing, so the selection is always one of the items, or none
			// at index -1.
			_comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			_comboBox.SetBounds(12, 30, 300, 21);
			_buttonOK.Text = "OK";
			_buttonOK.DialogResult = DialogResult.OK;
			_buttonOK.SetBounds(156, 62, 75, 23);
			_buttonCancel.Text = "Cancel";
			_buttonCancel.DialogResult = DialogResult.Cancel;
			_buttonCancel.SetBounds(237, 62, 75, 23);

			ClientSize = new Size(324, 97);
			Controls.AddRange(new Control[] { _label, _comboBox, _buttonOK, _buttonCancel });
			// Enter then acts as OK and Escape as Cancel.
			AcceptButton = _buttonOK;
			CancelButton = _buttonCancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
		}

		public string _LabelText
		{
			get { return _label.Text; }
			set { _label.Text = value; }
		}

		public string[] _ComboItems
		{
			set
			{
				// Replaces the whole list. Null leaves it empty with nothing selected; otherwise
				// the first item is preselected.
				_comboBox.Items.Clear();
				if (value == null)
					return;
				_comboBox.Items.AddRange(value);
				if (_comboBox.Items.Count > 0)
					_comboBox.SelectedIndex = 0;
			}
		}

		public int _ComboSelectedIndex
		{
			get { return _comboBox.SelectedIndex; }
			set { _comboBox.SelectedIndex = value; }
		}

		public string _ComboSelectedItem
		{
			// Returns null when nothing is selected or the item is not a string.
			get { return _comboBox.SelectedItem as string; }
			set { _comboBox.SelectedItem = value; }
		}
	}
}
