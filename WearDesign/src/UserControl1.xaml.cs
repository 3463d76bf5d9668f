/*
 * A user control with no logic of its own; its constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace WearDesign
{
    /// <summary>
    /// UserControl1.xaml etkileşim mantığı
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            InitializeComponent();
        }
    }
}
