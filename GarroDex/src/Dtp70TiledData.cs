/*
 * Declares a subclass of MTiledData that adds only an empty parameterless constructor.
 */
using System.Drawing.Imaging;
using BitMiracle.LibTiff.Classic;
using LanmeNia;
using static GarroDex.FileImageReader;

namespace GarroDex
{
    public class Dtp70TiledData:MTiledData
    {
        public Dtp70TiledData()
        {
        }
    }
}
