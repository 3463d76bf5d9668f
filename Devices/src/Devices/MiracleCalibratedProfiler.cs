/*
 * Converts encoded HSB colours into device channel values and writes a calibration profile with
 * them. CreateCalibratedOldRipProfile builds a Tutak, which starts the print engine and opens a
 * Lab-to-RGB transform. It then passes Forward4444, with that Tutak as context, to
 * PrfManipulator.CreateProfile. Forward4444 decodes the 16-bit HSB input, reshapes saturation and
 * brightness in ManageSBVector from per-hue tables, remaps the hue, and sends a 12-bit RGB triple
 * through mirTransformRGBData12. The callbacks share one signature and return 1 when done, 0 when
 * the engine transform fails and -1 on an exception. Forcing a collection runs the Tutak
 * finalizer, which closes the session.
 */
using System;
using System.IO;
using Devcorp.Controls.Design;
using LanmeNia;
using GarroDex;
using Hit.LCMS;
using Hit.Devices;
using Sharp3D.Math.Core;
using Sharp3D.Math.Geometry2D;

namespace Devices
{
	/// <summary>
	/// Profil gamma manipülâsyonu yapar
	/// </summary>
	public static class MiracleCalibratedProfiler
	{
		
		
		
		/// <summary>
		/// Forward için fonksiyon
		/// </summary>
		/// <param name="In"></param>
		/// <param name="Out"></param>
		/// <param name="g"></param>
		/// <returns></returns>
		static unsafe int Forward4(ushort* In, ushort* Out, ref object g)
		{
			try
			{
				// In carries hue, saturation and brightness as 16-bit values. Hue is cut to 8 bits
				// and scaled to whole degrees in integer arithmetic, so 65535 → 255 → 255*359/255
				// = 359 and 32768 → 128 → 180. Saturation and brightness become fractions of
				// 65535.
				RGB rgb = ColorSpaceHelper.HSBtoRGB(new HSB() { Hue=In[0]/256*359/255, Saturation=In[1]/65535d, Brightness=In[2]/65535d }) ;
				// Multiplying a 0..255 channel by 257 spreads it over the full 16-bit range, since
				// 255*257 = 65535.
				Out[0] = (ushort)(rgb.Red * 257);
				Out[1] = (ushort)(rgb.Green * 257);
				Out[2] = (ushort)(rgb.Blue * 257);
			}
			catch
			{
				// An exception from the conversion is reported as -1 instead of being thrown into
				// the caller.
				return (-1) ;
			}
			return (1) ;
		}
		
		
		
		
		/// <summary>
		/// Reverse için fonksiyon
		/// </summary>
		/// <param name="In"></param>
		/// <param name="Out"></param>
		/// <param name="g"></param>
		/// <returns></returns>
		static unsafe int Rew4(ushort* In, ushort* Out, ref object g)
		{
			try
			{
				// Each 16-bit RGB input is cut to 8 bits by dividing by 256 before the HSB
				// conversion.
				HSB hsb = ColorSpaceHelper.RGBtoHSB(new RGB() { Red = (int)(In[0]/256),Green = (int)(In[1]/256),Blue=(int)(In[2]/256)}) ; 
				// Hue in degrees is scaled back to 16 bits: 180 gives 180*182.041 ≈ 32767, and 360
				// gives 65534.
				Out[0] = (ushort)(hsb.Hue *182.041); 
				Out[1] = (ushort)(hsb.Saturation * 65535);
				Out[2] = (ushort)(hsb.Brightness * 65535);
			}
			catch
			{
				return (-1) ;
			}
			return (1) ;
		}
		
		/// <summary>
		/// Full scale of the saturation/brightness plane used by the ManageSB methods. Fractions
		/// 0..1 are multiplied by it into 0..100 coordinates and divided by it on the way back.
		/// </summary>
		static float maxSB = 100f ;

		
		
		
		/// <summary>
		/// Row hue*2 remaps saturation and row hue*2+1 remaps brightness, each indexed by the value
		/// times 65535. Rows therefore need 65536 entries, and hue 359 needs 720 rows.
		/// </summary>
		static HSB SBTabler(HSB hsb, ushort[][] tableSB)
		{
			HSB newHsb = hsb ; 
			newHsb.Saturation = tableSB[(int)hsb.Hue*2][(int)(hsb.Saturation*65535)]/65535d;
			newHsb.Brightness = tableSB[(int)hsb.Hue*2+1][(int)(hsb.Brightness*65535)]/65535d;
			return newHsb ;
		}
		
		
		/// <summary>
		/// Forward için fonksiyon
		/// </summary>
		/// <param name="In"></param>
		/// <param name="Out"></param>
		/// <param name="g"></param>
		/// <returns></returns>
		static unsafe int Forward4444(ushort* In, ushort* Out, ref object g)
		{
			try
			{
				// g is the Tutak passed to CreateProfile; any other object type raises
				// InvalidCastException, which becomes -1.
				Tutak tutak = (Tutak)g ;
				tutak._counter++ ; 
				if (tutak._buffer != null) {var tmp = tutak._buffer.Length;}
				// Pinning the scratch array gives the native call below a stable pointer.
				fixed (ushort* buf = tutak._ushortBuffer) 
				{
					HSB hsb = new HSB() ;
					// Hue is decoded as in Forward4, to whole degrees 0..359, which keeps the
					// table indices below in range.
					hsb.Hue = In[0]/256*359/255;
					hsb.Saturation = In[1]/65535d ;
					hsb.Brightness = In[2]/65535d;
					// Saturation and brightness are reshaped before the hue lookup, so the tables
					// are indexed by the input hue, not the remapped one.
					hsb = ManageSBVector(hsb, tutak._briRYGCBM,tutak._tableBlack,tutak._tables,tutak._cropSat) ;
					// _hue replaces each whole-degree hue with a calibrated one and needs at least
					// 360 entries.
					hsb.Hue = tutak._hue[(int)hsb.Hue]; 
					RGB48 rgb = ColorSpaceHelper.HSBtoRGB48(hsb); 
					// 16-bit channels are shifted down to the 12 bits read by
					// mirTransformRGBData12, so 65535 becomes 4095.
					buf[0] = (ushort)(rgb.Red>>4);
					buf[1] = (ushort)(rgb.Green>>4);
					buf[2] =  (ushort)(rgb.Blue>>4);
					// Only _chCount outputs are cleared and later widened, so Out must hold at
					// least that many values.
					for(int j =0;j<tutak._chCount;j++)
						Out[j] = (ushort)0;
					// A zero result shows a message box and ends this colour with return code 0.
					if(OldRipWrapper.mirTransformRGBData12((byte*)buf,(short*)Out,1,24,false)==0)
					{
						System.Windows.Forms.MessageBox.Show("mirTransformRGBData() false döndü") ;
						return (0) ;
					}
					// 12-bit results are widened to 16 bits by copying their top four bits into
					// the bottom: 0xFFF → 0xFFF0|0xF = 0xFFFF, and 0x800 → 0x8008.
					for(int j =0;j<tutak._chCount;j++)
						Out[j] = (ushort)((Out[j]<<4)|(Out[j]>>8));
				}
			}
			catch
			{
				return (-1) ;
			}
			return (1) ;
		}
		
		
		
		static unsafe int Forward55555(ushort* In, ushort* Out, ref object g)
		{
			try
			{
				Tutak tutak = (Tutak)g ;
				tutak._counter++ ; 
				if (tutak._buffer != null) {var tmp = tutak._buffer.Length;}
				if (tutak._ushortBuffer != null) {var tmp = tutak._ushortBuffer.Length;}
				HSB48 hsb= new HSB48();
				// Here hue stays a 0..1 fraction of 65535 and goes as HSB48 straight to the
				// multichannel converter, with no ManageSBVector or _hue step.
				hsb.Hue = In[0]/65535d;
				hsb.Saturation = In[1]/65535d ;
				hsb.Brightness = In[2]/65535d;
				
				for(int j =0;j<tutak._chCount;j++)
					Out[j] = (ushort)0;
				// _rgbMChConverter exists only when Tutak received non-null cartidgeHues.
				// Otherwise this call throws NullReferenceException and the callback returns -1.
				if(tutak._rgbMChConverter.mirTransformHSBData12(hsb,Out,1,24,false)==0)
				{
					System.Windows.Forms.MessageBox.Show("mirTransformRGBData() false döndü") ;
					return (0) ;
				}
				for(int j =0;j<tutak._chCount;j++)
					Out[j] = (ushort)((Out[j]<<4)|(Out[j]>>8));
			}
			catch
			{
				return (-1) ;
			}
			return (1) ;
		}
		
		static unsafe int ForwardCMYKReferance(ushort* In, ushort* Out, ref object g)
		{
			try
			{
				Tutak tutak = (Tutak)g ;
				tutak._counter++ ; 
				if (tutak._buffer != null) {var tmp = tutak._buffer.Length;}
				if (tutak._ushortBuffer != null) {var tmp = tutak._ushortBuffer.Length;}
				HSB hsb = new HSB() ;
				hsb.Hue = In[0]/256*359/255;
				hsb.Saturation = In[1]/65535d ;
				hsb.Brightness = In[2]/65535d;
				
				// Each CMYK component, a 0..1 fraction, is scaled to 16 bits, filling four output
				// channels.
				CMYK cmyk = ColorSpaceHelper.HSBtoCMYK(hsb.Hue,hsb.Saturation,hsb.Brightness);
				Out[0] = (ushort)(cmyk.Cyan*65535);
				Out[1] = (ushort)(cmyk.Magenta*65535);
				Out[2] = (ushort)(cmyk.Yellow*65535);
				Out[3] = (ushort)(cmyk.Black*65535);
			}
			catch
			{
				return (-1) ;
			}
			return (1) ;
		}
		
		static unsafe int RewCMYKReferance(ushort* In, ushort* Out, ref object g)
		{
			try
			{
				CMYK cmyk = new CMYK() ;
				// The four 16-bit inks become fractions, are converted to HSB and are encoded back
				// as in Rew4.
				cmyk.Cyan = In[0]/65535f;
				cmyk.Magenta = In[1]/65535f ;
				cmyk.Yellow = In[2]/65535f;
				cmyk.Black = In[3]/65535f;
				HSB hsb = ColorSpaceHelper.CMYKtoHSB(cmyk.Cyan,cmyk.Magenta,cmyk.Yellow,cmyk.Black);
				Out[0] = (ushort)(hsb.Hue *182.041); 
				Out[1] = (ushort)(hsb.Saturation * 65535);
				Out[2] = (ushort)(hsb.Brightness * 65535);
			}
			catch
			{
				return (-1) ;
			}
			return (1) ;
		}
		
		static unsafe int ForwardGrayReferance(ushort* In, ushort* Out, ref object g)
		{
			try
			{
				Tutak tutak = (Tutak)g ;
				tutak._counter++ ; 
				if (tutak._buffer != null) { var tmp =  tutak._buffer.Length; }
				if (tutak._ushortBuffer != null) {var tmp =  tutak._ushortBuffer.Length;}
				HSB hsb = new HSB() ;
				hsb.Hue = In[0]/256*359/255;
				hsb.Saturation = In[1]/65535d ;
				hsb.Brightness = In[2]/65535d;
				RGB rgb = ColorSpaceHelper.HSBtoRGB(hsb.Hue,hsb.Saturation,hsb.Brightness);
				// Only the red component is written, giving one gray channel scaled from 0..255 by
				// 257.
				Out[0] = (ushort)(rgb.Red*257);
			}
			catch
			{
				return (-1) ;
			}
			return (1) ;
		}
		
		static unsafe int RewGrayReferance(ushort* In, ushort* Out, ref object g)
		{
			try
			{
				// The single gray input is copied into all three RGB components before the HSB
				// conversion.
				HSB hsb = ColorSpaceHelper.RGBtoHSB(new RGB() { Red = (int)(In[0]/256),Green = (int)(In[0]/256),Blue=(int)(In[0]/256)}) ; 
				Out[0] = (ushort)(hsb.Hue *182.041); 
				Out[1] = (ushort)(hsb.Saturation * 65535);
				Out[2] = (ushort)(hsb.Brightness * 65535);
			}
			catch
			{
				return (-1) ;
			}
			return (1) ;
		}
		
		
		
		
		/// <summary>
		/// Forward için fonksiyon
		/// </summary>
		/// <param name="In"></param>
		/// <param name="Out"></param>
		/// <param name="g"></param>
		/// <returns></returns>
		static unsafe int Forward3(ushort* In, ushort* Out, ref object g)
		{
			try
			{
				Tutak tutak = (Tutak)g ;
				tutak._counter++ ; 
				fixed (ushort* buf = tutak._buffer) 
				{
					fixed (ushort* buf2 =tutak._ushortBuffer) 
					{
						// In is read as a 16-bit Lab colour and converted into 16-bit RGB in
						// _buffer. From there it takes the same HSB reshaping and 12-bit engine
						// call as Forward4444, but without the _hue remap.
						LcmsWrapper.cmsDoTransform(tutak._trnsfrmLabTosRGB , In , buf  , 1) ;
						buf2[0] = buf[0] ;
						buf2[1] = buf[1] ;
						buf2[2] = buf[2] ;
						int r = (int)buf[0] ;
						int g1 = (int)buf[1] ;
						int b = (int)buf[2] ;
						HSB hsb ;
						hsb = ColorSpaceHelper.RGB48toHSB(r,g1,b);
						hsb = ManageSBVector(hsb, tutak._briRYGCBM,tutak._tableBlack,tutak._tables,tutak._cropSat) ;
						RGB48 rgb = ColorSpaceHelper.HSBtoRGB48(hsb); 
						buf2[0] = (ushort)(rgb.Red>>4);
						buf2[1] = (ushort)(rgb.Green>>4);
						buf2[2] =  (ushort)(rgb.Blue>>4);
						for(int j =0;j<tutak._chCount;j++)
							Out[j] = (ushort)0;
						if(OldRipWrapper.mirTransformRGBData12((byte*)buf2,(short*)Out,1,24,false)==0)
						{
							System.Windows.Forms.MessageBox.Show("mirTransformRGBData() false döndü") ;
							return (0) ;
						}
						for(int j =0;j<tutak._chCount;j++)
							Out[j] = (ushort)((Out[j]<<4)|(Out[j]>>8));
					}
				}
				
				
			}
			catch
			{
				return (-1) ;
			}
			return (1) ;
		}
		
		
		static HSB ManageSB(HSB hsb, byte[] briRYGCBM,byte briForce)
		{
			try
			{
				// Hue is split into six 60-degree sectors, and the entries at both ends are
				// blended linearly in integer arithmetic. For example, hue 90 with entries 40 and
				// 80 gives 40 + 40*30/60 = 60. The else branch blends from the other end, so the
				// difference stays non-negative.
				int histoIndice0 = ((int)hsb.Hue/60);
				int histoIndice1 = (histoIndice0+1)%6;
				
				double histoValue = 100;
				if(briRYGCBM[histoIndice0]<briRYGCBM[histoIndice1])
				{
					histoValue =briRYGCBM[histoIndice0]+(briRYGCBM[histoIndice1]-briRYGCBM[histoIndice0])*((int)hsb.Hue%60)/60;
				}
				else 
				{
					histoValue =briRYGCBM[histoIndice1]+(briRYGCBM[histoIndice0]-briRYGCBM[histoIndice1])*(60-((int)hsb.Hue%60))/60 ;
				}
				// The blended value becomes a fraction, so 60 becomes 0.6.
				histoValue =histoValue/100d ;
				double yeniBrightness = histoValue + (maxSB-histoValue)*(maxSB-hsb.Brightness);
				double maxBrightness = maxSB;
				double yeniSaturation = (double)(hsb.Saturation*yeniBrightness/maxBrightness) ;
				double saturationArtis =hsb. Saturation - yeniBrightness;
				double yeniBrightness2 =hsb. Brightness ;
				double yeniSaturation2 = yeniSaturation ;
				
				// Only when saturation exceeds the new brightness is the excess added, to
				// saturation directly and to brightness weighted by briForce percent. The inner
				// test shrinks the excess so brightness stops at maxSB.
				if(saturationArtis>0)
				{
					if(saturationArtis*(briForce/100d)/maxSB+hsb. Brightness>maxSB)
					{
						saturationArtis =(maxSB-hsb.Brightness)*maxSB/(briForce/100d) ;
					}
					yeniSaturation2 = yeniSaturation+saturationArtis;
					yeniBrightness2 = hsb.Brightness+saturationArtis*(briForce/100d)/maxSB ;
				}
				if(yeniBrightness2>maxSB)
					yeniBrightness2 = maxSB ;
				if(yeniSaturation2>maxSB)
					yeniSaturation2 = maxSB ;
				if(yeniBrightness2<0)
					yeniBrightness2 = 0 ;
				if(yeniSaturation2<0)
					yeniSaturation2 = 0 ;
				hsb.Saturation = yeniSaturation2 ;
				hsb.Brightness = yeniBrightness2 ;
				return hsb ;
			}
			catch(Exception e)
			{
				throw e ;
			}
		}
		
		static HSB ManageSBVector(HSB hsb, byte[] briRYGCBM,byte[] bbriForces)
		{
			try
			{
				float[] briForces = new float[bbriForces.Length] ;
				for(int i=0;i<bbriForces.Length;i++)
					briForces[i] = bbriForces[i] ;
				// This is the ManageSB blend over twelve 30-degree sectors, so briRYGCBM and
				// bbriForces need 12 entries, and briForce is blended alongside histoValue.
				int histoIndice0 = ((int)hsb.Hue/30);
				int histoIndice1 = (histoIndice0+1)%12;
				float histoValue = 100;
				float briForce = 100;
				if(briRYGCBM[histoIndice0]<briRYGCBM[histoIndice1])
				{
					histoValue =briRYGCBM[histoIndice0]+(briRYGCBM[histoIndice1]-briRYGCBM[histoIndice0])*((int)hsb.Hue%30)/30;
					briForce =bbriForces[histoIndice0]+(bbriForces[histoIndice1]-bbriForces[histoIndice0])*((int)hsb.Hue%30)/30;
				}
				else 
				{
					histoValue =briRYGCBM[histoIndice1]+(briRYGCBM[histoIndice0]-briRYGCBM[histoIndice1])*(30-((int)hsb.Hue%30))/30 ;
					briForce =bbriForces[histoIndice1]+(bbriForces[histoIndice0]-bbriForces[histoIndice1])*(30-((int)hsb.Hue%30))/30 ;
				}
				// The blend yields whole numbers, so colours pass unchanged when the sector value
				// is 100 or more.
				if(histoValue>99.4)
						return (hsb);

				Vector2F? extendPoint  = new Vector2F(histoValue,maxSB);
				Ray ray ;
				Vector2F point ;
				float af=0;
				// effect is the brightness, on the 0..100 scale, that separates the two ray
				// shapes. histoValue 60 with briForce 50 gives 100 - 40*50/100 = 80.
				float effect = maxSB-(maxSB-histoValue)*briForce/maxSB ;
				
				// Both rays start at (0, brightness*100) on the saturation-brightness plane.
				// Brighter colours aim at the top edge, at an X shifted right of histoValue by the
				// remaining brightness over briForce. Darker ones aim at the right edge, at a
				// height scaled by brightness/effect.
				if(hsb.Brightness*maxSB>effect)
				{
					ray = new Ray(new Vector2F(0,(float)hsb.Brightness*maxSB),
					              new Vector2F(
					              extendPoint.Value.X+(maxSB-(float)hsb.Brightness*maxSB)*maxSB/briForce,
					              maxSB
					              ));
				}
				else
				{
					ray = new Ray(new Vector2F(0,(float)hsb.Brightness*maxSB),
					              new Vector2F(maxSB,maxSB*maxSB*(float)hsb.Brightness/effect));
				}
				// The Ray is built with the target point as its direction; subtracting the origin
				// turns it into the origin-to-target vector, which is then normalised.
				ray.Direction-=ray.Origin ;
				var direction_Length = ray.Direction.GetLength();
				ray.Direction = new Vector2F(ray.Direction.X/direction_Length,ray.Direction.Y/direction_Length);
				// af equals the segment length, so stepping af*saturation along the ray lands on
				// the origin for saturation 0 and on the target for saturation 1. With brightness
				// 0.5, saturation 1 and effect 80, the target is (100, 62.5), giving saturation 1
				// and brightness 0.625.
				af=(float)Math.Abs(DistanceMethods.Distance(ray.Direction*direction_Length + ray.Origin, ray.Origin));
				point = ray.GetPointOnRay((float)(af * hsb.Saturation));
				// Clamping keeps the point inside the 0..100 square before it is turned back into
				// 0..1 fractions.
				if (point.X > maxSB)
						point.X = maxSB;
				if ( point.Y > maxSB)
						point.Y = maxSB;
				if (point.X < 0)
						point.X = 0;
				if ( point.Y < 0)
						point.Y = 0;
				return new HSB(hsb.Hue,point.X/maxSB,point.Y/maxSB);
				
			}
			catch(Exception e)
			{
				throw e ;
			}
		}
		
		static HSB ManageSBVector(HSB hsb, byte[] briRYGCBM,ushort[] lTable,ushort[][] satBriTables, bool cropSat)
		{
			try
			{
				int histoIndice0 = ((int)hsb.Hue/30);
				int histoIndice1 = (histoIndice0+1)%12;
				float histoValue = 100;
				if(briRYGCBM[histoIndice0]<briRYGCBM[histoIndice1])
				{
					histoValue =briRYGCBM[histoIndice0]+(briRYGCBM[histoIndice1]-briRYGCBM[histoIndice0])*((int)hsb.Hue%30)/30;
				}
				else 
				{
					histoValue =briRYGCBM[histoIndice1]+(briRYGCBM[histoIndice0]-briRYGCBM[histoIndice1])*(30-((int)hsb.Hue%30))/30 ;
				}
				// cropSat first scales saturation by the sector value as a fraction, so entry 80
				// cuts 0.5 to 0.4.
				if(cropSat)
				{
					float tmpA = histoValue/maxSB;
					hsb.Saturation *=tmpA ;
				}
				// satBriTables rows come in pairs per whole-degree hue: row hue*2 remaps
				// saturation and row hue*2+1 gives the target brightness. Both are indexed by the
				// 0..1 value times 65535, and lTable, indexed the same way, sets the ray's
				// starting height.
				hsb.Saturation = (double)((float)satBriTables[(int)hsb.Hue*2][(int)((hsb.Saturation*65535))]/65535f);
				float effectx = (float)(lTable[(int)(((ushort)(65535*hsb.Brightness)))]/65535f);
				float effect = (float)(satBriTables[(int)hsb.Hue*2+1][(int)(((ushort)(65535*hsb.Brightness)))]/65535f);

				Vector2F? extendPoint  = new Vector2F(histoValue,maxSB);
				Ray ray ;
				Vector2F point ;
				float af=0;
				// With maxSB at 100, the right side reduces to histoValue, so the branch depends
				// on whether the table brightness on the 0..100 scale exceeds the sector value.
				if (effect*maxSB > (maxSB-(maxSB-histoValue)*100/maxSB))
				{
					ray = new Ray(new Vector2F(0,(float)effectx*maxSB),
					              new Vector2F(
					              extendPoint.Value.X+(maxSB-effect*maxSB)*maxSB/100,
					              maxSB
					              ));
					// Saturation is raised to the power (target X)/histoValue before it picks the
					// point along the ray.
					double tmpSat = Math.Pow(hsb.Saturation,(double)(extendPoint.Value.X+(maxSB-effect*maxSB)*maxSB/100)/(1*histoValue)); 
					hsb.Saturation = tmpSat;
				}
				else
				{
					// Here the exponent is 100/histoValue. For histoValue 80, effect 0.5 and
					// effectx 0.5, saturation 0.8 becomes 0.8^1.25 ≈ 0.757 and the target is (100,
					// 62.5). The point from (0, 50) then lands near (75.7, 59.5).
					hsb.Saturation = Math.Pow(hsb.Saturation,(double)maxSB/histoValue)/1;
					ray = new Ray(new Vector2F(0,(float)effectx*maxSB),
					              new Vector2F(maxSB,
					                           maxSB*maxSB*(float)effect/(maxSB-(maxSB-histoValue)*100/maxSB)));
				}
				ray.Direction-=ray.Origin ;
				var direction_Length = ray.Direction.GetLength();
				ray.Direction = new Vector2F(ray.Direction.X/direction_Length,ray.Direction.Y/direction_Length);
				af=(float)Math.Abs(DistanceMethods.Distance(ray.Direction*direction_Length + ray.Origin, ray.Origin));
				point = ray.GetPointOnRay((float)(af * hsb.Saturation));
				if (point.X > maxSB)
						point.X = maxSB;
				if ( point.Y > maxSB)
						point.Y = maxSB;
				if (point.X < 0)
						point.X = 0;
				if ( point.Y < 0)
						point.Y = 0;
				hsb = new HSB(hsb.Hue,point.X/maxSB,point.Y/maxSB);
				return hsb;
				
			}
			catch(Exception e)
			{
				throw e ;
			}
		}
		

		
		/// <summary>
		/// Reverse için fonksiyon
		/// </summary>
		/// <param name="In"></param>
		/// <param name="Out"></param>
		/// <param name="g"></param>
		/// <returns></returns>
		static unsafe int Rew2(ushort* In, ushort* Out, ref object g)
		{
			// Reports success without writing to Out.
			return (1) ;
		}
		

		public static unsafe IntPtr CreateCalibratedOldRipProfile(string outDirPath, DateTime dt, int chCount, string mirPrfName, short[] hue,byte[] briRYGCBM, byte[] briForces, ushort[][] tables360, ushort[] tableBlack, bool cropSat, ushort[] cartidgeHues, int[] cartidgeIndices, int cartidgeAbsorbicIndice, double gammaSatForBri)
		{
			// Constructing Tutak starts the print engine and opens the colour transforms. These
			// are released in the finalizer, which is run before this method returns.
			Tutak tutak = new Tutak(mirPrfName, hue,chCount,briRYGCBM,briForces,tables360,tableBlack,cropSat, cartidgeHues, cartidgeIndices, cartidgeAbsorbicIndice, gammaSatForBri) ;
			int bitsPerChannel = 65 ;
			object objTutak = tutak ;
			try
			{
				var outDirPathobj = outDirPath;
			// A missing output directory is created. The profile path is outDirPath, a backslash,
			// mirPrfName and ".mcm", so "out" and "prof" give out\prof.mcm.
			if (!Directory.Exists(outDirPathobj))
				Directory.CreateDirectory (outDirPathobj);
			outDirPathobj = outDirPath + "\\" + mirPrfName + ".mcm";
			// Forward4444 is the only conversion passed and the reverse slot is null. The Tutak
			// travels as the ref object context that each callback casts back.
			PrfManipulator.CreateProfile(outDirPathobj,chCount, bitsPerChannel,Forward4444,null,ref objTutak);
			}
			finally
			{
				// Both references are dropped before forcing a collection, so this method no
				// longer holds the Tutak while waiting for its finalizer.
				tutak = null ;
				objTutak = null ;
				GC.Collect() ;
				GC.WaitForPendingFinalizers() ;
			}

			// The method returns IntPtr.Zero whenever it returns; failures from the Tutak
			// constructor or CreateProfile propagate as exceptions.
			return (IntPtr.Zero) ;
			
		}
		
		unsafe static void DemoX(ref Tutak g)
		{
			IntPtr prfLab = Hit.LCMS.LcmsWrapper.cmsCreateLab2Profile(IntPtr.Zero);
			IntPtr prfRGB = Hit.ProfileApplicator.MDefaultProfiles.GetDefaultProfile(LcmsWrapper.TYPE_RGB_16,true,true);
			// Each fully saturated, full-brightness hue from 0 to 359 is round-tripped through Lab
			// and converted back to HSB. Despite its name, trnsfrmLabTosRGB takes RGB_16 and
			// yields Lab_16, while trnsfrmRGBTosRGB goes from Lab back to RGB.
			IntPtr trnsfrmLabTosRGB = LcmsWrapper.cmsCreateTransform(prfRGB , LcmsWrapper.TYPE_RGB_16 , prfLab , LcmsWrapper.TYPE_Lab_16 , LcmsWrapper.INTENT_PERCEPTUAL , 0);
			IntPtr trnsfrmRGBTosRGB = LcmsWrapper.cmsCreateTransform(prfLab , LcmsWrapper.TYPE_Lab_16 , prfRGB , LcmsWrapper.TYPE_RGB_16 , LcmsWrapper.INTENT_PERCEPTUAL , 0);
			// lcms allows closing profiles once the transforms built from them exist.
			LcmsWrapper.cmsCloseProfile(prfLab) ;
			LcmsWrapper.cmsCloseProfile(prfRGB) ;
			ushort[] chs = new ushort[8]  ;
			ushort[] chs2 = new ushort[8]  ;
			int say=360 ;
			for(int i=0;i<say;i++)
			{
				HSB hsb = new HSB(i,1,1) ;
				RGB rgb = ColorSpaceHelper.HSBtoRGB(hsb) ;
				chs[0] = (ushort)(rgb.Red*257);
				chs[1] = (ushort)(rgb.Green*257);
				chs[2] = (ushort)(rgb.Blue*257);
				fixed(ushort* inP = chs,outP = chs2)
				{
					LcmsWrapper.cmsDoTransform(trnsfrmLabTosRGB , inP , outP  , 1) ;
				}
				fixed(ushort* inP = chs,outP = chs2)
				{
					// The second call reads the Lab values from chs2 and overwrites chs with the
					// returned RGB.
					LcmsWrapper.cmsDoTransform(trnsfrmRGBTosRGB , outP , inP  , 1) ;
				}
				// The channels drop back to 8 bits before the HSB conversion.
				rgb.Red = chs[0]/256;
				rgb.Green = chs[1]/256;
				rgb.Blue = chs[2]/256;
				hsb = ColorSpaceHelper.RGBtoHSB(rgb) ;
			}
			LcmsWrapper.cmsDeleteTransform(trnsfrmLabTosRGB) ;
			LcmsWrapper.cmsDeleteTransform(trnsfrmRGBTosRGB) ;
		}
		
		/// <summary>
		/// Context shared by the callbacks through their ref object argument. It holds the lookup
		/// tables, the native Lab-to-RGB transform and scratch buffers, and its lifetime brackets
		/// the print engine session.
		/// </summary>
		public class Tutak
		{
			public short[] _hue;
			public int _chCount = 4;
			public bool _cropSat = false;
			private string _profileName = "Default";
			public IntPtr _trnsfrmLabTosRGB = IntPtr.Zero;
			private IntPtr _prfLab = IntPtr.Zero;
			private IntPtr _prfRGB = IntPtr.Zero;
			public ushort[] _buffer;
			public ushort[] _ushortBuffer;
			public byte[] _briRYGCBM;
			public byte[] _briForces;
			/// <summary>
			/// Two rows per whole-degree hue, read by ManageSBVector as saturation and brightness
			/// maps.
			/// </summary>
			public ushort[][] _tables;
			public ushort[] _tableBlack;
			public RgbMultiChannelConverter _rgbMChConverter;
			/// <summary>
			/// Incremented on each call of a Forward callback that casts g to Tutak.
			/// </summary>
			public int _counter;
			public Tutak(string mirPrfName, short[] hue,int chCount, byte[] briRYGCBM, byte[] briForces, ushort[][] tables,  ushort[] tableBlack, bool cropSat, ushort[] cartidgeHues, int[] cartidgeIndices, int cartidgeAbsorbicIndice, double gammaSatForBri)
			{
				// A null hue table fails before the print engine is started.
				if(hue == null)
					throw new MiracleException("HueTable = null")  ;
				if (cartidgeHues != null) 
				{
					_rgbMChConverter = new RgbMultiChannelConverter(chCount, cartidgeHues, cartidgeIndices, cartidgeAbsorbicIndice, gammaSatForBri);
				}
				_hue = hue;
				_chCount = chCount;
				_cropSat = cropSat;
				_tables = tables ;
				_tableBlack = tableBlack;

				// A negative result from engine init aborts construction; mirPrintStart must then
				// return non-zero as well.
				if(OldRipWrapper.mirDPSInit(System.Windows.Forms.Application.StartupPath, 0, 1)<0)
					throw new MiracleException("Protection hatası!(MirRipManager)");
				_profileName = mirPrfName ;
				_briRYGCBM = briRYGCBM;
				_briForces = briForces;
				if(OldRipWrapper.mirPrintStart(_profileName,100,100, true)==0)
				{
					throw new MiracleException("MirRIPManager.Print() başlatılamadı!") ;
				}

				// Builds the perceptual 16-bit Lab-to-RGB transform that Forward3 uses.
				_prfLab = Hit.LCMS.LcmsWrapper.cmsCreateLab2Profile(IntPtr.Zero);
				
				_prfRGB = Hit.ProfileApplicator.MDefaultProfiles.GetDefaultProfile(LcmsWrapper.TYPE_RGB_16,false,true);
				_trnsfrmLabTosRGB = Hit.LCMS.LcmsWrapper.cmsCreateTransform(_prfLab , Hit.LCMS.LcmsWrapper.TYPE_Lab_16 , _prfRGB , Hit.LCMS.LcmsWrapper.TYPE_RGB_16 , Hit.LCMS.LcmsWrapper.INTENT_PERCEPTUAL , 0);
				// 200-value scratch buffers, of which the shown callbacks use the first three
				// entries.
				_buffer = new ushort[200] ;
				_ushortBuffer = new ushort[200];
				this._buffer[0]=0;
			}
			/// <summary>
			/// Releases the lcms transform and Lab profile, zeroing their handles, then ends the
			/// print session and exits the engine.
			/// </summary>
			~Tutak()
			{
				if(_trnsfrmLabTosRGB != IntPtr.Zero)
					LcmsWrapper.cmsDeleteTransform(_trnsfrmLabTosRGB) ;
				_trnsfrmLabTosRGB = IntPtr.Zero;
				if(_prfLab != IntPtr.Zero)
					Hit.LCMS.LcmsWrapper.cmsCloseProfile(_prfLab);
				_prfLab = IntPtr.Zero;
				OldRipWrapper.mirPrintEnd();
				// A zero from mirDPSExit is logged rather than thrown, since an exception here
				// would be unhandled on the finalizer thread.
				if (OldRipWrapper.mirDPSExit()==0)
				{
					LanmeNia.MiracleObject.AddLog("MirRipManager kapatılamadı!");
				}
			}
			
			
		}
	}
	
	
	
}
