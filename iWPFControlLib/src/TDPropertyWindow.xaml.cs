/*
 * Forwards every value change from six controls to a matching public callback, so the owner sees
 * location, radius, gamma and unok values update live. The owner assigns the delegate fields after
 * construction. Both buttons only close the window, since each change has already been pushed.
 */
using System.Windows;

namespace iWPFControlLib
{
    public partial class TDPropertyWindow : Window
    {
        public delegate void GammaXChangeDelegate(double val);
        public delegate void GammaYChangeDelegate(double val);
        public delegate void LocationXChangeDelegate(double val);
        public delegate void LocationYChangeDelegate(double val);
        public delegate void RadiusChangeDelegate(double val);
        public delegate void UNokChangeDelegate(double val);

        /// <summary>
        /// Unassigned fields stay null, and changes for them are ignored.
        /// </summary>
        public LocationXChangeDelegate _locXChange;
        public LocationYChangeDelegate _locYChange;
        public RadiusChangeDelegate _radChange;
        public UNokChangeDelegate _unokChange;
        public GammaXChangeDelegate _gamXChange;
        public GammaYChangeDelegate _gamYChange;

        public TDPropertyWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Neither button reverts anything, because every change was already sent to its callback.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void locX_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // This null check lets the window run even when the owner wires only some callbacks;
            // invoking a null delegate would throw.
            if (_locXChange != null)
            {
                // Only the new value is passed; e.OldValue is discarded.
                _locXChange(e.NewValue);
            }
        }

        private void locY_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_locYChange != null)
            {
                _locYChange(e.NewValue);
            }
        }

        private void rad_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_radChange != null)
            {
                _radChange(e.NewValue);
            }
        }

        private void unok_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_unokChange != null)
            {
                _unokChange(e.NewValue);
            }
        }

        private void gammaX_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_gamXChange != null)
            {
                _gamXChange(e.NewValue);
            }
        }

        private void gammaY_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_gamYChange != null)
            {
                _gamYChange(e.NewValue);
            }
        }
    }
}
