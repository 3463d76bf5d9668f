/*
 * A dialog that holds a levels control (customLevels) and a fabric name box, and forwards level
 * changes to outside subscribers. Each change raised by customLevels builds a HistoRemap from the
 * five level values, then calls the handlers attached through _levelsChangedMessenger; with no
 * subscriber nothing is computed. OK and Cancel set DialogResult to true or false and close the
 * window.
 */
using System.Windows;
using System.Windows.Controls;
using WpfCustomRGBHisto ;

namespace WearDesign
{
    /// <summary>
    /// Interaction logic for GlossyWindow.xaml
    /// </summary>
    public partial class GlossyWindow : Window
    {
        Wear _wear;
        HistoRemap histoRemap ;

        public delegate void LevelsChangedDelegate(LevelValues levels)  ;
        LevelsChangedDelegate levelsChangedHandler;

        /// <summary>
        /// Custom accessors store subscribers in levelsChangedHandler, which LevelsChanged checks
        /// for null before raising.
        /// </summary>
        public event LevelsChangedDelegate _levelsChangedMessenger
        { add { levelsChangedHandler += value; } remove { levelsChangedHandler -= value; } }

        public GlossyWindow()
        {
            InitializeComponent();

            customLevels.levelsValueChanged += new CustomLevels.LevelsValueChangedEventHandler(LevelsChanged);
        }

        private void LevelsChanged(LevelValues levels)
        {
            if (levelsChangedHandler == null) return;
            histoRemap = new HistoRemap();
            // The arguments follow the order in-black, in-gray, in-white, out-black, out-white,
            // the same order the Levels property uses.
            histoRemap.RemapAll(levels.InputBlack, levels.InputGray, levels.InputWhite, levels.OutputBlack, levels.OutputWhite);
            levelsChangedHandler(levels);
        }

        /// <summary>
        /// Returns custom levels values in the form: in-black, in-gray, in-white, out-black, out-white
        /// </summary>
        public double[] Levels
        {
            get
            {
                return customLevels.GetLevels();
            }
            set
            {
                customLevels.SetStartupValues(value);
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        public string _FabricName
        {
            get { return fabricName.Text; }
            set { fabricName.Text = value; }
        }
    }
}
