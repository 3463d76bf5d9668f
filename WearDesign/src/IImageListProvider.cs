using System.Collections.Generic;

namespace WearDesign
{
    /// <summary>
    /// A source of images for ImageListUC: the files it starts with, the entry of one file, and the
    /// colorways (or parts) listed under a file.
    /// </summary>
    public interface IImageListProvider
    {
        List<Util.ListItem> InitialItems { get; }
        Util.ListItem ActivateBase(string path);
        List<Util.ListItem> ImageList(string path);
    }
}
