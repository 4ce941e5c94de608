using System.Windows;
using System.Windows.Controls;

namespace Rebecca.Icons
{
    /// <summary>
    /// Interaction logic for USBFlashDrive.xaml
    /// </summary>
    public partial class USBFlashDrive : UserControl
    {
        public USBFlashDrive()
        {
            InitializeComponent();
        }
    }
}
