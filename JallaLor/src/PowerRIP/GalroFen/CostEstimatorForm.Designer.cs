namespace PowerRIP.GalroFen
{
    partial class CostEstimatorForm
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
            this.costEstimator1 = new CostEstimator();
            this.SuspendLayout();
            // 
            // costEstimator1
            // 
            this.costEstimator1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.costEstimator1.Location = new System.Drawing.Point(0, 0);
            this.costEstimator1.Name = "costEstimator1";
            this.costEstimator1.Size = new System.Drawing.Size(966, 632);
            this.costEstimator1.TabIndex = 0;
            // 
            // CostEstimatorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(966, 632);
            this.Controls.Add(this.costEstimator1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CostEstimatorForm";
            this.Text = "Cost Estimator";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CostEstimatorForm_FormClosing);
            this.ResumeLayout(false);
        }

        #endregion

        private CostEstimator costEstimator1;
    }
}
