/*
 * Static entry point: Init sets a file logger and the temporary directory used for opening files,
 * logging and returning false if that fails, and GetComposer opens a new composer on every call.
 */
using System;
using LanmeNia;
using Hit;

namespace MifImageServer
{
    public class ComposerProvider
    {

        public static bool Init(string tempDirPath)
        {
            MiracleObject._logViewer = new FileLoger(@"c:\ViewerLog.txt");
            try
            {
                MifManipulator.MifOpener.TempDirPath = tempDirPath;
            }
            catch (Exception ex)
            {
                MiracleObject.AddErr("Unable to init ImageServer!", ex.ToString());
                return false;
            }
            return true;
        }
        public static IComposeDescriptor GetComposer(string path, int tileDimension)
        {
            return new MifComposerServer(path, tileDimension);
        }
    }
}
