/*
 * Runs Installer.exe and the OutlookHost.exe example as separate programs inside a Sandbox, then
 * inspects the registry, files, installer.log and database they leave behind. check starts the
 * trial once and refuses a key. install copies the database, turns PlaySound and ShowEnvelope off,
 * sets purge-on-switch for IMAP accounts, and leaves a setup in which the host digests mail.
 * uninstall puts saved alert settings back and deletes cached manifests, and release turns
 * gathered mail into digest messages. AddDigest seeds its rows only after install has put the
 * database in place.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PrinoRia.Tests
{
    // Installer.exe and the host example run as programs, each case with its own HOME (and so its own registry).
    public class InstallerTests
    {
        private const string PrinoRiaKey = "Software\\Fenrorex\\PrinoRia";
        /// <summary>
        /// Outlook 14.0's preferences key, where the new-mail alert switches live.
        /// </summary>
        private const string Preferences = "Software\\Microsoft\\Office\\14.0\\Outlook\\Preferences";
        /// <summary>
        /// Accounts of the profile named Outlook; the cases add numbered account subkeys below it.
        /// </summary>
        private const string Profile = "Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows Messaging Subsystem\\Profiles\\Outlook\\9375CFF0413111d3B88A00104B2A6676\\";

        private static void AddDigest(Sandbox box)
        {
            box.Scalar("INSERT INTO tblDigests (name, sheduletype, enabled, timemask, lastreleasetime, releasecount) VALUES ('News', 0, 1, '0 0 0 2', 0, 0);");
            box.Scalar("INSERT INTO tblRules (type, criteria, operator, value, digestid) VALUES (0, 0, 1, '@newsletter.example', 1);");
            Directory.CreateDirectory(Path.Combine(box.Root, "mail"));
            File.WriteAllText(Path.Combine(box.Root, "mail", "1.eml"), Sandbox.Eml("news@newsletter.example", "Weekly news"));
            File.WriteAllText(Path.Combine(box.Root, "mail", "2.eml"), Sandbox.Eml("bob@work.example", "Lunch today?"));
        }

        [Fact]
        public void CheckStartsTrialOnceThatTheAddInCanRead()
        {
            using (Sandbox box = new Sandbox())
            {
                box.SetFolders();
                // check is run twice, and the second run must leave both values as the first wrote
                // them, so the trial starts only once.
                box.Run("Installer.exe", "check");
                string start = box.GetRegistry(PrinoRiaKey, "0xb0");
                string end = box.GetRegistry(PrinoRiaKey, "0xb1");
                box.Run("Installer.exe", "check");

                Assert.Equal(start, box.GetRegistry(PrinoRiaKey, "0xb0"));
                Assert.Equal(end, box.GetRegistry(PrinoRiaKey, "0xb1"));
                // Decrypting with the add-in's own helpers and pass phrase shows that the add-in
                // can read what the installer wrote.
                string pass = "PASSWORD_PLACEHOLDER-" + Environment.UserName;
                DateTime from = PrinoRiaAddIn.FromUnixTime(long.Parse(PrinoRiaAddIn.Decrypt(start, pass)));
                DateTime to = PrinoRiaAddIn.FromUnixTime(long.Parse(PrinoRiaAddIn.Decrypt(end, pass)));
                Assert.InRange(DateTime.Now, from, to);
                // The end is fifteen days after the start, compared to three decimal places of a
                // day.
                Assert.Equal(15, (to - from).TotalDays, 3);
            }
        }

        [Fact]
        public void CheckWithKeyIsRefusedAndWritesNothing()
        {
            using (Sandbox box = new Sandbox())
            {
                box.SetFolders();
                // A key on the command line makes check fail registration. The log says so, and
                // neither the trial nor a registered name is written.
                box.Run("Installer.exe", "check", "KEY-1234", "27");

                Assert.Null(box.GetRegistry(PrinoRiaKey, "0xb0"));
                Assert.Null(box.GetRegistry(PrinoRiaKey, "registeredto"));
                Assert.Contains("Registration failed", File.ReadAllText(box.Settings + "\\installer.log"));
            }
        }

        [Fact]
        public void InstallCopiesTemplateTurnsAlertsOffAndStartsTrialThatTheAddInFindsActive()
        {
            using (Sandbox box = new Sandbox())
            {
                box.SetFolders();
                // The alerts are on before install, so the test can see them turned off.
                box.SetRegistry(Preferences, "PlaySound", 1);
                box.SetRegistry(Preferences, "ShowEnvelope", 1);
                box.SetRegistry("Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows Messaging Subsystem\\Profiles", "DefaultProfile", "Outlook");
                // Three accounts: IMAP with its port stored as binary, IMAP with its port as a
                // DWORD, and POP3. Only the two IMAP accounts are expected to get
                // EnablePurgeOnSwitch.
                box.SetRegistry(Profile + "00000001", "IMAP Port", new byte[] { 143, 0, 0, 0 });
                box.SetRegistry(Profile + "00000002", "IMAP Port", 143);
                box.SetRegistry(Profile + "00000003", "POP3 Port", 110);

                box.Run("Installer.exe", "install");

                Assert.True(File.Exists(box.Db));
                // GetRegistry returns values as strings, whatever their registry kind.
                Assert.Equal("0", box.GetRegistry(Preferences, "PlaySound"));
                Assert.Equal("0", box.GetRegistry(Preferences, "ShowEnvelope"));
                Assert.Equal("1", box.GetRegistry(Profile + "00000001", "EnablePurgeOnSwitch"));
                Assert.Equal("1", box.GetRegistry(Profile + "00000002", "EnablePurgeOnSwitch"));
                Assert.Null(box.GetRegistry(Profile + "00000003", "EnablePurgeOnSwitch"));

                AddDigest(box);
                // The host loads the mail folder and prints the mailbox tree with each folder's
                // subjects.
                string mailbox = box.Run("OutlookHost.exe", "2", Path.Combine(box.Root, "mail"));

                // Lunch today? stays in the Inbox while Weekly news sits in alice's Inbox\Digests.
                // Carriage returns are stripped so the text compares the same on any line ending.
                Assert.Contains("\\Inbox\n    Lunch today?\n\\\\alice@example.com\\Inbox\\Digests\n    Weekly news\n", mailbox.Replace("\r", ""));

                // installed again into an install folder without the database: it gets the settings folder's
                File.Delete(box.Install + "\\prinoria.db");
                box.Run("Installer.exe", "install");
                Assert.True(File.Exists(box.Install + "\\prinoria.db"));
            }
        }

        [Fact]
        public void UninstallRestoresSavedAlertsAndDeletesCachedManifests()
        {
            using (Sandbox box = new Sandbox())
            {
                box.SetFolders();
                // Saved copies under the add-in's key hold 1 while Outlook's preferences hold 0;
                // uninstall must copy the saved ones back.
                box.SetRegistry(PrinoRiaKey, "NewmailDesktopAlerts", 1);
                box.SetRegistry(PrinoRiaKey, "PlaySound", 1);
                box.SetRegistry(PrinoRiaKey, "ShowEnvelope", 1);
                box.SetRegistry(Preferences, "NewmailDesktopAlerts", 0);
                box.SetRegistry(Preferences, "PlaySound", 0);
                box.SetRegistry(Preferences, "ShowEnvelope", 0);
                // the code appends a backslash to ApplicationData (~/.config under Mono) and to "Apps"
                string manifests = Path.Combine(box.Root, ".config\\Apps\\", "2.0", "manifests");
                Directory.CreateDirectory(manifests);
                // A cached manifest naming PrinoRia.vsto, placed where uninstall looks for it.
                string manifest = Path.Combine(manifests, "prin..vsto_1234abcd.manifest");
                File.WriteAllText(manifest, "<assembly><assemblyIdentity name=\"PrinoRia.vsto\" publicKeyToken=\"1234abcd\"/></assembly>");

                box.Run("Installer.exe", "uninstall");

                Assert.Equal("1", box.GetRegistry(Preferences, "NewmailDesktopAlerts"));
                Assert.Equal("1", box.GetRegistry(Preferences, "PlaySound"));
                Assert.Equal("1", box.GetRegistry(Preferences, "ShowEnvelope"));
                Assert.False(File.Exists(manifest));
            }
        }

        [Fact]
        public void ReleaseTurnsPendingMailIntoDigestMessageInSavedInbox()
        {
            using (Sandbox box = new Sandbox())
            {
                box.SetFolders();
                box.Run("Installer.exe", "install");
                AddDigest(box);
                // Two IMAP accounts give each store its own Inbox/Digests, so release has two
                // digest folders to gather.
                File.WriteAllText(box.Mailbox, "<mailbox><account name=\"alice@example.com\" smtp=\"alice@example.com\" type=\"olImap\"/>" +
                    "<account name=\"bob@example.com\" smtp=\"bob@example.com\" type=\"olImap\"/></mailbox>");
                // The host digests Weekly news into the Digests folder before release runs.
                box.Run("OutlookHost.exe", "2", Path.Combine(box.Root, "mail"));
                Assert.Equal(new[] { "Weekly news" }, box.SavedFolder("Inbox/Digests"));

                box.Run("Installer.exe", "release");

                // the digest folders of both stores are gathered once
                Assert.EndsWith("Digest folders: 2", File.ReadAllLines(box.Settings + "\\installer.log").Single(line => line.Contains("Digest folders:")));

                Assert.Empty(box.SavedFolder("Inbox/Digests"));
                // After release the Digests folder is empty and the Inbox holds Lunch today? plus
                // the digest message.
                Assert.Equal(2, box.SavedFolder("Inbox").Length);
                Assert.Contains(box.SavedFolder("Inbox"), subject => subject.StartsWith("Digest `News`"));
            }
        }
    }
}
