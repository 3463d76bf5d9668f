using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ControlBase
{
	/// <summary>
	/// Runs one long job (an MTFunction such as MDataManipulator.Fabric) on a background worker while a
	/// small dialog shows its progress. The dialog closes with OK and the job's result in _Object, or with
	/// Cancel when the job was cancelled or failed.
	/// </summary>
	public class MiracleMTForm : Form
	{
		public delegate object MTFunction(object argument, BackgroundWorker worker, DoWorkEventArgs e);

		private Label _label;
		private ProgressBar _progressBar;
		private Button _buttonCancel;
		private BackgroundWorker _worker;
		private object _argument;
		private bool _started;

		public MTFunction _MTFunction;
		public object _Object;

		public MiracleMTForm()
		{
			_label = new Label();
			_progressBar = new ProgressBar();
			_buttonCancel = new Button();
			_label.SetBounds(12, 9, 300, 18);
			_progressBar.SetBounds(12, 32, 300, 20);
			_buttonCancel.Text = "Cancel";
			_buttonCancel.SetBounds(237, 62, 75, 23);
			_buttonCancel.Click += new EventHandler(buttonCancel_Click);
			Controls.AddRange(new Control[] { _label, _progressBar, _buttonCancel });
			ClientSize = new Size(324, 97);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;

			_worker = new BackgroundWorker();
			_worker.WorkerReportsProgress = true;
			_worker.WorkerSupportsCancellation = true;
			_worker.DoWork += new DoWorkEventHandler(worker_DoWork);
			_worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
			_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
		}

		public string _Label
		{
			get { return _label.Text; }
			set { _label.Text = value; }
		}

		/// <summary>
		/// Keeps the argument; the job starts when the dialog is shown.
		/// </summary>
		public void Start(object argument)
		{
			if (_MTFunction == null)
				throw new InvalidOperationException("MiracleMTForm: _MTFunction is not set");
			_argument = argument;
			_started = true;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (_started && !_worker.IsBusy)
				_worker.RunWorkerAsync(_argument);
		}

		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			e.Result = _MTFunction(e.Argument, (BackgroundWorker)sender, e);
		}

		private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			_progressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
		}

		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				MessageBox.Show(this, e.Error.Message, Text);
				DialogResult = DialogResult.Cancel;
			}
			else if (e.Cancelled)
				DialogResult = DialogResult.Cancel;
			else
			{
				_Object = e.Result;
				DialogResult = DialogResult.OK;
			}
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			if (_worker.IsBusy)
				_worker.CancelAsync();
			else
				DialogResult = DialogResult.Cancel;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// The job keeps running until it sees the cancel; the dialog waits for its result.
			if (_worker.IsBusy)
			{
				_worker.CancelAsync();
				e.Cancel = true;
			}
			base.OnFormClosing(e);
		}
	}
}
