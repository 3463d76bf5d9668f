/*
 * A user control with no code-behind behaviour; its constructor only loads its XAML-defined layout
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace WearDesign
{
    /// <summary>
    /// UserControlTest.xaml etkileşim mantığı
    /// </summary>
    public partial class UserControlTest : UserControl
    {
        public UserControlTest()
        {
            InitializeComponent();
        }
    }
}
