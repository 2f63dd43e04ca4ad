/*
 * Drives the add-in inside a simulated Outlook through AddInRun. Each case seeds registry values,
 * digests and rules, calls Start, delivers raw mail to the Inbox, and pumps with RunUntil until a
 * condition holds. It then checks folders, database rows and the add-in's global state. Seeding
 * comes before Start and mail is delivered after it, and each case disposes its own AddInRun. The
 * cases cover startup, an expired trial, filtering into the Digests folder, exception rules, the
 * item context menu, a store added later and the retry of failed moves.
 */
using System;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PrinoRia.Tests
{
    public class AddInTests
    {
        [Fact]
        public void StartMakesDigestsFolderUpgradesDatabaseAndStartsTrial()
        {
            using (AddInRun run = new AddInRun())
            {
                // Outlook keeps an IMAP account's port as binary
                Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows Messaging Subsystem\\Profiles").SetValue("DefaultProfile", "Outlook");
                // The account is placed under the profile just named as DefaultProfile, and the
                // first assertion shows that startup reaches it there.
                RegistryKey account = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows Messaging Subsystem\\Profiles\\Outlook\\9375CFF0413111d3B88A00104B2A6676\\00000001");
                account.SetValue("IMAP Port", new byte[] { 143, 0, 0, 0 }, RegistryValueKind.Binary);
                run.Start();

                // Startup turns on purge-on-switch for an IMAP account even when its port is
                // stored as binary. The value reads back as an integer, so it is compared with 1,
                // not "1".
                Assert.Equal(1, account.GetValue("EnablePurgeOnSwitch"));
                Assert.Equal("Digests", run.Digests.Name);
                // The database is upgraded to version 8. tblSettings keeps its values as text, so
                // Scalar returns a string here.
                Assert.Equal("8", run.Scalar("SELECT value FROM tblSettings WHERE name = 'dbversion'"));
                // count(*) comes back as a 64-bit integer, so the expected value is 0L; a boxed
                // int 0 would not be equal. A fresh start has no releases.
                Assert.Equal(0L, run.Scalar("SELECT count(*) FROM tblDigestReleases"));
                // A first start with no trial values writes the encrypted trial start under the
                // add-in's registry key and sets Global.active.
                Assert.NotNull(Registry.CurrentUser.OpenSubKey("Software\\Fenrorex\\PrinoRia\\").GetValue("0xb0"));
                Assert.True(Global.active);
            }
        }

        [Fact]
        public void TrialPastLeavesAddInInactiveAndMovesNothing()
        {
            using (AddInRun run = new AddInRun())
            {
                // The pass phrase is the fixed prefix plus the current user name, the same one
                // used to decrypt the trial values, so the values written here are readable.
                string pass = "PASSWORD_PLACEHOLDER-" + Environment.UserName;
                RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Fenrorex\\PrinoRia\\");
                // A start thirty days ago and an end fifteen days ago put the whole trial in the
                // past. Each is stored as encrypted Unix seconds.
                key.SetValue("0xb0", PrinoRiaAddIn.Encrypt(PrinoRiaAddIn.ToUnixTime(DateTime.Now.AddDays(-30)).ToString(), pass));
                key.SetValue("0xb1", PrinoRiaAddIn.Encrypt(PrinoRiaAddIn.ToUnixTime(DateTime.Now.AddDays(-15)).ToString(), pass));
                key.Close();
                run.AddDigest("News", 0, 1, "@newsletter.example");
                run.Start();

                run.Inbox.Deliver(Sandbox.Eml("news@newsletter.example", "Weekly news"));
                // With a condition that is never true, RunUntil just pumps for the whole span
                // given, long enough for a matched mail to be moved if the add-in were active.
                run.RunUntil(() => false, 1);

                Assert.False(Global.active);
                // Both folders are unchanged: an inactive add-in moves no mail.
                Assert.Equal(new[] { "Weekly news" }, AddInRun.Subjects(run.Inbox));
                Assert.Empty(AddInRun.Subjects(run.Digests));
            }
        }

        [Fact]
        public void MatchedMailIsDigestedAndOtherMailBringsNotifier()
        {
            using (AddInRun run = new AddInRun())
            {
                run.AddDigest("News", 0, 1, "@newsletter.example");
                run.Start();

                // The first sender has a display name, but the rule on '@newsletter.example' still
                // matches its address. The second mail matches no rule.
                run.Inbox.Deliver(Sandbox.Eml("Weekly <news@newsletter.example>", "Weekly news"));
                run.Inbox.Deliver(Sandbox.Eml("Bob <bob@work.example>", "Lunch today?"));
                // Waits for both effects: the matched mail reaching Digests and the notifier
                // showing for the mail left behind.
                Assert.True(run.RunUntil(() => AddInRun.Subjects(run.Digests).Length == 1 && Global.notifier.Visible));

                Outlook.MailItem digested = run.Digests.Items.Cast<Outlook.MailItem>().Single();
                Assert.Equal("Weekly news", digested.Subject);
                // A digested mail is marked read.
                Assert.False(digested.UnRead);
                Assert.Equal(new[] { "Lunch today?" }, AddInRun.Subjects(run.Inbox));
                // tblEmails records the Inbox's EntryID as the mail's parentid, the folder the
                // mail was taken from.
                Assert.Equal(run.Inbox.EntryID, run.Scalar("SELECT parentid FROM tblEmails WHERE entryid = '" + digested.EntryID + "'"));
                // Both mails count as received, but only the matched one counts as digested.
                Assert.Equal("2", run.Scalar("SELECT value FROM tblSettings WHERE name = 'totalemailsreceived'"));
                Assert.Equal("1", run.Scalar("SELECT value FROM tblSettings WHERE name = 'emailsdigested'"));
                // Only the unmatched mail is listed for the notifier, whose subject label shows
                // it.
                Assert.Equal("Lunch today?", Global.lastEmailsList.Single().Subject);
                Assert.Equal("Lunch today?", Global.notifier.subjectLabel.Text);
            }
        }

        [Fact]
        public void ExceptionRuleKeepsMailInInbox()
        {
            using (AddInRun run = new AddInRun())
            {
                run.AddDigest("News", 0, 1, "@newsletter.example");
                // A type 1 rule on a subject containing 'invoice' for the same digest; max(id)
                // picks the digest just added. The assertions show that a mail it matches stays
                // out of the digest even though the sender rule matches.
                run.Sql("INSERT INTO tblRules (type, criteria, operator, value, digestid) VALUES (1, 1, 1, 'invoice', (SELECT max(id) FROM tblDigests));");
                run.Start();

                run.Inbox.Deliver(Sandbox.Eml("news@newsletter.example", "Your invoice"));
                run.Inbox.Deliver(Sandbox.Eml("news@newsletter.example", "Weekly news"));
                // Once the one digested mail arrives, pumping another half second gives a wrongly
                // moved invoice time to show up.
                Assert.True(run.RunUntil(() => AddInRun.Subjects(run.Digests).Length == 1));
                run.RunUntil(() => false, 0.5);

                Assert.Equal(new[] { "Your invoice" }, AddInRun.Subjects(run.Inbox));
                Assert.Equal(new[] { "Weekly news" }, AddInRun.Subjects(run.Digests));
            }
        }

        [Fact]
        public void ContextMenuAddsSenderRuleToChosenDigest()
        {
            using (AddInRun run = new AddInRun())
            {
                run.AddDigest("News", 0, 1, "@newsletter.example");
                // Shop matches carol's exact address but is disabled next, and a disabled digest
                // matches nothing, so the Sale mail stays in the Inbox to be selected.
                run.AddDigest("Shop", 0, 0, "carol@shop.example");
                run.Sql("UPDATE tblDigests SET enabled = 0 WHERE name = 'Shop';");
                run.Start();
                Outlook.MailItem mail = run.Inbox.Deliver(Sandbox.Eml("carol@shop.example", "Sale"));
                run.Host.Outlook.ActiveExplorer().AddToSelection(mail);

                // The add-in's popup is the first control of the item context menu, with one
                // button per digest tagged okiCustomButton plus the digest id.
                CommandBar menu = run.Host.Outlook.ShowItemContextMenu();
                CommandBarPopup popup = (CommandBarPopup)menu.Controls[1];
                int id = Global.digester.Digests.Single(d => d.Name == "News").ID;
                CommandBarButton button = popup.Controls.Cast<CommandBarButton>().Single(b => b.Tag == "okiCustomButton" + id);
                // Clicking News's button adds a rule for the selected mail's sender.
                button.Execute();

                Assert.Equal(Global.digester.Digests.Count, popup.Controls.Count);
                // The new rule is criteria 0 with operator 0, an exact sender match, stored with
                // News's id.
                Assert.Equal(1L, run.Scalar("SELECT count(*) FROM tblRules WHERE criteria = 0 AND operator = 0 AND value = 'carol@shop.example' AND digestid = " + id));
                // The in-memory rule list gets the same rule as its last entry, carrying the id
                // the database gave it.
                Assert.Equal(run.Scalar("SELECT id FROM tblRules WHERE value = 'carol@shop.example' AND digestid = " + id), (long)run.Digest("News").Rules.Last().ID);
                // The filter now sends the mail to News, not to the disabled Shop.
                Assert.Equal(id, Global.digester.FilterMessage(mail));
            }
        }

        [Fact]
        public void StoreAddedLaterGetsDigestsFolderAndItsMailIsDigested()
        {
            using (AddInRun run = new AddInRun())
            {
                run.AddDigest("News", 0, 1, "@newsletter.example");
                run.Start();

                // A store opened after startup, whose Inbox is expected to get a Digests
                // subfolder.
                run.Host.Outlook.GetNamespace("MAPI").AddStore(System.IO.Path.Combine(run.Root, "Archive.pst"));
                Outlook.Store store = run.Host.Outlook.GetNamespace("MAPI").Stores.Cast<Outlook.Store>().Single(s => s.DisplayName == "Archive");
                Outlook.MAPIFolder inbox = store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);
                // One subfolder appearing under the new Inbox is the Digests folder created for
                // it.
                Assert.True(run.RunUntil(() => inbox.Folders.Count == 1));

                inbox.Deliver(Sandbox.Eml("news@newsletter.example", "Weekly news"));
                // Mail in the new store goes to that store's own Digests folder, not the default
                // store's.
                Assert.True(run.RunUntil(() => AddInRun.Subjects(inbox.Folders["Digests"]).Length == 1));
            }
        }

        [Fact]
        public void MailWhoseMoveFailedIsMovedByMoveTasks()
        {
            using (AddInRun run = new AddInRun())
            {
                run.Start();
                // A move queued by hand, as if a move had failed. No digest is needed, since the
                // task names its target folder.
                MoveTask task = new MoveTask();
                task.msg = run.Inbox.Deliver(Sandbox.Eml("news@newsletter.example", "Weekly news"));
                task.dstFolder = run.Digests;
                PrinoRiaAddIn.MoveTasks.Add(task);

                // The background work drains MoveTasks: the mail ends up in Digests and the list
                // is emptied.
                Assert.True(run.RunUntil(() => AddInRun.Subjects(run.Digests).Length == 1));
                Assert.Empty(PrinoRiaAddIn.MoveTasks);
            }
        }
    }
}
