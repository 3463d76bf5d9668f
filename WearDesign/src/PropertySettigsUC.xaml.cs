/*
 * A panel of sliders that edits a rotation angle and a two-axis 3D effect, and reports changes
 * back through two public delegate fields. The write-only properties let the owner push values
 * into the sliders. Setting a slider's Value raises its ValueChanged handler when the value
 * actually changes, so a pushed value is also echoed back through the delegates. Exceptions in the
 * handlers are logged through MiracleObject.AddErr rather than rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LanmeNia;
using System.Drawing;

namespace WearDesign
{
    /// <summary>
    /// PropertySettigsUC.xaml etkileşim mantığı
    /// </summary>
    public partial class PropertySettigsUC : UserControl
    {
        /// <summary>
        /// Called with the raw slider value, not the wrapped value shown in the label; while it is
        /// null, moving the slider only updates the label.
        /// </summary>
        public SliderValueChangedDelegate _angleChanged;
        public SliderSizeValueChangedDelegate _3DEffectXYChanged;

        public PropertySettigsUC() 
        {
            InitializeComponent();
        }

        private void sliderAngle_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try 
            {
                // Truncates and then wraps for display, so 370.6 shows as 10; a negative value
                // keeps its sign, because the C# remainder follows the dividend.
                _lblAngle.Content = ((int)e.NewValue % 360).ToString();
                if (_angleChanged != null) 
                {
                    _angleChanged(e.NewValue);
                }
            }
            catch(Exception ex) 
            {
                MiracleObject.AddErr("Angle sliderChanged event inde problem!", ex.Message);
            }
        }

        private void slider3DX_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (_3DEffectXYChanged != null)
                {
                    // Each axis handler sends both axes, pairing the new value with the other
                    // slider's current value, so a subscriber always receives a complete size.
                    _3DEffectXYChanged(new SizeF((float)e.NewValue, (float)slider3DY.Value));
                }
            }
            catch (Exception ex)
            {
                MiracleObject.AddErr("_3DEffectXChanged sliderChanged event inde problem!", ex.Message);
            }
        }

        private void slider3DY_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (_3DEffectXYChanged != null)
                {
                    _3DEffectXYChanged(new SizeF((float)slider3DX.Value, (float)e.NewValue));
                }
            }
            catch (Exception ex)
            {
                MiracleObject.AddErr("_3DEffectYChanged sliderChanged event inde problem!", ex.Message);
            }
        }

        public double _Angle 
        {
            set 
            {
                // Uses the same truncate-and-wrap as the label, so 725.9 becomes 5 before it
                // reaches the slider, which still coerces it into its own range.
                int angle = (int)value % 360;
                sliderAngle.Value = angle;
            }
        }

        public double _3DEffectX 
        {
            set 
            {
                slider3DX.Value = value;
            }
        }

        public double _3DEffectY 
        {
            set 
            {
                slider3DY.Value = value;
            }
        }

        public SizeF _3DEffect 
        {
            set 
            {
                // Width is assigned first, so when both axes change a subscriber gets one callback
                // with the new width and old height, then a second with both new.
                slider3DX.Value = value.Width;
                slider3DY.Value = value.Height;
            }
        }

        public delegate void SliderValueChangedDelegate(double val);
        public delegate void SliderSizeValueChangedDelegate(SizeF val);
    }
}
