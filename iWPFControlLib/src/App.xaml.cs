using System.Windows;

namespace iWPFControlLib
{
    public partial class App : Application
    {
    }
}
