// Stands in for the shell folder browser library (CP.Windows.Forms.ShellFolderBrowser): a folder
// picker with a title and browse flags. Built on FolderBrowserDialog; only the members the program
// calls. Of the flags, file-system folders are all FolderBrowserDialog returns anyway.
using System;
using System.Windows.Forms;

namespace CP.Windows.Forms
{
	[Flags]
	public enum BrowseFlags
	{
		ReturnOnlyFileSystemDirs = 0x0001,
		ShowStatusText = 0x0004,
		Validate = 0x0020,
	}

	public class ShellFolderBrowser
	{
		public BrowseFlags BrowseFlags { get; set; }
		public string Title { get; set; }
		public string FolderPath { get; private set; }

		/// <summary>
		/// True when a folder was chosen; FolderPath then holds it. The dialog opens unowned: the
		/// program's only owner is a window with no handle.
		/// </summary>
		public bool ShowDialog(IWin32Window owner)
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				dlg.Description = Title;
				if (dlg.ShowDialog() != DialogResult.OK) return false;
				FolderPath = dlg.SelectedPath;
				return true;
			}
		}
	}
}
