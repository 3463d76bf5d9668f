/*
 * Keeps an RGB colour profile path for a device and lazily opens a native LCMS profile handle from
 * it. Changing the path closes any cached handle, so the next read of RGBProfile reopens it from
 * the new file. Dispose and the finalizer release the handle. LoadPropertiesForPysicalDevice fills
 * a property grid with the device settings and wires the Profile item's click to a native profile
 * chooser.
 */
#region USING

using System;
using System.Collections.Generic;
using GarroDex;
using System.IO;
using LanmeNia;
using ControlBase;
using PropertyGridEx;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Hit;
using static GarroDex.MiracleUtility;
using ColorBase;
using System.Drawing;
using BaseUtility;
#endregion

namespace Devices
{
    [Serializable]
    public class RGBDevice : MTDevice
    {
        # region DEFINES
        
        private string _rgbProfilePath = "";
                
        /// <summary>
        /// Not serialized, so a deserialized device starts at IntPtr.Zero and reopens the profile
        /// on first use.
        /// </summary>
        [NonSerialized]
        private IntPtr _prfRGB = IntPtr.Zero;

        #endregion

        #region CONSTRUCTORS
        public RGBDevice()
        {
            Name = "RGB Device";
            Description = "";

            // Starts from the default profile path for 8-bit RGB, so a new device has a usable
            // path before anything sets one.
            _rgbProfilePath = Hit.ProfileApplicator.MDefaultProfiles.GetDefaultProfilePath(Hit.LCMS.LcmsWrapper.TYPE_RGB_8, false, !IsPcsLab);
        }

        public string RGBProfilePath
        {
            get
            {
                // A null or empty path is replaced with the same default and logged, so the getter
                // falls back to the default instead of returning an empty path.
                if (_rgbProfilePath == null || _rgbProfilePath == "")
                {
                    _rgbProfilePath = Hit.ProfileApplicator.MDefaultProfiles.GetDefaultProfilePath(Hit.LCMS.LcmsWrapper.TYPE_RGB_8, false, !IsPcsLab);
                    MiracleObject.AddLog("RGBDevice ProfilPath set edilmemiş!");
                }
                return _rgbProfilePath;
            }
            set
            {
                _rgbProfilePath = value;

                // Closing and zeroing the cached handle makes RGBProfile reopen from the new path.
                // This happens even when the same path is assigned again.
                if (_prfRGB != IntPtr.Zero)
                    Hit.LCMS.LcmsWrapper.cmsCloseProfile(_prfRGB);
                _prfRGB = IntPtr.Zero;
            }
        }

        public override IntPtr RGBProfile
        {
            get
            {
                // A failed open leaves the field at zero, so every later read tries to open the
                // file again.
                if (_prfRGB == IntPtr.Zero)
                {
                    _prfRGB = Hit.LCMS.LcmsWrapper.cmsOpenProfileFromFile(RGBProfilePath, "r");
                }

                return _prfRGB;
            }
        }
        #endregion CONSTRUCTORS

        #region DESTRUCTOR
        ~RGBDevice()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Zeroing after closing keeps an explicit Dispose followed by the finalizer from
            // closing the same handle twice.
            if(IntPtr.Zero != _prfRGB)
            {
                //Close profile
                Hit.LCMS.LcmsWrapper.cmsCloseProfile(_prfRGB);
                _prfRGB = IntPtr.Zero;
            }
        }
        #endregion DESTRUCTOR
        
        #region PROPERTIES
        public override string InfoProperties
        {
            get
            {
                string result = base.InfoProperties;

                // Only the file name is appended, not the full profile path.
                result += " ,  " + Path.GetFileName(RGBProfilePath);

                return result;
            }
        }
        #endregion PROPERTIES

        #region METHODES
        private object CustomEventItem_OnClick(object sender, EventArgs e)
        {
            List<string> profiles = Profiles;
            string p = _profileName;

            try
            {
                // A null pointer is turned into an exception so that it takes the same fallback
                // path as a failed call.
                IntPtr ptrString = OldRipWrapper.mirSelectProfile(p);

                if (ptrString == System.IntPtr.Zero)
                {
                    throw new Exception("null döndü!");
                }
                else
                {
                    p = Marshal.PtrToStringAnsi(ptrString);
                }
            }
            catch (Exception ex)
            {
                // On any failure the current _profileName is returned unchanged.
                p = _profileName;
                MiracleObject.AddLog(this.ToString() + "->  " + ex.Message);
            }

            if (p == null) p = _ProfileName;

            MiracleObject.AddLog(p);

            return p;
        }

        protected override void LoadPropertiesForPysicalDevice(PropertyGridEx.PropertyGridEx pgEx, bool readOnly)
        {
            pgEx.ShowCustomProperties = true;
            pgEx.Item.Clear();

            object o = this;

            pgEx.Item.Add("CustomSetup", "DebugSettings", false, "DebugSettings", "DebugSettings", true);
            // The item just added is the last one, so Count - 1 selects it. Setting OnClick to
            // null first leaves this handler as the only one.
            PropertyGridEx.CustomProperty cp1 = pgEx.Item[pgEx.Item.Count - 1];
            cp1.OnClick = null;
            cp1.OnClick += MirDebug_OnClick;


            pgEx.Item.Add("Profile", ref o, "_ProfileName", readOnly, "General", "Profile seçer", true);
            PropertyGridEx.CustomProperty cp = pgEx.Item[pgEx.Item.Count - 1];
            cp.OnClick = null;
            cp.OnClick += CustomEventItem_OnClick;

            pgEx.Item.Add("Name", ref o, "Name", readOnly, "General", "Device name.", true);
            pgEx.Item.Add("Description", ref o, "Description", readOnly, "General", "Device Description.", true);
            pgEx.Item.Add("Mirror", ref o, "Mirror", readOnly, "Extra", "Flip Horizontal.", true);
            pgEx.Item.Add("RGBProfilePath", ref o, "RGBProfilePath", readOnly, "Color", "Device color profile", true);

            Item = pgEx.Item;

            // Count - 1 here is the RGBProfilePath item added above, which gets an open-file
            // editor filtered to .icm and .icc files.
            pgEx.Item[pgEx.Item.Count - 1].UseFileNameEditor = true;
            pgEx.Item[pgEx.Item.Count - 1].FileNameDialogType = UIFilenameEditor.FileDialogType.Open;
            pgEx.Item[pgEx.Item.Count - 1].FileNameFilter = "Profile files (*.icm;*.icc)|*.icm;*.icc|All files (*.*)|*.*";

        }
        #endregion METHODES
    }
}
