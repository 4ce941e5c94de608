/*
 * Renders one recovery-media requirement row: the constructor picks an icon and colours from the
 * media type, then fills in the name, description and count. NO_RECORDER draws a pink row with red
 * text, CD keeps the default look, and any type not listed, such as UNKNOWN, throws. Highlight and
 * Unhighlight recolour the border rectangle and start storyboards kept in the control's resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Rebecca.Units;
using Rebecca.Managers;

namespace Rebecca.Controls
{
	public partial class UCRDMediaTypeItem : UserControl
	{
		/// <summary>
		/// Stays UNKNOWN only until the constructor assigns eType, so a constructed item holds a
		/// supported type unless a caller overwrites this public field.
		/// </summary>
		public RecoveryMediaRequirement.MEDIA_TYPE MediaType = RecoveryMediaRequirement.MEDIA_TYPE.UNKNOWN;
        public int MediaCount;

		public UCRDMediaTypeItem(RecoveryMediaRequirement.MEDIA_TYPE eType, string MediaName, string Description, int mediaCount, double opacity = 1.0)
		{
			this.InitializeComponent();

			// font family
			string lang = TranslationManager.Lang;
			if (lang == "zh-hk"
				|| lang == "zh-tw"
				|| lang == "zh-tz")
			{

				FontFamily ff = new FontFamily("Microsoft JhengHei");
				this._MediaName.FontFamily = ff;
				this._requirement.FontFamily = ff;
				this._MediaName.FontWeight = FontWeights.Normal;
				this._requirement.FontWeight = FontWeights.Normal;
			}

			// Init UI
			this.MediaType = eType;

			// Texts and MediaCount are assigned after this switch, so an unsupported type throws
			// before any of them is set.
			switch (eType)
			{
				// OTHERS(CD) ------------------------------------------
				case RecoveryMediaRequirement.MEDIA_TYPE.CD:
					{
						// CD shows no icon and keeps the default brushes.
						break;
					}
                    // DVD -------------------------------------------------
				case RecoveryMediaRequirement.MEDIA_TYPE.DVD:
					{
						this._dvd.Visibility = Visibility.Visible;
						// The DVD, DVD_DL, BD and USB cases share this white name background with
						// black text, differing only in which icon shows.
						this._MediaName.Background = Brushes.White;
						this._MediaName.Foreground = Brushes.Black;
						this._requirement.Foreground = Brushes.Black;
						break;
					}
                    // DVD_DL -------------------------------------------------
				case RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL:
					{
						this._dvdDL.Visibility = Visibility.Visible;
						this._MediaName.Background = Brushes.White;
						this._MediaName.Foreground = Brushes.Black;
						this._requirement.Foreground = Brushes.Black;
						break;
					}
                    // BD -------------------------------------------------
				case RecoveryMediaRequirement.MEDIA_TYPE.BD:
					{
						this._bluRay.Visibility = Visibility.Visible;
						this._MediaName.Background = Brushes.White;
						this._MediaName.Foreground = Brushes.Black;
						this._requirement.Foreground = Brushes.Black;
						break;
					}
                    // USB_FLASH_DRIVE -------------------------------------------------
				case RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE:
					{
						this._usbFlashDrive.Visibility = Visibility.Visible;
						// Only the USB icon takes the opacity argument; with the default 1.0 it is
						// fully opaque, and other icons ignore it.
						this._usbFlashDrive.Opacity = opacity;
						this._MediaName.Background = Brushes.White;
						this._MediaName.Foreground = Brushes.Black;
						this._requirement.Foreground = Brushes.Black;
						break;
					}
                case RecoveryMediaRequirement.MEDIA_TYPE.NO_RECORDER:
                    {
                        this._NoODD.Visibility = Visibility.Visible;
                        this.Stack1.Background = Brushes.LightPink;
                        // NO_RECORDER colours the Stack1 panel light pink and both texts red
                        // instead of using a white name background.
                        this._MediaName.Foreground = new SolidColorBrush(Colors.Red);
						this._requirement.Foreground = new SolidColorBrush(Colors.Red);
                        break;
                    }
				default:
					throw new NotSupportedException();
			}

			// set texts
			this._MediaName.Text = MediaName;
			this._requirement.Text = Description;
			this.MediaCount = mediaCount;
		}

		#region Public Accessable Functions
		public void Highlight()
		{
			Storyboard _sb = (Storyboard)this.Resources["HighlightStoryboard"];
			Brush _brush = new SolidColorBrush(Colors.Blue);
			this.rectangle1.Stroke = _brush;
			_sb.Begin();
		}

		public void Unhighlight()
		{
			Storyboard _sb = (Storyboard)this.Resources["UnhighlightStoryboard"];
			// Alpha 136 of 255 makes this light gray border about 53 percent opaque, compared with
			// the solid blue used by Highlight.
			Brush _brush = new SolidColorBrush(Color.FromArgb(136, 203, 203, 203));
			this.rectangle1.Stroke = _brush;
			_sb.Begin();
		}
		#endregion
	}
}
