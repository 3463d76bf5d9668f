// Stands in for the WpfCustomRGBHisto library (a WPF "levels" control with a tone remapper), which is not
// served by NuGet. Only what WearDesign calls: LevelValues (in-black, in-gray, in-white, out-black,
// out-white), HistoRemap (a 256-entry lookup table over 32-bit pixels) and CustomLevels (five sliders).
// InputGray is read on a 0..255 scale as the place of mid-gray between InputBlack and InputWhite
// (127.5 = straight line); the original library's own curve is not known.
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfCustomRGBHisto
{
	public class LevelValues
	{
		double[] _values = { 0, 127.5, 255, 0, 255 };

		public LevelValues() { }

		/// <summary>values: in-black, in-gray, in-white, out-black, out-white.</summary>
		public LevelValues(double[] values)
		{
			if (values == null || values.Length < 5)
				throw new ArgumentException("LevelValues needs 5 values");
			_values = (double[])values.Clone();
		}

		public double[] Values { get { return (double[])_values.Clone(); } }
		public double InputBlack { get { return _values[0]; } }
		public double InputGray { get { return _values[1]; } }
		public double InputWhite { get { return _values[2]; } }
		public double OutputBlack { get { return _values[3]; } }
		public double OutputWhite { get { return _values[4]; } }
	}

	public class HistoRemap
	{
		readonly byte[] _map = new byte[256];

		public HistoRemap()
		{
			for (int i = 0; i < 256; i++)
				_map[i] = (byte)i;
		}

		public void RemapAll(double inBlack, double inGray, double inWhite, double outBlack, double outWhite)
		{
			double range = Math.Max(1, inWhite - inBlack);
			double mid = Math.Min(0.99, Math.Max(0.01, inGray / 255.0));
			double exponent = Math.Log(0.5) / Math.Log(mid);
			for (int i = 0; i < 256; i++)
			{
				double t = Math.Min(1, Math.Max(0, (i - inBlack) / range));
				double v = outBlack + (outWhite - outBlack) * Math.Pow(t, exponent);
				_map[i] = (byte)Math.Round(Math.Min(255, Math.Max(0, v)));
			}
		}

		/// <summary>Remaps the three colour bytes of each 4-byte pixel; the fourth byte is copied.</summary>
		public unsafe void RemapImageArray(byte* src, byte* dest, int pixelCount)
		{
			for (int i = 0; i < pixelCount; i++, src += 4, dest += 4)
			{
				dest[0] = _map[src[0]];
				dest[1] = _map[src[1]];
				dest[2] = _map[src[2]];
				dest[3] = src[3];
			}
		}
	}

	public class CustomLevels : UserControl
	{
		public delegate void LevelsValueChangedEventHandler(LevelValues levels);
		public event LevelsValueChangedEventHandler levelsValueChanged;

		static readonly string[] Names = { "Input black", "Input gray", "Input white", "Output black", "Output white" };
		readonly Slider[] _sliders = new Slider[5];
		bool _settingUp;

		public CustomLevels()
		{
			StackPanel panel = new StackPanel();
			double[] start = new LevelValues().Values;
			for (int i = 0; i < 5; i++)
			{
				panel.Children.Add(new Label { Content = Names[i] });
				_sliders[i] = new Slider { Minimum = 0, Maximum = 255, Width = 256, Value = start[i] };
				_sliders[i].ValueChanged += Slider_ValueChanged;
				panel.Children.Add(_sliders[i]);
			}
			Content = panel;
		}

		void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!_settingUp && levelsValueChanged != null)
				levelsValueChanged(new LevelValues(GetLevels()));
		}

		public double[] GetLevels()
		{
			double[] ret = new double[5];
			for (int i = 0; i < 5; i++)
				ret[i] = _sliders[i].Value;
			return ret;
		}

		/// <summary>Sets the sliders without raising levelsValueChanged.</summary>
		public void SetStartupValues(double[] values)
		{
			if (values == null)
				return;
			_settingUp = true;
			for (int i = 0; i < 5 && i < values.Length; i++)
				_sliders[i].Value = values[i];
			_settingUp = false;
		}
	}
}
