using System;
using System.Collections.Generic;
using System.IO;
using BaseUtility;
using System.Threading;
using static GarroDex.FileImageReader;
using System.Drawing;
using LanmeNia;
using MifOpener = Hit.MifManipulator.MifOpener;

namespace GarroDex
{
    /// <summary>
    /// Mif i okur data yaratır MifPyramid class'ı.
    /// </summary>
    public class MifPyramid : MDataPyramid, IMScaledLineReadable, IMLineReadable, IDisposable
    {
        private int _hMif = -1;
        private string _path = "";
        private DateTime _modifiedTime = new DateTime(0);
        private Size _sz = Size.Empty;

        public MifPyramid(string id, string path, out int reso)
        {
            if (File.Exists(path) == false) throw new MiracleException("Dosya yolu geçersiz", " invalid path" + path.ToString());

            string ext = Path.GetExtension(path);
            // The extension check allows only all-lowercase or all-uppercase forms of the
            // extension.
            if (ext.Contains(".mif") == false && ext.Contains(".MIF") == false) throw new MiracleException("MifManipulator pathext != mif");

            //fileın yolunu sakla
            if (_modifiedTime != File.GetLastWriteTime(path)) _modifiedTime = File.GetLastWriteTime(path);
            _path = path;
            //map et
            _hMif = MifOpener.ActivateFor(id, path);
            if (_hMif < 0) throw new MiracleException("Mif dosyası yüklenemedi!", " Loadmif hata döndü!");
            try
            {
                _sz = new System.Drawing.Size(MifWrapper.mfGetWidth(_hMif), MifWrapper.mfGetHeight(_hMif));
                if (_sz.Width < 1 || _sz.Height < 1) throw new MiracleException("Internal error!", "Mif den size verisi-> " + _sz.ToString() + " olarak okundu!");

                int nReso =MifWrapper.mfGetDPI(_hMif);
                // A resolution below 1 falls back to 72.
                if (nReso < 1) nReso = 72;
                reso = nReso;
            }
            catch (Exception ex)
            {
                // Removes the id registered just above so a failed construction does not hold the
                // file open.
                try { if (_hMif >= 0) MifOpener.DisposeFor(id, path); }
                catch { }
                throw ex;
            }
        }

        public void RegisterFor(string sID) { }
        public void DeletePerminentlyFor(string sID) { }
        public override void DisposeFor(string sID) {
            bool _bLocked = false;
            try
            {
                Monitor.Enter(this, ref _bLocked);
                MifOpener.DisposeFor(sID, _path);
            }
            finally { if (_bLocked) Monitor.Exit(this); }
        }
        /// <summary>
        ///  upload e gerek yok!  Upload edilmediği taktirde  activate sadece register edcek
        ///  bu sırada unbloked olarak register in içindeki datayı activate edecek
        ///  ama bu olaya karşı önlem alındı
        /// </summary> 
        public override void ActivateFor(string sID) {
            bool _bLocked = false;
            try
            {
                Monitor.Enter(this, ref _bLocked);
                MifOpener.ActivateFor(sID, _path);
            }
            finally { if (_bLocked) Monitor.Exit(this); }
        }

        public string[] GetRegisterIDs
        {
            get
            {
                bool _bLocked = false;
                try
                {
                    Monitor.Enter(this, ref _bLocked);
                    return MifOpener.GetRegisterIDs(_path);
                }
                finally { if (_bLocked) Monitor.Exit(this); }
            }
        }
        public override int RegisterCount
        {
            get
            {
                bool _bLocked = false;
                try
                {
                    Monitor.Enter(this, ref _bLocked);
                    return MifOpener.RegisterCount(_path);
                }
                finally { if (_bLocked) Monitor.Exit(this); }
            }
        }


#if false // the one MifOpener built is Hit.MifManipulator.MifOpener
        /// <summary>
        /// Keeps one NamedList for each path. It holds the native handle in _Ob and the ids of its
        /// users as items, so every user of a path shares one handle, and all access is under a
        /// lock on the list.
        /// </summary>
        public static class MifOpener
        {

            static readonly List<NamedList> _listMifRefs = new List<NamedList>();
            /// <summary>
            /// Loadmif den farkı veri yapısının tutulmasına gerek duymadan sadece id registerlamadır bu
            /// </summary>
            private static void RegisterFor(string id, string path)
            {
                bool _bLocked = false;
                try
                {
                    Monitor.Enter(_listMifRefs, ref _bLocked);
                    //normalizehandle path
                    int hmif = -1;
                    NamedList nl = new NamedList(path, hmif);

                    // NamedList entries are looked up by name, so a new instance with the same
                    // path counts as the existing entry.
                    if (!_listMifRefs.Contains(nl))
                    {
                        nl = new NamedList(nl._Name, hmif);
                        _listMifRefs.Add(nl);
                    }
                    if (!nl.Contains(id)) nl.Add(id);
                }
                finally { if (_bLocked) Monitor.Exit(_listMifRefs); }

            }

            private static void UnregisterFor(string id, string path)
            {
                bool _bLocked = false;
                try
                {
                    Monitor.Enter(_listMifRefs, ref _bLocked);
                    //normalizehandle path
                    NamedList nl = new NamedList(path, 0);
                    int indx = _listMifRefs.IndexOf(nl);
                    //pathı bulamazsa demekki zaten registerlanmamıs. ignore et.

                    int hmif = -1;
                    if (indx != -1)
                    {
                        hmif = (int)_listMifRefs[indx]._Ob;

                        int idindx = _listMifRefs[indx].IndexOf(id);
                        if (idindx != -1) _listMifRefs[indx].RemoveAt(idindx);
                        if (_listMifRefs[indx].Count < 1) _listMifRefs.RemoveAt(indx);
                    }
                    // The handle is released only once no path at all is registered, not as soon
                    // as this path loses its last user.
                    if (_listMifRefs.Count < 1 && hmif>=0)
                    {
                            MifWrapper.mfRemoveMIF(hmif);
                    }
                }
                finally { if (_bLocked) Monitor.Exit(_listMifRefs); }
            }



            public static int ActivateFor(string sID, string path)
            {
                return LoadMifFor(sID, path);

            }

            public static void DisposeFor(string id, string path)
            {
                RemoveMifFor(id, path);
            }



            public static void SetReportPx(string path, int reportPX)
            {
                bool _bLocked = false;
                try
                {
                    Monitor.Enter(_listMifRefs, ref _bLocked);
                    NamedList nl = new NamedList(path, 0);
                    int hmif = -1;
                    // Setting a value on a path that is not open loads the file and adds an entry
                    // with no users, which keeps the handle until RemoveMifFor runs.
                    if (!_listMifRefs.Contains(nl))
                    {
                        hmif = MifWrapper.mfLoadMIF(path);
                        if (hmif < 0) throw new Exception("Mif dosyası yüklenemedi!");
                        nl = new NamedList(nl._Name, hmif);
                        _listMifRefs.Add(nl);
                    }
                    else nl = _listMifRefs[_listMifRefs.IndexOf(nl)];

                    nl.AddOrChangeObj("ReportPX", reportPX);
                 

                }
                finally { if (_bLocked) Monitor.Exit(_listMifRefs); }
            }

            public static int GetReportPx(string path)
            {
                bool _bLocked = false;
                try
                {
                    Monitor.Enter(_listMifRefs, ref _bLocked);
                    NamedList nl = new NamedList(path, 0);
                    int hmif = -1;
                    if (!_listMifRefs.Contains(nl))
                    {
                        hmif = MifWrapper.mfLoadMIF(path);
                        if (hmif < 0) throw new Exception("Mif dosyası yüklenemedi!");
                        nl = new NamedList(nl._Name, hmif);
                        _listMifRefs.Add(nl);
                    }
                    else nl = _listMifRefs[_listMifRefs.IndexOf(nl)];

                    object ob = nl.GetNamedObj("ReportPX");
                    // A stored value overrides the repeat offset read from the file.
                    if (ob != null) return (int)ob;
                    return MifWrapper.mfGetRepeatOffset((int)nl._Ob);



                }
                finally { if (_bLocked) Monitor.Exit(_listMifRefs); }
            }





            public static void SetReportDirection(string path, bool reportHorizontal)
            {
                bool _bLocked = false;
                try
                {
                    Monitor.Enter(_listMifRefs, ref _bLocked);
                    NamedList nl = new NamedList(path, 0);
                    int hmif = -1;
                    if (!_listMifRefs.Contains(nl))
                    {
                        hmif = MifWrapper.mfLoadMIF(path);
                        if (hmif < 0) throw new Exception("Mif dosyası yüklenemedi!");
                        nl = new NamedList(nl._Name, hmif);
                        _listMifRefs.Add(nl);
                    }
                    else nl = _listMifRefs[_listMifRefs.IndexOf(nl)];

                    nl.AddOrChangeObj("ReportDirection", reportHorizontal);

                }
                finally { if (_bLocked) Monitor.Exit(_listMifRefs); }
            }


            public static bool GetReportDirection(string path)
            {
                bool _bLocked = false;
                try
                {
                    Monitor.Enter(_listMifRefs, ref _bLocked);

                    NamedList nl = new NamedList(path, 0);
                    int hmif = -1;
                    if (!_listMifRefs.Contains(nl))
                    {
                        hmif = MifWrapper.mfLoadMIF(path);
                        if (hmif < 0) throw new Exception("Mif dosyası yüklenemedi!");
                        nl = new NamedList(nl._Name, hmif);
                        _listMifRefs.Add(nl);
                    }
                    else nl = _listMifRefs[_listMifRefs.IndexOf(nl)];

                    object ob = nl.GetNamedObj("ReportDirection");
                    if (ob != null) return (bool)ob;
                    // Any value other than zero from the file counts as true.
                    return MifWrapper.mfGetRepeatDirection((int)nl._Ob)==0?false:true;



                }
                finally { if (_bLocked) Monitor.Exit(_listMifRefs); }
            }

            static public string[] GetRegisterIDs(string path)
            {
                bool _bLocked = false;
                try
                {
                    Monitor.Enter(_listMifRefs, ref _bLocked);
                    NamedList nl = new NamedList(path, 0);

                    int ind = _listMifRefs.IndexOf(nl);
                    if (ind != -1)
                    {
                        int countid = (_listMifRefs[ind]).Count;
                        // Both an unknown path and a known path with no users return null, not an
                        // empty array.
                        if (countid < 1) return null;
                        string[] strs = new string[countid];
                        for (int i = 0; i < countid; i++) strs[i] = (_listMifRefs[ind])[i];
                        return strs;
                    }
                    return null;
                }
                finally { if (_bLocked) Monitor.Exit(_listMifRefs); }
            }


            public static int RegisterCount(string path)
            {
                bool _bLocked = false;
                try
                {
                    Monitor.Enter(_listMifRefs, ref _bLocked);
                    NamedList nl = new NamedList(path, 0);

                    int ind = _listMifRefs.IndexOf(nl);
                    if (ind != -1)
                        return _listMifRefs[ind].Count;
                    return 0;
                }
                finally { if (_bLocked) Monitor.Exit(_listMifRefs); }
            }






            ////Mif içinden unload load yapmadan loadmif ..
            private static int LoadMifFor(string id, string path)
            {
                bool _bLocked = false;
                try
                {
                    Monitor.Enter(_listMifRefs, ref _bLocked);
                    //normalizehandle path
                    NamedList nl = new NamedList(path, 0);
                    int hmif = -1;
                    // The file is loaded only on the first activation for a path; later calls
                    // reuse the stored handle.
                    if (!_listMifRefs.Contains(nl))
                    {
                        hmif = MifWrapper.mfLoadMIF(path);
                        if (hmif < 0) throw new Exception("Mif dosyası yüklenemedi!");
                        nl = new NamedList(nl._Name, hmif);
                        _listMifRefs.Add(nl);
                    }
                    else nl = _listMifRefs[_listMifRefs.IndexOf(nl)];

                    // The id is added only once, so activating the same id twice needs only one
                    // removal.
                    if (!nl.Contains(id)) nl.Add(id);

                    return (int)nl._Ob;//handle
                }
                finally { if (_bLocked) Monitor.Exit(_listMifRefs); }

            }

            


            private static void RemoveMifFor(string id, string path)
            {
                bool _bLocked = false;
                try
                {
                    Monitor.Enter(_listMifRefs, ref _bLocked);
                    //normalizehandle path
                    NamedList nl = new NamedList(path, 0);


                    int indx = _listMifRefs.IndexOf(nl);
                    //pathı bulamazsa demekki zaten registerlanmamıs. ignore et.
                    int hMif = 0;
                    if (indx != -1)
                    {
                        hMif = (int)_listMifRefs[indx]._Ob;
                        
                        int idindx = _listMifRefs[indx].IndexOf(id);
                        if (idindx != -1) _listMifRefs[indx].RemoveAt(idindx);
                        // A path with no users left is dropped, and its handle is released.
                        if (_listMifRefs[indx].Count < 1) { _listMifRefs.RemoveAt(indx); MifWrapper.mfRemoveMIF(hMif); }

                        
                    }
                    if (_listMifRefs.Count < 1 && indx == -1)
                    {
                            MifWrapper.mfRemoveMIF(hMif);
                    }
                }
                finally { if (_bLocked) Monitor.Exit(_listMifRefs); }
            }


        }
#endif
    }

    
}
