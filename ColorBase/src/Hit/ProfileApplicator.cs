/*
 * Sets up and runs Little CMS colour transforms from Lab pixels to 8-bit BGR, and keeps a
 * process-wide cache of default ICC profile handles. A ProfileApplicator instance owns one input
 * profile, one output profile and the transform between them. Create builds all three and releases
 * any left from an earlier call; ApplyProfile then pushes pixel buffers through that transform, so
 * Create must run first. The nested MDefaultProfiles keeps static handles keyed by pixel-format
 * family, direction and file kind (.icm or .mcm). It opens each default profile from the program's
 * Settings\DefaultProfiles folder on first request and hands back the same handle afterwards,
 * until CloseAllProfiles closes and clears the handles it lists.
 */
using Hit.LCMS;
using System;

namespace Hit
{
	/// <summary>
	/// Holds one Lab-to-BGR transform and the two profile handles it was built from; the instance
	/// is reused by calling Create again, which replaces all three.
	/// </summary>
	public class ProfileApplicator
	{
		/// <summary>
		/// The input profile is chosen first and the output profile is always opened from a file.
		/// Both handles, and the transform, are kept on the instance for ApplyProfile to use; those
		/// of an earlier Create are released first.
		/// </summary>
		public unsafe void Create(string id, string inProfilePath, string outProfilePath)
		{
			// Each handle is released only when non-zero, so on a fresh instance, where all three
			// fields are still zero, these steps are skipped.
			if (this._hTransform != 0)
				LcmsWrapper.cmsDeleteTransform(this._hTransform);
			if (this._hInProfile != 0)
				LcmsWrapper.cmsCloseProfile(this._hInProfile);
			if (this._hOutProfile != 0)
				LcmsWrapper.cmsCloseProfile(this._hOutProfile);
			// Only the transform field is reset here; the two profile fields are overwritten just
			// below.
			this._hTransform = 0;
			// An empty path selects the built-in Lab profile instead of a file, which matches the
			// TYPE_Lab_8 input format of the transform; any other path is opened as an ICC file.
			if (inProfilePath == "")
			{
				this._hInProfile = LcmsWrapper.cmsCreateLab2Profile(null);
			}
			else
			{
				this._hInProfile = LcmsWrapper.cmsOpenProfileFromFile(inProfilePath, "r");
			}
			this._hOutProfile = LcmsWrapper.cmsOpenProfileFromFile(outProfilePath, "r");
			try
			{
				// The input format must match the input profile. TYPE_Lab_8 pairs with the
				// built-in Lab profile or a Lab file profile, and the output is 8-bit BGR in the
				// order Windows bitmaps use. If creation throws, the exception is swallowed and
				// _hTransform stays zero.
				this._hTransform = LcmsWrapper.cmsCreateTransform(this._hInProfile, LcmsWrapper.TYPE_Lab_8, this._hOutProfile, LcmsWrapper.TYPE_BGR_8, LcmsWrapper.INTENT_PERCEPTUAL, 0u);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Converts pxCount pixels with the transform from the last Create. Mind the argument
		/// order: ps is the source and pd the destination, the reverse of the parameter list. Each
		/// pixel is three bytes on both sides (8-bit L, a, b in; 8-bit B, G, R out), so for pxCount
		/// = 100 both buffers must hold at least 300 bytes.
		/// </summary>
		public unsafe void ApplyProfile(byte* pd, byte* ps, uint pxCount)
		{
			LcmsWrapper.cmsDoTransform(this._hTransform, ps, pd, pxCount);
		}

		/// <summary>
		/// These are raw Little CMS handles, and zero means none was obtained. The next Create
		/// closes them.
		/// </summary>
		private nint _hInProfile;
		private nint _hOutProfile;
		private nint _hTransform;

		/// <summary>
		/// Static store of the default-profile settings and of cached default profile handles. The
		/// caches are split by file kind, .icm or .mcm, so the same format and direction can hold
		/// two different handles at once.
		/// </summary>
		public class MDefaultProfiles
		{
			/// <summary>Rendering intent (LcmsWrapper.INTENT_*) of the transforms made from the settings.</summary>
			public static int IntendType = LcmsWrapper.INTENT_PERCEPTUAL;

			/// <summary>true = AdobeRGB, false = sRGB as the default RGB input profile (read when it is first opened).</summary>
			public static bool IsAdobeRGB;

			/// <summary>Black point compensation for the transforms made with IntendType.</summary>
			public static bool UseBPC;

			/// <summary>
			/// Builds the full path of a default profile file without opening it: startup folder,
			/// Settings\DefaultProfiles\, then "in" or "out", "Default", a name for the format
			/// family, and the extension. For example TYPE_CMYK_8 with isIn = true and isMcm =
			/// false gives &lt;startup&gt;\Settings\DefaultProfiles\inDefaultCmyk.icm. Unlike
			/// GetDefaultProfile, the RGB name here never becomes inDefaultAdobeRgb, and Lab yields
			/// a file path rather than the built-in profile.
			/// </summary>
			public static string GetDefaultProfilePath(uint lcmsType, bool isIn, bool isMcm)
			{
				string text = System.Windows.Forms.Application.StartupPath;
				string text2 = ".icm";
				// isMcm changes only the extension, and isIn only the in/out prefix; the family
				// name is the same for all four combinations.
				if (isMcm)
				{
					text2 = ".mcm";
				}
				// The separators are literal backslashes, so the result is a Windows-style path.
				text += "\\Settings\\DefaultProfiles\\";
				if (lcmsType == LcmsWrapper.TYPE_GRAY_8)
				{
					if (!isIn)
					{
						return text+ "outDefaultGray" + text2;
					}
					return text + "inDefaultGray" + text2;
				}
				else
				{
					if (lcmsType == LcmsWrapper.TYPE_Lab_8)
					{
						if (!isIn)
						{
							return text + "outDefaultLab" + text2;
						}
						return text + "inDefaultLab" + text2;
					}
					else
					{
						// The listed 8-bit RGB layouts, packed or planar, with or without alpha
						// and in any channel order, all map to the one Rgb file name.
						if (lcmsType == LcmsWrapper.TYPE_RGB_8 || lcmsType == LcmsWrapper.TYPE_RGB_8_PLANAR || lcmsType == LcmsWrapper.TYPE_ABGR_8 || lcmsType == LcmsWrapper.TYPE_ARGB_8 || lcmsType == LcmsWrapper.TYPE_BGR_8 || lcmsType == LcmsWrapper.TYPE_BGRA_8 || lcmsType == LcmsWrapper.TYPE_RGB_8 || lcmsType == LcmsWrapper.TYPE_RGBA_8 || lcmsType == LcmsWrapper.TYPE_RGBA_8_PLANAR)
						{
							if (!isIn)
							{
								return text + "outDefaultRgb" + text2;
							}
							return text + "inDefaultRgb" + text2;
						}
						else
						{
							if (lcmsType == LcmsWrapper.TYPE_CMY_8 || lcmsType == LcmsWrapper.TYPE_CMY_8_PLANAR)
							{
								if (!isIn)
								{
									return text + "outDefaultCmy" + text2;
								}
								return text + "inDefaultCmy" + text2;
							}
							else
							{
								if (lcmsType == LcmsWrapper.TYPE_CMYK_8 || lcmsType == LcmsWrapper.TYPE_CMYK_8_PLANAR)
								{
									if (!isIn)
									{
										return text + "outDefaultCmyk" + text2;
									}
									return text + "inDefaultCmyk" + text2;
								}
								else
								{
										// The multi-ink formats map by name to Cmyk5 through
										// Cmyk12, with TYPE_CMYKcm_8 going to Cmyk6.
										if (lcmsType == LcmsWrapper.TYPE_CMYK5_8)
										{
											if (!isIn)
											{
												return text + "outDefaultCmyk5" + text2;
											}
											return text + "inDefaultCmyk5" + text2;
										}
										else
										{
											if (lcmsType == LcmsWrapper.TYPE_CMYKcm_8)
											{
												if (!isIn)
												{
													return text + "outDefaultCmyk6" + text2;
												}
												return text + "inDefaultCmyk6" + text2;
											}
											else
											{
												if (lcmsType == LcmsWrapper.TYPE_CMYK7_8)
												{
													if (!isIn)
													{
														return text + "outDefaultCmyk7" + text2;
													}
													return text + "inDefaultCmyk7" + text2;
												}
												else
												{
													if (lcmsType == LcmsWrapper.TYPE_CMYK8_8)
													{
														if (!isIn)
														{
															return text + "outDefaultCmyk8" + text2;
														}
														return text + "inDefaultCmyk8" + text2;
													}
													else
													{
														if (lcmsType == LcmsWrapper.TYPE_CMYK9_8)
														{
															if (!isIn)
															{
																return text + "outDefaultCmyk9" + text2;
															}
															return text + "inDefaultCmyk9" + text2;
														}
														else
														{
															if (lcmsType == LcmsWrapper.TYPE_CMYK10_8)
															{
																if (!isIn)
																{
																	return text + "outDefaultCmyk10" + text2;
																}
																return text + "inDefaultCmyk10" + text2;
															}
															else
															{
																if (lcmsType == LcmsWrapper.TYPE_CMYK11_8)
																{
																	if (!isIn)
																	{
																		return text + "outDefaultCmyk11" + text2;
																	}
																	return text + "inDefaultCmyk11" + text2;
																}
																else
																{
																	if (lcmsType == LcmsWrapper.TYPE_CMYK12_8)
																	{
																		if (!isIn)
																		{
																			return text + "outDefaultCmyk12" + text2;
																		}
																		return text + "inDefaultCmyk12" + text2;
																	}
																	else
																	{
																		// Any format not tested above ends here, 16-bit ones
																		// included, even though GetDefaultProfile accepts
																		// the 16-bit variants.
																		throw new LanmeNia.MiracleException("Invalid Pixel Format!", "GetDefaultProfilePath() err");
																	}
																}
															}
														}
													}
												}
											}
										}
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Closes each cached handle listed below and sets it back to zero, so the next
			/// GetDefaultProfile call for that slot opens its file again. Zero slots are skipped,
			/// so a second call in a row does nothing.
			/// </summary>
			public static void CloseAllProfiles()
			{
				if (_inGray != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_inGray);
					_inGray = (nint)0;
				}
				if (_outGray != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_outGray);
					_outGray = (nint)0;
				}
				if (_inLab != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_inLab);
					_inLab = (nint)0;
				}
				if (_outLab != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_outLab);
					_outLab = (nint)0;
				}
				if (_outCMY != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_outCMY);
					_outCMY = (nint)0;
				}
				if (_inCMY != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_inCMY);
					_inCMY = (nint)0;
				}
				if (_inCMYK != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_inCMYK);
					_inCMYK = (nint)0;
				}
				if (_outCMYK != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_outCMYK);
					_outCMYK = (nint)0;
				}
				if (_inCMYK5 != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_inCMYK5);
					_inCMYK5 = (nint)0;
				}
				if (_outCMYK5 != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_outCMYK5);
					_outCMYK5 = (nint)0;
				}
				if (_inCMYK6 != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_inCMYK6);
					_inCMYK6 = (nint)0;
				}
				if (_outCMYK6 != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_outCMYK6);
					_outCMYK6 = (nint)0;
				}
				if (_inCMYK7 != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_inCMYK7);
					_inCMYK7 = (nint)0;
				}
				if (_outCMYK7 != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_outCMYK7);
					_outCMYK7 = (nint)0;
				}
				if (_inCMYK8 != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_inCMYK8);
					_inCMYK8 = (nint)0;
				}
				if (_outCMYK8 != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_outCMYK8);
					_outCMYK8 = (nint)0;
				}
				// The .mcm caches are cleared the same way as the .icm ones above.
				if (_inGrayMcm != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_inGrayMcm);
					_inGrayMcm = (nint)0;
				}
				if (_outGrayMcm != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_outGrayMcm);
					_outGrayMcm = (nint)0;
				}
				if (_inLabMcm != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_inLabMcm);
					_inLabMcm = (nint)0;
				}
				if (_outLabMcm != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_outLabMcm);
					_outLabMcm = (nint)0;
				}
				if (_outCMYMcm != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_outCMYMcm);
					_outCMYMcm = (nint)0;
				}
				if (_inCMYMcm != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_inCMYMcm);
					_inCMYMcm = (nint)0;
				}
				if (_inCMYKMcm != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_inCMYKMcm);
					_inCMYKMcm = (nint)0;
				}
				if (_outCMYKMcm != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_outCMYKMcm);
					_outCMYKMcm = (nint)0;
				}
				if (_inCMYK5Mcm != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_inCMYK5Mcm);
					_inCMYK5Mcm = (nint)0;
				}
				if (_outCMYK5Mcm != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_outCMYK5Mcm);
					_outCMYK5Mcm = (nint)0;
				}
				if (_inCMYK6Mcm != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_inCMYK6Mcm);
					_inCMYK6Mcm = (nint)0;
				}
				if (_outCMYK6Mcm != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_outCMYK6Mcm);
					_outCMYK6Mcm = (nint)0;
				}
				if (_inCMYK7Mcm != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_inCMYK7Mcm);
					_inCMYK7Mcm = (nint)0;
				}
				if (_outCMYK7Mcm != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_outCMYK7Mcm);
					_outCMYK7Mcm = (nint)0;
				}
				if (_inCMYK8Mcm != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_inCMYK8Mcm);
					_inCMYK8Mcm = (nint)0;
				}
				if (_outCMYK8Mcm != (nint)0)
				{
					LcmsWrapper.cmsCloseProfile(_outCMYK8Mcm);
					_outCMYK8Mcm = (nint)0;
				}
			}

			/// <summary>
			/// Returns the cached default profile handle for a pixel format, direction and file
			/// kind, opening it on the first request and storing it in the matching static field.
			/// Unlike GetDefaultProfilePath it accepts 16-bit variants too, while formats it does
			/// not test, such as TYPE_CMYK9_8, fall through to a zero result. Any exception is
			/// logged through MiracleObject.AddLog and also becomes zero, so callers must check for
			/// zero rather than catch.
			/// </summary>
			public static nint GetDefaultProfile(uint lcmsType, bool isIn, bool isMcm)
			{
				nint result;
				try
				{
					// The folder and extension are built as in GetDefaultProfilePath.
					string path = System.Windows.Forms.Application.StartupPath;
					string text = ".icm";
					if (isMcm)
					{
						text = ".mcm";
					}
					path += "\\Settings\\DefaultProfiles\\";
					// The .icm and .mcm branches mirror each other: they build the same file
					// names, with text supplying the extension, and differ only in which static
					// fields hold the handles.
					if (!isMcm)
					{
						if (lcmsType == LcmsWrapper.TYPE_GRAY_8 || lcmsType == LcmsWrapper.TYPE_GRAY_16)
						{
							if (!isIn)
							{
								if (_outGray != IntPtr.Zero)
								{
									return _outGray;
								}
								// The handle is stored before it is returned, so later calls
								// return it at once; if the open yields zero, the field stays zero
								// and the next call tries the file again.
								nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "outDefaultGray" + text, "r");
								_outGray = num;
								return num;
							}
							else
							{
								if (_inGray != IntPtr.Zero)
								{
									return _inGray;
								}
								nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "inDefaultGray" + text, "r");
								_inGray = num;
								return num;
							}
						}
						else if (lcmsType == LcmsWrapper.TYPE_Lab_8 || lcmsType == LcmsWrapper.TYPE_Lab_16)
						{
							// Lab needs no file: both directions get the built-in Lab profile,
							// cached in _inLab whatever isIn is.
							if (_inLab != IntPtr.Zero)
							{
								return _inLab;
							}
							nint num = LcmsWrapper.cmsCreateLab2Profile(IntPtr.Zero);
							_inLab = num;
							return num;
						}
						else
						{
							// The 8-bit and 16-bit RGB layouts in this list share one input and
							// one output slot, so asking with TYPE_RGB_16 after TYPE_BGR_8 returns
							// the very same handle.
							if (lcmsType == LcmsWrapper.TYPE_RGB_8 || lcmsType == LcmsWrapper.TYPE_RGB_8_PLANAR || lcmsType == LcmsWrapper.TYPE_ABGR_8 || lcmsType == LcmsWrapper.TYPE_ARGB_8 || lcmsType == LcmsWrapper.TYPE_BGR_8 || lcmsType == LcmsWrapper.TYPE_BGRA_8 || lcmsType == LcmsWrapper.TYPE_RGB_8 || lcmsType == LcmsWrapper.TYPE_RGBA_8 || lcmsType == LcmsWrapper.TYPE_RGBA_8_PLANAR || lcmsType == LcmsWrapper.TYPE_RGB_16 || lcmsType == LcmsWrapper.TYPE_RGB_16_PLANAR || lcmsType == LcmsWrapper.TYPE_ABGR_16 || lcmsType == LcmsWrapper.TYPE_ARGB_16 || lcmsType == LcmsWrapper.TYPE_BGR_16 || lcmsType == LcmsWrapper.TYPE_BGRA_16 || lcmsType == LcmsWrapper.TYPE_RGB_16 || lcmsType == LcmsWrapper.TYPE_RGBA_16 || lcmsType == LcmsWrapper.TYPE_RGBA_16_PLANAR)
							{
								if (!isIn)
								{
									if (_outRGB != IntPtr.Zero)
									{
										return _outRGB;
									}
									nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "outDefaultRgb" + text, "r");
									_outRGB = num;
									return num;
								}
								else
								{
									if (_inRGB != IntPtr.Zero)
									{
										return _inRGB;
									}
									// IsAdobeRGB picks the file only at this first open; once
									// _inRGB is non-zero, changing the flag no longer changes what
									// this slot returns.
									nint num = LcmsWrapper.cmsOpenProfileFromFile(path + (IsAdobeRGB ? "inDefaultAdobeRgb" : "inDefaultRgb") + text, "r");
									_inRGB = num;
									return num;
								}
							}
							else
							{
								if (lcmsType == LcmsWrapper.TYPE_CMY_8 || lcmsType == LcmsWrapper.TYPE_CMY_8_PLANAR || lcmsType == LcmsWrapper.TYPE_CMY_16 || lcmsType == LcmsWrapper.TYPE_CMY_16_PLANAR)
								{
									if (!isIn)
									{
										if (_outCMY != IntPtr.Zero)
										{
											return _outCMY;
										}
										nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "outDefaultCmy" + text, "r");
										_outCMY = num;
										return num;
									}
									else
									{
										if (_inCMY != IntPtr.Zero)
										{
											return _inCMY;
										}
										nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "inDefaultCmy" + text, "r");
										_inCMY = num;
										return num;
									}
								}
								else
								{
									// The four CMYK variants, 8- or 16-bit and packed or planar,
									// share _inCMYK and _outCMYK.
									if (lcmsType == LcmsWrapper.TYPE_CMYK_8 || lcmsType == LcmsWrapper.TYPE_CMYK_8_PLANAR || lcmsType == LcmsWrapper.TYPE_CMYK_16 || lcmsType == LcmsWrapper.TYPE_CMYK_16_PLANAR)
									{
										if (!isIn)
										{
											if (_outCMYK != IntPtr.Zero)
											{
												return _outCMYK;
											}
											nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "outDefaultCmyk" + text, "r");
											_outCMYK = num;
											return num;
										}
										else
										{
											if (_inCMYK != IntPtr.Zero)
											{
												return _inCMYK;
											}
											nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "inDefaultCmyk" + text, "r");
											_inCMYK = num;
											return num;
										}
									}
									else
									{
										if (lcmsType == LcmsWrapper.TYPE_CMYK5_8 || lcmsType == LcmsWrapper.TYPE_CMYK5_16)
										{
											if (!isIn)
											{
												if (_outCMYK5 != IntPtr.Zero)
												{
													return _outCMYK5;
												}
												nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "outDefaultCmyk5" + text, "r");
												_outCMYK5 = num;
												return num;
											}
											else
											{
												if (_inCMYK5 != IntPtr.Zero)
												{
													return _inCMYK5;
												}
												nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "inDefaultCmyk5" + text, "r");
												_inCMYK5 = num;
												return num;
											}
										}
										else
										{
											// The TYPE_CMYKcm formats, 8- or 16-bit and packed or
											// planar, share the Cmyk6 slots and files.
											if (lcmsType == LcmsWrapper.TYPE_CMYKcm_8 || lcmsType == LcmsWrapper.TYPE_CMYKcm_8_PLANAR || lcmsType == LcmsWrapper.TYPE_CMYKcm_16 || lcmsType == LcmsWrapper.TYPE_CMYKcm_16_PLANAR)
											{
												if (!isIn)
												{
													if (_outCMYK6 != IntPtr.Zero)
													{
														return _outCMYK6;
													}
													nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "outDefaultCmyk6" + text, "r");
													_outCMYK6 = num;
													return num;
												}
												else
												{
													if (_inCMYK6 != IntPtr.Zero)
													{
														return _inCMYK6;
													}
													nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "inDefaultCmyk6" + text, "r");
													_inCMYK6 = num;
													return num;
												}
											}
											else
											{
												if (lcmsType == LcmsWrapper.TYPE_CMYK7_8 || lcmsType == LcmsWrapper.TYPE_CMYK7_16)
												{
													if (!isIn)
													{
														if (_outCMYK7 != IntPtr.Zero)
														{
															return _outCMYK7;
														}
														nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "outDefaultCmyk7" + text, "r");
														_outCMYK7 = num;
														return num;
													}
													else
													{
														if (_inCMYK7 != IntPtr.Zero)
														{
															return _inCMYK7;
														}
														nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "inDefaultCmyk7" + text, "r");
														_inCMYK7 = num;
														return num;
													}
												}
												else
												{
													if (lcmsType == LcmsWrapper.TYPE_CMYK8_8 || lcmsType == LcmsWrapper.TYPE_CMYK8_16)
													{
														if (!isIn)
														{
															if (_outCMYK8 != IntPtr.Zero)
															{
																return _outCMYK8;
															}
															nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "outDefaultCmyk8" + text, "r");
															_outCMYK8 = num;
															return num;
														}
														else
														{
															if (_inCMYK8 != IntPtr.Zero)
															{
																return _inCMYK8;
															}
															nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "inDefaultCmyk8" + text, "r");
															_inCMYK8 = num;
															return num;
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
					else
					{
						// Same selection as the .icm branch, with the Mcm fields as caches and
						// .mcm as the extension.
						if (lcmsType == LcmsWrapper.TYPE_GRAY_8 || lcmsType == LcmsWrapper.TYPE_GRAY_16)
						{
							if (!isIn)
							{
								if (_outGrayMcm != IntPtr.Zero)
								{
									return _outGrayMcm;
								}
								nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "outDefaultGray" + text, "r");
								_outGrayMcm = num;
								return num;
							}
							else
							{
								if (_inGrayMcm != IntPtr.Zero)
								{
									return _inGrayMcm;
								}
								nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "inDefaultGray" + text, "r");
								_inGrayMcm = num;
								return num;
							}
						}
						else if (lcmsType == LcmsWrapper.TYPE_Lab_8 || lcmsType == LcmsWrapper.TYPE_Lab_16)
						{
							// cmsCreateLab2Profile makes a new profile on each call, so _inLab and
							// _inLabMcm hold two distinct handles to equivalent Lab profiles.
							if (_inLabMcm != IntPtr.Zero)
							{
								return _inLabMcm;
							}
							nint num = LcmsWrapper.cmsCreateLab2Profile(IntPtr.Zero);
							_inLabMcm = num;
							return num;
						}
						else
						{
							if (lcmsType == LcmsWrapper.TYPE_RGB_8 || lcmsType == LcmsWrapper.TYPE_RGB_8_PLANAR || lcmsType == LcmsWrapper.TYPE_ABGR_8 || lcmsType == LcmsWrapper.TYPE_ARGB_8 || lcmsType == LcmsWrapper.TYPE_BGR_8 || lcmsType == LcmsWrapper.TYPE_BGRA_8 || lcmsType == LcmsWrapper.TYPE_RGB_8 || lcmsType == LcmsWrapper.TYPE_RGBA_8 || lcmsType == LcmsWrapper.TYPE_RGBA_8_PLANAR || lcmsType == LcmsWrapper.TYPE_RGB_16 || lcmsType == LcmsWrapper.TYPE_RGB_16_PLANAR || lcmsType == LcmsWrapper.TYPE_ABGR_16 || lcmsType == LcmsWrapper.TYPE_ARGB_16 || lcmsType == LcmsWrapper.TYPE_BGR_16 || lcmsType == LcmsWrapper.TYPE_BGRA_16 || lcmsType == LcmsWrapper.TYPE_RGB_16 || lcmsType == LcmsWrapper.TYPE_RGBA_16 || lcmsType == LcmsWrapper.TYPE_RGBA_16_PLANAR)
							{
								if (!isIn)
								{
									if (_outRGBMcm != IntPtr.Zero)
									{
										return _outRGBMcm;
									}
									nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "outDefaultRgb" + text, "r");
									_outRGBMcm = num;
									return num;
								}
								else
								{
									if (_inRGBMcm != IntPtr.Zero)
									{
										return _inRGBMcm;
									}
									// As in the .icm branch, IsAdobeRGB matters only at this first
									// open of the slot.
									nint num = LcmsWrapper.cmsOpenProfileFromFile(path + (IsAdobeRGB ? "inDefaultAdobeRgb" : "inDefaultRgb") + text, "r");
									_inRGBMcm = num;
									return num;
								}
							}
							else
							{
								if (lcmsType == LcmsWrapper.TYPE_CMY_8 || lcmsType == LcmsWrapper.TYPE_CMY_8_PLANAR || lcmsType == LcmsWrapper.TYPE_CMY_16 || lcmsType == LcmsWrapper.TYPE_CMY_16_PLANAR)
								{
									if (!isIn)
									{
										if (_outCMYMcm != IntPtr.Zero)
										{
											return _outCMYMcm;
										}
										nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "outDefaultCmy" + text, "r");
										_outCMYMcm = num;
										return num;
									}
									else
									{
										if (_inCMYMcm != IntPtr.Zero)
										{
											return _inCMYMcm;
										}
										nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "inDefaultCmy" + text, "r");
										_inCMYMcm = num;
										return num;
									}
								}
								else
								{
									if (lcmsType == LcmsWrapper.TYPE_CMYK_8 || lcmsType == LcmsWrapper.TYPE_CMYK_8_PLANAR || lcmsType == LcmsWrapper.TYPE_CMYK_16 || lcmsType == LcmsWrapper.TYPE_CMYK_16_PLANAR)
									{
										if (!isIn)
										{
											if (_outCMYKMcm != IntPtr.Zero)
											{
												return _outCMYKMcm;
											}
											nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "outDefaultCmyk" + text, "r");
											_outCMYKMcm = num;
											return num;
										}
										else
										{
											if (_inCMYKMcm != IntPtr.Zero)
											{
												return _inCMYKMcm;
											}
											nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "inDefaultCmyk" + text, "r");
											_inCMYKMcm = num;
											return num;
										}
									}
									else
									{
										if (lcmsType == LcmsWrapper.TYPE_CMYK5_8 || lcmsType == LcmsWrapper.TYPE_CMYK5_16)
										{
											if (!isIn)
											{
												if (_outCMYK5Mcm != IntPtr.Zero)
												{
													return _outCMYK5Mcm;
												}
												nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "outDefaultCmyk5" + text, "r");
												_outCMYK5Mcm = num;
												return num;
											}
											else
											{
												if (_inCMYK5Mcm != IntPtr.Zero)
												{
													return _inCMYK5Mcm;
												}
												nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "inDefaultCmyk5" + text, "r");
												_inCMYK5Mcm = num;
												return num;
											}
										}
										else
										{
											if (lcmsType == LcmsWrapper.TYPE_CMYKcm_8 || lcmsType == LcmsWrapper.TYPE_CMYKcm_8_PLANAR || lcmsType == LcmsWrapper.TYPE_CMYKcm_16 || lcmsType == LcmsWrapper.TYPE_CMYKcm_16_PLANAR)
											{
												if (!isIn)
												{
													if (_outCMYK6Mcm != IntPtr.Zero)
													{
														return _outCMYK6Mcm;
													}
													nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "outDefaultCmyk6" + text, "r");
													_outCMYK6Mcm = num;
													return num;
												}
												else
												{
													if (_inCMYK6Mcm != IntPtr.Zero)
													{
														return _inCMYK6Mcm;
													}
													nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "inDefaultCmyk6" + text, "r");
													_inCMYK6Mcm = num;
													return num;
												}
											}
											else
											{
												if (lcmsType == LcmsWrapper.TYPE_CMYK7_8 || lcmsType == LcmsWrapper.TYPE_CMYK7_16)
												{
													if (!isIn)
													{
														if (_outCMYK7Mcm != IntPtr.Zero)
														{
															return _outCMYK7Mcm;
														}
														nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "outDefaultCmyk7" + text, "r");
														_outCMYK7Mcm = num;
														return num;
													}
													else
													{
														if (_inCMYK7Mcm != IntPtr.Zero)
														{
															return _inCMYK7Mcm;
														}
														nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "inDefaultCmyk7" + text, "r");
														_inCMYK7Mcm = num;
														return num;
													}
												}
												else
												{
													if (lcmsType == LcmsWrapper.TYPE_CMYK8_8 || lcmsType == LcmsWrapper.TYPE_CMYK8_16)
													{
														if (!isIn)
														{
															if (_outCMYK8Mcm != IntPtr.Zero)
															{
																return _outCMYK8Mcm;
															}
															nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "outDefaultCmyk8" + text, "r");
															_outCMYK8Mcm = num;
															return num;
														}
														else
														{
															if (_inCMYK8Mcm != IntPtr.Zero)
															{
																return _inCMYK8Mcm;
															}
															nint num = LcmsWrapper.cmsOpenProfileFromFile(path + "inDefaultCmyk8" + text, "r");
															_inCMYK8Mcm = num;
															return num;
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
					// Reached only when no format branch matched; every matched branch returns
					// from inside the try.
					result = IntPtr.Zero;
				}
				catch (Exception ex)
				{
					// The caller gets zero here as well, the same value as for an unmatched
					// format, so the two cases can't be told apart from the return value.
					LanmeNia.MiracleObject.AddLog(ex.Message);
					result = IntPtr.Zero;
				}
				return result;
			}

			/// <summary>
			/// Cached .icm input handles, one per format family; zero means no handle is held and
			/// the next request opens the file.
			/// </summary>
			private static nint _inGray = IntPtr.Zero;

			private static nint _inLab = IntPtr.Zero;

			private static nint _inRGB = IntPtr.Zero;

			private static nint _inCMY = IntPtr.Zero;

			private static nint _inCMYK = IntPtr.Zero;

			private static nint _inCMYK5 = IntPtr.Zero;

			private static nint _inCMYK6 = IntPtr.Zero;

			private static nint _inCMYK7 = IntPtr.Zero;

			private static nint _inCMYK8 = IntPtr.Zero;

			/// <summary>
			/// Cached .icm output handles, filled by GetDefaultProfile in the same way.
			/// </summary>
			private static nint _outGray = IntPtr.Zero;

			private static nint _outLab = IntPtr.Zero;

			private static nint _outRGB = IntPtr.Zero;

			private static nint _outCMY = IntPtr.Zero;

			private static nint _outCMYK = IntPtr.Zero;

			private static nint _outCMYK5 = IntPtr.Zero;

			private static nint _outCMYK6 = IntPtr.Zero;

			private static nint _outCMYK7 = IntPtr.Zero;

			private static nint _outCMYK8 = IntPtr.Zero;

			/// <summary>
			/// Cached .mcm input handles, kept apart from the .icm ones so both kinds of file can
			/// be open at once.
			/// </summary>
			private static nint _inGrayMcm = IntPtr.Zero;

			private static nint _inLabMcm = IntPtr.Zero;

			private static nint _inRGBMcm = IntPtr.Zero;

			private static nint _inCMYMcm = IntPtr.Zero;

			private static nint _inCMYKMcm = IntPtr.Zero;

			private static nint _inCMYK5Mcm = IntPtr.Zero;

			private static nint _inCMYK6Mcm = IntPtr.Zero;

			private static nint _inCMYK7Mcm = IntPtr.Zero;

			private static nint _inCMYK8Mcm = IntPtr.Zero;

			/// <summary>
			/// Cached .mcm output handles, paired with the .mcm input handles above.
			/// </summary>
			private static nint _outGrayMcm = IntPtr.Zero;

			private static nint _outLabMcm = IntPtr.Zero;

			private static nint _outRGBMcm = IntPtr.Zero;

			private static nint _outCMYMcm = IntPtr.Zero;

			private static nint _outCMYKMcm = IntPtr.Zero;

			private static nint _outCMYK5Mcm = IntPtr.Zero;

			private static nint _outCMYK6Mcm = IntPtr.Zero;

			private static nint _outCMYK7Mcm = IntPtr.Zero;

			private static nint _outCMYK8Mcm = IntPtr.Zero;
		}
	}

}
