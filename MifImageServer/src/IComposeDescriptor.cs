/*
 * Describes a layered, tiled image: layer sizes, bordered tile rectangles, colorway count,
 * thumbnails, and rendered tiles per colorway, layer and tile.
 */
using System.Drawing;

namespace MifImageServer
{
    public interface IComposeDescriptor
    {
        Size Size { get; }
        int LayerCount { get; }
        Size this[int layerIndex] { get; }
        Rectangle this[int layerIndex, Point tileIndex] { get; }

        int ColorwayCount { get; }
        Image GetThumb(int clwIndex, Size szPreview);
        Image this[int clwIndex, int layerIndex, Point tileIndex] { get; }
    }
}
