/*
 * Dialog wrapping the psuc property control. Its write-only properties pass an initial 3D effect,
 * an angle and change callbacks straight to that control, and its buttons set the dialog result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WearDesign
{
    /// <summary>
    /// Interaction logic for WindowPropertySettings.xaml
    /// </summary>
    public partial class WindowPropertySettings : Window
    {
        public WindowPropertySettings()
        {
            InitializeComponent();
        }
        public System.Drawing.SizeF _3DEffect { set { psuc._3DEffect = value; } }
        public double _Angle { set { psuc._Angle = value; } }
        public PropertySettigsUC.SliderValueChangedDelegate _AngleChanged { set { psuc._angleChanged = value; } }
        public PropertySettigsUC.SliderSizeValueChangedDelegate _3DEffectXYChanged { set { psuc._3DEffectXYChanged = value; } }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
            
        }

        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog, so this handler needs no
        /// Close call.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
