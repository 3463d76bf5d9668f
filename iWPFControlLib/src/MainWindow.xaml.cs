/*
 * A main window that only loads its XAML layout.
 */
using System.Windows;

namespace iWPFControlLib
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
