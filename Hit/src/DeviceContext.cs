/*
 * Wraps a printer ICC profile handle and its LittleCMS pixel type, and converts pixel buffers into
 * that printer space through LittleCMS transforms. Each constructor gets the printer profile in
 * one of three ways: a handle passed in, a profile loaded from a file path, or a default profile
 * chosen by pixel type. Only the file-loaded profile is closed by Dispose. DoTransform fetches or
 * builds a transform through GetTransform, which caches it in a static dictionary shared by every
 * instance and guarded by one static lock. Static helpers switch a pixel type between its 8-bit
 * and 16-bit forms, and the IsBitCount16 setter uses them to change the printer pixel type's depth
 * in place.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using System.Drawing;

using LanmeNia;
using GarroDex;
using Hit.LCMS;
using ColorBase;

namespace Hit
{
	/// <summary>
	/// Only serialized fields survive a round trip, so a deserialized instance has no printer
	/// profile handle and is not marked as holding a static profile.
	/// </summary>
	[Serializable]
	public class DeviceContext : DeviceContextBase
	{
        /// <summary>
        /// Stored as a cache value, pairing the input profile handle with the transform built from
        /// it, so a later lookup can compare the stored input profile with the one requested.
        /// </summary>
        public struct ProfileWithTransform
        {
            public IntPtr _hInProfile;
            public IntPtr _hTransform;
            public ProfileWithTransform(IntPtr prf, IntPtr trns)
            {
                _hInProfile = prf;
                _hTransform = trns;
            }
        }

        /// <summary>
        /// In the shown code, this flag matters only to the default-profile constructor, which
        /// passes its negation to the default profile lookup.
        /// </summary>
        public bool IsPcsLab                    { get { return _isPcsLab; } set { _isPcsLab = value; } }
        //
        private bool _isPcsLab = true;

        /// <summary>
        /// A native profile handle is meaningless in another process, so it is not serialized and
        /// stays IntPtr.Zero after deserialization.
        /// </summary>
        [NonSerialized]
        protected IntPtr _hPrinterProfile = IntPtr.Zero;
        /// <summary>
        /// True when this instance did not open the profile itself (a handle passed in, or a
        /// default profile), so Dispose must not close it.
        /// </summary>
        [NonSerialized]
        private    bool _isProfileStatic = false;

        public IntPtr HPrinterProfile           { get { return _hPrinterProfile; } }
        public uint  CMSPeinterPXType           { get { return _cmsPrinterPxType; } }
        /// <summary>
        /// Setting the flag rewrites the pixel type rather than storing a bool; for example,
        /// TYPE_CMYK_8 with true becomes TYPE_CMYK_16, and setting false turns it back into
        /// TYPE_CMYK_8.
        /// </summary>
        public bool  IsBitCount16               { get { return GetIsBitCount16(_cmsPrinterPxType); }
                                                  set { if (value) _cmsPrinterPxType = Get16BitLcmsType(_cmsPrinterPxType);
                                                        else       _cmsPrinterPxType = Get8BitLcmsType(_cmsPrinterPxType); } }

        /// <param name="Lcms_Type"></param>
        /// <returns></returns>
        public static bool GetIsBitCount16(uint Lcms_Type)
        {
            // Classifies the type by matching it against fixed lists: any 8-bit type returns false
            // and any 16-bit type returns true.
            if ((Lcms_Type == LcmsWrapper.TYPE_GRAY_8        ) ||
                (Lcms_Type == LcmsWrapper.TYPE_RGB_8          ) ||
                (Lcms_Type == LcmsWrapper.TYPE_BGR_8          ) ||
                (Lcms_Type == LcmsWrapper.TYPE_RGB_8_PLANAR   ) ||
                (Lcms_Type == LcmsWrapper.TYPE_CMYK_8         ) ||
                (Lcms_Type == LcmsWrapper.TYPE_CMY_8_PLANAR   ) ||
                (Lcms_Type == LcmsWrapper.TYPE_CMY_8          ) ||
                (Lcms_Type == LcmsWrapper.TYPE_CMYK10_8       ) ||
                (Lcms_Type == LcmsWrapper.TYPE_CMYK11_8       ) ||
                (Lcms_Type == LcmsWrapper.TYPE_CMYK12_8       ) ||
                (Lcms_Type == LcmsWrapper.TYPE_CMYK5_8        ) ||
                (Lcms_Type == LcmsWrapper.TYPE_CMYKcm_8       ) ||
                (Lcms_Type == LcmsWrapper.TYPE_CMYK7_8        ) ||
                (Lcms_Type == LcmsWrapper.TYPE_CMYK8_8        ) ||
                (Lcms_Type == LcmsWrapper.TYPE_CMYK9_8        ) ||
                (Lcms_Type == LcmsWrapper.TYPE_CMYKcm_8       ) ||
                (Lcms_Type == LcmsWrapper.TYPE_Lab_8          ) ||
                (Lcms_Type == LcmsWrapper.TYPE_YCbCr_8        ) ||
                (Lcms_Type == LcmsWrapper.TYPE_YUV_8          ) ||
                (Lcms_Type == LcmsWrapper.TYPE_Lab_8          )
               )
                return false;
            else if ((Lcms_Type == LcmsWrapper.TYPE_GRAY_16      ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_RGB_16        ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_BGR_16        ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_RGB_16_PLANAR ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_CMYK_16       ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_CMY_16_PLANAR ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_CMY_16        ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_CMYK10_16     ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_CMYK11_16     ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_CMYK12_16     ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_CMYK5_16      ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_CMYKcm_16     ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_CMYK7_16      ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_CMYK8_16      ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_CMYK9_16      ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_CMYKcm_16     ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_Lab_16        ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_YCbCr_16      ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_YUV_16        ) ||
                     (Lcms_Type == LcmsWrapper.TYPE_Lab_16        )
                    )
                return true;

            // A type in neither list is logged and reported as 8-bit.
            MiracleObject.AddLog("lcmsType hatası!");
            return false;
        }

        /// <param name="Lcms_Type"></param>
        /// <returns></returns>
        public static uint Get16BitLcmsType(uint Lcms_Type)
        {
            // First maps each 8-bit type to its 16-bit counterpart.
            if (Lcms_Type == LcmsWrapper.TYPE_GRAY_8        ) return LcmsWrapper.TYPE_GRAY_16;
            if (Lcms_Type == LcmsWrapper.TYPE_RGB_8         ) return LcmsWrapper.TYPE_RGB_16;
            if (Lcms_Type == LcmsWrapper.TYPE_BGR_8         ) return LcmsWrapper.TYPE_BGR_16;
            if (Lcms_Type == LcmsWrapper.TYPE_RGB_8_PLANAR  ) return LcmsWrapper.TYPE_RGB_16_PLANAR;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK_8        ) return LcmsWrapper.TYPE_CMYK_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMY_8_PLANAR  ) return LcmsWrapper.TYPE_CMY_16_PLANAR;
            if (Lcms_Type == LcmsWrapper.TYPE_CMY_8         ) return LcmsWrapper.TYPE_CMY_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK10_8      ) return LcmsWrapper.TYPE_CMYK10_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK11_8      ) return LcmsWrapper.TYPE_CMYK11_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK12_8      ) return LcmsWrapper.TYPE_CMYK12_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK5_8       ) return LcmsWrapper.TYPE_CMYK5_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYKcm_8      ) return LcmsWrapper.TYPE_CMYKcm_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK7_8       ) return LcmsWrapper.TYPE_CMYK7_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK8_8       ) return LcmsWrapper.TYPE_CMYK8_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK9_8       ) return LcmsWrapper.TYPE_CMYK9_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYKcm_8      ) return LcmsWrapper.TYPE_CMYKcm_16;
            if (Lcms_Type == LcmsWrapper.TYPE_Lab_8         ) return LcmsWrapper.TYPE_Lab_16;
            if (Lcms_Type == LcmsWrapper.TYPE_YCbCr_8       ) return LcmsWrapper.TYPE_YCbCr_16;
            if (Lcms_Type == LcmsWrapper.TYPE_YUV_8         ) return LcmsWrapper.TYPE_YUV_16;
            if (Lcms_Type == LcmsWrapper.TYPE_Lab_8         ) return LcmsWrapper.TYPE_Lab_16;

            // A type that is already 16-bit is returned unchanged, so calling this twice gives the
            // same result as calling it once.
            if (Lcms_Type == LcmsWrapper.TYPE_GRAY_16       ) return LcmsWrapper.TYPE_GRAY_16;
            if (Lcms_Type == LcmsWrapper.TYPE_RGB_16        ) return LcmsWrapper.TYPE_RGB_16;
            if (Lcms_Type == LcmsWrapper.TYPE_BGR_16        ) return LcmsWrapper.TYPE_BGR_16;
            if (Lcms_Type == LcmsWrapper.TYPE_RGB_16_PLANAR ) return LcmsWrapper.TYPE_RGB_16_PLANAR;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK_16       ) return LcmsWrapper.TYPE_CMYK_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMY_16_PLANAR ) return LcmsWrapper.TYPE_CMY_16_PLANAR;
            if (Lcms_Type == LcmsWrapper.TYPE_CMY_16        ) return LcmsWrapper.TYPE_CMY_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK10_16     ) return LcmsWrapper.TYPE_CMYK10_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK11_16     ) return LcmsWrapper.TYPE_CMYK11_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK12_16     ) return LcmsWrapper.TYPE_CMYK12_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK5_16      ) return LcmsWrapper.TYPE_CMYK5_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYKcm_16     ) return LcmsWrapper.TYPE_CMYKcm_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK7_16      ) return LcmsWrapper.TYPE_CMYK7_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK8_16      ) return LcmsWrapper.TYPE_CMYK8_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK9_16      ) return LcmsWrapper.TYPE_CMYK9_16;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYKcm_16     ) return LcmsWrapper.TYPE_CMYKcm_16;
            if (Lcms_Type == LcmsWrapper.TYPE_Lab_16        ) return LcmsWrapper.TYPE_Lab_16;
            if (Lcms_Type == LcmsWrapper.TYPE_YCbCr_16      ) return LcmsWrapper.TYPE_YCbCr_16;
            if (Lcms_Type == LcmsWrapper.TYPE_YUV_16        ) return LcmsWrapper.TYPE_YUV_16;
            if (Lcms_Type == LcmsWrapper.TYPE_Lab_16        ) return LcmsWrapper.TYPE_Lab_16;

            // An unknown type is logged and returned as it was, so the pixel type stays unchanged
            // rather than becoming invalid.
            MiracleObject.AddLog("lcmsType hatası!");
            return Lcms_Type;
        }

        /// <param name="Lcms_Type"></param>
        /// <returns></returns>
        public static uint Get8BitLcmsType(uint Lcms_Type)
        {
            // An 8-bit type is returned as it is.
            if (Lcms_Type == LcmsWrapper.TYPE_GRAY_8        ) return LcmsWrapper.TYPE_GRAY_8;
            if (Lcms_Type == LcmsWrapper.TYPE_RGB_8         ) return LcmsWrapper.TYPE_RGB_8;
            if (Lcms_Type == LcmsWrapper.TYPE_BGR_8         ) return LcmsWrapper.TYPE_BGR_8;
            if (Lcms_Type == LcmsWrapper.TYPE_RGB_8_PLANAR  ) return LcmsWrapper.TYPE_RGB_8_PLANAR;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK_8        ) return LcmsWrapper.TYPE_CMYK_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMY_8_PLANAR  ) return LcmsWrapper.TYPE_CMY_8_PLANAR;
            if (Lcms_Type == LcmsWrapper.TYPE_CMY_8         ) return LcmsWrapper.TYPE_CMY_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK10_8      ) return LcmsWrapper.TYPE_CMYK10_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK11_8      ) return LcmsWrapper.TYPE_CMYK11_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK12_8      ) return LcmsWrapper.TYPE_CMYK12_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK5_8       ) return LcmsWrapper.TYPE_CMYK5_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYKcm_8      ) return LcmsWrapper.TYPE_CMYKcm_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK7_8       ) return LcmsWrapper.TYPE_CMYK7_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK8_8       ) return LcmsWrapper.TYPE_CMYK8_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK9_8       ) return LcmsWrapper.TYPE_CMYK9_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYKcm_8      ) return LcmsWrapper.TYPE_CMYKcm_8;
            if (Lcms_Type == LcmsWrapper.TYPE_Lab_8         ) return LcmsWrapper.TYPE_Lab_8;
            if (Lcms_Type == LcmsWrapper.TYPE_YCbCr_8       ) return LcmsWrapper.TYPE_YCbCr_8;
            if (Lcms_Type == LcmsWrapper.TYPE_YUV_8         ) return LcmsWrapper.TYPE_YUV_8;
            if (Lcms_Type == LcmsWrapper.TYPE_Lab_8         ) return LcmsWrapper.TYPE_Lab_8;

            // Maps each 16-bit type down to its 8-bit counterpart, mirroring Get16BitLcmsType.
            if (Lcms_Type == LcmsWrapper.TYPE_GRAY_16       ) return LcmsWrapper.TYPE_GRAY_8;
            if (Lcms_Type == LcmsWrapper.TYPE_RGB_16        ) return LcmsWrapper.TYPE_RGB_8;
            if (Lcms_Type == LcmsWrapper.TYPE_BGR_16        ) return LcmsWrapper.TYPE_BGR_8;
            if (Lcms_Type == LcmsWrapper.TYPE_RGB_16_PLANAR ) return LcmsWrapper.TYPE_RGB_8_PLANAR;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK_16       ) return LcmsWrapper.TYPE_CMYK_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMY_16_PLANAR ) return LcmsWrapper.TYPE_CMY_8_PLANAR;
            if (Lcms_Type == LcmsWrapper.TYPE_CMY_16        ) return LcmsWrapper.TYPE_CMY_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK10_16     ) return LcmsWrapper.TYPE_CMYK10_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK11_16     ) return LcmsWrapper.TYPE_CMYK11_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK12_16     ) return LcmsWrapper.TYPE_CMYK12_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK5_16      ) return LcmsWrapper.TYPE_CMYK5_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYKcm_16     ) return LcmsWrapper.TYPE_CMYKcm_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK7_16      ) return LcmsWrapper.TYPE_CMYK7_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK8_16      ) return LcmsWrapper.TYPE_CMYK8_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYK9_16      ) return LcmsWrapper.TYPE_CMYK9_8;
            if (Lcms_Type == LcmsWrapper.TYPE_CMYKcm_16     ) return LcmsWrapper.TYPE_CMYKcm_8;
            if (Lcms_Type == LcmsWrapper.TYPE_Lab_16        ) return LcmsWrapper.TYPE_Lab_8;
            if (Lcms_Type == LcmsWrapper.TYPE_YCbCr_16      ) return LcmsWrapper.TYPE_YCbCr_8;
            if (Lcms_Type == LcmsWrapper.TYPE_YUV_16        ) return LcmsWrapper.TYPE_YUV_8;
            if (Lcms_Type == LcmsWrapper.TYPE_Lab_16        ) return LcmsWrapper.TYPE_Lab_8;
            
            // An unknown type is logged and passed back unchanged.
            MiracleObject.AddLog("lcmsType hatası!");
            return Lcms_Type;
        }

        /// <summary>
        /// Deserialization skips the constructors, so this hook keeps the instance counter in step
        /// with them.
        /// </summary>
        [OnDeserialized()]
        private void OnDeserialized(StreamingContext context)
        {
            _dcCount++;
        }

        /// <summary>
        /// Printer-side LittleCMS pixel type. It is serialized, and it also makes up part of every
        /// transform cache key.
        /// </summary>
        public uint _cmsPrinterPxType = LcmsWrapper.TYPE_CMYK_8;

        /// <param name="viewScale"></param>
        /// <param name="printRes"></param>
        /// <param name="cmsPrinterPxType"></param>
        /// <param name="hPrinterProfile"></param>
        /// <param name="isBitCount16"></param>
        /// <param name="isPcsLab"></param>
        public DeviceContext(SizeF viewScale, SizeF printRes, uint cmsPrinterPxType, IntPtr hPrinterProfile, bool isBitCount16, bool isPcsLab)
            : base(viewScale, printRes)
        {
            // The caller keeps ownership of the handle passed in; Dispose will not close it.
            _isProfileStatic = true;
            _cmsPrinterPxType = cmsPrinterPxType;
            _hPrinterProfile = hPrinterProfile;
            // This must come after the type is assigned, because the setter converts the current
            // type; for example, a TYPE_CMYK_16 argument with isBitCount16 false ends up as
            // TYPE_CMYK_8.
            IsBitCount16 = isBitCount16;
            IsPcsLab = isPcsLab;
            _dcCount++;
        }

        /// <param name="viewScale"></param>
        /// <param name="printRes"></param>
        /// <param name="printerProfilePath"></param>
        /// <param name="isBitCount16"></param>
        /// <param name="isPcsLab"></param>
        public DeviceContext(SizeF viewScale, SizeF printRes, string printerProfilePath, bool isBitCount16, bool isPcsLab)
            : base(viewScale, printRes)
        {
            // This profile is opened here, so it is owned by the instance, and Dispose closes it.
            _isPcsLab = true;
            _hPrinterProfile = IntPtr.Zero;
             _cmsPrinterPxType = LcmsWrapper.TYPE_CMYK_8;
            _isProfileStatic = false;
            // LoadProfile sets the pixel type from the loaded profile; the bit depth is then forced
            // by IsBitCount16 below.
            _hPrinterProfile = LcmsWrapper.LoadProfile(printerProfilePath, out _cmsPrinterPxType, isBitCount16);
            // The isPcsLab argument replaces the true assigned above.
            IsBitCount16 = isBitCount16;
            IsPcsLab = isPcsLab;
            _dcCount++;
        }

        /// <param name="viewScale"></param>
        /// <param name="printRes"></param>
        /// <param name="lcmsType"></param>
        /// <param name="isBitCount16"></param>
        /// <param name="isPcsLab"></param>
        public DeviceContext(SizeF viewScale, SizeF printRes, uint lcmsType, bool isBitCount16, bool isPcsLab)
            : base(viewScale, printRes)
        {
            // The default profile is treated as static, so Dispose leaves it open.
            _isProfileStatic = true;
            _cmsPrinterPxType = lcmsType;
            // The type passed in and the negated isPcsLab flag together select the default
            // profile.
            _hPrinterProfile = ProfileApplicator.MDefaultProfiles.GetDefaultProfile(lcmsType,false,!isPcsLab);
            IsBitCount16 = isBitCount16;
            IsPcsLab = isPcsLab;
            _dcCount++;
        }

        /// <summary>
        /// GetTransform treats DirectData on its own; every other value builds the same
        /// input-to-printer perceptual transform.
        /// </summary>
        public enum IntendType
        {
            DirectData              = 0,        // Data içerisinde bulunan renk pikselleri, profiledeki renk olduğu varsayılıyor
            Logo                    = 1,
            Picture                 = 2,
            CmyLink                 = 3,
        }

        /// <summary>
        /// Static, so all DeviceContext instances share one cache of transforms, keyed by the
        /// string that GetTransform builds.
        /// </summary>
        [NonSerialized]
        public static Dictionary<string, ProfileWithTransform> _dicTransform = new Dictionary<string, ProfileWithTransform>();

        /// <summary>
        /// One static lock for the shared cache. C# locks are re-entrant, so DoTransform can hold
        /// it while GetTransform takes it again.
        /// </summary>
        private static readonly object _transformLock = new object();

		/// <summary>
		/// Nothing happens unless this instance still holds a printer profile handle. A
		/// deserialized instance has none, so Dispose does nothing for it.
		/// </summary>
		public virtual void Dispose()
		{
			// The cleanup deletes every transform in the shared static cache, including those that
			// other instances created, and empties it. Later DoTransform calls then rebuild
			// transforms on demand.
			if (_hPrinterProfile != IntPtr.Zero)
			{
				// Bütün transformları sil
                lock (_transformLock)
                if (_dicTransform != null)
                {
                    // A zero handle is skipped, since there is no transform to delete for it.
                    foreach (KeyValuePair<string, ProfileWithTransform> xx in _dicTransform)
                    {
                        if (xx.Value._hTransform != IntPtr.Zero)
                        {
                            LcmsWrapper.cmsDeleteTransform(xx.Value._hTransform);
                        }
                    }
                    _dicTransform.Clear();
                }

                // Profili iptal et
				if (!_isProfileStatic)
				{
					// A failed close throws, and in that case the handle is left as it was.
					if (LcmsWrapper.cmsCloseProfile(_hPrinterProfile) == false)
					{
						throw new MiracleException("Lcms bellek sızıntısı!");
					}
					// Zeroing the handle makes a second call, such as the finalizer after an
					// explicit Dispose, skip all cleanup. A static profile is never zeroed here,
					// so each call repeats the cache clearing.
					_hPrinterProfile = IntPtr.Zero;
				}
            }
		}

		/// <summary>
		/// Runs Dispose on collection, so the shared transform cache is also cleared whenever any
		/// instance that holds a profile is finalized.
		/// </summary>
		~DeviceContext()
		{
			Dispose();
		}

        /// <param name="ps"></param>
        /// <param name="pd"></param>
        /// <param name="count"></param>
        /// <param name="id"></param>
        /// <param name="inProfile"></param>
        /// <param name="lcmsType"></param>
        /// <param name="intend"></param>
        unsafe public virtual void DoTransform(byte* ps, byte* pd, uint count, string id, IntPtr inProfile, uint lcmsType, IntendType intend)
        {
            // The lookup and the conversion run under the same lock, so no other thread can delete
            // the transform between them. This also serializes all conversions across instances.
            lock (_transformLock)
            {
                IntPtr hTransform = GetTransform(id, inProfile, lcmsType, intend);
                LcmsWrapper.cmsDoTransform(hTransform, ps, pd, count);
            }
        }

        /// <param name="id"></param>
        /// <param name="inProfile"></param>
        /// <param name="lcmsType"></param>
        /// <param name="intend"></param>
        /// <returns></returns>
        protected IntPtr GetTransform(string id, IntPtr inProfile, uint lcmsType, IntendType intend)
        {
          // Every read and write of the static cache happens inside this lock.
          lock (_transformLock)
          {
            // Recreates the cache lazily if it is missing.
            if (_dicTransform == null)
            {
                _dicTransform = new Dictionary<string, ProfileWithTransform>();
            }

            // The passed-in id is always overwritten: the cache key is the input profile handle
            // and pixel type plus the printer profile handle and pixel type, so one entry exists
            // per such combination, shared by every instance through the static dictionary.
            id = inProfile.ToString() + "_" + lcmsType.ToString() + "_" + _hPrinterProfile.ToString() + "_" + _cmsPrinterPxType.ToString();
            // Because the key already contains inProfile, any entry found was stored with the same
            // input profile, so an existing entry is returned whatever the intent. The intent is
            // not part of the key, so the first transform built for a key is reused for every
            // intent.
            if (_dicTransform.ContainsKey(id))
            {
                if ((intend == IntendType.DirectData) || (inProfile == _dicTransform[id]._hInProfile))
                    return _dicTransform[id]._hTransform;
            }

            IntPtr hNewTransform = IntPtr.Zero;

            IntPtr hInputProfile  = IntPtr.Zero;
            IntPtr hOutputProfile = IntPtr.Zero;
            uint   nInputType;
            uint   nOutputType;
            // This starting value is always replaced by one of the branches below.
            uint   nFlags = LcmsWrapper.cmsFLAGS_NULLTRANSFORM;

            if (intend == IntendType.DirectData)
            {
                // When the data already has the printer's pixel type, the transform maps the
                // printer profile onto itself with the null-transform flag, so pixels are passed
                // through without color conversion and inProfile is ignored.
                if (_cmsPrinterPxType == lcmsType)
                {
                    nInputType  = _cmsPrinterPxType;
                    hInputProfile  = _hPrinterProfile;
                    nOutputType = _cmsPrinterPxType;
                    hOutputProfile  = _hPrinterProfile;
                    nFlags = LcmsWrapper.cmsFLAGS_NULLTRANSFORM;
                }
                else
                {
                    // A type mismatch needs a real conversion from the input profile and type into
                    // the printer profile and type.
                    nInputType  = lcmsType;
                    hInputProfile  = inProfile;
                    nOutputType = _cmsPrinterPxType;
                    hOutputProfile  = _hPrinterProfile;
                    nFlags = (uint)0;
                }
            }
            else
            {
                // Logo, Picture and CmyLink all convert from the input profile into the printer
                // profile.
                nInputType  = lcmsType;
                hInputProfile = inProfile;
                nOutputType = _cmsPrinterPxType;
                hOutputProfile = _hPrinterProfile;
                nFlags = (uint)0;
            }

            // The rendering intent is always perceptual; the IntendType only picks between the
            // null and converting paths above.
            hNewTransform = LcmsWrapper.cmsCreateTransform(hInputProfile,
                                                           nInputType, 
                                                           hOutputProfile, 
                                                           nOutputType, 
                                                           LcmsWrapper.INTENT_PERCEPTUAL,
                                                           nFlags);
            // A zero handle means LittleCMS could not build the transform, and the exception stops
            // it from being cached.
            if (hNewTransform == IntPtr.Zero)
                throw new MiracleException("Internal error!", "Lcms Transform yaratılamadı!");

            // An existing entry under this key is replaced, and its transform is deleted first. A
            // failed delete is ignored, so the new entry is still stored.
            if (_dicTransform.ContainsKey(id))
            {
                try
                {
                    LcmsWrapper.cmsDeleteTransform(_dicTransform[id]._hTransform);
                }
                catch
                {
                    // hTransform daha önce silinmişse exsception alınacak.
                }
                _dicTransform.Remove(id);
            }
            // The entry is keyed by the combined handle and type string, for example "100_5_200_7"
            // for input handle 100, input type 5, printer handle 200 and printer type 7.
            _dicTransform.Add(id, new ProfileWithTransform(inProfile, hNewTransform));
            return _dicTransform[id]._hTransform;
          }
        }

        /// <summary>
        /// The stride, channel count and depth are all derived from the printer pixel type, so they
        /// change whenever IsBitCount16 is set.
        /// </summary>
        public virtual int PixelStride
        {
            get { return LcmsWrapper.PxStride(_cmsPrinterPxType); }
        }

        public virtual int ChannelCount
        {
            get { return LcmsWrapper.GetChannelCount(_cmsPrinterPxType); }
        }

        public virtual byte ChannelDepth
        {
            get { return LcmsWrapper.GetChDepthFromLcmsType(_cmsPrinterPxType); }
        }

        /// <summary>
        /// Describes printer pixels for FileImageReader, using only the channel count and depth.
        /// </summary>
        public virtual FileImageReader.PixelDescription PxDesc
        {
            get 
            {
                // One channel is described as grayscale and three as Rgb, so a three-channel type
                // such as TYPE_CMY_8 is also described as Rgb.
                if (ChannelCount == 1)
                    return new FileImageReader.PixelDescription(FileImageReader.PixelDescription.MirPixelFormat.GrayScale, 1, ChannelDepth, null);
                if (ChannelCount == 3)
                    return new FileImageReader.PixelDescription(FileImageReader.PixelDescription.MirPixelFormat.Rgb, (byte)ChannelCount, ChannelDepth, null);

                // Any other channel count is turned into a CMY-family LittleCMS type using the
                // current bit depth, then into the reader's format.
                return new FileImageReader.PixelDescription(
                    FileImageReader.PixelDescription.FromLcmsType(LcmsWrapper.CmyChannelCountToLcmsType((uint)ChannelCount, IsBitCount16)),
                    (byte)ChannelCount, ChannelDepth, null);
            }
        }

        /// <summary>
        /// Exposes only the view scale and print resolution; the profile and pixel type are not
        /// part of it.
        /// </summary>
        public DeviceContextBase DCBase
        {
            get 
            {
                // Each get returns a new DeviceContextBase built from copies of the two sizes, so
                // changing it does not affect this instance.
                DeviceContextBase dcBase = new DeviceContextBase(new SizeF(_viewScale.Width, _viewScale.Height), new SizeF(_printResolution.Width, _printResolution.Height));
                return dcBase;
            }
            set
            {
                // The setter copies only the two sizes from the value and reads both fields from
                // it, so a null value throws.
                _viewScale = value._viewScale;
                _printResolution = value._printResolution;
            }
        }

        /// <summary>
        /// A static count that the constructors and deserialization increase; the shown code never
        /// decreases it.
        /// </summary>
        [NonSerialized]
        public static uint _dcCount;

    }
}
