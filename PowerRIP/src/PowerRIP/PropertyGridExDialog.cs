/*
 * A fixed dialog: the property grid fills the window above a bottom strip whose OK and Cancel
 * buttons close it with those results and also answer Enter and Escape.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PowerRIP
{
	/// <summary>
	/// Settings dialog: the caller fills _PropertyGridEx, shows the dialog and reads the values
	/// back when it ends with OK.
	/// </summary>
	public class PropertyGridExDialog : Form
	{
		public PropertyGridEx.PropertyGridEx _PropertyGridEx;
		private Panel panel1;
		private Button buttonOK;
		private Button buttonCancel;

		public PropertyGridExDialog()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this._PropertyGridEx = new PropertyGridEx.PropertyGridEx();
			this.panel1 = new Panel();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// _PropertyGridEx
			// 
			this._PropertyGridEx.Dock = DockStyle.Fill;
			this._PropertyGridEx.Location = new Point(0, 0);
			this._PropertyGridEx.Name = "_PropertyGridEx";
			this._PropertyGridEx.Size = new Size(384, 400);
			this._PropertyGridEx.TabIndex = 0;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.buttonOK);
			this.panel1.Controls.Add(this.buttonCancel);
			this.panel1.Dock = DockStyle.Bottom;
			this.panel1.Location = new Point(0, 400);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(384, 40);
			this.panel1.TabIndex = 1;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new Point(216, 8);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(297, 8);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancel";
			// 
			// PropertyGridExDialog
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(384, 440);
			this.Controls.Add(this._PropertyGridEx);
			this.Controls.Add(this.panel1);
			this.MinimizeBox = false;
			this.Name = "PropertyGridExDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Settings";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
