/*
 * Keeps application settings in static fields that every AppStatics instance shares. Instance
 * properties wrap some of those fields so an object can be bound to a PropertyGridEx.
 * LoadPropertiesForPysicalDevice adds TempDir and ColorwayDir to the grid and hooks their clicks
 * to folder browsers, which write the chosen path straight into the shared fields. A change made
 * through the grid is therefore also seen by static readers such as GetColorwayDir. ReadValue
 * looks up a keyed line in AppSet.set beside the executable.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using Microsoft.Win32;
using LanmeNia;
using PropertyGridEx;
using CP.Windows.Forms;


namespace JallaLor
{
	[Serializable()]
	public class AppStatics 
	{
		public static string _outDefaultRGBProfilePath;
		public static string _inDefaultLabProfilePath;
		public static string _outDefaultLabProfilePath;
		public static string _inDefaultCMYKProfilePath;
		public static string _outDefaultCMYKProfilePath;

		/// <summary>
		/// Returns the rest of the first line that begins with valueID. For example, key "Temp="
		/// and line "Temp=c:\x" give "c:\x". It returns null when the file is absent or no line
		/// matches.
		/// </summary>
		private static string ReadValue(string valueID)
		{
			try
			{
				if (!File.Exists(Application.StartupPath + "\\AppSet.set"))
				{
					return null; 
				}

				string line = "";

				using (System.IO.StreamReader file = new System.IO.StreamReader(Application.StartupPath+"\\AppSet.set"))
				{
					while((line = file.ReadLine()) != null)
					{
						// Lines no longer than the key are skipped, so a key with nothing after it
						// yields null rather than an empty string.
						if (line.Length > valueID.Length)
						{
							if (line.Substring(0, valueID.Length).Contains(valueID))
							{
								return line.Substring(valueID.Length);
							}

						}
					}
				}
				return null;
			}
			catch (Exception)
			{
				// Any read error is logged with its key and reported as null, the same as a
				// missing key.
				MiracleObject.AddLog(valueID + " okunamadı!"); 
				return null;
			}

		}

		public static int _cultureID = new CultureInfo("en-US").LCID;
		public static int _defaultMediaWidthCM = 155;
		private static string _tempDir = @"c:\TempDir";
		private static string _colorwayDir = @"C:\Program Files\DALTATRO\Miracle Colorway 2.0";
		private static string _lastVisitedPath = Environment.CurrentDirectory;
		private static bool _visibleChannelInfo = true;


		public static int _CultureID
		{ 
			get { return AppStatics._cultureID; }
			set { _cultureID = value; }
		}

		public static int DefaultMediaWidthCM
		{
			get { return _defaultMediaWidthCM; }
			set { _defaultMediaWidthCM = value; }
		}


		/// <summary>
		/// The getter uses the stored path only if it is rooted. Otherwise, for example with
		/// "Temp", it returns Path.GetTempPath() combined with "TempDir". The setter stores the raw
		/// value.
		/// </summary>
		public string TempDir
		{
			get { return Path.IsPathRooted(_tempDir) ? _tempDir : Path.Combine(Path.GetTempPath(), "TempDir"); }
			set { _tempDir = value; }
		}
		public string ColorwayDir
		{
			get { return  _colorwayDir;}
			set { _colorwayDir = value; }
		}

		public static string GetColorwayDir ()
		{
			return _colorwayDir;
		}
		
		public static string LastVisitedPath
		{
			get { return _lastVisitedPath;}
			set { _lastVisitedPath = value; } 
		}

		public bool VisibleChannelInfo
		{
			get { return _visibleChannelInfo;} 
			set { _visibleChannelInfo = value;} 
		}

		/// <summary>
		/// Load settings descriptions into the property grid
		/// </summary>
		public void LoadPropertiesForPysicalDevice(PropertyGridEx.PropertyGridEx pgEx, bool readOnly)
		{
			pgEx.ShowCustomProperties = true;
			pgEx.Item.Clear();
			// Item.Add takes the object by ref, so this instance is first held in an object local.
			object a = this;
			pgEx.Item.Add("TempDir", ref a, "TempDir", false, "Dir", "TempDir", true);

			// The item just added is the last one, so it is fetched at Count - 1 to attach its
			// click handler.
			CustomProperty myItem = pgEx.Item[pgEx.Item.Count - 1];
			myItem.OnClick += new UICustomEventEditor.OnClick(CustomEventItem_OnClick);

			pgEx.Item.Add("ColorwayDir", ref a, "ColorwayDir", false, "Colorway", "Colorway Load Path.", true);

			CustomProperty myItem1 = pgEx.Item[pgEx.Item.Count - 1];
			myItem1.OnClick += new UICustomEventEditor.OnClick(CustomEventColorway_OnClick);
	
		}

		/// <summary>
		/// set temp folder
		/// </summary>
		private static object CustomEventItem_OnClick(object sender, EventArgs e)
		{
			// Shows a directory-only folder browser. On confirmation it stores and returns the
			// chosen path. On cancel it returns the current path unchanged.
			ShellFolderBrowser f = new ShellFolderBrowser();
			f.BrowseFlags = BrowseFlags.ReturnOnlyFileSystemDirs | BrowseFlags.ShowStatusText | BrowseFlags.Validate;
			f.Title = "Temp Folder";
			if (f.ShowDialog(NullWindow.Window))
			{
				MessageBox.Show("Selected Folder Path = " + f.FolderPath);
				_tempDir = f.FolderPath;
				return f.FolderPath;

			}

			return _tempDir;
		}

		private static object CustomEventColorway_OnClick(object sender, EventArgs e)
		{
			ShellFolderBrowser f = new ShellFolderBrowser();
			f.BrowseFlags = BrowseFlags.ReturnOnlyFileSystemDirs | BrowseFlags.ShowStatusText | BrowseFlags.Validate;
			f.Title = "Colorway Folder";
			if (f.ShowDialog(NullWindow.Window))
			{
				MessageBox.Show("Selected Folder Path = " + f.FolderPath);
				_colorwayDir = f.FolderPath;
				return f.FolderPath;

			}

			return _colorwayDir;
		}
		
		/// <summary>
		/// Supplies a zero handle as the dialog owner, so the browser opens without a parent
		/// window. The private constructor keeps a single instance.
		/// </summary>
		class NullWindow : IWin32Window
		{
			private NullWindow() {}

			#region IWin32Window Members
			public IntPtr Handle
			{
				get { return IntPtr.Zero;}
			}
			#endregion

			private static IWin32Window soleInstance = new NullWindow();

			public static IWin32Window Window
			{
				get { return AppStatics.NullWindow.soleInstance; }
			}

		}

	}
}
