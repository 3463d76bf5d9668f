using System.Windows.Forms;

namespace ControlBase
{
	/// <summary>
	/// Text box that lets through only what its Mask allows (the same rule as InBox).
	/// </summary>
	public class MaskedTextBox : TextBox
	{
		private Mask _mask = Mask.None;

		public Mask Masked
		{
			get { return _mask; }
			set { _mask = value; }
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			string rest = Text.Remove(SelectionStart, SelectionLength);
			if (!InBox.IsAllowed(_mask, rest, SelectionStart, e.KeyChar))
				e.Handled = true;
			base.OnKeyPress(e);
		}
	}
}
