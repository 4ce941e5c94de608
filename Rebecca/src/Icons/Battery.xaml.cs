/*
 * Draws a battery gauge. Setting LifePercentage stores the value and repaints three things: a bar
 * sized to that share of the surrounding area, a gradient colour chosen by level, and an "N %"
 * label. UserControl_Loaded runs the same repaint again, because a width computed before layout
 * uses an ActualWidth of zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Rebecca.Icons
{
	/// <summary>
	/// Interaction logic for Battery.xaml
	/// </summary>
	public partial class Battery : UserControl
	{
		/// <summary>
		/// Starts at 0, so assigning 0 before load triggers no repaint; the load handler covers
		/// that case.
		/// </summary>
		private int _LifePercentage = 0;

		public Battery()
		{
			this.InitializeComponent();
		}

		public int LifePercentage
		{
			get
			{
				return _LifePercentage;
			}
			set
			{
				// Repeated assignments of the same value skip the brush rebuild and layout passes.
				if (value == _LifePercentage)
				{
					// Do nothing
					return;
				}

				_LifePercentage = value;
				UpdateBatteryLife();
			}
		}

		private void UpdateBatteryLife()
		{
			LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush();

			// Colour bands are green for 60 and up, yellow for 20 to 59, and red for anything
			// below 20, negatives included.
			if (_LifePercentage >= 60)
			{
				myLinearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0x00, 0xA3, 0x00), 0.0));
				myLinearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0x00, 0xFF, 0x00), 0.2));
				myLinearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0x00, 0xA3, 0x00), 0.4));
				myLinearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0x00, 0xFF, 0x00), 1.0));
			}
			else if (_LifePercentage >= 20)
			{
				myLinearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0xD0, 0xD0, 0x00), 0.0));
				myLinearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0xA3, 0xA3, 0x00), 0.2));
				myLinearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0xD0, 0xD0, 0x00), 0.4));
				myLinearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0xA3, 0xA3, 0x00), 1.0));
			}
			else
			{
				myLinearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0xA3, 0x00, 0x00), 0.0));
				myLinearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0xFF, 0x00, 0x00), 0.2));
				myLinearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0xA3, 0x00, 0x00), 0.4));
				myLinearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0xFF, 0x00, 0x00), 1.0));
			}

			// The gradient runs vertically from top to bottom, with stops alternating dark and
			// light at 0, 0.2, 0.4 and 1.0.
			myLinearGradientBrush.StartPoint = new Point(0, 0);
			myLinearGradientBrush.EndPoint = new Point(0, 1);

			_BatteryLife.Fill = myLinearGradientBrush;

			// The product is computed in double; for example, an area 50 wide at 37 gives 50 * 37
			// / 100 = 18.5. Values over 100 are not clamped and make the bar wider than the area.
			_BatteryLife.Width = _BatteryLifeArea.ActualWidth * _LifePercentage / 100;
			_BatteryLife.UpdateLayout();

			_PercentText.Text = string.Format("{0} %", _LifePercentage);
			_PercentText.UpdateLayout();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			UpdateBatteryLife();
		}

	}
}
