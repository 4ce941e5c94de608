/*
 * Small modeless dialog that CreatingRecoveryMediaPage shows when a piece of recovery media is
 * done: it asks for the next disc, or to remove the finished media. The page fills strDisplayString
 * and strOKButton before Show, keeps dlgIsActive while the dialog is up, closes it itself when the
 * next disc arrives, and reads dlgIsCancel in its Closed handler: true only when the user closed
 * the dialog with the window's close box (or Alt+F4) instead of the OK button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Rebecca.Forms
{
    public class WaitingForMediaForm : Form
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;

        /// <summary>Message shown in the dialog; set before Show.</summary>
        public string strDisplayString = "";
        /// <summary>Caption of the OK button; set before Show.</summary>
        public string strOKButton = "OK";
        /// <summary>Kept by the page: true while the dialog is shown.</summary>
        public bool dlgIsActive = false;
        /// <summary>True when the user closed the dialog through its close box.</summary>
        public bool dlgIsCancel = false;

        private Label _Message;
        private Button _OKButton;

        public WaitingForMediaForm()
        {
            _Message = new Label();
            _Message.AutoSize = true;
            _Message.MaximumSize = new Size(400, 0);
            _Message.Location = new Point(16, 16);

            _OKButton = new Button();
            _OKButton.AutoSize = true;
            _OKButton.MinimumSize = new Size(90, 28);
            _OKButton.Click += new EventHandler(OKButton_Click);

            Controls.Add(_Message);
            Controls.Add(_OKButton);

            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.CenterScreen;
            AcceptButton = _OKButton;
        }

        /// <summary>
        /// Lays the dialog out around the texts the page has set.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            _Message.Text = strDisplayString;
            _OKButton.Text = strOKButton;

            Size messageSize = _Message.GetPreferredSize(new Size(400, 0));
            _OKButton.Location = new Point(16 + Math.Max(messageSize.Width, 90) - _OKButton.PreferredSize.Width, 32 + messageSize.Height);
            ClientSize = new Size(32 + Math.Max(messageSize.Width, 90), _OKButton.Bottom + 16);

            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("WaitingForMediaForm - {0}", strDisplayString));
            base.OnLoad(e);
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            dlgIsCancel = false;
            Close();
        }

        /// <summary>
        /// The close box (and Alt+F4) arrive as SC_CLOSE; that is the user's cancel.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_SYSCOMMAND && (m.WParam.ToInt64() & 0xFFF0) == SC_CLOSE)
            {
                dlgIsCancel = true;
            }
            base.WndProc(ref m);
        }
    }
}
