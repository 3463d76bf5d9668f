using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using LanmeNia;

namespace DockSample
{
	/// <summary>
	/// The output panel: shows the program log. MiracleObject calls AddLog under its lock from any
	/// thread, so lines are only queued there and written to the box on the UI thread.
	/// </summary>
	public class DummyOutputWindow : ToolWindow, ILogViewer
	{
		private TextBox textBox1;
		private readonly StringBuilder _pending = new StringBuilder();

		public DummyOutputWindow()
		{
			InitializeComponent();
		}

		public void AddLog(string log)
		{
			bool first;
			lock (_pending)
			{
				first = _pending.Length == 0;
				_pending.Append(log).Append(Environment.NewLine);
			}
			// One flush is queued for the lines that come before it runs.
			if (first && IsHandleCreated)
			{
				try
				{
					BeginInvoke(new MethodInvoker(FlushLog));
				}
				catch (InvalidOperationException) { }
			}
		}

		/// <summary>
		/// Lines logged before the window first got a handle are written when it does.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			FlushLog();
		}

		private void FlushLog()
		{
			string text;
			lock (_pending)
			{
				text = _pending.ToString();
				_pending.Length = 0;
			}
			if (text.Length > 0) textBox1.AppendText(text);
		}

		private void InitializeComponent()
		{
			this.textBox1 = new TextBox();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.BackColor = SystemColors.Window;
			this.textBox1.Dock = DockStyle.Fill;
			this.textBox1.Location = new Point(0, 0);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.ScrollBars = ScrollBars.Both;
			this.textBox1.Size = new Size(600, 160);
			this.textBox1.TabIndex = 0;
			this.textBox1.WordWrap = false;
			// 
			// DummyOutputWindow
			// 
			this.ClientSize = new Size(600, 160);
			this.Controls.Add(this.textBox1);
			this.Name = "DummyOutputWindow";
			this.ShowHint = DockState.DockBottomAutoHide;
			this.TabText = "Output";
			this.Text = "Output";
			this.ResumeLayout(false);
		}
	}
}
