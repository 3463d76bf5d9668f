// Stands in for the ColorPicker WPF control library, which is not served by NuGet. Only what WearDesign
// calls: the _ColorPicker control with its current and last colours and the CurrentColorChanged event.
// Here it is a swatch of the last and the current colour over three R, G, B sliders.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ColorPicker
{
	public class _ColorPicker : UserControl
	{
		public event RoutedEventHandler CurrentColorChanged;

		readonly Border _last = new Border { Width = 40, Height = 20 };
		readonly Border _current = new Border { Width = 40, Height = 20 };
		readonly Slider[] _rgb = new Slider[3];
		Color _currentColor = Colors.Gray;
		bool _updating;

		public _ColorPicker()
		{
			StackPanel panel = new StackPanel();
			StackPanel swatches = new StackPanel { Orientation = Orientation.Horizontal };
			swatches.Children.Add(_last);
			swatches.Children.Add(_current);
			panel.Children.Add(swatches);
			for (int i = 0; i < 3; i++)
			{
				_rgb[i] = new Slider { Minimum = 0, Maximum = 255 };
				_rgb[i].ValueChanged += Slider_ValueChanged;
				panel.Children.Add(_rgb[i]);
			}
			Content = panel;
			IsLastColor = Colors.Gray;
			IsCurrentColor = Colors.Gray;
		}

		void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!_updating)
				IsCurrentColor = Color.FromRgb((byte)_rgb[0].Value, (byte)_rgb[1].Value, (byte)_rgb[2].Value);
		}

		public Color IsCurrentColor
		{
			get { return _currentColor; }
			set
			{
				_currentColor = value;
				_current.Background = new SolidColorBrush(value);
				_updating = true;
				_rgb[0].Value = value.R;
				_rgb[1].Value = value.G;
				_rgb[2].Value = value.B;
				_updating = false;
				if (CurrentColorChanged != null)
					CurrentColorChanged(this, new RoutedEventArgs());
			}
		}

		public Color IsLastColor
		{
			get { return ((SolidColorBrush)_last.Background).Color; }
			set { _last.Background = new SolidColorBrush(value); }
		}
	}
}
