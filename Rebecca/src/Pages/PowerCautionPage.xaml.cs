/*
 * Code-behind for a localized power warning page: the constructor sets fonts and the description
 * text, and SetCautionMode then fills in the title and shows or hides the battery element.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rebecca.Pages
{
	public partial class PowerCautionPage : UserControl
	{
        /// <summary>
        /// Selects which title SetCautionMode shows and whether the battery element is visible.
        /// </summary>
        public enum CAUTION_MODE
        { 
            AC_ONLY,
            BATTERY_ONLY
        }

        public PowerCautionPage()
		{
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- start ---"));
            InitializeComponent();

            string culture = TranslationManager.Lang;
            // For these culture codes the title and description switch to the Microsoft JhengHei
            // font at normal weight.
            if (culture == "zh-hk" || culture == "zh-tw" || culture == "zh-tz")
            {
                System.Windows.Media.FontFamily theFontFamily = new System.Windows.Media.FontFamily("Microsoft JhengHei");
                _Title.FontFamily = theFontFamily;
                _Description.FontFamily = theFontFamily;
                _Title.FontWeight = System.Windows.FontWeights.Normal;
                _Description.FontWeight = System.Windows.FontWeights.Normal;
            }

            _Description.Text = TranslationManager.GetString(StringId.NEED_AC_OR_HIGHER_BATTERY);
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- end ---"));
		}

        public void SetCautionMode(CAUTION_MODE mode, int BatteryLifePercentage)
        {
            // A mode outside the two cases leaves the title and the battery visibility unchanged.
            switch(mode)
            {
                case CAUTION_MODE.AC_ONLY:
                    _Title.Text = TranslationManager.GetString(StringId.AC_POWER_REQUIRED);
                    _Battery.Visibility = Visibility.Collapsed;
                    break;

                case CAUTION_MODE.BATTERY_ONLY:
                    _Title.Text = TranslationManager.GetString(StringId.BATTERY_POWER_LOW);
                    _Battery.Visibility = Visibility.Visible;
                    break;
            }
        }
	}
}
