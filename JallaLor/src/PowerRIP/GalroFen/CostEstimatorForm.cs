/*
 * Wraps a CostEstimator control that fills the form; _Create passes it a device and data
 * manipulator, and closing the form cancels all its printing.
 */
using System.Windows.Forms;
using Devices;
using Hit;
using RipStr;

namespace PowerRIP.GalroFen
{
    public partial class CostEstimatorForm : Form
    {
        public CostEstimatorForm()
        {
            InitializeComponent();

            // Replaces the title set by the designer, so it must come after InitializeComponent.
            this.Text = MStrings.CostEstimator;
        }

        public void _Create(Device device, MDataManipulator mnp) { costEstimator1.Create(device, mnp); }

        private void CostEstimatorForm_FormClosing(object sender, FormClosingEventArgs e) { costEstimator1.CancelAllPrint();
        }
    }
}
