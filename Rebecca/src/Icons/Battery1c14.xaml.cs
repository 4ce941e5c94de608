/*
 * WPF user control whose constructor only loads its markup-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Rebecca.Icons
{
    public partial class Battery1c14 : UserControl
    {
        public Battery1c14()
        {
            // Builds the paired XAML content; without it the control renders empty.
            InitializeComponent();
        }
    }
}
