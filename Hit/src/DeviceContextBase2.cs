/*
 * Keeps separate horizontal and vertical factors for view scaling and for print resolution, built
 * either from ScaleFactor values or from doubles through ScaleFactor.FromDouble. The horizontal
 * view factor is applied to X coordinates and widths, and the vertical one to Y coordinates and
 * heights. Rectangles are scaled through their location and size. A pixel point is converted by
 * applying the view factors first and then removing the print resolution factor on each axis.
 */
using System;

using System.Drawing;
using MirPaint;

namespace Hit
{
	public class DeviceContextBase2 : System.ICloneable
	{
		public ScaleFactor _viewScaleH;
		public ScaleFactor _viewScaleV;

		public ScaleFactor _printResDpiH;
		public ScaleFactor _printResDpiV;

		public DeviceContextBase2(ScaleFactor viewScaleH, ScaleFactor viewScaleV, ScaleFactor printResH, ScaleFactor printResV)
		{
			_viewScaleH = viewScaleH;
			_viewScaleV = viewScaleV;
			_printResDpiH = printResH;
			_printResDpiV = printResV;
		}

		public DeviceContextBase2(double viewScaleH, double viewScaleV, double printResH, double printResV)
		{
			_viewScaleH = ScaleFactor.FromDouble(viewScaleH);
			_viewScaleV = ScaleFactor.FromDouble(viewScaleV);
			_printResDpiH = ScaleFactor.FromDouble(printResH);
			_printResDpiV = ScaleFactor.FromDouble(printResV);
		}

		public Point ScalePoint( Point pt )
		{
			return new Point( _viewScaleH.ScaleScalar( pt.X ), _viewScaleV.ScaleScalar( pt.Y ) );
		}

		public PointF ScalePointF( PointF pt )
		{
			return new PointF( _viewScaleH.ScaleScalar( pt.X ), _viewScaleV.ScaleScalar( pt.Y ) );
		}

		public Size ScaleSize( Size sz )
		{
			return new Size( _viewScaleH.ScaleScalar(sz.Width), _viewScaleV.ScaleScalar(sz.Height) );
		}
		public SizeF ScaleSizeF( SizeF sz )
		{
			return new SizeF( _viewScaleH.ScaleScalar(sz.Width), _viewScaleV.ScaleScalar(sz.Height) );
		}
		/// <summary>
		/// Location and size are scaled separately, so the right and bottom edges come from the
		/// scaled size rather than from scaling the original edges.
		/// </summary>
		public Rectangle ScaleRectangle( Rectangle rc )
		{
			return new Rectangle(ScalePoint(rc.Location),ScaleSize(rc.Size) );
		}
		public RectangleF ScaleRectangle( RectangleF rc )
		{
			return new RectangleF(ScalePointF(rc.Location),ScaleSizeF(rc.Size) );
		}


		/// <summary>
		/// The order matters: view scaling is applied first, and each axis is then unscaled by its
		/// own print resolution factor.
		/// </summary>
		PointF PixToInch( Point pix )
		{
			PointF pt = new PointF( (float)pix.X, (float)pix.Y );
			pt = ScalePointF( pt );
			pt.X = _printResDpiH.UnscaleScalar ( pt.X );
			pt.Y = _printResDpiV.UnscaleScalar ( pt.Y );
			return pt;


		}
	
		#region ICloneable Members

		public object Clone() //ICloneable
		{
			return new DeviceContextBase2( _viewScaleH, _viewScaleV, _printResDpiH, _printResDpiV );
		}
		
		#endregion

	}

}
