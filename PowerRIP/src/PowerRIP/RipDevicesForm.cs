/*
 * Dockable tool window whose whole client area is one device list control, to which list setup is
 * forwarded.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PowerRIP
{
    public class RipDevicesForm : DockSample.ToolWindow
    {
        private IContainer components;
        private JallaLor.DeviceListViewUC deviceListViewUC1;

        public RipDevicesForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Hands the tree view and index unchanged to the embedded control, which exists only once
        /// the constructor has run InitializeComponent.
        /// </summary>
        public void InitList(TreeView tv, int index)
        {
            deviceListViewUC1.InitList(tv, index);
        }

        /// <summary>
        /// Disposes the components container only on explicit disposal and when it is non-null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.deviceListViewUC1 = new JallaLor.DeviceListViewUC();
            this.SuspendLayout();
            // 
            // deviceListViewUC1
            // 
            this.deviceListViewUC1.Dock = DockStyle.Fill;
            this.deviceListViewUC1.Location = new Point(0, 0);
            this.deviceListViewUC1.Margin = new Padding(5);
            this.deviceListViewUC1.Name = "deviceListViewUC1";
            this.deviceListViewUC1.Size = new Size(324, 404);
            this.deviceListViewUC1.TabIndex = 0;
            // 
            // RipDevicesForm
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(324, 404);
            this.Controls.Add(this.deviceListViewUC1);
            this.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(162)));
            this.Margin = new Padding(5);
            this.Name = "RipDevicesForm";
            this.TabText = "Cihaz Penceresi";
            this.Text = "Cihaz Penceresi";
            this.ResumeLayout(false);
        }
    }
}
