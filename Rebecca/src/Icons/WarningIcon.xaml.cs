using System.Windows;
using System.Windows.Controls;

namespace Rebecca.Icons
{
    /// <summary>
    /// Interaction logic for WarningIcon.xaml
    /// </summary>
    public partial class WarningIcon : UserControl
    {
        public WarningIcon()
        {
            InitializeComponent();
        }
    }
}
