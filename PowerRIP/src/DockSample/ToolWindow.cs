using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace DockSample
{
	/// <summary>
	/// Base of the main window's tool panels. A panel is made once and only hidden when its close
	/// button is pressed, so the View menu can show the same instance again and the saved layout
	/// finds it by its type name.
	/// </summary>
	public class ToolWindow : DockContent
	{
		public ToolWindow()
		{
			this.HideOnClose = true;
			this.DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom;
			this.ClientSize = new Size(292, 246);
			this.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(162)));
		}
	}
}
