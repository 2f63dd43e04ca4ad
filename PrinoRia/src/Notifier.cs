/*
 * A topmost tool window shows one mail item's sender with address and its subject in bold. Popup
 * fetches the item with GetItemFromID, fills the labels, places the window at the lower-right of
 * the primary screen and starts a 7-second timer. The tick hides the form rather than closing it,
 * so the same instance can pop up again. Any failure is logged, not thrown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PrinoRia
{
    public class Notifier : Form
    {
        public Label fromLabel;
        public Label subjectLabel;
        private Timer hideTimer;

        public Notifier()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.fromLabel = new Label();
            this.subjectLabel = new Label();
            this.hideTimer = new Timer();
            this.fromLabel.Location = new Point(8, 8);
            this.fromLabel.Size = new Size(300, 20);
            this.subjectLabel.Location = new Point(8, 32);
            this.subjectLabel.Size = new Size(300, 40);
            this.subjectLabel.Font = new Font(this.Font, FontStyle.Bold);
            this.hideTimer.Interval = 7000;
            this.hideTimer.Tick += new EventHandler(this.hideTimer_Tick);
            this.ClientSize = new Size(316, 80);
            this.Controls.Add(this.fromLabel);
            this.Controls.Add(this.subjectLabel);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.TopMost = true;
            this.Text = "PrinoRia";
        }

        public void Popup(string EntryID)
        {
            try
            {
                Outlook.MailItem mail = (Outlook.MailItem)Global.ns.GetItemFromID(EntryID, Type.Missing);
                fromLabel.Text = mail.SenderName + " <" + mail.SenderEmailAddress + ">";
                subjectLabel.Text = mail.Subject;
                Rectangle area = Screen.PrimaryScreen.WorkingArea;
                this.Location = new Point(area.Right - this.Width - 10, area.Bottom - this.Height - 10);
                this.Show();
                // Stopping before starting resets the countdown, so a second mail that arrives
                // within 7 seconds is shown for a full 7 seconds.
                hideTimer.Stop();
                hideTimer.Start();
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        private void hideTimer_Tick(object sender, EventArgs e)
        {
            hideTimer.Stop();
            this.Hide();
        }
    }
}
