/*
 * Drives RipMainForm end to end: docking and tree nodes at startup, a restart from a saved dock
 * layout, fitting the first document's page, closing a deleted layout's document, and a settings
 * save and load round trip. The nested MainWindow subclass exposes the protected panels so tests
 * can read their dock states. Tests that change shared files copy their shipped bytes first and
 * write them back in finally. Each finally also clears the static log and status viewers and
 * disposes every open form, so the next test starts without this window.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DockSample;
using Hit;
using JallaLor;
using LanmeNia;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;
using MDefaultProfiles = Hit.ProfileApplicator.MDefaultProfiles;

namespace PowerRIP.Tests
{
	public class MainWindowTests
	{
		// The main window with its panels reachable (they are protected fields of RipMainForm).
		class MainWindow : RipMainForm
		{
			public RipSolutionExplorerForm Explorer { get { return _solutionExplorer; } }
			/// <summary>
			/// The order here is explorer, properties, devices, output, which is the order of the
			/// expected DockState arrays.
			/// </summary>
			public DockContent[] Panels { get { return new DockContent[] { _solutionExplorer, _propertyWindow, _devicesWindow, _outputWindow }; } }
		}

		[Fact]
		public void Load_DocksTheFourPanelsAndBuildsTheTreesMainNodes()
		{
			MainWindow form = new MainWindow();
			try
			{
				form.Show();
				Application.DoEvents();

				DockState[] states = form.Panels.Select(p => p.DockState).ToArray();
				Assert.Equal(new[] { DockState.DockLeft, DockState.DockRight, DockState.DockRight, DockState.DockBottomAutoHide }, states);
				TreeNode project = form.Explorer.Tree.Nodes[0];
				Assert.Equal("Project", project.Text);
				Assert.Equal(new[] { "Edit", "Printing", "Printed", "Garbage" }, project.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
			}
			finally
			{
				MiracleObject._logViewer = null;
				MiracleObject._statusViewer = null;
				// OpenForms is copied to an array first, because disposing a form removes it from
				// that collection during the loop.
				foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Dispose();
			}
		}

		// Exit with two layout documents open, then start again: the panels are docked, also from a
		// saved layout with no active one among the two documents, which is put in if they were saved.
		[Fact]
		public void Restart_AfterExitWithTwoLayoutDocumentsOpen_DocksThePanels()
		{
			string config = Path.Combine(Application.StartupPath, "DockPanel.config");
			string settings = Path.Combine(Application.StartupPath, "Settings", "set.xxf");
			// Both files are read before anything runs, so finally can restore them whatever the
			// test writes.
			byte[] shippedConfig = File.ReadAllBytes(config), shippedSettings = File.ReadAllBytes(settings);
			try
			{
				MainWindow form = new MainWindow();
				form.Show();
				form.Explorer.Tree.AddNewMainManipulator(new System.Drawing.Size(10, 10), "A", "");
				form.Explorer.Tree.AddNewMainManipulator(new System.Drawing.Size(10, 10), "B", "");
				form.Close();
				// Rewrites the Document pane's ActiveContent in the saved config to "-1", so the
				// restart reads a layout with no active document among the two; the file is
				// written back as UTF-16.
				File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "(DockState=\"Document\" ActiveContent=)\"\\d+\"", "$1\"-1\""), System.Text.Encoding.Unicode);

				form = new MainWindow();
				form.Show();
				Application.DoEvents();
				Assert.Equal(new[] { DockState.DockLeft, DockState.DockRight, DockState.DockRight, DockState.DockBottomAutoHide }, form.Panels.Select(p => p.DockState).ToArray());
				// Besides the four panels docking as at a fresh start, no layout documents come
				// back.
				Assert.Empty(form.Controls.OfType<DockPanel>().Single().DocumentsToArray());
			}
			finally
			{
				MiracleObject._logViewer = null;
				MiracleObject._statusViewer = null;
				foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Dispose();
				File.WriteAllBytes(config, shippedConfig);
				File.WriteAllBytes(settings, shippedSettings);
				Helpers.ClearArchive();
			}
		}

		// The view fits its page once the document is docked: the first one of a session too.
		[Fact]
		public void NewLayout_FirstDocumentOfTheSession_ShowsItsWholePage()
		{
			try
			{
				MainWindow form = new MainWindow();
				form.Size = new System.Drawing.Size(1270, 880);
				form.Show();
				Application.DoEvents();
				form.Explorer.Tree.AddNewMainManipulator(new System.Drawing.Size(50, 40), "Alpha", "");
				// Several message passes let docking and resizing finish before the view is
				// measured.
				for (int i = 0; i < 5; i++) Application.DoEvents();

				ScrollablePictureBoxUC view = form.Controls.OfType<DockPanel>().Single().DocumentsToArray().Cast<Control>().Single().Controls.OfType<ScrollablePictureBoxUC>().Single();
				PictureBox pb = view.Controls.OfType<ScrollablePictureBoxUC.MyPictureBox>().Single();
				// _imageRect is private, so it is read by reflection; the whole page rectangle
				// must lie inside the picture box's client area.
				System.Drawing.Rectangle page = (System.Drawing.Rectangle)typeof(ScrollablePictureBoxUC).GetField("_imageRect", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
				Assert.True(pb.ClientRectangle.Contains(page), page + " in " + pb.ClientRectangle);
			}
			finally
			{
				MiracleObject._logViewer = null;
				MiracleObject._statusViewer = null;
				foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Dispose();
				Helpers.ClearArchive();
			}
		}

		// Deleting a layout that is not the one in front closes its own document.
		[Fact]
		public void DeleteLayout_ClosesItsOwnDocument()
		{
			try
			{
				MainWindow form = new MainWindow();
				form.Show();
				MTreeViewCC.MTreeNode a = form.Explorer.Tree.AddNewMainManipulator(new System.Drawing.Size(10, 10), "A", "");
				form.Explorer.Tree.AddNewMainManipulator(new System.Drawing.Size(10, 10), "B", "");
				// A is deleted while B, added after it, is the other open document; only B's
				// document may remain.
				form.Explorer.Tree.DeleteNode(a);
				Application.DoEvents();

				Assert.Equal(new[] { "B" }, form.Controls.OfType<DockPanel>().Single().DocumentsToArray().Cast<RipDoc>().Select(d => d.MTreeNode.Text).ToArray());
			}
			finally
			{
				MiracleObject._logViewer = null;
				MiracleObject._statusViewer = null;
				foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Dispose();
				Helpers.ClearArchive();
			}
		}

		[Fact]
		public void SaveSettingsThenLoadSettings_KeepsIntentWithBpcAndClampsHeaderScale()
		{
			string file = Path.Combine(Application.StartupPath, "Settings", "set.xxf");
			byte[] shipped = File.ReadAllBytes(file);
			// GetUninitializedObject makes a RipMainForm without running its constructor, so the
			// private SaveSettings and LoadSettings run by reflection without building the window.
			object form = FormatterServices.GetUninitializedObject(typeof(RipMainForm));
			MethodInfo save = typeof(RipMainForm).GetMethod("SaveSettings", BindingFlags.NonPublic | BindingFlags.Instance);
			MethodInfo load = typeof(RipMainForm).GetMethod("LoadSettings", BindingFlags.NonPublic | BindingFlags.Instance);
			CultureInfo culture = RipStr.MStrings.Culture;
			try
			{
				// The culture is set for the save and load and put back in finally.
				RipStr.MStrings.Culture = new CultureInfo("en-US");
				MDefaultProfiles.IntendType = Hit.LCMS.LcmsWrapper.INTENT_RELATIVE_COLORIMETRIC;
				MDefaultProfiles.UseBPC = true;
				// Saved as set (the setter keeps any value); loading brings it into 0.1..9.
				MContainer.HeaderScale = 12.0;
				save.Invoke(form, null);

				// Every value is changed before loading, so each assert proves it came from the
				// saved file.
				MDefaultProfiles.IntendType = Hit.LCMS.LcmsWrapper.INTENT_PERCEPTUAL;
				MDefaultProfiles.UseBPC = false;
				MContainer.HeaderScale = 1.0;
				load.Invoke(form, null);

				Assert.Equal(Hit.LCMS.LcmsWrapper.INTENT_RELATIVE_COLORIMETRIC, MDefaultProfiles.IntendType);
				Assert.True(MDefaultProfiles.UseBPC);
				// The 12.0 that was saved loads back as 9.0, the top of the 0.1..9 range.
				Assert.Equal(9.0, MContainer.HeaderScale);
			}
			finally
			{
				// Puts back the shipped settings file and the static values, so other tests see
				// the defaults.
				File.WriteAllBytes(file, shipped);
				RipStr.MStrings.Culture = culture;
				MDefaultProfiles.IntendType = Hit.LCMS.LcmsWrapper.INTENT_PERCEPTUAL;
				MDefaultProfiles.UseBPC = false;
				MContainer.HeaderScale = 1.0;
			}
		}
	}
}
