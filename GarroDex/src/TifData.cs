/*
 * Gives MTiledData a public parameterless constructor with no added members.
 */
namespace GarroDex {
    public class TifData : MTiledData
    {
        public TifData()
        {
        }
    }
}
