/*
 * A form that owns Windows Forms timers, so every tick runs on the UI thread, one at a time. The
 * ticks release digests whose time has come, run delayed releases, retry queued mail moves and
 * store additions, and refresh the taskbar overlay. The one-shot timer8 and releaseStarted gate
 * both release ticks. The timers belong to components, so disposing the form disposes them.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PrinoRia
{
    public class TimerForm : Form
    {
        private IContainer components;
        public Timer timer1;
        public Timer timer2;
        public Timer timer4;
        public Timer timer5;
        public Timer timer7;
        public Timer timer8;
        public Timer timer9;
        public Timer timer10;
        public Timer timer11;
        public Timer timer12;

        // A release's worker sets releaseBusy and lastreleasetime only once its thread runs: the overdue duty goes
        // first, delayed releases are timer7's, and once a duty has handed digests to their release the others wait
        // for the next pass.
        private DateTime releaseStarted = DateTime.MinValue;

        public TimerForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.timer1 = new Timer(this.components);
            this.timer2 = new Timer(this.components);
            this.timer4 = new Timer(this.components);
            this.timer5 = new Timer(this.components);
            this.timer7 = new Timer(this.components);
            this.timer8 = new Timer(this.components);
            this.timer9 = new Timer(this.components);
            this.timer10 = new Timer(this.components);
            this.timer11 = new Timer(this.components);
            this.timer12 = new Timer(this.components);
            // release check
            this.timer1.Interval = 5000;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // move tasks
            this.timer4.Interval = 2000;
            this.timer4.Tick += new EventHandler(this.timer4_Tick);
            // add store tasks
            this.timer5.Interval = 2000;
            this.timer5.Tick += new EventHandler(this.timer5_Tick);
            // delayed releases
            this.timer7.Interval = 5000;
            this.timer7.Tick += new EventHandler(this.timer7_Tick);
            // overdue time predefined digests, once after logon
            this.timer8.Interval = 5000;
            this.timer8.Tick += new EventHandler(this.timer8_Tick);
            // overlay icon
            this.timer9.Interval = 5000;
            this.timer9.Tick += new EventHandler(this.timer9_Tick);
            this.ShowInTaskbar = false;
            this.Text = "TimerForm";
        }

        /// <summary>
        /// Disposing the container disposes every timer created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// True while timer8 is still enabled, meaning its overdue pass has not run, or while less
        /// than timer1's 5000 ms has passed since a release started. releaseStarted begins at
        /// MinValue, so at first only timer8 can hold releases back. After a start at second 0,
        /// ticks return early until second 5.
        /// </summary>
        private bool ReleaseWaits()
        {
            return timer8.Enabled || (DateTime.UtcNow - releaseStarted).TotalMilliseconds < timer1.Interval;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                if (ReleaseWaits())
                {
                    return;
                }
                for (int i = 0; i < Global.digester.Digests.Count; i++)
                {
                    DigestItem digest = Global.digester.Digests[i];
                    // TimeToRelease receives the digest's list index. Busy digests are skipped,
                    // and so are delayed ones, which are timer7's work. Several digests can start
                    // in the same tick.
                    if (digest.TimeToRelease(i) && !digest.releaseBusy && !digest.delayedRelease)
                    {
                        digest.ReleaseDigest();
                        // Stamped after each start; ReleaseWaits then holds off timer1 and timer7
                        // for the next 5 seconds.
                        releaseStarted = DateTime.UtcNow;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        private void timer4_Tick(object sender, EventArgs e)
        {
            // Walks backward so that RemoveAt(i) does not shift entries not yet visited. A move
            // that fails stays queued and is retried every 2 seconds with no limit on attempts.
            for (int i = PrinoRiaAddIn.MoveTasks.Count - 1; i >= 0; i--)
            {
                MoveTask task = PrinoRiaAddIn.MoveTasks[i];
                try
                {
                    // A non-null moved item marks the task done. If Move throws, moved keeps its
                    // earlier value.
                    task.moved = ((Outlook.MailItem)task.msg).Move(task.dstFolder) != null;
                }
                catch (Exception exc)
                {
                    Logger.Log(exc);
                }
                if (task.moved)
                {
                    PrinoRiaAddIn.MoveTasks.RemoveAt(i);
                }
            }
        }

        private void timer5_Tick(object sender, EventArgs e)
        {
            for (int i = PrinoRiaAddIn.AddStoreTasks.Count - 1; i >= 0; i--)
            {
                AddStoreTask task = PrinoRiaAddIn.AddStoreTasks[i];
                try
                {
                    // The count rises before the attempt, so the tenth try is the last whether it
                    // throws or returns false. A store that never gets a digest folder is dropped
                    // after roughly 20 seconds.
                    task.attemptscount++;
                    task.added = Globals.PrinoRiaAddIn.AddDigestFolder(task.store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox));
                    Logger.Log("Store add task: " + task.store.DisplayName + (task.added ? " added" : " not added"));
                }
                catch (Exception exc)
                {
                    Logger.Log(exc);
                }
                if (task.added || task.attemptscount >= 10)
                {
                    PrinoRiaAddIn.AddStoreTasks.RemoveAt(i);
                }
            }
        }

        private void timer7_Tick(object sender, EventArgs e)
        {
            try
            {
                // While Global.ns reports Offline, delayed releases wait for a later tick.
                if (Global.ns.Offline || ReleaseWaits())
                {
                    return;
                }
                for (int i = 0; i < Global.digester.Digests.Count; i++)
                {
                    DigestItem digest = Global.digester.Digests[i];
                    if (digest.delayedRelease)
                    {
                        // The flag is cleared and saved before the release starts. If
                        // ReleaseDigest then throws, this timer does not retry that digest.
                        digest.delayedRelease = false;
                        Global.digester.EditDigest(digest);
                        digest.ReleaseDigest();
                        releaseStarted = DateTime.UtcNow;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        private void timer8_Tick(object sender, EventArgs e)
        {
            // Disabled first so that it runs only once even if the release throws. Its disabled
            // state also ends ReleaseWaits' hold.
            timer8.Enabled = false;
            try
            {
                Global.digester.ReleaseOverdueTimePredefinedDigests();
                releaseStarted = DateTime.UtcNow;
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        private void timer9_Tick(object sender, EventArgs e)
        {
            // Overlay state 1 while any recent email is unread, otherwise 0; it is refreshed every
            // 5 seconds.
            PrinoRiaAddIn.SetOutlookOverlayIcon(PrinoRiaAddIn.GetLastEmailsUnreadCount() > 0 ? 1 : 0);
        }
    }
}
