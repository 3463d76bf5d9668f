/*
 * Tests that each image file opens with its size, resolution and pixels, and that containers
 * place, crop and repeat their children. Most tests use 150 dpi on both sides, so one image pixel
 * is one device pixel and exact bytes can be compared.
 */
using System;
using System.Drawing;
using System.IO;
using GarroDex;
using Hit;
using Hit.LCMS;
using Xunit;
using static PowerRIP.Tests.Helpers;

namespace PowerRIP.Tests
{
	public class ImageCoreTests
	{
		/// <summary>
		/// Reads one line of the first data of the image at scale 1 into a buffer of Width times
		/// the pixel stride, giving x 0 to Width - 1.
		/// </summary>
		static unsafe byte[] DataLine(MDataManipulator mnp, uint line)
		{
			IMScaledLineReadable data = mnp.ReelDatum[0];
			byte[] buf = new byte[mnp.Size.Width * data.PxDesc.PixelsStride];
			fixed (byte* p = buf)
				data.ReadScaledLine(p, line, 0, (uint)mnp.Size.Width - 1, false, new SizeF(1f, 1f));
			return buf;
		}

		// Each file is 4x3 px of one colour with a second colour at (1,2); the reader is picked by extension.
		[Theory]
		[InlineData("rgb4x3.tif", 150, 3, new byte[] { 10, 20, 30 }, new byte[] { 200, 100, 50 })]
		[InlineData("cmyk4x3.tif", 200, 4, new byte[] { 25, 51, 76, 102 }, new byte[] { 0, 255, 127, 102 })]
		[InlineData("rgb4x3.png", 127, 3, new byte[] { 10, 20, 30 }, new byte[] { 200, 100, 50 })]
		[InlineData("rgb4x3.psd", 300, 3, new byte[] { 10, 20, 30 }, new byte[] { 200, 100, 50 })]
		public void Fabric_OpensFileAndReadsItsPixels(string file, int dpi, int channels, byte[] ground, byte[] spot)
		{
			MDataManipulator mnp = MDataManipulator.Fabric(Data(file), null, null);

			Assert.Equal(new Size(4, 3), mnp.Size);
			Assert.Equal(new SizeF(dpi, dpi), mnp.Resolution);
			Assert.Equal(channels, mnp.PxDesc.ChannelCount);
			byte[] line = DataLine(mnp, 2);
			Assert.Equal(ground, Pixel(line, 0, channels));
			Assert.Equal(spot, Pixel(line, 1, channels));
		}

		/// <summary>
		/// Copies the stride bytes of pixel x. For example, x 45 with stride 3 gives bytes 135 to
		/// 137.
		/// </summary>
		static byte[] Pixel(byte[] line, int x, int stride)
		{
			byte[] px = new byte[stride];
			Array.Copy(line, x * stride, px, 0, stride);
			return px;
		}

		/// <summary>
		/// The device's 150 dpi matches the tile's, so reads are not scaled.
		/// </summary>
		static DeviceContext Rgb150()
		{
			return new DeviceContext(new SizeF(1f, 1f), new SizeF(150f, 150f), LcmsWrapper.TYPE_RGB_8, false, false);
		}

		static MDataManipulator Tile()
		{
			MDataManipulator mnp = MDataManipulator.Fabric(Data("rgb4x3.tif"), null, null);
			// The tests that use this tile expect the file's own bytes back, so the intent is set
			// to DirectData before any read.
			mnp._IntendType = DeviceContext.IntendType.DirectData;
			return mnp;
		}

		[Fact]
		public void Hit_ComposesTwoChildrenSideBySide()
		{
			HIT hit = new HIT(new Size(8, 3), new SizeF(150f, 150f), PointF.Empty);
			MDataManipulator right = Tile();
			// 4/150 inch at 150 dpi is 4 px, so the second tile starts right after the first one
			// ends.
			right.PysicalLocationINCH = new PointF(4 / 150f, 0f);
			hit.AddManipulator(Tile());
			hit.AddManipulator(right);

			byte[] line = ReadLine(hit, 2, 8, Rgb150());

			for (int x = 0; x < 8; x++)
				Assert.Equal(x % 4 == 1 ? new byte[] { 200, 100, 50 } : new byte[] { 10, 20, 30 }, Pixel(line, x, 3));
		}

		[Fact]
		public unsafe void Container_ReadsARegionWithTheChildInItsPlace_CropsToTheCropSize_FlattensEmptyToItsSize()
		{
			HIT hit = new HIT(new Size(8, 6), new SizeF(150f, 150f), PointF.Empty);
			MDataManipulator child = Tile();
			// At 150 dpi this places the child at (4,3) px, so its spot (1,2) lands at (5,5).
			child.PysicalLocationINCH = new PointF(4 / 150f, 3 / 150f);
			hit.AddManipulator(child);

			// The stride is 8 px times 3 bytes. Filling the buffer with 255 beforehand makes any
			// pixel the read does not cover stay white.
			byte[] buf = new byte[8 * 3 * 6];
			for (int i = 0; i < buf.Length; i++) buf[i] = 255;
			fixed (byte* p = buf)
				hit.ReadRegion(p, 8 * 3, new RectangleF(0, 0, 8, 6), Rgb150());
			// The child's spot (1,2) lies at (5,5) of the region; its own corner (0,0) stays blank.
			Assert.Equal(new byte[] { 200, 100, 50 }, Pixel(buf, 5 * 8 + 5, 3));
			Assert.Equal(new byte[] { 255, 255, 255 }, Pixel(buf, 0, 3));

			DeviceContextBase dc = new DeviceContextBase(new SizeF(1f, 1f), new SizeF(150f, 150f));
			// A crop of 6 x 4 px starting at (1,1) should shrink the reported dimension to 6 x 4.
			hit.SetCropAddPX(new RectangleF(1, 1, 6, 4), dc);
			Assert.Equal(new SizeF(6, 4), hit.GetDimensionPX(dc));

			HIT empty = new HIT(new Size(8, 6), new SizeF(150f, 150f), PointF.Empty);
			empty.Flatten();
			Assert.Equal(new Size(8, 6), empty.Size);
		}

		[Fact]
		public void Fabric_PsdHeldOpenForReadingElsewhere_Opens()
		{
			// The stream stays open with only read sharing while Fabric runs, so Fabric must open
			// the file in a way that allows that sharing.
			using (new FileStream(Data("rgb4x3.psd"), FileMode.Open, FileAccess.Read, FileShare.Read))
				Assert.Equal(new Size(4, 3), MDataManipulator.Fabric(Data("rgb4x3.psd"), null, null).Size);
		}

		[Fact]
		public void RepeatContainer_ShiftsEachTileRowByTheRepeatFactor()
		{
			MRepeatContainer rep = new MRepeatContainer(new Size(8, 6), new SizeF(150f, 150f), PointF.Empty, null);
			rep.AddManipulator(Tile());
			rep.RepeatVertical = false;
			// With horizontal repeat, half of a 4 px tile is a 2 px shift, so the spot moves from
			// x 1 to x 3 and x 7.
			rep.RepeatFactor = 0.5f;
			rep.Repeat = true;

			// Line 5 is tile row 2 of the second tile row, which starts half a tile (2 px) in.
			byte[] line = ReadLine(rep, 5, 8, Rgb150());

			for (int x = 0; x < 8; x++)
				Assert.Equal(x % 4 == 3 ? new byte[] { 200, 100, 50 } : new byte[] { 10, 20, 30 }, Pixel(line, x, 3));
		}

		static unsafe byte[] CmykLine(DeviceContext cmyk)
		{
			byte[] buf = new byte[4 * 4];
			fixed (byte* p = buf)
				Tile().ReadLine(p, 2, 0, 4, cmyk);
			return buf;
		}

		[Fact]
		public void DeviceContext_CmykReadAfterAnRgbRead_GetsItsOwnTransform()
		{
			// The transform cache is shared by all contexts: an RGB device's entry must not serve a CMYK one.
			DeviceContext cmyk = new DeviceContext(new SizeF(1f, 1f), new SizeF(150f, 150f), LcmsWrapper.TYPE_CMYK_8, false, false);
			// Clearing the cache here makes the first CMYK read build its own transform.
			DeviceContext._dicTransform.Clear();
			byte[] alone = CmykLine(cmyk);
			// The cache is cleared again so that only the RGB read's entry is in it when the CMYK
			// context reads a second time.
			DeviceContext._dicTransform.Clear();
			ReadLine(Tile(), 2, 4, Rgb150());

			Assert.Equal(alone, CmykLine(cmyk));
		}

		[Fact]
		public unsafe void TiledData_ReadsRegionAcrossTileRowsAndLineEndingOnATileEdge()
		{
			// 1000x1000 px is 15x15 tiles of 66 px (the last 76); line y holds the value y.
			MTiledData td = new MTiledData();
			td.Create(Path.Combine(Path.GetTempPath(), "powerrip-tiled-"), new Size(1000, 1000), new FileImageReader.PixelDescription(FileImageReader.PixelDescription.MirPixelFormat.BGR, 3, 8));
			byte[] line = new byte[1000 * 3];
			fixed (byte* p = line)
				for (uint y = 0; y < 1000; y++)
				{
					// Each byte of line y is set to y, so any byte read back names its source
					// line.
					for (int i = 0; i < line.Length; i++) line[i] = (byte)y;
					td.WriteLine(p, y);
				}

			// Lines 60..79 span tile rows 0 and 1; the second row goes below the first's 6 lines.
			byte[] buf = new byte[30 * 20 * 4];
			fixed (byte* p = buf)
			{
				td.ReadRegion(p, 30, new Rectangle(0, 60, 10, 20), false);
				Assert.Equal(70, buf[30 * 10]);
				Assert.Equal(79, buf[30 * 19]);
				// x 0..66 ends on the first pixel of tile 1: 67 px.
				Assert.Equal(67 * 3, td.ReadLine(p, 0, 0, 66, false));
			}
			// Removes the tile files created under the temp-path prefix.
			td.DeletePerminently();
		}
	}
}
