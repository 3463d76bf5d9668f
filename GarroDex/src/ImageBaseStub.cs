/*
 * Declares an empty public class that has no members and no behavior.
 */
namespace GarroDex
{
    public class ImageBaseStub
    {
    }
}
