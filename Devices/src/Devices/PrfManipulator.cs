/*
 * Builds derived ICC device profiles by letting the native LabProfiler library call back into C#
 * for each sample it needs. Each builder packs its state into a context object and passes it by
 * reference to CreateProfile, together with a forward (Lab to device) and a reverse (device to
 * Lab) callback. The callbacks cast that object back to reach its transforms and tables.
 * AddColorantDouble and AddLightColorant run an existing profile's Little CMS transform, then
 * split or copy channels into one or two extra output channels; the result goes to a temporary
 * file that is reopened and returned. The nested classes instead build profiles whose reverse
 * callback feeds reordered or merged channels through a sub-profile read from disk, after their
 * context has started a session through OldRipWrapper.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Hit.LCMS;
using GarroDex;

namespace Devices
{
	public partial class PrfManipulator
	{
		/// <summary>
		/// Native call that generates a profile file at path. bosGec is the channel count: each
		/// caller passes the source count plus the channels its forward callback adds. The gmt
		/// reference is what the callbacks receive as their context argument.
		/// </summary>
		[DllImport("LabProfiler.dll", CharSet = CharSet.Ansi)]
		public static extern IntPtr CreateProfile(string path, int bosGec, int sampleCount, FORWARD fp, FORWARD rp, ref object gmt);

		/// <summary>
		/// Binds the same exported CreateProfile symbol with a signature that omits the
		/// channel-count argument.
		/// </summary>
		[DllImport("LabProfiler.dll", EntryPoint = "CreateProfile", CharSet = CharSet.Ansi)]
		public static extern IntPtr CreateProfile_RGB_HSB(string path, int sampleCount, FORWARD fp, FORWARD rp, ref object gmt);

		/// <summary>
		/// Context for ForwardDouble and RewerseDouble. It holds the source profile's transforms in
		/// both directions, the two channels to split with their ratios, and the device values of a
		/// dark Lab point used to pull out and later restore a shared dark component.
		/// </summary>
		public class TutakDouble
		{
			public IntPtr _trnsfrmFrwrd;
            public IntPtr _trnsfrmRwrs;
            public IntPtr _profleIn;
            public byte _inChCount;
            /// <summary>
            /// Device channel positions compared and reduced by ForwardDouble; the branch driven by
            /// indice1 fills channel _inChCount and the one driven by indice2 fills _inChCount + 1.
            /// </summary>
            public byte _indice1;
            public byte _indice2;
            /// <summary>
            /// ForwardDouble compares the channel quotient against 65535 / ratio, so a larger ratio
            /// lowers the threshold for moving value into an added channel.
            /// </summary>
            public ushort _ratio1;
            public ushort _ratio2;
            /// <summary>
            /// Scratch array; the constructor uses its first three entries as the Lab input for the
            /// two probe transforms.
            /// </summary>
            public ushort[] _buffer;
			/// <summary>
			/// Device values the forward transform gives for L = 0 with a and b at 32767, sized to
			/// the source channel count.
			/// </summary>
			public ushort[] _blackRatios;
			public ushort[] _whiteRatios;
            /// <summary>
            /// Incremented once per ForwardDouble call.
            /// </summary>
            public int _counter;

            public TutakDouble(IntPtr profleIn, byte inChCount, byte indice1, byte indice2, ushort ratio1, ushort ratio2)
            {
				_trnsfrmFrwrd = IntPtr.Zero;
				_trnsfrmRwrs = IntPtr.Zero;

                _profleIn     = profleIn    ;
                _inChCount    = inChCount   ;
                _indice1      = indice1     ;
                _indice2      = indice2     ;
                _ratio1       = ratio1      ;
                _ratio2       = ratio2      ;

				// Device to Lab, 16 bits per channel, used by RewerseDouble; the Lab side is a
				// built-in Lab profile created inline.
				_trnsfrmRwrs = LcmsWrapper.cmsCreateTransform(profleIn, LcmsWrapper.CmyChannelCountToLcmsType16(inChCount), LcmsWrapper.cmsCreateLab2Profile(IntPtr.Zero),
					LcmsWrapper.TYPE_Lab_16, LcmsWrapper.INTENT_PERCEPTUAL, 0);

				// Lab to device in the source profile's channel layout, used by ForwardDouble and
				// by the two probes below.
				_trnsfrmFrwrd = LcmsWrapper.cmsCreateTransform(LcmsWrapper.cmsCreateLab2Profile(IntPtr.Zero),LcmsWrapper.TYPE_Lab_16,
					profleIn, LcmsWrapper.CmyChannelCountToLcmsType16(inChCount), LcmsWrapper.INTENT_PERCEPTUAL, 0);


				_blackRatios = new ushort[inChCount];
				_whiteRatios = new ushort[inChCount];

				// The buffer holds L, a and b in 16-bit encoding. L = 0 with a and b at 32767,
				// close to the middle of their range, gives a dark point whose device values
				// become the dark component removed in ForwardDouble.
				_buffer = new ushort[200];
                _buffer[0] = 0;
                _buffer[1] = _buffer[2] = 32767;
				LcmsWrapper.cmsDoTransform(_trnsfrmFrwrd, ref _buffer[0], ref _blackRatios[0], 1);

                // Only L changes, to 61440; a and b keep 32767 from the previous probe.
                _buffer[0] = 61440;
				LcmsWrapper.cmsDoTransform(_trnsfrmFrwrd, ref _buffer[0], ref _whiteRatios[0], 1);
            }

            /// <summary>
            /// Releases the two native transforms when the context is collected; a zero handle is
            /// skipped.
            /// </summary>
            ~TutakDouble()
            {
				if (_trnsfrmFrwrd != IntPtr.Zero)
				{
					LcmsWrapper.cmsDeleteTransform(_trnsfrmFrwrd);
				}

				if (_trnsfrmRwrs != IntPtr.Zero)
				{
					LcmsWrapper.cmsDeleteTransform(_trnsfrmRwrs);
				}
			}
		}

		/// <summary>
		/// Context for ForwardDarkLight and RewerseDarkLight: source transforms in both directions,
		/// the channel to split, and two byte lookup tables indexed by the high byte of that
		/// channel.
		/// </summary>
		public class TutakDarkLight
		{
			public IntPtr _trnsfrmFrwrd;
			public IntPtr _trnsfrmRwrs;
			public IntPtr _profleIn;
			public byte _inChCount;
			public byte _indice;
			/// <summary>
			/// Both tables are indexed with a value from 0 to 255, so each needs at least 256
			/// entries.
			/// </summary>
			public byte[] _darkTable;
			public byte[] _lightTable;
			public ushort[] _buffer;
			public ushort[] _blackRatios;
			public int _counter;

			public TutakDarkLight(IntPtr profleIn, byte inChCount, byte indice, byte[] darkTable, byte[] lightTable)
			{
				_trnsfrmFrwrd = IntPtr.Zero;
				_trnsfrmRwrs = IntPtr.Zero;

				_profleIn = profleIn;
				_inChCount = inChCount;
				_indice = indice;
				_darkTable = darkTable;
				_lightTable = lightTable;

				_trnsfrmRwrs = LcmsWrapper.cmsCreateTransform(profleIn, LcmsWrapper.CmyChannelCountToLcmsType16(inChCount), LcmsWrapper.cmsCreateLab2Profile(IntPtr.Zero),
				LcmsWrapper.TYPE_Lab_16, LcmsWrapper.INTENT_PERCEPTUAL, 0);

				_trnsfrmFrwrd = LcmsWrapper.cmsCreateTransform(LcmsWrapper.cmsCreateLab2Profile(IntPtr.Zero), LcmsWrapper.TYPE_Lab_16,
					profleIn, LcmsWrapper.CmyChannelCountToLcmsType16(inChCount), LcmsWrapper.INTENT_PERCEPTUAL, 0);

				// Same dark probe as TutakDouble (L = 0, a and b at 32767), filled with the source
				// profile's device values.
				_blackRatios = new ushort[inChCount];
				_buffer = new ushort[200];
				_buffer[0] = 0;
				_buffer[1] = _buffer[2] = 32767;
				LcmsWrapper.cmsDoTransform(_trnsfrmFrwrd, ref _buffer[0], ref _blackRatios[0], 1);
			}

			~TutakDarkLight()
			{
				if (_trnsfrmFrwrd != IntPtr.Zero)
				{
					LcmsWrapper.cmsDeleteTransform(_trnsfrmFrwrd);
				}
				if (_trnsfrmRwrs != IntPtr.Zero)
				{
					LcmsWrapper.cmsDeleteTransform(_trnsfrmRwrs);
				}
			}
		}

		/// <summary>
		/// Callback shape LabProfiler calls through. In and Out point to 16-bit channel arrays, and
		/// the third argument is the context object passed to CreateProfile. Each callback defined
		/// below returns 1.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public unsafe delegate int FORWARD(ushort* In, ushort* Out, ref object Prizma);

		/// <summary>
		/// Maps one Lab sample to device values plus two added channels. It converts with the
		/// source profile and removes the largest uniform share of the dark probe that the first
		/// three channels allow. It then moves part of indice1 and indice2 into channels _inChCount
		/// and _inChCount + 1, based on their quotient, and finally restores the removed share.
		/// </summary>
		unsafe private static int ForwardDouble(ushort* In, ushort* Out, ref object g)
		{
			TutakDouble tutak = (TutakDouble)g;
			LcmsWrapper.cmsDoTransform(tutak._trnsfrmFrwrd, In, Out, 1);
            tutak._counter++;

			// Starts at 1 so at most the full dark probe is removed; channels whose probe value is
			// 0 are skipped to avoid dividing by zero. Example: probe {40000, 30000, 20000} and
			// Out {20000, 24000, 15000} give quotients 0.5, 0.8 and 0.75, so 0.5 is kept.
			float smallDarkRatio = 1;
			for (int i = 0; i < 3; i++)
			{
				if (tutak._blackRatios[i] != 0 && ((float)Out[i] / (float)tutak._blackRatios[i]) < smallDarkRatio)
				{
					smallDarkRatio = (float)Out[i] / (float)tutak._blackRatios[i];
				}
			}

			// Subtracting probe * 0.5 turns the example into {0, 9000, 5000}; using the smallest
			// quotient keeps each result at or above zero.
			for (int i = 0; i < 3; i++)
			{
				Out[i] = (ushort)(Out[i] - (tutak._blackRatios[i] * smallDarkRatio));
			}

			// If either split channel is emptied by the removal there is nothing to share, so the
			// dark part is added back and the added channels are not written.
			if (Out[tutak._indice1] == 0 || Out[tutak._indice2] == 0)
            {
				for (int i = 0; i < 3; i++)
				{
					Out[i] = (ushort)(Out[i] + (tutak._blackRatios[i] * smallDarkRatio));
				}

				return 1;
            }

			// dv1 and dv2 are quotient thresholds: with ratio1 = 32768, dv1 is about 2, so the
			// first branch runs when indice1 is at least twice indice2. Out[indice2] is nonzero
			// here, so the quotient is finite.
			float dv1 = 65535f / tutak._ratio1;
			float dv2 = 65535f / tutak._ratio2;
			float targetRatio = (float)Out[tutak._indice1] / (float)Out[tutak._indice2];

			if (targetRatio >= dv1)
			{
				// Example with ratio1 = 32768, Out[indice1] = 40000 and Out[indice2] = 10000:
				// spendRatio1 is about 0.61 and remainRatio1 about 0.305. The else branch
				// therefore sets the added channel to about 20000, halves indice2 to 5000 and
				// lowers indice1 to about 30000.
				float spendRatio1 = Out[tutak._indice1] / 65535f;
				float remainRatio1 = (Out[tutak._indice2] / (float)tutak._ratio1);
				if (spendRatio1 < remainRatio1)
				{
					Out[tutak._inChCount] = (ushort)(spendRatio1 * 65535);
					Out[tutak._indice1] = (ushort)(Out[tutak._indice1] / 2);
					Out[tutak._indice2] = (ushort)(Out[tutak._indice2] - (ushort)(spendRatio1 * tutak._ratio1 / 2));
				}
				else
				{
					Out[tutak._inChCount] = (ushort)(remainRatio1 * 65535);
					Out[tutak._indice2] = (ushort)(Out[tutak._indice2] / 2);
					Out[tutak._indice1] = (ushort)(Out[tutak._indice1] - (ushort)((remainRatio1 * 65535) / 2));
				}
            }
			else if ((1f / targetRatio) >= dv2)
			{
				// Mirror of the first branch for the opposite quotient: runs when indice2 is at
				// least dv2 times indice1, and fills channel _inChCount + 1 instead.
				float remainRatio2 = Out[tutak._indice1] / (float)tutak._ratio2;
                float spendRatio2 = Out[tutak._indice2] / 65535f;
                if (remainRatio2 < spendRatio2)
                {
                    Out[tutak._inChCount + 1] = (ushort)(remainRatio2 * 65535);
                    Out[tutak._indice1] = (ushort)(Out[tutak._indice1] / 2);
                    Out[tutak._indice2] = (ushort)(Out[tutak._indice2] - (ushort)((remainRatio2 * 65535) / 2));
                }
                else
                {
                    Out[tutak._inChCount + 1] = (ushort)(spendRatio2 * 65535);
                    Out[tutak._indice2] = (ushort)(Out[tutak._indice2] / 2);
                    Out[tutak._indice1] = (ushort)(Out[tutak._indice1] - (ushort)(spendRatio2 * tutak._ratio2 / 2));
                }
            }
			else
			{
				// Neither channel dominates: both added channels take about the full values of
				// indice1 and indice2, and those two source channels keep a third of their value.
				float ratio1 = (Out[tutak._indice1] / 65535f);
				float ratio2 = Out[tutak._indice2] / 65535f;

				Out[tutak._inChCount] = (ushort)(ratio1 * 65535f);
				Out[tutak._inChCount + 1] = (ushort)(ratio2 * 65535f);
				Out[tutak._indice1] = (ushort)(Out[tutak._indice1] / 3);
				Out[tutak._indice2] = (ushort)(Out[tutak._indice2] / 3);
			}

			// Adds back the same amounts subtracted before splitting, so in the example the 0.5
			// share of the probe returns on top of the split values.
			for (int i = 0; i < 3; i++)
			{
				Out[i] = (ushort)(Out[i] + (tutak._blackRatios[i] * smallDarkRatio));
			}

			return 1;
		}

		/// <summary>
		/// Converts device values to Lab with the source transform; that transform was built for
		/// _inChCount channels, so the added channels at the end of In are not part of its input.
		/// </summary>
		unsafe private static int RewerseDouble(ushort* In, ushort* Out, ref object g)
		{
			TutakDouble tutak = (TutakDouble)g;
			LcmsWrapper.cmsDoTransform(tutak._trnsfrmRwrs, In, Out, 1);
			return 1;
		}

		/// <summary>
		/// Returns an open Little CMS handle to a new profile with two more channels than
		/// inProfile, built by ForwardDouble and RewerseDouble through a file at a fixed path.
		/// </summary>
		public unsafe static IntPtr AddColorantDouble(IntPtr inProfile, byte inChCount, byte indice1, byte indice2, ushort ratio1, ushort ratio2)
		{
            TutakDouble tutak = new TutakDouble(inProfile, inChCount, indice1, indice2, ratio1, ratio2);

            int sampleCount = 33;
            object x5 = tutak;
            string path = "c:\\prfTemp.icm";
            // The output channel count is the source count plus the two added channels written by
            // ForwardDouble.
            CreateProfile(path, tutak._inChCount + 2, sampleCount, new FORWARD(ForwardDouble), new FORWARD(RewerseDouble), ref x5);
			// The file written by CreateProfile is reopened read-only and its handle returned;
			// nothing here closes it.
			return LcmsWrapper.cmsOpenProfileFromFile(path, "r");
		}

		/// <summary>
		/// Converts Lab to device, then splits one channel through two lookup tables. The high byte
		/// of that channel's value picks an entry; the dark table's entry replaces the value and
		/// the light table's entry fills channel _inChCount.
		/// </summary>
		unsafe private static int ForwardDarkLight(ushort* In, ushort* Out, ref object g)
		{
			TutakDarkLight tutak = (TutakDarkLight)g;
			LcmsWrapper.cmsDoTransform(tutak._trnsfrmFrwrd, In, Out, 1);

			ushort fromL = Out[tutak._indice];
			// Example: 0x8040 gives index 0x80, and a table entry of 100 yields 100 * 0x0100 =
			// 25600. Entries are bytes, so results are multiples of 256 up to 65280.
			Out[tutak._indice] = (ushort)(tutak._darkTable[fromL >> 8] * 0x0100);
			Out[tutak._inChCount] = (ushort)(tutak._lightTable[fromL >> 8] * 0x0100); // kopya kanal

			return 1;
		}

		/// <summary>
		/// Device to Lab through the source transform; channel _inChCount, added by the forward
		/// side, is outside that transform's input layout.
		/// </summary>
		unsafe private static int RewerseDarkLight(ushort* In, ushort* Out, ref object g)
		{
			TutakDarkLight tutak = (TutakDarkLight)g;
			LcmsWrapper.cmsDoTransform(tutak._trnsfrmRwrs, In, Out, 1);
			return 1;
		}

		/// <summary>
		/// Returns an open handle to a profile with one channel more than inProfile, built from
		/// ForwardDarkLight and RewerseDarkLight via the same temporary path as AddColorantDouble.
		/// </summary>
		public unsafe static IntPtr AddLightColorant(IntPtr inProfile, byte inChCount, byte sourceIndice, byte[] darkTable, byte[] lightTable)
		{
			TutakDarkLight tutak = new TutakDarkLight(inProfile, inChCount, sourceIndice, darkTable, lightTable);

			int sampleCount = 33;
			object x5 = tutak;
			string path = "c:\\prfTemp.icm";
			CreateProfile(path, tutak._inChCount + 1, sampleCount, new FORWARD(ForwardDarkLight), new FORWARD(RewerseDarkLight), ref x5);
			return LcmsWrapper.cmsOpenProfileFromFile(path, "r");
		}

		public static partial class cmykrbo
		{
			/// <summary>
			/// Reverse callback for the seven-channel profile. It copies In channels into the
			/// context buffer in the order given by _cmykrboIndexs, then converts that buffer to
			/// Lab through the sub-profile transform. The buffer is pinned with fixed so the native
			/// transform reads a stable address.
			/// </summary>
			unsafe private static int Rew2(ushort* In, ushort* Out, ref object g)
			{
				Tutak tutak = (Tutak)g;

				tutak._counter++;
				
				fixed (ushort* buffer = tutak._buffer)
				{
					for (int i = 0; i < tutak._cmykrboIndexs.Length; i++)
                    {
						buffer[i] = In[tutak._cmykrboIndexs[i]];
                    }

                    LcmsWrapper.cmsDoTransform(tutak._transformSubRew, buffer, Out, 1);

				}

				return 1;
			}

            /// <summary>
            /// Builds the context, which starts the OldRipWrapper session, then writes a
            /// seven-channel profile at a fixed path and returns IntPtr.Zero without opening the
            /// file.
            /// </summary>
            public static unsafe IntPtr CreateOldRipProfile()
            {
				Tutak tutak = new Tutak();

				int sampleCount = 33;
				object x5 = tutak;
				string path = "c:\\prfcmykrbo.icm";
				PrfManipulator.CreateProfile(path, 7, sampleCount, new FORWARD(Forward2), new FORWARD(Rew2), ref x5);
				return IntPtr.Zero;
			}

			/// <summary>
			/// Context for this class's callbacks. Construction initializes OldRipWrapper and
			/// starts printing, and the finalizer ends both.
			/// </summary>
			public class Tutak
			{
				public ushort[] _buffer;
				public byte[] _byteBuffer;
				public int _counter;
				private string _profileName = "Default";
				public IntPtr _trnsfrmLabTosRGBPerceptual = IntPtr.Zero;
				private IntPtr _prfLab = IntPtr.Zero;
				private IntPtr _prfRGB = IntPtr.Zero;
				public IntPtr _transformSubRew = IntPtr.Zero;
				private IntPtr _prfSub = IntPtr.Zero;
				/// <summary>
				/// Maps buffer slot i to In channel _cmykrboIndexs[i]; here this is an identity
				/// over seven channels.
				/// </summary>
				public int[] _cmykrboIndexs = new int[] { 0, 1, 2, 3, 4, 5, 6 };
				/// <summary>
				/// Equals the number of entries in _cmykrboIndexs.
				/// </summary>
				public int _emptyIndex = 7;

				public Tutak()
				{
					// A negative result from the init call aborts construction before any native
					// profile or transform exists.
					if (OldRipWrapper.mirDPSInit(Application.StartupPath, 0, 1) < 0)
					{
						throw new LanmeNia.MiracleException("Protection hatası!(MirRipManager)");
					}

					// The selected name replaces the default, and that name is then used to start
					// printing.
					IntPtr selected = OldRipWrapper.mirSelectProfile(_profileName);
					if (selected == IntPtr.Zero)
					{
						throw new Exception("null döndü!");
					}
					_profileName = Marshal.PtrToStringAnsi(selected);

					if (OldRipWrapper.mirPrintStart(_profileName, 100, 100, true) == 0)
					{
						throw new LanmeNia.MiracleException("MirRIPManager.Print() başlatılamadı!");
					}

					// The Lab and sRGB profiles and the Lab to sRGB transform are kept for the
					// lifetime of the context and released in the finalizer.
					_prfLab = LcmsWrapper.cmsCreateLab2Profile(IntPtr.Zero);
					_prfRGB = LcmsWrapper.cmsCreate_sRGBProfile();
					_trnsfrmLabTosRGBPerceptual = LcmsWrapper.cmsCreateTransform(_prfLab, LcmsWrapper.TYPE_Lab_16, _prfRGB, LcmsWrapper.TYPE_RGB_16,
						LcmsWrapper.INTENT_PERCEPTUAL, 0);

					// Sub-profile read from a fixed path; its seven 16-bit channels are the input
					// layout that Rew2 fills through _cmykrboIndexs.
					_prfSub = LcmsWrapper.cmsOpenProfileFromFile("c:\\prfSubcmykrbo.icm", "r");
					_transformSubRew = LcmsWrapper.cmsCreateTransform(_prfSub, LcmsWrapper.TYPE_CMYK7_16, _prfLab, LcmsWrapper.TYPE_Lab_16,
						LcmsWrapper.INTENT_PERCEPTUAL, 0);

					// 200 entries leaves room beyond the seven slots Rew2 writes.
					_buffer = new ushort[200];
					_byteBuffer = new byte[200];
					_buffer[0] = 0;
				}

				/// <summary>
				/// Transforms are deleted before the profiles they were created from are closed,
				/// then the print session and the wrapper are shut down; a zero result from the
				/// exit call is logged rather than thrown.
				/// </summary>
				~Tutak()
				{
					if (_trnsfrmLabTosRGBPerceptual != IntPtr.Zero)
					{
						LcmsWrapper.cmsDeleteTransform(_trnsfrmLabTosRGBPerceptual);
					}
					_trnsfrmLabTosRGBPerceptual = IntPtr.Zero;

					if (_transformSubRew != IntPtr.Zero)
					{
						LcmsWrapper.cmsDeleteTransform(_transformSubRew);
					}
					_transformSubRew = IntPtr.Zero;

					if (_prfLab != IntPtr.Zero)
					{
						LcmsWrapper.cmsCloseProfile(_prfLab);
					}
					_prfLab = IntPtr.Zero;

					if (_prfRGB != IntPtr.Zero)
					{
						LcmsWrapper.cmsCloseProfile(_prfRGB);
					}
					_prfRGB = IntPtr.Zero;

					if (_prfSub != IntPtr.Zero)
					{
						LcmsWrapper.cmsCloseProfile(_prfSub);
					}
					_prfSub = IntPtr.Zero;

					OldRipWrapper.mirPrintEnd();
					if (OldRipWrapper.mirDPSExit() == 0)
					{
						LanmeNia.MiracleObject.AddLog("MirRipManager kapatılamadı!");
					}
				}
			}
		}

        public static partial class cmyk
        {
            /// <summary>
            /// Same scheme as the seven-channel Rew2, but for four channels: the index map swaps
            /// the first two In channels before the CMYK sub-profile transform, and the counter is
            /// advanced after the conversion.
            /// </summary>
            unsafe private static int Rew2(ushort* In, ushort* Out, ref object g)
            {
                Tutak tutak = (Tutak)g;

                fixed (ushort* buffer = tutak._buffer)
                {
                    for (int i = 0; i < tutak._cmykrboIndexs.Length; i++)
                    {
                        buffer[i] = In[tutak._cmykrboIndexs[i]];
                    }

                    LcmsWrapper.cmsDoTransform(tutak._transformSubRew, buffer, Out, 1);
                }

				tutak._counter++;

				return 1;
            }

            /// <summary>
            /// Writes a four-channel profile with 15 samples at a fixed path; the context is
            /// created inline and the method returns IntPtr.Zero.
            /// </summary>
            public static unsafe IntPtr CreateOldRipProfile()
            {
				int sampleCount = 15;
				object x5 = new Tutak();
				string path = "c:\\prfCMYK.icm";
				PrfManipulator.CreateProfile(path, 4, sampleCount, new FORWARD(Forward2), new FORWARD(Rew2), ref x5);
				return IntPtr.Zero;
			}

			public class Tutak
			{
				public ushort[] _buffer;
				public byte[] _byteBuffer;
				public int _counter;
				private string _profileName = "Default";
				public IntPtr _trnsfrmLabTosRGBPerceptual = IntPtr.Zero;
				private IntPtr _prfLab = IntPtr.Zero;
				private IntPtr _prfRGB = IntPtr.Zero;
				public IntPtr _transformSubRew = IntPtr.Zero;
				private IntPtr _prfSub = IntPtr.Zero;
				/// <summary>
				/// buffer[0] takes In[1] and buffer[1] takes In[0], while channels 2 and 3 keep
				/// their places. Example: In {100, 200, 300, 400} becomes {200, 100, 300, 400}.
				/// </summary>
				public int[] _cmykrboIndexs = new int[] { 1, 0, 2, 3 };
				/// <summary>
				/// Equals the number of entries in _cmykrboIndexs.
				/// </summary>
				public int _emptyIndex = 4;

				public Tutak()
				{
					if (OldRipWrapper.mirDPSInit(Application.StartupPath, 0, 1) < 0)
					{
						throw new LanmeNia.MiracleException("Protection hatası!(MirRipManager)");
					}

					IntPtr selected = OldRipWrapper.mirSelectProfile(_profileName);
					if (selected == IntPtr.Zero)
					{
						throw new Exception("null döndü!");
					}
					_profileName = Marshal.PtrToStringAnsi(selected);

					if (OldRipWrapper.mirPrintStart(_profileName, 100, 100, true) == 0)
					{
						throw new LanmeNia.MiracleException("MirRIPManager.Print() başlatılamadı!");
					}

					_prfLab = LcmsWrapper.cmsCreateLab2Profile(IntPtr.Zero);
					_prfRGB = LcmsWrapper.cmsCreate_sRGBProfile();
					_trnsfrmLabTosRGBPerceptual = LcmsWrapper.cmsCreateTransform(_prfLab, LcmsWrapper.TYPE_Lab_16, _prfRGB, LcmsWrapper.TYPE_RGB_16,
						LcmsWrapper.INTENT_PERCEPTUAL, 0);

					// Four-channel sub-profile whose transform Rew2 uses; setup and teardown
					// otherwise follow the seven-channel context.
					_prfSub = LcmsWrapper.cmsOpenProfileFromFile("c:\\prfSubCMYK.icm", "r");
					_transformSubRew = LcmsWrapper.cmsCreateTransform(_prfSub, LcmsWrapper.TYPE_CMYK_16, _prfLab, LcmsWrapper.TYPE_Lab_16,
						LcmsWrapper.INTENT_PERCEPTUAL, 0);

					_buffer = new ushort[200];
					_byteBuffer = new byte[200];
					_buffer[0] = 0;
				}

				~Tutak()
				{
					if (_trnsfrmLabTosRGBPerceptual != IntPtr.Zero)
					{
						LcmsWrapper.cmsDeleteTransform(_trnsfrmLabTosRGBPerceptual);
					}
					_trnsfrmLabTosRGBPerceptual = IntPtr.Zero;

					if (_transformSubRew != IntPtr.Zero)
					{
						LcmsWrapper.cmsDeleteTransform(_transformSubRew);
					}
					_transformSubRew = IntPtr.Zero;

					if (_prfLab != IntPtr.Zero)
					{
						LcmsWrapper.cmsCloseProfile(_prfLab);
					}
					_prfLab = IntPtr.Zero;

					if (_prfRGB != IntPtr.Zero)
					{
						LcmsWrapper.cmsCloseProfile(_prfRGB);
					}
					_prfRGB = IntPtr.Zero;

					if (_prfSub != IntPtr.Zero)
					{
						LcmsWrapper.cmsCloseProfile(_prfSub);
					}
					_prfSub = IntPtr.Zero;

					OldRipWrapper.mirPrintEnd();
					if (OldRipWrapper.mirDPSExit() == 0)
					{
						LanmeNia.MiracleObject.AddLog("MirRipManager kapatılamadı!");
					}
				}
			}
        }

		public static partial class MultiCMYKkRBO
		{
            /// <summary>
            /// Collapses eight In channels into the seven the sub-profile expects: each buffer slot
            /// takes the largest of the In channels listed in its group, then the buffer is
            /// converted to Lab.
            /// </summary>
            unsafe private static int Rew2(ushort* In, ushort* Out, ref object g)
            {
                Tutak tutak = (Tutak)g;

                tutak._counter++;

                fixed (ushort* buffer = tutak._buffer)
                {
					for (int i = 0; i < tutak._cmykrboIndexs.Length; i++)
					{
						// Reset before each group so the maximum starts from 0; a group with no
						// entries would leave the slot at 0.
						buffer[i] = 0;
						for (int q = 0; q < tutak._cmykrboIndexs[i].Length; q++)
						{
							// Keeps the larger value; for the group {3, 4}, In[3] = 20000 and
							// In[4] = 35000 give 35000.
							buffer[i] = buffer[i] > In[tutak._cmykrboIndexs[i][q]] ? buffer[i] : In[tutak._cmykrboIndexs[i][q]];
						}
					}

                    LcmsWrapper.cmsDoTransform(tutak._transformSubRew, buffer, Out, 1);
                }

                return 1;
            }

            /// <summary>
            /// Writes an eight-channel profile with 15 samples at a fixed path and returns
            /// IntPtr.Zero.
            /// </summary>
            public static unsafe IntPtr CreateOldRipProfile()
            {
				int sampleCount = 15;
				object x5 = new Tutak();
				string path = "c:\\prfCMYKkRBO.icm";
				PrfManipulator.CreateProfile(path, 8, sampleCount, new FORWARD(Forward2), new FORWARD(Rew2), ref x5);
				return IntPtr.Zero;
			}

			public class Tutak
			{
				public ushort[] _buffer;
				public byte[] _byteBuffer;
				/// <summary>
				/// One group of In channel positions per sub-profile channel, filled in the
				/// constructor.
				/// </summary>
				public int[][] _cmykrboIndexs;
				public int _counter;
				private string _profileName = "Default";
				public IntPtr _trnsfrmLabTosRGBPerceptual = IntPtr.Zero;
				private IntPtr _prfLab = IntPtr.Zero;
				private IntPtr _prfRGB = IntPtr.Zero;
				public IntPtr _transformSubRew = IntPtr.Zero;
				private IntPtr _prfSub = IntPtr.Zero;

				public Tutak()
				{
					if (OldRipWrapper.mirDPSInit(Application.StartupPath, 0, 1) < 0)
					{
						throw new LanmeNia.MiracleException("Protection hatası!(MirRipManager)");
					}

					IntPtr selected = OldRipWrapper.mirSelectProfile(_profileName);
					if (selected == IntPtr.Zero)
					{
						throw new Exception("null döndü!");
					}
					_profileName = Marshal.PtrToStringAnsi(selected);

					if (OldRipWrapper.mirPrintStart(_profileName, 100, 100, true) == 0)
					{
						throw new LanmeNia.MiracleException("MirRIPManager.Print() başlatılamadı!");
					}

					_prfLab = LcmsWrapper.cmsCreateLab2Profile(IntPtr.Zero);
					_prfRGB = LcmsWrapper.cmsCreate_sRGBProfile();
					_trnsfrmLabTosRGBPerceptual = LcmsWrapper.cmsCreateTransform(_prfLab, LcmsWrapper.TYPE_Lab_16, _prfRGB, LcmsWrapper.TYPE_RGB_16,
						LcmsWrapper.INTENT_PERCEPTUAL, 0);

					// Reuses the seven-channel sub-profile file, so the eight-channel input is
					// reduced to seven before each conversion.
					_prfSub = LcmsWrapper.cmsOpenProfileFromFile("c:\\prfSubcmykrbo.icm", "r");
					_transformSubRew = LcmsWrapper.cmsCreateTransform(_prfSub, LcmsWrapper.TYPE_CMYK7_16, _prfLab, LcmsWrapper.TYPE_Lab_16,
						LcmsWrapper.INTENT_PERCEPTUAL, 0);

					// Seven groups for seven sub-profile channels: In channels 3 and 4 share slot
					// 3, and In channels 5, 6 and 7 shift down by one into slots 4, 5 and 6.
					_cmykrboIndexs = new int[7][];
					_cmykrboIndexs[0] = new int[] { 0 };
					_cmykrboIndexs[1] = new int[] { 1 };
					_cmykrboIndexs[2] = new int[] { 2 };
					_cmykrboIndexs[3] = new int[] { 3, 4 };
					_cmykrboIndexs[4] = new int[] { 5 };
					_cmykrboIndexs[5] = new int[] { 6 };
					_cmykrboIndexs[6] = new int[] { 7 };

					_buffer = new ushort[200];
					_byteBuffer = new byte[200];
					_buffer[0] = 0;
				}

				/// <summary>
				/// Same release order as the other contexts: transforms first, then profiles, then
				/// the OldRipWrapper session.
				/// </summary>
				~Tutak()
				{
					if (_trnsfrmLabTosRGBPerceptual != IntPtr.Zero)
					{
						LcmsWrapper.cmsDeleteTransform(_trnsfrmLabTosRGBPerceptual);
					}
					_trnsfrmLabTosRGBPerceptual = IntPtr.Zero;

					if (_transformSubRew != IntPtr.Zero)
					{
						LcmsWrapper.cmsDeleteTransform(_transformSubRew);
					}
					_transformSubRew = IntPtr.Zero;

					if (_prfLab != IntPtr.Zero)
					{
						LcmsWrapper.cmsCloseProfile(_prfLab);
					}
					_prfLab = IntPtr.Zero;

					if (_prfRGB != IntPtr.Zero)
					{
						LcmsWrapper.cmsCloseProfile(_prfRGB);
					}
					_prfRGB = IntPtr.Zero;

					if (_prfSub != IntPtr.Zero)
					{
						LcmsWrapper.cmsCloseProfile(_prfSub);
					}
					_prfSub = IntPtr.Zero;

					OldRipWrapper.mirPrintEnd();
					if (OldRipWrapper.mirDPSExit() == 0)
					{
						LanmeNia.MiracleObject.AddLog("MirRipManager kapatılamadı!");
					}
				}
			}
		}
	}
}
