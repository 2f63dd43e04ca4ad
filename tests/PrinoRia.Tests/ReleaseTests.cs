/*
 * Covers the release of a digest. Mail is first gathered into Digests; once the digest is due, the
 * add-in builds one HTML message listing each mail's sender, subject and body. It fetches remote
 * images and embeds them as attachments cited by cid, moves the originals to Deleted Items and
 * records the release. A local HTTP server serves the remote image. GatherTwo builds a run with
 * two gathered mails, MakeDue backdates the last release, and Released waits for both the digest
 * message and the end of the release's worker. Other cases cover sending the digest, digests not
 * due or disabled, waiting while offline, a set-time digest overdue across a restart, and a single
 * release when two checks meet at logon.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PrinoRia.Tests
{
    public class ReleaseTests
    {
        /// <summary>
        /// MAPI property read through PropertyAccessor for an attachment's content id, which the
        /// digest's HTML must cite as cid:.
        /// </summary>
        private const string ContentId = "http://schemas.microsoft.com/mapi/proptag/0x3712001E";
        /// <summary>
        /// Started once, when the class is first used; all cases share the same server and URL.
        /// </summary>
        private static readonly string ImageUrl = ServeImage();

        // A web server on this machine that answers every request with the same image, as a newsletter's image host.
        private static string ServeImage()
        {
            // Binding to port 0 lets the system pick a free port. The probe is stopped so that
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            listener.BeginGetContext(Answer, listener);
            // The path is never looked at: every request gets the same answer.
            return prefix + "images/tulip.png";
        }

        private static void Answer(IAsyncResult result)
        {
            HttpListener listener = (HttpListener)result.AsyncState;
            HttpListenerContext context = listener.EndGetContext(result);
            // The next request is awaited before this one is answered, so the listener keeps
            // serving while the image is written.
            listener.BeginGetContext(Answer, listener);
            // Four bytes, the size the digest's attachment must have.
            context.Response.OutputStream.Write(new byte[] { 137, 80, 78, 71 }, 0, 4);
            context.Response.Close();
        }

        // The mail's remote image is attached to the digest, whose page shows it from there.
        private static void AssertImageEmbedded(Outlook.MailItem digest)
        {
            // The image is the digest's last attachment.
            Outlook.Attachment image = digest.Attachments[digest.Attachments.Count];
            Assert.EndsWith("tulip.png", image.FileName);
            Assert.Equal(4, image.Size);
            // The img must point at the attachment's content id, so the page shows the embedded
            // copy rather than the remote URL.
            Assert.Contains("src=\"cid:" + image.PropertyAccessor.GetProperty(ContentId) + "\"", digest.HTMLBody);
        }

        /// <summary>
        /// Sets senddigest before Start, adds News, and delivers two matching mails: a plain one
        /// and an HTML one whose img points at the local server. Returns once both sit in Digests;
        /// the caller disposes the run.
        /// </summary>
        private static AddInRun GatherTwo(bool sendDigest)
        {
            AddInRun run = new AddInRun();
            run.Sql("INSERT INTO tblSettings (name, value) VALUES ('senddigest', '" + (sendDigest ? "1" : "0") + "');");
            run.AddDigest("News", 0, 1, "@newsletter.example");
            run.Start();
            run.Inbox.Deliver(Sandbox.Eml("Weekly <news@newsletter.example>", "Weekly news", "Plenty of news."));
            run.Inbox.Deliver("From: Tips <tips@newsletter.example>\r\nTo: alice@example.com\r\nSubject: Garden tips\r\nContent-Type: text/html\r\n\r\n" +
                "<html><body><p>Plant tulips.</p><img src=\"" + ImageUrl + "\"></body></html>\r\n");
            Assert.True(run.RunUntil(() => AddInRun.Subjects(run.Digests).Length == 2));
            return run;
        }

        private static void MakeDue(DigestItem digest)
        {
            // Two hours back from now. EditDigest saves the change through the digester.
            digest.lastreleasetime = PrinoRiaAddIn.ToUnixTime(DateTime.Now.AddHours(-2));
            Global.digester.EditDigest(digest);
        }

        // The digest message is in the Inbox and the release's worker has finished.
        private static bool Released(AddInRun run)
        {
            // Also waiting for releaseBusy to clear keeps the checks from running while the worker
            // still moves mails.
            return AddInRun.Subjects(run.Inbox).Any(IsDigest) && !run.Digest("News").releaseBusy;
        }

        private static bool IsDigest(string subject)
        {
            return subject.StartsWith("Digest `News`");
        }

        [Fact]
        public void DueDigestBecomesOneMessageInInbox()
        {
            using (AddInRun run = GatherTwo(false))
            {
                MakeDue(run.Digest("News"));
                Assert.True(run.RunUntil(() => Released(run)));

                // The Inbox holds only the digest: the two gathered mails are not put back there.
                Outlook.MailItem digest = run.Inbox.Items.Cast<Outlook.MailItem>().Single();
                Assert.True(IsDigest(digest.Subject));
                Assert.Contains("Weekly news", digest.HTMLBody);
                Assert.Contains("Garden tips", digest.HTMLBody);
                Assert.Contains("news@newsletter.example", digest.HTMLBody);
                Assert.Contains("tips@newsletter.example", digest.HTMLBody);
                Assert.Contains("Plant tulips.", digest.HTMLBody);
                Assert.Equal(3, digest.Attachments.Count);
                AssertImageEmbedded(digest);
                Assert.Empty(AddInRun.Subjects(run.Digests));
                // The originals go to Deleted Items and are marked released in tblEmails. One
                // release is recorded and counted on the digest.
                Assert.Equal(2, AddInRun.Subjects(run.Folder("Deleted Items")).Length);
                Assert.Equal(2L, run.Scalar("SELECT count(*) FROM tblEmails WHERE released = 1"));
                Assert.Equal(1L, run.Scalar("SELECT count(*) FROM tblDigestReleases"));
                Assert.Equal(1L, run.Scalar("SELECT releasecount FROM tblDigests WHERE name = 'News'"));
            }
        }

        [Fact]
        public void SentDigestLandsInSentItemsAndItsArrivalBringsDigestNotifier()
        {
            // With senddigest 1 the digest is sent, so a copy is in Sent Items, and its arrival in
            // the Inbox opens a DigestNotifier instead of the ordinary notifier.
            using (AddInRun run = GatherTwo(true))
            {
                MakeDue(run.Digest("News"));
                Assert.True(run.RunUntil(() => Released(run)));
                Assert.True(run.RunUntil(() => Application.OpenForms.OfType<DigestNotifier>().Any()));

                string subject = AddInRun.Subjects(run.Inbox).Single();
                Assert.Equal(new[] { subject }, AddInRun.Subjects(run.Folder("Sent Items")));
                AssertImageEmbedded(run.Folder("Sent Items").Items.Cast<Outlook.MailItem>().Single());
                Assert.Equal(subject, Application.OpenForms.OfType<DigestNotifier>().Single().digestcaptionlabel.Text);
                Assert.False(Global.notifier.Visible);
                Assert.Empty(AddInRun.Subjects(run.Digests));
            }
        }

        [Fact]
        public void DigestNotDueAndDisabledDigestStay()
        {
            using (AddInRun run = new AddInRun())
            {
                run.AddDigest("News", 0, 1, "@newsletter.example");
                run.AddDigest("Shop", 0, 1, "@shop.example");
                run.Start();
                run.Inbox.Deliver(Sandbox.Eml("news@newsletter.example", "Weekly news"));
                run.Inbox.Deliver(Sandbox.Eml("sales@shop.example", "Sale"));
                Assert.True(run.RunUntil(() => AddInRun.Subjects(run.Digests).Length == 2));
                DigestItem shop = run.Digest("Shop");
                // Shop is disabled and then made due, while News is not made due. After 1.5 of
                // pumping, neither has been released.
                shop.Enabled = false;
                MakeDue(shop);

                run.RunUntil(() => false, 1.5);

                Assert.Equal(2, AddInRun.Subjects(run.Digests).Length);
                Assert.Empty(AddInRun.Subjects(run.Inbox));
            }
        }

        [Fact]
        public void DueDigestWaitsWhileOfflineAndIsReleasedOnceOnline()
        {
            using (AddInRun run = GatherTwo(false))
            {
                Outlook.NameSpace session = run.Host.Outlook.GetNamespace("MAPI");
                // While offline, a due digest is only marked delayedRelease; another half second
                // shows that nothing reaches the Inbox.
                session.Offline = true;
                MakeDue(run.Digest("News"));
                Assert.True(run.RunUntil(() => run.Digest("News").delayedRelease));
                run.RunUntil(() => false, 0.5);
                Assert.Empty(AddInRun.Subjects(run.Inbox));

                session.Offline = false;
                // Going online releases the digest and clears the flag. The extra pump and the
                // counts check that it is released only once.
                Assert.True(run.RunUntil(() => Released(run)));
                Assert.False(run.Digest("News").delayedRelease);
                run.RunUntil(() => false, 1);
                Assert.Single(AddInRun.Subjects(run.Inbox));
                Assert.Equal(1L, run.Scalar("SELECT count(*) FROM tblDigestReleases"));
            }
        }

        [Fact]
        public void SetTimeDigestOverdueWhileOutlookWasClosedIsReleasedAfterLogon()
        {
            using (AddInRun run = new AddInRun())
            {
                run.Sql("INSERT INTO tblSettings (name, value) VALUES ('senddigest', '0');");
                // set earlier in the day at a later minute of its hour than now (in the first hour, at midnight)
                string time = DateTime.Now.Hour > 0 ? "59 " + (DateTime.Now.Hour - 1) : "0 0";
                // At 14:20, for example, the timemask starts '59 13', a set time of 13:59 that has
                // already passed today. Schedule type 1 takes minute, hour and weekdays, here
                // every day.
                run.Sql("INSERT INTO tblDigests (name, sheduletype, enabled, timemask, lastreleasetime, releasecount) VALUES ('News', 1, 1, '" + time + " 0,1,2,3,4,5,6 *', 0, 0);");
                run.Sql("INSERT INTO tblRules (type, criteria, operator, value, digestid) VALUES (0, 0, 1, '@newsletter.example', (SELECT max(id) FROM tblDigests));");
                run.Start();
                run.Inbox.Deliver(Sandbox.Eml("news@newsletter.example", "Weekly news"));
                Assert.True(run.RunUntil(() => AddInRun.Subjects(run.Digests).Length == 1));

                // Restart closes and reopens the add-in, so the overdue release must come from the
                // check made after logon.
                run.Restart();

                Assert.True(run.RunUntil(() => Released(run)));
                run.RunUntil(() => false, 1);
                Assert.Empty(AddInRun.Subjects(run.Digests));
                Assert.Single(AddInRun.Subjects(run.Inbox));
                Assert.Equal(1L, run.Scalar("SELECT count(*) FROM tblDigestReleases"));
            }
        }

        // A new Outlook process, as a user starts it: its release check and its overdue duty find the digest due in
        // the same pass, while the first release's worker is still starting.
        [Fact]
        public void SetTimeDigestDueInTheMinuteOfLogonIsReleasedOnce()
        {
            using (Sandbox box = new Sandbox())
            {
                box.SetFolders();
                box.Run("Installer.exe", "install");
                // Waiting out the last seconds of a minute keeps the minute written into the
                // timemask current when the host starts.
                while (DateTime.Now.Second > 45)
                {
                    System.Threading.Thread.Sleep(500);
                }
                box.Scalar("INSERT INTO tblSettings (name, value) VALUES ('senddigest', '0');");
                // The set time is this very minute and hour, on every day. digestid 1 relies on
                // Family being the first digest row.
                box.Scalar("INSERT INTO tblDigests (name, sheduletype, enabled, timemask, lastreleasetime, releasecount) VALUES ('Family', 1, 1, '" + DateTime.Now.Minute + " " + DateTime.Now.Hour + " 0,1,2,3,4,5,6 *', 0, 0);");
                box.Scalar("INSERT INTO tblRules (type, criteria, operator, value, digestid) VALUES (0, 0, 1, '@family.example', 1);");
                string mail = Path.Combine(box.Root, "mail");
                Directory.CreateDirectory(mail);
                File.WriteAllText(Path.Combine(mail, "1.eml"), Sandbox.Eml("mum@family.example", "Sunday lunch"));

                // The host is a new process, so both its release check and its overdue duty see
                // the digest due at logon.
                box.Run("OutlookHost.exe", "8", mail);

                // Exactly one digest message and one release row: the two paths must not both
                // release.
                Assert.Single(box.SavedFolder("Inbox"));
                Assert.StartsWith("Digest `Family`", box.SavedFolder("Inbox")[0]);
                Assert.Equal(1L, box.Scalar("SELECT count(*) FROM tblDigestReleases"));
            }
        }
    }
}
