/*
 * One step of a running job, as CreatingRecoveryMediaPage lists them: a status mark, the step's
 * title (Text), a description line, a percentage and a progress bar. The page sets the named parts
 * _Description, _Percentage and _ProgressBar itself; Status only changes how the step looks:
 * pending steps are grey, the running step is bold with an arrow, completed steps get a check.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Rebecca.Controls
{
    public partial class ProcessEntry : UserControl
    {
        public enum E_STATUS
        {
            PENDING,
            RUNNING,
            COMPLETED,
        }

        private E_STATUS _Status;

        public ProcessEntry(E_STATUS status)
        {
            InitializeComponent();

            string lang = TranslationManager.Lang;
            if (lang == "zh-hk" || lang == "zh-tw" || lang == "zh-tz")
            {
                FontFamily ff = new FontFamily("Microsoft JhengHei");
                _Title.FontFamily = ff;
                _Description.FontFamily = ff;
            }

            Status = status;
        }

        /// <summary>
        /// The step's state, shown by the status mark and the title's weight and colour.
        /// </summary>
        public E_STATUS Status
        {
            get { return _Status; }
            set
            {
                _Status = value;

                switch (_Status)
                {
                    case E_STATUS.PENDING:
                        _StatusMark.Text = "";
                        _Title.FontWeight = FontWeights.Normal;
                        _Title.Foreground = Brushes.Gray;
                        break;
                    case E_STATUS.RUNNING:
                        _StatusMark.Text = "\u25BA";
                        _Title.FontWeight = FontWeights.Bold;
                        _Title.Foreground = Brushes.Black;
                        break;
                    case E_STATUS.COMPLETED:
                        _StatusMark.Text = "\u2713";
                        _Title.FontWeight = FontWeights.Normal;
                        _Title.Foreground = Brushes.Black;
                        break;
                }
            }
        }

        /// <summary>
        /// The step's title.
        /// </summary>
        public string Text
        {
            get { return _Title.Text; }
            set { _Title.Text = value; }
        }
    }
}
