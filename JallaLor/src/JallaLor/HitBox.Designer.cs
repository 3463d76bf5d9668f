namespace JallaLor
{
	partial class ScrollablePictureBoxUC
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			if (disposing && RipMnpRegisters._nodeHandlerNotifier != null) RipMnpRegisters._nodeHandlerNotifier.UnRegisterHandler(this);
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
			this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
			this.pictureBox1 = new ScrollablePictureBoxUC.MyPictureBox();
			this.topRuler = new MirPaint.Ruler();
			this.leftRuler = new MirPaint.Ruler();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// vScrollBar1
			// 
			this.vScrollBar1.Location = new System.Drawing.Point(121, 10);
			this.vScrollBar1.Name = "vScrollBar1";
			this.vScrollBar1.Size = new System.Drawing.Size(17, 80);
			this.vScrollBar1.TabIndex = 1;
			this.vScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBar1_Scroll);
			// 
			// hScrollBar1
			// 
			this.hScrollBar1.Location = new System.Drawing.Point(8, 120);
			this.hScrollBar1.Name = "hScrollBar1";
			this.hScrollBar1.Size = new System.Drawing.Size(80, 17);
			this.hScrollBar1.TabIndex = 2;
			this.hScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBar1_Scroll);
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.SystemColors.ButtonHighlight;
			this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pictureBox1.Location = new System.Drawing.Point(18, 16);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(100, 50);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
			this.pictureBox1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseClick);
			this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
			this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
			this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
			// 
			// topRuler
			// 
			this.topRuler.BackColor = System.Drawing.Color.White;
			this.topRuler.Dock = System.Windows.Forms.DockStyle.Top;
			this.topRuler.HighlightEnabled = false;
			this.topRuler.HighlightLength = 0F;
			this.topRuler.HighlightStart = 0F;
			this.topRuler.Location = new System.Drawing.Point(0, 0);
			this.topRuler.MeasurementUnit = MirPaint.MeasurementUnit.Centimeter;
			this.topRuler.Name = "topRuler";
			this.topRuler.Offset = -16F;
			this.topRuler.Size = new System.Drawing.Size(150, 16);
			this.topRuler.TabIndex = 3;
			this.topRuler.Value = 0F;
			// 
			// leftRuler
			// 
			this.leftRuler.BackColor = System.Drawing.Color.White;
			this.leftRuler.Dock = System.Windows.Forms.DockStyle.Left;
			this.leftRuler.HighlightEnabled = false;
			this.leftRuler.HighlightLength = 0F;
			this.leftRuler.HighlightStart = 0F;
			this.leftRuler.Location = new System.Drawing.Point(0, 16);
			this.leftRuler.MeasurementUnit = MirPaint.MeasurementUnit.Centimeter;
			this.leftRuler.Name = "leftRuler";
			this.leftRuler.Offset = 0F;
			this.leftRuler.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.leftRuler.Size = new System.Drawing.Size(16, 134);
			this.leftRuler.TabIndex = 4;
			this.leftRuler.Value = 0F;
			// 
			// HitBox
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.leftRuler);
			this.Controls.Add(this.topRuler);
			this.Controls.Add(this.hScrollBar1);
			this.Controls.Add(this.vScrollBar1);
			this.Controls.Add(this.pictureBox1);
			this.DoubleBuffered = true;
			this.Name = "ScrollablePictureBoxUC";
			this.Load += new System.EventHandler(this.UserControlScrollablePictureBox_Load);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.ScrollablePictureBoxUC_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.ScrollablePictureBoxUC_DragEnter);
			this.Enter += new System.EventHandler(this.HitBox_Enter);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ScrollablePictureBoxUC_KeyDown);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ScrollablePictureBoxUC_KeyUp);
			this.Resize += new System.EventHandler(this.UserControlScrollablePictureBox_Resize);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Both bars raise vScrollBar1_Scroll, which tells them apart by sender.
		/// </summary>
		private System.Windows.Forms.VScrollBar vScrollBar1;
		private System.Windows.Forms.HScrollBar hScrollBar1;
		private ScrollablePictureBoxUC.MyPictureBox pictureBox1;
		
		#endregion

		/// <summary>
		/// Docked rulers whose visibility and size decide the picture box and scroll bar layout in
		/// SetPanelPositions.
		/// </summary>
		private MirPaint.Ruler topRuler;
		private MirPaint.Ruler leftRuler;


	}
}
