/*
 * Code-behind for a WPF user control; its constructor only calls InitializeComponent to build the
 * UI declared in the matching XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Rebecca.Icons
{
    /// <summary>
    /// Interaction logic for dvd.xaml
    /// </summary>
    public partial class DVD : UserControl
    {
        public DVD()
        {
            InitializeComponent();
        }
    }
}
