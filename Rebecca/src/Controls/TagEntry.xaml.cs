/*
 * Displays a tag with one media-type icon: the constructor applies the language font, stores the
 * active status and makes visible only the icon matching the given media type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Rebecca.Managers;

namespace Rebecca.Controls
{
	public partial class TagEntry : UserControl
	{
		#region Enum
		public enum E_MEDIA_TYPE
		{
			USB_FLASH_DRIVE,
			DVD,
			DVD_DL,
			BLURAY,
            UNKNOWN
		}
		public enum ACTIVE_STATUS
		{
			ACTIVE,
			INACTIVE
		}
		#endregion

		/// <summary>
		/// Backing field written only through ActiveStatus, so every change triggers a layout
		/// update.
		/// </summary>
		private ACTIVE_STATUS _ActiveStatus;

		public ACTIVE_STATUS ActiveStatus
		{
			get { return _ActiveStatus; }
			set 
			{
				_ActiveStatus = value;

				// Both defined values only refresh layout; an integer cast to ACTIVE_STATUS
				// outside them throws NotSupportedException.
				switch (_ActiveStatus)
				{
					case ACTIVE_STATUS.ACTIVE:
						this.UpdateLayout();
						break;
					case ACTIVE_STATUS.INACTIVE:
						this.UpdateLayout();
						break;
					default:
						throw new NotSupportedException();
				}
			}
		}

		public TagEntry(ACTIVE_STATUS eStatus, E_MEDIA_TYPE eType)
		{
			this.InitializeComponent();

			// font family
			string lang = TranslationManager.Lang;
			if (lang == "zh-hk"
				|| lang == "zh-tw"
				|| lang == "zh-tz")
			{
				FontFamily ff = new FontFamily("Microsoft JhengHei");
				// Set on the control itself so child text without its own font inherits it; unlike
				// the sibling controls, font weights are left alone.
				this.FontFamily = ff;
			}

			// active status
			this.ActiveStatus = eStatus;

			// BEGIN initialize item visibility
			this._USBFlashDrive.Visibility = Visibility.Hidden;
			this._DVD.Visibility = Visibility.Hidden;
			this._DVDDL.Visibility = Visibility.Hidden;
			this._BluRay.Visibility = Visibility.Hidden;
			// END initialize item visibility

			switch (eType)
			{
				// UNKNOWN matches no case, so all four icons stay hidden.
				case E_MEDIA_TYPE.USB_FLASH_DRIVE:
					{
						this._USBFlashDrive.Visibility = Visibility.Visible;
						break;
					}
				case E_MEDIA_TYPE.DVD:
					{
						this._DVD.Visibility = Visibility.Visible;
						break;
					}
				case E_MEDIA_TYPE.DVD_DL:
					{
						this._DVDDL.Visibility = Visibility.Visible;
						break;
					}
				case E_MEDIA_TYPE.BLURAY:
					{
						this._BluRay.Visibility = Visibility.Visible;
						break;
					}
			}
		}


	}
}
