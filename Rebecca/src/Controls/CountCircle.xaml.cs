/*
 * Code-behind for a control that shows a count as text; Count stores nothing and reads and writes
 * the _Count element's text directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Rebecca.Controls
{
	/// <summary>
	/// Interaction logic for CountCircle.xaml
	/// </summary>
	public partial class CountCircle : UserControl
	{
		public CountCircle()
		{
			this.InitializeComponent();
		}

		public string Count
		{
			get
			{
				return this._Count.Text;
			}
			set
			{
				this._Count.Text = value;
			}
		}


	}
}
