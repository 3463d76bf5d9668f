namespace JallaLor
{
	partial class frmRipCrop
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.labelX = new System.Windows.Forms.Label();
			this.numericUpDownX = new System.Windows.Forms.NumericUpDown();
			this.labelY = new System.Windows.Forms.Label();
			this.numericUpDownY = new System.Windows.Forms.NumericUpDown();
			this.labelWidth = new System.Windows.Forms.Label();
			this.numericUpDownW = new System.Windows.Forms.NumericUpDown();
			this.labelHeight = new System.Windows.Forms.Label();
			this.numericUpDownH = new System.Windows.Forms.NumericUpDown();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownX)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownY)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownW)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownH)).BeginInit();
			this.SuspendLayout();
			// 
			// labelX
			// 
			this.labelX.AutoSize = true;
			this.labelX.Location = new System.Drawing.Point(12, 16);
			this.labelX.Name = "labelX";
			this.labelX.Size = new System.Drawing.Size(38, 13);
			this.labelX.TabIndex = 0;
			this.labelX.Text = "X";
			// 
			// numericUpDownX
			// 
			this.numericUpDownX.DecimalPlaces = 1;
			this.numericUpDownX.Location = new System.Drawing.Point(92, 14);
			this.numericUpDownX.Name = "numericUpDownX";
			this.numericUpDownX.Size = new System.Drawing.Size(120, 20);
			this.numericUpDownX.TabIndex = 1;
			this.numericUpDownX.ValueChanged += new System.EventHandler(this.numericUpDownX_ValueChanged);
			// 
			// labelY
			// 
			this.labelY.AutoSize = true;
			this.labelY.Location = new System.Drawing.Point(12, 44);
			this.labelY.Name = "labelY";
			this.labelY.Size = new System.Drawing.Size(38, 13);
			this.labelY.TabIndex = 2;
			this.labelY.Text = "Y";
			// 
			// numericUpDownY
			// 
			this.numericUpDownY.DecimalPlaces = 1;
			this.numericUpDownY.Location = new System.Drawing.Point(92, 42);
			this.numericUpDownY.Name = "numericUpDownY";
			this.numericUpDownY.Size = new System.Drawing.Size(120, 20);
			this.numericUpDownY.TabIndex = 3;
			this.numericUpDownY.ValueChanged += new System.EventHandler(this.numericUpDownY_ValueChanged);
			// 
			// labelWidth
			// 
			this.labelWidth.AutoSize = true;
			this.labelWidth.Location = new System.Drawing.Point(12, 72);
			this.labelWidth.Name = "labelWidth";
			this.labelWidth.Size = new System.Drawing.Size(38, 13);
			this.labelWidth.TabIndex = 4;
			this.labelWidth.Text = "Width";
			// 
			// numericUpDownW
			// 
			this.numericUpDownW.DecimalPlaces = 1;
			this.numericUpDownW.Location = new System.Drawing.Point(92, 70);
			this.numericUpDownW.Name = "numericUpDownW";
			this.numericUpDownW.Size = new System.Drawing.Size(120, 20);
			this.numericUpDownW.TabIndex = 5;
			this.numericUpDownW.Minimum = new decimal(new int[] { 1, 0, 0, 65536 });
			// 
			// labelHeight
			// 
			this.labelHeight.AutoSize = true;
			this.labelHeight.Location = new System.Drawing.Point(12, 100);
			this.labelHeight.Name = "labelHeight";
			this.labelHeight.Size = new System.Drawing.Size(38, 13);
			this.labelHeight.TabIndex = 6;
			this.labelHeight.Text = "Height";
			// 
			// numericUpDownH
			// 
			this.numericUpDownH.DecimalPlaces = 1;
			this.numericUpDownH.Location = new System.Drawing.Point(92, 98);
			this.numericUpDownH.Name = "numericUpDownH";
			this.numericUpDownH.Size = new System.Drawing.Size(120, 20);
			this.numericUpDownH.TabIndex = 7;
			this.numericUpDownH.Minimum = new decimal(new int[] { 1, 0, 0, 65536 });
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(56, 128);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 8;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(137, 128);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 9;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// frmRipCrop
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(226, 163);
			this.Controls.Add(this.labelX);
			this.Controls.Add(this.numericUpDownX);
			this.Controls.Add(this.labelY);
			this.Controls.Add(this.numericUpDownY);
			this.Controls.Add(this.labelWidth);
			this.Controls.Add(this.numericUpDownW);
			this.Controls.Add(this.labelHeight);
			this.Controls.Add(this.numericUpDownH);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmRipCrop";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Crop (mm)";
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownX)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownY)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownW)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownH)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label labelX;
		private System.Windows.Forms.NumericUpDown numericUpDownX;
		private System.Windows.Forms.Label labelY;
		private System.Windows.Forms.NumericUpDown numericUpDownY;
		private System.Windows.Forms.Label labelWidth;
		private System.Windows.Forms.NumericUpDown numericUpDownW;
		private System.Windows.Forms.Label labelHeight;
		private System.Windows.Forms.NumericUpDown numericUpDownH;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
	}
}
