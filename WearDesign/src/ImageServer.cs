/*
 * Keeps the imported source images of a design and the per-wear layouts that place them on named
 * masks, and persists them to an archive folder with BinaryFormatter. Imported files live as
 * manipulators in one container HIT and are named by file path. Each wear is its own HIT in a
 * static dictionary, and its manipulators are named by mask. AddImage imports a file into the
 * container and records list items in _thubs, grouped by mif path or under one shared family for
 * other formats; ChangeMaskImage then copies a container entry, per colorway for mif files, onto a
 * mask of the wear chosen by SelectOrCreateLayout, which the mask queries and LoadBitmap read
 * from. LoadBitmap keeps a small cache of rendered bitmaps, and the report and scale setters
 * update every manipulator tied to a path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static WearDesign.Util;
using GarroDex;
using Hit;
using System.Drawing;
using System.IO;
using ControlBase;
using System.Windows.Forms;
using RipStr;
using LanmeNia;
using System.Runtime.Serialization.Formatters.Binary;

namespace WearDesign
{
    /// <summary>
    /// Implements the image list provider and report interfaces over the fields at the end. Each
    /// instance owns its container, list items and caches, while the wear dictionary and archive
    /// path are static and shared by every instance.
    /// </summary>
    public class ImageServer : IImageListProvider, IReport
    {
        /// <summary>
        /// A null argument keeps the current static archive path; any other value replaces it for
        /// all instances. Loading runs at once, so construction reads archive files and may delete
        /// them.
        /// </summary>
        public ImageServer(string archieveDirPath)
        {
            if (archieveDirPath != (string)null)
            {
                _archiveDirPath = archieveDirPath;
            }
            LoadSolution();
            // LoadSolution tells the container apart from wears only by this name, so it must be
            // set before SaveSolution writes the container file.
            _tempHit9999.Name = "_tempHit9999";
        }

        /// <summary>
        /// Probes each child by activating and then disposing it under the class's owner key. A
        /// child that throws is taken out of the container, and failures of the removal itself are
        /// swallowed so one bad child does not stop the rest.
        /// </summary>
        private void RemoveUnresolvedMnps(MContainer cont)
        {
            if ((object)cont == null)
                return;
            MDataManipulator[] childs = cont.Childs;
            if (childs == null)
                return;
            for (int i = 0; i < childs.Length; i++)
            {
                try
                {
                    childs[i].ActivateFor(PARENT_INDICATOR);
                    childs[i].DisposeFor(PARENT_INDICATOR);
                }
                catch
                {
                    try
                    {
                        cont.RemoveManipulator(childs[i]);
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }
        }

		/// <summary>
		/// Loads pyramids from the Prmt subfolder, then deserializes every top-level file in the
		/// archive as a HIT. The one named _tempHit9999 becomes the container and all others become
		/// wears keyed by name. Afterwards unresolvable container children are dropped, the
		/// container is activated, and list items are rebuilt from children that carry a
		/// CreatedPath extra.
		/// </summary>
		public void LoadSolution()
		{
			try
			{
				if (_archiveDirPath == null)
                {
                    // The throw lands in the outer catch below, which only logs it; the container
                    // cleanup after that catch still runs.
                    throw new MiracleException("ImageServer path =! null");
                }
                // Pyramids are loaded before the existence check, so they are requested even when
                // the archive folder is missing.
                MDataPyramidCollection.LoadAllPyramids(_archiveDirPath + "\\Prmt");
			
				// A missing folder returns early and skips the container cleanup and list rebuild
				// below.
				if (!Directory.Exists(_archiveDirPath))
				{
					return;
				}

				// GetFiles lists only top-level files, so the Prmt subfolder's contents are not
				// read as HITs.
				string[] array = Directory.GetFiles(_archiveDirPath);
				
				StringBuilder sb = new StringBuilder("File load errors" + Environment.NewLine);
				bool mustWrite = false;
				
				for (int j = 0; j < array.Length; j++)
				{
					FileStream fileStream = null;
									
					BinaryFormatter binaryFormatter = new BinaryFormatter();
					try
					{
						fileStream = new FileStream(array[j], FileMode.Open);
						HIT hIT = (HIT)binaryFormatter.Deserialize(fileStream);
						
						if (hIT.Name == "_tempHit9999")
						{
							_tempHit9999 = hIT;
						}
						else
						{
							// Add throws on a wear name already in the static dictionary, and that
							// lands in the catch below like any read failure.
							_dicWears.Add(hIT.Name, hIT);
						}
					}
					catch
					{
						// Any failure in this file's try (opening, deserializing, casting or a
						// duplicate wear name) deletes the file and lists it in the log. Files of
						// other kinds placed in the archive folder are removed this way too.
						try
						{
							File.Delete(array[j]);
						}
						catch { }

						sb.Append(array[j] + Environment.NewLine);
						mustWrite = true;
					}
					finally
					{
						try
						{
							// fileStream is still null when the FileStream constructor threw; the
							// surrounding try absorbs that.
							fileStream.Close();
						}
						catch { }
					}
				}

				// The log entry is written only when at least one file failed.
				if (mustWrite)
					MiracleObject.AddLog(sb.ToString());
			}
			catch (Exception e)
			{				
				MiracleObject.AddErr("Solution yüklenirken hata oldu!", e.Message);
			
				// Falls back to an empty 30 by 30 container at 96 dpi when the field is null.
				if (_tempHit9999 == null)
				{
					_tempHit9999 = new HIT(new Size(30, 30), new SizeF(96f, 96f), Point.Empty, null);
				}
			}

			RemoveUnresolvedMnps(_tempHit9999);
		
			try
			{
				_tempHit9999.ActivateFor(PARENT_INDICATOR);
			}
			catch (Exception e)
			{
				MiracleObject.AddErr("tempHit aktive edilemedi!", e.Message);
			}

            // Rebuilds _thubs. A mif child gets its own family keyed by its CreatedPath, with one
            // item per colorway. Any other child is appended as a single item to the shared
            // non-mif family, and children without CreatedPath get no item.
            MDataManipulator[] childs = _tempHit9999.Childs;			
		
			if (childs == null)
			{
				return;	
			}
			for (int i = 0; i < childs.Length; i++)
			{
				object extra = childs[i].GetExtra("CreatedPath");
				
				if (extra != null)
				{
					if (childs[i] is MifManipulator)
					{
						_thubs.Add(extra as string, this.GetThumbs(childs[i]));
					}
					else
					{
						if (!_thubs.ContainsKey(NON_MIF_FILES_FAMILY_NAME))
						{
							_thubs.Add(NON_MIF_FILES_FAMILY_NAME, new List<ListItem>());
						}
						_thubs[NON_MIF_FILES_FAMILY_NAME].Add(new ListItem(extra as string, Path.GetFileName(extra as string), Util.BitmapImageFromBitmap((Bitmap)childs[i].GetThumbnail(_szThumbnail))));
					}
				}
			}
		}
	
		/// <summary>
		/// Prunes the container to the entries still referenced, saves pyramids, then serializes
		/// the container to _tempHit9999.mit in the archive folder; wears are not written here.
		/// usedPaths is the caller's list and gets every listed path appended. A null list saves
		/// nothing.
		/// </summary>
		public void SaveSolution(List<string> usedPaths)
		{
			// Unlike in LoadSolution, this throw reaches the caller.
			if (_archiveDirPath == null)
            {
                throw new MiracleException("ImageServer path =! null");
            }

			if (usedPaths == null)
			{
				return;
			}
			// What the image list still offers stays in the archive, so it can still go on a part.
			foreach (List<ListItem> thumbs in Thumbnails.Values)
			{
				foreach (ListItem li in thumbs)
				{
					usedPaths.Add(li.Path);
				}
			}
			if (!Directory.Exists(_archiveDirPath))
			{
				Directory.CreateDirectory(_archiveDirPath);
			}

            MDataManipulator[] childs = _tempHit9999.Childs;
			// An empty container returns before the pyramids and the container file are written.
			if (childs == null)
			{
				return;
			}
			// Holds the indices of children whose Name matches any used path; the Contains check
			// keeps each index once when usedPaths repeats a path.
			List<int> list = new List<int>();			
			for (int i = 0; i < usedPaths.Count; i++)
			{
				for (int j = 0; j < childs.Length; j++)
				{
					if (childs[j].Name == usedPaths[i] && !list.Contains(j))
					{
						list.Add(j);
					}
				}
			}

			// Children outside the used set leave the container. Mif children are also deleted
			// permanently and their temp entry is removed by file name without extension, e.g. a
			// Path of dir\b.mif removes the temp entry b.
			for (int k = 0; k < childs.Length; k++)
			{
				if (!list.Contains(k))
				{
					_tempHit9999.RemoveManipulator(childs[k]);
					
					if (childs[k] is MifManipulator)
					{
						childs[k].DeletePerminentlyFor(PARENT_INDICATOR);
						MifManipulator.MifOpener.DeleteFromTemp(Path.GetFileNameWithoutExtension((childs[k] as MifManipulator).Path));
					}
				}
			}

            if (!Directory.Exists(_archiveDirPath + "\\Prmt"))
            {
                Directory.CreateDirectory(_archiveDirPath + "\\Prmt");
            }

            MDataPyramidCollection.SaveAllPyramids(_archiveDirPath + "\\Prmt");
			
			FileStream fileStream = null;
			
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			try
			{
				// FileMode.Create overwrites the previous container file.
				fileStream = new FileStream(_archiveDirPath + "\\" + "_tempHit9999" + ".mit", FileMode.Create);
				binaryFormatter.Serialize(fileStream, _tempHit9999);
				// güvenlik için
				try
				{
					fileStream.Close();
				}
				catch { }
			}
			catch
			{					
				// A failed save is only logged. The close is retried here because the close inside
				// the try was skipped.
				try
				{
					MiracleObject.AddErr("Dahili hata!", " _tempHit9999  kaydedilemedi!");
				}
				catch { }

				try
				{
					fileStream.Close();
				}
				catch { }
			}
		}
										
		
        /// <summary>
        /// Returns the live container child for the path only when its stored lastWriteTimeStr
        /// equals the given text, so AddImage can skip files whose write time is unchanged; no copy
        /// is made.
        /// </summary>
        private MDataManipulator GetFromTemp(string path, string lastWriteTimeStr)
        {
            if (path == null)
            {
                return null;
            }
            int num = 0;
            if (_tempHit9999.Childs != null)
            {
                num = _tempHit9999.Childs.Length;
            }
            for (int i = 0; i < num; i++)
            {
                if (_tempHit9999.Childs[i].Name == path && _tempHit9999.Childs[i].GetExtra("lastWriteTimeStr") != null && (string)_tempHit9999.Childs[i].GetExtra("lastWriteTimeStr") == lastWriteTimeStr)
                {
                    return _tempHit9999.Childs[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a clone of the first container child with this name that has any
        /// lastWriteTimeStr, which every child made by AddImage carries; the write time itself is
        /// not compared.
        /// </summary>
        public MDataManipulator GetMnp(string path)
        {
            if (path == null)
            {
                return null;
            }
            int num = 0;
            if (_tempHit9999.Childs != null)
            {
                num = _tempHit9999.Childs.Length;
            }
            for (int i = 0; i < num; i++)
            {
                if (_tempHit9999.Childs[i].Name == path && _tempHit9999.Childs[i].GetExtra("lastWriteTimeStr") != null)
                {
                    return (MDataManipulator)_tempHit9999.Childs[i].Clone();
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a fresh copy for a list item. The loop does not stop at the first name match, so
        /// the last matching child wins, and a mif child is turned into the copy for the item's
        /// colorway. Returns null when nothing matches.
        /// </summary>
        private MDataManipulator GetFromTemp(ListItem li)
        {                    
			int num = 0;
            if (_tempHit9999.Childs != null)
            {
                num = _tempHit9999.Childs.Length;
            }
            MDataManipulator result = null;
            for (int i = 0; i < num; i++)
            {
                if (_tempHit9999.Childs[i].Name == li.Path)
                {
					if (_tempHit9999.Childs[i] is MifManipulator)
					{
                        result = MifManipulator.Factorty((MifManipulator)_tempHit9999.Childs[i], li.ColorwayIndex);
					}
					else
					{
						result = (MDataManipulator)_tempHit9999.Childs[i].Clone();
					}
				}
            }
            return result;
        }

		/// <summary>
		/// Makes one list item per thumbnail the mif returns, numbered 0, 1, 2 in the dictionary's
		/// enumeration order; that number is the colorway index later passed to Factorty. Returns
		/// null when the mif gives no thumbnails.
		/// </summary>
		private List<ListItem> GetColorwayThumbnails(MifManipulator mnp)
		{
			if ((object)mnp == null)
			{
				return null;
			}
            Dictionary <string, Image>  dic =  mnp.GetThumbnails(_szThumbnail);
			if (dic == null)
			{
				return null;
			}
			if (dic.Count < 1)
			{
				return null;
			}
			List<ListItem> list = new List<ListItem>(dic.Count);
			int num = 0;
			foreach (KeyValuePair<string, Image> item in dic)
			{
				list.Add(new ListItem(mnp.Name, item.Key, num, Util.BitmapImageFromBitmap((Bitmap)item.Value)));
				num++;
			}
			return list;
		}

        private Dictionary<string, List<ListItem>> Thumbnails
        {
            get
            {
                return this._thubs;
            }
        }

        /// <summary>
        /// A non-mif manipulator gives a single item built from its Name and Description. A null
        /// thumbnail gives null rather than an empty list.
        /// </summary>
        private List<ListItem> GetThumbs(MDataManipulator mnp)
        {
            List<ListItem> list = null;
            if (mnp is MifManipulator)
            {
                list = GetColorwayThumbnails(mnp as MifManipulator);
            }
            else
            {
                Bitmap bitmapImageFromBitmap = (Bitmap)mnp.GetThumbnail(_szThumbnail);
                if (bitmapImageFromBitmap == null)
                {
                    return null;
                }
                list = new List<ListItem>();
                list.Add(new ListItem(mnp.Name, mnp.Description, Util.BitmapImageFromBitmap(bitmapImageFromBitmap)));
            }
            return list;
        }

		/// <summary>
		/// Imports a file into the container unless a child with the same path and write time is
		/// already there. A .mif or .MIF file becomes a MifManipulator with its own _thubs family.
		/// Any other file is opened through a modal progress form and appended to the shared
		/// non-mif family. For mif files the path must not already be a _thubs key, since
		/// Dictionary.Add throws on a duplicate key.
		/// </summary>
		private void AddImage(string path)
		{
			if (path == null)
			{
				throw new Exception("path == null");
			}
			if (!File.Exists(path))
			{
				throw new Exception("path invalid!");
			}
            // DateTime.ToString uses the current culture, so the stored text matches only under
            // the culture in use when it was stored.
            string lastWriteTimeStr = File.GetLastWriteTime(path).ToString();
            MDataManipulator fromTemp = GetFromTemp(path, lastWriteTimeStr);
			if (fromTemp != null)
			{
				return;
			}

            // Only these two exact spellings count as mif here; other casings such as .Mif go
            // through the generic import.
            if (Path.GetExtension(path) == ".mif" || Path.GetExtension(path) == ".MIF")
            {
                try
                {
						// If mif support cannot be initialised, the user is told and the import is
						// abandoned without an exception.
						MifWrapper.Init();
                }
                catch (Exception)
                {
                    System.Windows.Forms.MessageBox.Show("Mif registration error!");
                    return;
                }
                MifManipulator mifManipulator = new MifManipulator(path, Point.Empty, null);
                mifManipulator.Name = path;
                mifManipulator.SetExtra("lastWriteTimeStr", lastWriteTimeStr);
                mifManipulator.SetExtra("Path", path);
                this._tempHit9999.AddManipulator(mifManipulator);

                this._thubs.Add(path, this.GetThumbs(mifManipulator));
                this._tempHit9999.ActivateFor(PARENT_INDICATOR);
            }
			else
			{
                // The form runs MDataManipulator.Fabric on the path while it shows progress. If
                // the dialog does not return OK, the file is silently not imported.
                MiracleMTForm miracleMTForm = new MiracleMTForm();
					
				miracleMTForm.Text = MStrings.JallaLor_Import;
				miracleMTForm._Label = Path.GetFileName(path);
				miracleMTForm._MTFunction = new MiracleMTForm.MTFunction(MDataManipulator.Fabric);
				miracleMTForm.Start(path);
				DialogResult dialogResult = miracleMTForm.ShowDialog();
				if (dialogResult == DialogResult.OK)
				{
					if (miracleMTForm._Object == null)
					{
						throw new Exception("Dosya açılamadı!");
					}
                    MDataManipulator mDataManipulator = (MDataManipulator)miracleMTForm._Object;
                    Image thumbnail = mDataManipulator.GetThumbnail(_szThumbnail);
					mDataManipulator.Name = path;
					mDataManipulator.SetExtra("lastWriteTimeStr", lastWriteTimeStr);
					if (!this._thubs.ContainsKey(NON_MIF_FILES_FAMILY_NAME))
					{
						this._thubs.Add(NON_MIF_FILES_FAMILY_NAME, new List<ListItem>());
					}
					this._thubs[NON_MIF_FILES_FAMILY_NAME].Add(new ListItem(path, Path.GetFileName(path), Util.BitmapImageFromBitmap((Bitmap)thumbnail)));
					mDataManipulator.SetExtra("Path", path);
					_tempHit9999.AddManipulator(mDataManipulator);
					_tempHit9999.ActivateFor(PARENT_INDICATOR);
				}
			}
        }

        /// <summary>
        /// Switches the current wear. The previous wear is released with DisposeFor, and the named
        /// one is created empty (30 by 30 at 96 dpi) when absent, then activated. Selecting the
        /// current name does nothing, and null releases the current wear and leaves none selected.
        /// </summary>
        public void SelectOrCreateLayout(string wearName)
        {
            if (wearName == _lastSelectedWear)
            {
                return;
            }
            if (wearName == (string)null)
            {
                if (_lastSelectedWear != null && _dicWears.ContainsKey(_lastSelectedWear))
                {
                    _dicWears[_lastSelectedWear].DisposeFor(PARENT_INDICATOR);
                }
                _lastSelectedWear = null;
                return;
            }
            if (_dicWears == null)
            {
                _dicWears = new Dictionary<string, HIT>();
            }
            HIT hIT = null;
            if (_dicWears.ContainsKey(wearName))
            {
                hIT = _dicWears[wearName];
            }
            else
            {
                hIT = new HIT(new Size(30, 30), new SizeF(96f, 96f), Point.Empty, null);
                hIT.Name = wearName;
                _dicWears.Add(wearName, hIT);
            }
            if (_lastSelectedWear != null && _dicWears.ContainsKey(_lastSelectedWear))
            {
                _dicWears[_lastSelectedWear].DisposeFor(PARENT_INDICATOR);
            }
            _lastSelectedWear = hIT.Name;
            _dicWears[_lastSelectedWear].ActivateFor(PARENT_INDICATOR);
        }

        /// <summary>
        /// Puts the list item's image on the named mask of the current wear. The source is the
        /// container child whose name and Path extra both equal the item's path, and a mif source
        /// is cloned for the item's colorway. The replacement is named after the mask and tagged
        /// with Path and clw, so GetMnpFromHit can find it later.
        /// </summary>
        public void ChangeMaskImage(string maskName, ListItem li)
        {
            if (_dicWears == null)
            {
                _dicWears = new Dictionary<string, HIT>();
            }
            if (_lastSelectedWear == null)
            {
                throw new Exception("Seçili wear yok!");
            }
            HIT hIT = _dicWears[_lastSelectedWear];
            // The old mask must be looked up before the new one is added, because both then share
            // the mask name and the name-only search returns whichever comes first.
            MDataManipulator mnpFromHit = GetMnpFromHit(hIT, maskName);
            MDataManipulator mnpFromHit2 = GetMnpFromHit(this._tempHit9999, li.Path, li.Path, null);
            if (mnpFromHit2 == null)
            {
                throw new Exception("tempHit içinde, aranan mnp bulunamadı!  -> " + li.ToString());
            }
            if (mnpFromHit2 is MifManipulator)
            {
                mnpFromHit2 = MifManipulator.Factorty((MifManipulator)mnpFromHit2, li.ColorwayIndex);
            }
            else
            {
                mnpFromHit2 = (MDataManipulator)mnpFromHit2.Clone();
            }
            mnpFromHit2.Name = maskName;
            mnpFromHit2.SetExtra("Path", li.Path);
            mnpFromHit2.SetExtra("clw", li.ColorwayIndex.ToString());													
            hIT.AddManipulator(mnpFromHit2);
            mnpFromHit2.ActivateFor(PARENT_INDICATOR);
            hIT.ActivateFor(PARENT_INDICATOR);
            // A replaced mif goes to DisposeMif instead of being disposed at once; other
            // manipulators are released immediately.
            if (mnpFromHit != null)
            {
                if (mnpFromHit is MifManipulator)
                {
                    hIT.RemoveManipulator(mnpFromHit);                    
                    this.DisposeMif(mnpFromHit as MifManipulator);
                    return;
                }
                hIT.RemoveManipulator(mnpFromHit);
                mnpFromHit.DisposeFor(PARENT_INDICATOR);
                mnpFromHit = null;
            }
        }

        /// <summary>
        /// Keeps replaced mif manipulators in a most-recent-first list. The new one goes to the
        /// front, older entries with the same Path are permanently deleted, and when the list
        /// exceeds _maxOldMnpCount the oldest is deleted. Each call adds one entry, so removing one
        /// keeps the list at the limit.
        /// </summary>
        private void DisposeMif(MifManipulator mifMnp)
        {
            if (mifMnp == null) return;

            _listOldMifMnp.Insert(0, mifMnp);
            for (int i = 1; i < _listOldMifMnp.Count; i++)
            {
                if (_listOldMifMnp[i].Path == mifMnp.Path)
                {
                    MifManipulator m = _listOldMifMnp[i];
                    m.DeletePerminentlyFor(PARENT_INDICATOR);
                    _listOldMifMnp.RemoveAt(i);
                }
            }
            if (_listOldMifMnp.Count > _maxOldMnpCount)
            {
                MifManipulator m = _listOldMifMnp[_listOldMifMnp.Count - 1];
                m.DeletePerminentlyFor(PARENT_INDICATOR);
                _listOldMifMnp.RemoveAt(_listOldMifMnp.Count - 1);
            }
        }

        /// <summary>
        /// Finds a child by name and Path extra. A null clw accepts any colorway; otherwise the clw
        /// extra text must match, e.g. "2" for colorway index 2.
        /// </summary>
        private MDataManipulator GetMnpFromHit(HIT hit, string name, string path, string clw)
        {
            MDataManipulator[] childs = hit.Childs;
            if (childs == null)
            {
                return null;
            }
            for (int i = 0; i < childs.Length; i++)
            {
                if (childs[i].Name == name && (childs[i].GetExtra("Path") as string) == path)
                {
                    if (clw == null || (childs[i].GetExtra("clw") as string) == clw)
                    {
                        return childs[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on name only and returns the first hit; the mask lookup uses it.
        /// </summary>
        private MDataManipulator GetMnpFromHit(HIT hit, string name)
        {
            MDataManipulator[] childs = hit.Childs;
            if (childs == null)
            {
                return null;
            }
            for (int i = 0; i < childs.Length; i++)
            {
                if (childs[i].Name == name)
                {
                    return childs[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Multiplies inches by dots per inch on each axis and truncates, e.g. 2.5 in at 300 dpi
        /// gives 750 px. An unknown mask or null path yields 0 by 0, because both helpers then
        /// return empty sizes.
        /// </summary>
        public Size GetSizePx(string maskName, string path, string clw)
        {
            SizeF dimensionINCH = this.GetDimensionINCH(maskName, path, clw);
            SizeF resolution = this.GetResolution(maskName, path, clw);
            return new Size((int)(dimensionINCH.Width * resolution.Width), (int)(dimensionINCH.Height * resolution.Height));
        }

        /// <summary>
        /// Returns the resolution of the mask's manipulator in the current wear. A null path or no
        /// match gives an empty size, but no selected wear throws.
        /// </summary>
        public SizeF GetResolution(string maskName, string path, string clw)
        {
            if (path == null)
            {
                return Size.Empty;
            }
            if (_dicWears == null)
            {
                _dicWears = new Dictionary<string, HIT>();
            }
            if (_lastSelectedWear == null)
            {
                throw new Exception("Seçili wear yok!");
            }
            HIT hit = _dicWears[_lastSelectedWear];
            MDataManipulator mnpFromHit = GetMnpFromHit(hit, maskName, path, clw);
            if (mnpFromHit == null)
            {
                return Size.Empty;
            }
            return mnpFromHit.Resolution;
        }

        /// <summary>
        /// Uses the same lookup as GetResolution and returns the physical size in inches.
        /// </summary>
        public SizeF GetDimensionINCH(string maskName, string path, string clw)
        {
            if (path == null)
            {
                return Size.Empty;
            }
            if (_dicWears == null)
            {
                _dicWears = new Dictionary<string, HIT>();
            }
            if (_lastSelectedWear == null)
            {
                throw new Exception("Seçili wear yok!");
            }
            HIT hit = _dicWears[_lastSelectedWear];
            MDataManipulator mnpFromHit = GetMnpFromHit(hit, maskName, path, clw);
            if (mnpFromHit == null)
            {
                return Size.Empty;
            }
            return mnpFromHit.PysicalDimensionsINCH;
        }

        /// <summary>
        /// Searches the bitmap cache linearly by path and colorway text and returns -1 when the
        /// entry is absent.
        /// </summary>
        private int LastBmIndex(string path, string clw)
        {

            for (int i = 0; i < _lastBitmaps.Count; i++)
            {
                if (_lastBitmaps[i]._path == path && _lastBitmaps[i]._clw == clw)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Fills bm from a cached render for the path and colorway when the cached width is from
        /// bm's width up to 1.5 times it, e.g. a bm 200 px wide accepts cached widths 200 to 300;
        /// height is not checked. The cached image is scaled into bm and its entry moves to the
        /// front.
        /// </summary>
        private bool LoadFromLastBmList(string path, string clw, Bitmap bm)
        {
            if (path == null || bm == null)
            {
                return false;
            }
            int i = LastBmIndex(path, clw);
            if (i < 0)
            {
                return false;
            }
            Bitmap bm2 = _lastBitmaps[i]._bm;
            if (bm2.Width < bm.Width || bm2.Width > bm.Width * 3 / 2)
            {
                return false;
            }
            var g = Graphics.FromImage(bm);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.PageUnit = GraphicsUnit.Pixel;
            g.DrawImage(bm2, new Rectangle(Point.Empty, bm.Size));
            g.Dispose();

            var bmap = _lastBitmaps[i];
            _lastBitmaps.RemoveAt(i);
            _lastBitmaps.Insert(0, bmap);
            return true;
        }

        /// <summary>
        /// Stores a copy of bm at the front and drops any existing entry for the same key. Once the
        /// cache passes MaxCount, the last entry is disposed and removed.
        /// </summary>
        private void InsertToLastBmQueue(string path, string clw, Bitmap bm)
        {
            int i = LastBmIndex(path, clw);
            if (i >= 0)
            {
                _lastBitmaps.RemoveAt(i);
            }
            var bmap = new BmAndPath(path, clw, bm);
            _lastBitmaps.Insert(0, bmap);
            if (_lastBitmaps.Count > MaxCount)
            {
                _lastBitmaps[_lastBitmaps.Count - 1].Dispose();
                _lastBitmaps.RemoveAt(_lastBitmaps.Count - 1);
            }
        }

        /// <summary>
        /// Cache entry that holds its own copy of a rendered bitmap, with the source's resolution,
        /// keyed by path and colorway text. The finaliser disposes the copy if Dispose was not
        /// called.
        /// </summary>
        private class BmAndPath
        {
            public BmAndPath(string path, string clw, Bitmap bm)
            {
                _bm = new Bitmap(bm);
                _bm.SetResolution(bm.HorizontalResolution, bm.VerticalResolution);
                _path = path;
                _clw = clw;
            }
            ~BmAndPath()
            {
                Dispose();
            }
            public void Dispose()
            {
                if (_bm != null) _bm.Dispose();
            }
            public string _clw = "-1";
            public string _path;
            public Bitmap _bm;
        }

        /// <summary>
        /// Renders the mask's manipulator in the current wear into bm's pixels, using bm's size as
        /// the target area and its dpi as print resolution, and tries the bitmap cache first. The
        /// cache is keyed by path and colorway only, not by mask name. The mask must exist in the
        /// current wear with this path and colorway, since the found manipulator is used without a
        /// null check.
        /// </summary>
        public unsafe void LoadBitmap(string maskName, string path, int clwIndexForTemp, Bitmap bm)
        {
            if (bm == null)
            {
                return;
            }

            if (maskName == null)
            {
                return;
            }
            if (_dicWears == null)
            {
                _dicWears = new Dictionary<string, HIT>();
            }
            if (_lastSelectedWear == null)
            {
                throw new Exception("Seçili wear yok!");
            }

            if (LoadFromLastBmList(path, clwIndexForTemp.ToString(), bm))
            {
                return;
            }

            HIT hit = _dicWears[_lastSelectedWear];
            MDataManipulator mnpFromHit = GetMnpFromHit(hit, maskName, path, clwIndexForTemp.ToString());
            mnpFromHit.ActivateFor(PARENT_INDICATOR);

            // A unit view scale with bm's dpi as print resolution, used both to measure the
            // manipulator in pixels and to build the render context.
            var oldContext = new DeviceContextBase(new SizeF(1, 1), new SizeF(bm.HorizontalResolution, bm.VerticalResolution));

            SizeF dimension = mnpFromHit.GetDimensionPX(oldContext);
            // Content smaller than one pixel on either axis leaves bm untouched and uncached.
            if (dimension.Width < 1 || dimension.Height < 1)
                return;

            // The BGR byte order matches how GDI+ stores Format24bppRgb pixels in memory, so
            // ReadRegion can write straight into the locked buffer.
            var dc = new DeviceContext(oldContext._viewScale, oldContext.PrintResolution, Hit.LCMS.LcmsWrapper.TYPE_BGR_8, false, true);
            System.Drawing.Imaging.BitmapData data = null;
            try
            {
                // Locks the whole bitmap write-only as 24-bit; ReadRegion writes rows that are
                // stride bytes apart, starting at Scan0.
                data = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                mnpFromHit.ReadRegion((byte*)data.Scan0.ToPointer(), (uint)data.Stride, new Rectangle(Point.Empty, bm.Size), dc);

                bm.UnlockBits(data);


                // Caching happens after the unlock, so the stored copy holds the rendered pixels.
                InsertToLastBmQueue(path, clwIndexForTemp.ToString(), bm);
            }
            catch (Exception e)
            {
                // On failure the manipulator is released and the bits are unlocked if still
                // locked, then the exception is thrown on.
                if (mnpFromHit != null)
                    mnpFromHit.DisposeFor(PARENT_INDICATOR);
                try
                {
                    if (data != null)
                        bm.UnlockBits(data);
                }
                catch
                { }
                throw e;
            }
        }

        /// <summary>
        /// Returns the named colours of the mask's manipulator in the current wear. It gives null
        /// when the mask name is null or nothing matches, and throws when no wear is selected.
        /// </summary>
        public GarroDex.FileImageReader.NamedColorref[] GetNamedColors(string maskName, string path, int clwIndexForTemp)
        {
            if (maskName == null)
            {
                return null;
            }
            if (_dicWears == null)
            {
                _dicWears = new Dictionary<string, HIT>();
            }
            if (_lastSelectedWear == null)
            {
                throw new Exception("Seçili wear yok!");
            }
            HIT hit = _dicWears[_lastSelectedWear];
            MDataManipulator mnpFromHit = GetMnpFromHit(hit, maskName, path, clwIndexForTemp.ToString());
            if (mnpFromHit == null)
            { return null; }
            return mnpFromHit._ExtNamedColorrefs;

        }

        /// <summary>
        /// Returns the first item of each family: one per mif family plus the first non-mif import.
        /// It gives null when there are none, and each family list is expected to hold at least one
        /// item.
        /// </summary>
        public List<ListItem> InitialItems
        {
            get
            {
                if (_thubs == null)
                {
                    return null;
                }
                int count = _thubs.Keys.Count;
                if (count < 1)
                {
                    return null;
                }
                List<ListItem> list = new List<ListItem>(count + 20);
                foreach (KeyValuePair<string, List<ListItem>> item in this._thubs)
                {
                    list.Add(item.Value[0]);
                }
                return list;
            }
        }

        /// <summary>
        /// File-dialog filter made of description and pattern pairs, all separated by bars, with
        /// patterns within a pair separated by semicolons.
        /// </summary>
        public string Extentions
        {
            get
            {
                return "Image Files(*.mif;*.tif;tiff;*.BMP;*.JPG;*.GIF;*.PNG)|*.mif;*.tif;*.tiff;*.BMP;*.JPG;*.GIF;*.PNG|Dtp70 Color File(*.txt)|*.txt;|All files (*.*)|*.*";
            }
        }

        /// <summary>
        /// Imports the path if needed and returns its list item. A mif gives the first item of its
        /// family, colorway 0, and any other file is looked up by path in the non-mif family. Both
        /// branches throw when no item results, e.g. when the import dialog was cancelled. The
        /// extension test is case-sensitive, so .MIF takes the non-mif branch here.
        /// </summary>
        public ListItem ActivateBase(string path)
        {
            if (path == null)
            {
                throw new Exception("ImageServer.ActivateBase() param == null");
            }
            if (Path.GetExtension(path).Contains("mif"))
            {
                if (this._thubs.ContainsKey(path))
                {
                    return this._thubs[path][0];
                }
                this.AddImage(path);
                if (this._thubs.ContainsKey(path))
                {
                    return this._thubs[path][0];
                }
                throw new Exception("ImageServer.ActivateBase() null dönmek istiyor");
            }
            else
            {
                this.AddImage(path);
                if (this._thubs.ContainsKey("****"))
                {
                    foreach (ListItem item in this._thubs["****"])
                    {
                        if (item.Path == path) return item;
                    }
                }
                throw new Exception("ImageServer.ActivateBase() null dönmek istiyor");
            }
        }

        /// <summary>
        /// For a mif, returns its colorway items and imports it first if needed. For any other path
        /// it returns the whole non-mif family without importing. Returns null when nothing is
        /// found.
        /// </summary>
        public List<ListItem> ImageList(string path)
        {
            if (path == null)
            {
                return null;
            }
            if (Path.GetExtension(path).Contains("mif"))
            {
                if (_thubs.ContainsKey(path))
                {
                    return _thubs[path];
                }
                AddImage(path);
                if (_thubs.ContainsKey(path))
                {
                    return _thubs[path];
                }
                return null;
            }
            if (_thubs.ContainsKey(NON_MIF_FILES_FAMILY_NAME))
            {
                return _thubs[NON_MIF_FILES_FAMILY_NAME];
            }
            return null;
        }

        /// <summary>
        /// Renders a thumbnail of the requested size from a fresh copy of the item's container
        /// entry. The copy is activated under its own key, released again, and never added to a
        /// container.
        /// </summary>
        public Bitmap GetImage(ListItem li, Size sz)
        {
            MDataManipulator fromTemp = GetFromTemp(li);
            if (fromTemp == null)
            {
                return null;
            }
            Bitmap result = null;
            fromTemp.ActivateFor("xxxx");
            result = (Bitmap)fromTemp.GetThumbnail(sz);
            fromTemp.DisposeFor("xxxx");
            return result;
        }

        /// <summary>
        /// Collects every manipulator tied to a path: container children named by it, and in each
        /// wear the children whose name, mif Path or Path extra equals it. The continue statements
        /// stop one child from being added twice.
        /// </summary>
        private List<MDataManipulator> GetAllMnp(string path)
        {
            if (path == null)
            {
                return null;
            }
            List<MDataManipulator> list = new List<MDataManipulator>();
            MDataManipulator[] childs = this._tempHit9999.Childs;
            if (childs != null)
            {
                for (int i = 0; i < childs.Length; i++)
                {
                    if (childs[i].Name == path)
                    {
                        list.Add(childs[i]);
                    }
                }
            }
            if (_dicWears != null)
            {
                foreach (KeyValuePair<string, HIT> item in _dicWears)
                {
                    childs = item.Value.Childs;
                    if (childs != null)
                    {
                        for (int j = 0; j < childs.Length; j++)
                        {
                            if (childs[j].Name == path)
                            {
                                list.Add(childs[j]);
                                continue;
                            }
                            if (childs[j] is MifManipulator && (childs[j] as MifManipulator).Path == path)
                            {
                                list.Add(childs[j]);
                                continue;
                            }
                            if ((childs[j].GetExtra("Path") as string) == path)
                            {
                                list.Add(childs[j]);
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the repeat factor of the first match, container entries coming first, or 0 when
        /// there is none.
        /// </summary>
        public float GetReport(string path)
        {
            List<MDataManipulator> allMnp = GetAllMnp(path);
            if (allMnp == null)
            {
                return 0f;
            }
            if (allMnp.Count < 1)
            {
                return 0f;
            }
            return allMnp[0].RepeatFactor;
        }

        /// <summary>
        /// Applies the repeat factor to every match, so the container copy and all wear copies stay
        /// in step.
        /// </summary>
        public void SetReport(string path, float val)
        {
            List<MDataManipulator> allMnp = GetAllMnp(path);
            if (allMnp == null)
            {
                return;
            }
            for (int i = 0; i < allMnp.Count; i++)
            {
                allMnp[i].RepeatFactor = val;
            }
        }

        /// <summary>
        /// Sets the same scale on both axes for every match.
        /// </summary>
        public void SetScale(string path, float val)
        {
            List<MDataManipulator> allMnp = GetAllMnp(path);
            if (allMnp == null)
            {
                return;
            }
            for (int i = 0; i < allMnp.Count; i++)
            {
                allMnp[i].Scale = new SizeF(val, val);
            }
        }

        /// <summary>
        /// Returns the width of the first match's scale, or 0 when there is none.
        /// </summary>
        public float GetScale(string path)
        {
            List<MDataManipulator> allMnp = GetAllMnp(path);
            if (allMnp == null)
            {
                return 0f;
            }
            if (allMnp.Count < 1)
            {
                return 0f;
            }
            return allMnp[0].Scale.Width;
        }

        /// <summary>
        /// Returns the first match's vertical flag, or false when there is none.
        /// </summary>
        public bool IsReportVertical(string path)
        {
            List<MDataManipulator> allMnp = GetAllMnp(path);
            if (allMnp == null)
            {
                return false;
            }
            if (allMnp.Count < 1)
            {
                return false;
            }
            return allMnp[0].RepeatVertical;
        }

        /// <summary>
        /// Applies the vertical flag to every match.
        /// </summary>
        public void SetReportVertical(string path, bool vert)
        {
            List<MDataManipulator> allMnp = GetAllMnp(path);
            if (allMnp == null)
            {
                return;
            }
            for (int i = 0; i < allMnp.Count; i++)
            {
                allMnp[i].RepeatVertical = vert;
            }
        }

        /// <summary>
        /// Owner key passed to every ActivateFor, DisposeFor and DeletePerminentlyFor call in this
        /// class except GetImage's.
        /// </summary>
        private const string PARENT_INDICATOR = "----";
        /// <summary>
        /// The _thubs key of the family that gathers all non-mif imports; ActivateBase uses the
        /// same text literally.
        /// </summary>
        private const string NON_MIF_FILES_FAMILY_NAME = "****";
        /// <summary>
        /// Size limit of the rendered-bitmap cache.
        /// </summary>
        private const int MaxCount = 5;

        [NonSerialized]
        private string _lastSelectedWear = null;
        /// <summary>
        /// Static, so every instance shares the same wears, and loading a second instance adds to
        /// the same dictionary.
        /// </summary>
        private static Dictionary<string, HIT> _dicWears = new Dictionary<string, HIT>();
        /// <summary>
        /// Replaced by the loaded container when the archive holds one.
        /// </summary>
        private HIT _tempHit9999 = new HIT(new Size(10, 10), new SizeF(96f, 96f), Point.Empty, null);
        private static string _archiveDirPath = System.Windows.Forms.Application.StartupPath + "Archive";
        public Size _szThumbnail = new Size(100, 100);
        /// <summary>
        /// Maps a family key (a mif path or the non-mif key) to its list items.
        /// </summary>
        private Dictionary<string, List<ListItem>> _thubs = new Dictionary<string, List<ListItem>>();

        /// <summary>
        /// Replaced mif manipulators awaiting deletion, most recent first.
        /// </summary>
        private List<MifManipulator> _listOldMifMnp = new List<MifManipulator>();
        private int _maxOldMnpCount = 20;
        
        /// <summary>
        /// Rendered-bitmap cache, most recently used first.
        /// </summary>
        private List<ImageServer.BmAndPath> _lastBitmaps = new List<BmAndPath>(20);


    }

}
