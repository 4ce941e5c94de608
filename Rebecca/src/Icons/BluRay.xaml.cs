using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Rebecca.Icons
{
	/// <summary>
	/// Interaction logic for BluRay.xaml
	/// </summary>
	public partial class BluRay : UserControl
	{
		public BluRay()
		{
			this.InitializeComponent();
		}
	}
}
