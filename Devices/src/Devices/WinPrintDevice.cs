using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Threading;
using System.Windows.Forms;
using GarroDex;
using Hit;
using Hit.LCMS;
using LanmeNia;

namespace Devices
{
	/// <summary>
	/// Windows printer: the job is rendered to an RGB page at its print resolution (capped at
	/// DitherResolution) and printed at its physical size through System.Drawing.Printing on the
	/// printer chosen in the device's properties.
	/// </summary>
	[Serializable]
	public class WinPrintDevice : Device
	{
		private string _printerName;

		[NonSerialized]
		private Bitmap _page;

		// Mono's list of installed printers is not thread-safe: the Properties panel lists it on the
		// UI thread while a print worker checks its printer settings.
		private static readonly object _printersLock = new object();
		// The installed printers as the Properties panel last listed them.
		private static List<string> _installedPrinters = new List<string>();

		public WinPrintDevice()
		{
			Name = "Windows Printer";
			Description = "";
			_ditherResolution = new SizeF(300, 300);
			_printerName = PrinterSettingsFor(null).PrinterName;
		}

		public string PrinterName
		{
			get { return _printerName; }
			set { _printerName = value; }
		}

		public override int MaxColorantCount
		{
			get { return 3; }
		}

		public override uint DitherBitCount
		{
			get { return 24; }
		}

		public override object Print(object mnpOb, BackgroundWorker worker, DoWorkEventArgs e)
		{
			_dc = new DeviceContext(new SizeF(1, 1), DitherResolution, LcmsWrapper.TYPE_BGR_8, false, IsPcsLab);
			return base.Print(mnpOb, worker, e);
		}

		protected override void ConnectToDevice()
		{
			if (!PrinterSettingsFor(_printerName).IsValid)
				throw new MiracleException("Printer not found: " + _printerName);
		}

		private static PrinterSettings PrinterSettingsFor(string name)
		{
			lock (_printersLock)
			{
				PrinterSettings ps = new PrinterSettings();
				if (!string.IsNullOrEmpty(name))
					ps.PrinterName = name;
				return ps;
			}
		}

		protected override void PrintHeader(MDataManipulator mnp)
		{
			SizeF szf = mnp.GetDimensionPX(DeviceContext);
			_page = new Bitmap(Math.Max(1, (int)szf.Width), Math.Max(1, (int)szf.Height), PixelFormat.Format24bppRgb);
			_page.SetResolution(_dc.PrintResolution.Width, _dc.PrintResolution.Height);
		}

		protected override unsafe void PrintData(MDataManipulator mnp, BackgroundWorker worker, DoWorkEventArgs e)
		{
			int w = _page.Width, h = _page.Height;
			BitmapData bd = _page.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
			try
			{
				int oldPercent = 0;
				for (int y = 0; y < h; y++)
				{
					byte* p = (byte*)bd.Scan0 + (long)y * bd.Stride;
					MiracleUtility.MemSet(p, 255, w * 3);
					mnp.ReadLine(p, (uint)y, 0, (uint)w, _dc);
					if (worker != null)
					{
						if (worker.CancellationPending)
						{
							e.Cancel = true;
							return;
						}
						int percent = (int)((float)y / h * 100);
						if (percent > oldPercent)
						{
							oldPercent = percent;
							worker.ReportProgress(percent);
						}
					}
				}
			}
			finally
			{
				_page.UnlockBits(bd);
			}

			lock (_printersLock)
			using (PrintDocument doc = new PrintDocument())
			{
				doc.DocumentName = string.IsNullOrEmpty(mnp.Name) ? Name : mnp.Name;
				doc.PrinterSettings = PrinterSettingsFor(_printerName);
				doc.PrintController = new StandardPrintController();
				doc.PrintPage += PrintPage;
				doc.Print();
			}
		}

		// The page is drawn at its physical size (Graphics units are hundredths of an inch).
		private void PrintPage(object sender, PrintPageEventArgs e)
		{
			SizeF sz = new SizeF(_page.Width * 100f / _page.HorizontalResolution, _page.Height * 100f / _page.VerticalResolution);
			e.Graphics.DrawImage(_page, new RectangleF(e.MarginBounds.Location, sz));
			e.HasMorePages = false;
		}

		// The page went to the printer whole at the end of PrintData: nothing follows it.
		protected override void PrintFooter()
		{
		}

		protected override void CloseDevice()
		{
			if (_page != null)
				_page.Dispose();
			_page = null;
		}

		protected override void LoadPropertiesForSendJob(PropertyGridEx.PropertyGridEx pgEx, bool readOnly)
		{
			pgEx.ShowCustomProperties = true;
			pgEx.Item.Clear();
			object o = this;
			AddPrinterItem(pgEx, ref o, readOnly);
		}

		protected override void LoadPropertiesForPysicalDevice(PropertyGridEx.PropertyGridEx pgEx, bool readOnly)
		{
			pgEx.ShowCustomProperties = true;
			pgEx.Item.Clear();
			object o = this;
			pgEx.Item.Add("Name", ref o, "Name", readOnly, "General", "Device name.", true);
			pgEx.Item.Add("Description", ref o, "Description", readOnly, "General", "Device Description.", true);
			AddPrinterItem(pgEx, ref o, readOnly);
			pgEx.Item.Add("Resolution", ref o, "DitherResolution", readOnly, "General", "Highest resolution (dpi) the page is rendered at.", true);
			pgEx.Item.Add("Mirror", ref o, "Mirror", readOnly, "Extra", "Flip Horizontal.", true);
		}

		private static void AddPrinterItem(PropertyGridEx.PropertyGridEx pgEx, ref object o, bool readOnly)
		{
			pgEx.Item.Add("Printer", ref o, "PrinterName", readOnly, "General", "Windows printer the jobs go to.", true);
			// A print holds the lock until its page is spooled: rather than wait for it, the panel
			// then offers the printers it listed last.
			if (Monitor.TryEnter(_printersLock))
				try
				{
					_installedPrinters = new List<string>();
					foreach (string printer in PrinterSettings.InstalledPrinters)
						_installedPrinters.Add(printer);
				}
				finally
				{
					Monitor.Exit(_printersLock);
				}
			pgEx.Item[pgEx.Item.Count - 1].Datasource = _installedPrinters;
		}

		public override DialogResult ShowPropertyDialog(Device.PropertyGridLoadType loadType)
		{
			return DevicePropertyDialog.Show(this, loadType);
		}

		public override void IsParamsOK(Device.PropertyGridLoadType loadType)
		{
			if (string.IsNullOrEmpty(Name) || Name.Trim().Length == 0)
				throw new MiracleException("Device name is empty!");
			if (DitherResolution.Width < 1 || DitherResolution.Height < 1)
				throw new MiracleException("Resolution is invalid!");
			if (!PrinterSettingsFor(_printerName).IsValid)
				throw new MiracleException("Printer not found: " + _printerName);
		}
	}
}
