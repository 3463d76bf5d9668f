using System;
using System.Drawing;
using System.Windows.Forms;

namespace PowerRIP
{
	/// <summary>
	/// Start-up picture: shows itself on creation, borderless in the middle of the screen, and
	/// closes itself two seconds later.
	/// </summary>
	public class Splash : Form
	{
		private Timer _timer;

		public Splash(Bitmap bmp)
		{
			this.FormBorderStyle = FormBorderStyle.None;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ShowInTaskbar = false;
			this.TopMost = true;
			this.BackgroundImage = bmp;
			this.BackgroundImageLayout = ImageLayout.Stretch;
			this.ClientSize = bmp.Size;
			_timer = new Timer();
			_timer.Interval = 2000;
			_timer.Tick += new EventHandler(OnTimerTick);
			_timer.Start();
			Show();
		}

		/// <summary>
		/// A form is not closed while a modal dialog (a start-up message) is open, so closing is
		/// tried again on each tick until it succeeds.
		/// </summary>
		private void OnTimerTick(object sender, EventArgs e)
		{
			Close();
			if (IsDisposed) _timer.Stop();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) _timer.Dispose();
			base.Dispose(disposing);
		}
	}
}
