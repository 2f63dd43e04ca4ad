/*
 * A topmost tool window shows a bold caption over a read-only text box. Popup places it at the
 * lower-right of the primary screen, shows it and starts a 15-second timer. The first tick stops
 * the timer and closes the form. PlayAlarm only calls Global.PlayNewMailSound.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PrinoRia
{
    public class DigestNotifier : Form
    {
        public Label digestcaptionlabel;
        public RichTextBox topicsrichtextbox;
        public Outlook.MAPIFolder InboxFolder;
        private Timer closeTimer;

        public DigestNotifier()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.digestcaptionlabel = new Label();
            this.topicsrichtextbox = new RichTextBox();
            this.closeTimer = new Timer();
            this.digestcaptionlabel.Location = new Point(8, 8);
            this.digestcaptionlabel.Size = new Size(340, 32);
            this.digestcaptionlabel.Font = new Font(this.Font, FontStyle.Bold);
            this.topicsrichtextbox.Location = new Point(8, 44);
            this.topicsrichtextbox.Size = new Size(340, 100);
            this.topicsrichtextbox.ReadOnly = true;
            this.closeTimer.Interval = 15000;
            this.closeTimer.Tick += new EventHandler(this.closeTimer_Tick);
            this.ClientSize = new Size(356, 152);
            this.Controls.Add(this.digestcaptionlabel);
            this.Controls.Add(this.topicsrichtextbox);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.TopMost = true;
            this.Text = "PrinoRia";
        }

        public void Popup()
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // WorkingArea leaves out the taskbar, so the 10-pixel margin keeps the window above it
            // and clear of the screen edge.
            this.Location = new Point(area.Right - this.Width - 10, area.Bottom - this.Height - 10);
            this.Show();
            closeTimer.Start();
        }

        public void PlayAlarm()
        {
            Global.PlayNewMailSound();
        }

        private void closeTimer_Tick(object sender, EventArgs e)
        {
            closeTimer.Stop();
            this.Close();
        }
    }
}
