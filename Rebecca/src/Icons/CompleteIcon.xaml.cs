using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Rebecca.Icons
{
	/// <summary>
	/// Interaction logic for CompleteIcon.xaml
	/// </summary>
	public partial class CompleteIcon : UserControl
	{
		public CompleteIcon()
		{
			this.InitializeComponent();
		}
	}
}
