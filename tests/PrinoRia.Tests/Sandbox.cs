using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using OutlookHost;
using Outlook = Microsoft.Office.Interop.Outlook;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PrinoRia.Tests
{
    // One case's own folders: settings, install (holding the template database), a mailbox with one account, a HOME.
    public class Sandbox : IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public readonly string Root;
        public readonly string Settings;
        public readonly string Install;
        public readonly string Mailbox;

        public Sandbox()
        {
            // Each case gets a fresh root, so settings, install and mailbox are never shared.
            Root = Path.Combine(Path.GetTempPath(), "prinoria-" + Guid.NewGuid().ToString("N"));
            Settings = Path.Combine(Root, "settings");
            Install = Path.Combine(Root, "install");
            Mailbox = Path.Combine(Root, "mailbox.xml");
            Directory.CreateDirectory(Settings);
            Directory.CreateDirectory(Install);
            File.WriteAllText(Mailbox, "<mailbox><account name=\"alice@example.com\" smtp=\"alice@example.com\" type=\"olImap\"/></mailbox>");
            File.Copy(Path.Combine(Bin, "prinoria.db"), Install + "\\prinoria.db");
        }

        // The code appends a backslash to the folders that it reads from the registry.
        public string Db { get { return Settings + "\\prinoria.db"; } }

        public object Scalar(string sql)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Db))
            {
                conn.Open();
                using (SQLiteCommand command = conn.CreateCommand())
                {
                    command.CommandText = sql;
                    return command.ExecuteScalar();
                }
            }
        }

        public static string Eml(string from, string subject, string body = "Hello.", string headers = "")
        {
            return "From: " + from + "\r\nTo: alice@example.com\r\nSubject: " + subject + "\r\n" + headers + "Content-Type: text/plain\r\n\r\n" + body + "\r\n";
        }

        // Mono keeps a HOME's registry under .mono/registry: what a program run with this HOME reads and writes.
        public void SetRegistry(string key, string name, object value)
        {
            string file = RegistryFile(key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            XElement values = File.Exists(file) ? XElement.Load(file) : new XElement("values");
            // Any value of the same name is dropped first, so setting a name twice replaces it
            // rather than adding a second entry.
            values.Elements("value").Where(v => (string)v.Attribute("name") == name).Remove();
            // Ints are typed "int" and byte arrays are stored as Base64 under "bytearray".
            // Anything else is written as a string.
            values.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", value is int ? "int" : value is byte[] ? "bytearray" : "string"),
                value is byte[] ? Convert.ToBase64String((byte[])value) : value));
            values.Save(file);
        }

        public string GetRegistry(string key, string name)
        {
            string file = RegistryFile(key);
            // This is null when the key has no file or the name is not in it.
            return File.Exists(file) ? XElement.Load(file).Elements("value").Where(v => (string)v.Attribute("name") == name).Select(v => (string)v).FirstOrDefault() : null;
        }

        private string RegistryFile(string key)
        {
            // A key maps to lower-case folders, so "Software\\Fenrorex\\PrinoRia" is read from
            // .mono/registry/CurrentUser/software/fenrorex/prinoria/values.xml under Root.
            return Path.Combine(Root, ".mono/registry/CurrentUser", key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
        }

        public void SetFolders()
        {
            SetRegistry("Software\\Fenrorex\\PrinoRia", "SettingsPath", Settings);
            SetRegistry("Software\\Fenrorex\\PrinoRia", "Path", Install);
        }

        // Runs a program of the build output under Mono, with this case's HOME and mailbox.
        public string Run(string program, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, program) + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            // Pointing HOME at Root makes the child's Mono registry the one that SetRegistry and
            // GetRegistry touch.
            info.EnvironmentVariables["HOME"] = Root;
            info.EnvironmentVariables["OUTLOOK_MAILBOX"] = Mailbox;
            using (Process process = Process.Start(info))
            {
                // The output is read to its end before waiting, so a child that fills the pipe
                // cannot block both sides.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        // Subjects of the items of a saved mailbox's folder, by its path under the store's root, such as "Inbox/Digests".
        public string[] SavedFolder(string path)
        {
            // The walk starts at the store's root folder. First throws when a segment of the path
            // names no child folder.
            XElement folder = XElement.Load(Mailbox).Element("store").Element("folder");
            foreach (string name in path.Split('/'))
            {
                folder = folder.Elements("folder").First(f => (string)f.Attribute("name") == name);
            }
            return folder.Elements("item").Select(i => (string)i.Attribute("subject")).ToArray();
        }

        public virtual void Dispose()
        {
            try
            {
                // A failed delete is ignored, so leftover temp files never fail a case.
                Directory.Delete(Root, true);
            }
            catch (Exception)
            {
            }
        }
    }

    // PrinoRia hosted in this test's process by the host example, on a settings folder that install would have made.
    public class AddInRun : Sandbox
    {
        public Host Host;

        public AddInRun()
        {
            // Mono keeps "PrinoRia" and "PrinoRia\" apart in memory: write under the trial's spelling, read back from disk by both
            Registry.CurrentUser.CreateSubKey("Software\\Fenrorex\\PrinoRia").Close();
            RegistryKey folders = Registry.CurrentUser.CreateSubKey("Software\\Fenrorex\\PrinoRia\\");
            // This key lives in the test process's own registry and outlasts each case, so values
            // left by an earlier case are cleared first.
            foreach (string name in folders.GetValueNames())
            {
                folders.DeleteValue(name);
            }
            folders.SetValue("SettingsPath", Settings);
            folders.SetValue("Path", Install);
            folders.Close();
            // The settings copy comes from the install folder's template. It would throw if a
            // database were already there.
            File.Copy(Install + "\\prinoria.db", Db);
            // This variable is process-wide, like the registry above, which is why cases in this
            // assembly never run in parallel.
            Environment.SetEnvironmentVariable("OUTLOOK_MAILBOX", Mailbox);
        }

        public void Sql(string sql)
        {
            Scalar(sql);
        }

        // A digest (enabled, every hour) with one rule: type 0 includes, 1 excepts; criteria and operator as in tblRules.
        public void AddDigest(string name, int criteria, int op, string value)
        {
            Sql("INSERT INTO tblDigests (name, sheduletype, enabled, timemask, lastreleasetime, releasecount) VALUES ('" + name + "', 0, 1, '0 0 0 2', 0, 0);");
            // The rule goes to the digest with the highest id, which is the one inserted just
            // before.
            Sql("INSERT INTO tblRules (type, criteria, operator, value, digestid) VALUES (0, " + criteria + ", " + op + ", '" + value + "', (SELECT max(id) FROM tblDigests));");
        }

        public void Start()
        {
            Host = new Host();
            Host.Start();
            // shorter passes, still ticking from one moment as at start-up
            Timer[] timers = new Timer[] { Global.timerform.timer1, Global.timerform.timer4, Global.timerform.timer5, Global.timerform.timer7, Global.timerform.timer8 };
            // Every timer is stopped before any is restarted, so the five begin their 200 ms
            // periods together.
            foreach (Timer timer in timers)
            {
                timer.Enabled = false;
                timer.Interval = 200;
            }
            foreach (Timer timer in timers)
            {
                timer.Enabled = true;
            }
        }

        public Outlook.MAPIFolder Inbox
        {
            get { return Host.Outlook.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox); }
        }

        public Outlook.MAPIFolder Digests
        {
            get { return Inbox.Folders["Digests"]; }
        }

        public Outlook.MAPIFolder Folder(string name)
        {
            // This looks under the store's root, not under Inbox as Digests does.
            return Inbox.Store.GetRootFolder().Folders[name];
        }

        public DigestItem Digest(string name)
        {
            // Single throws when no digest, or more than one, has this name.
            return Global.digester.Digests.Single(d => d.Name == name);
        }

        public static string[] Subjects(Outlook.MAPIFolder folder)
        {
            // Cast throws if the folder holds an item that is not a mail item.
            return folder.Items.Cast<Outlook.MailItem>().Select(i => i.Subject).ToArray();
        }

        // Runs the message loop until done holds or the seconds are over; says whether it holds.
        public bool RunUntil(Func<bool> done, double seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            // This is checked once more after the deadline, so the result reflects the state at
            // return.
            return done();
        }

        // Outlook closed and opened again on the same mailbox and settings.
        public void Restart()
        {
            Shutdown();
            Start();
        }

        private void Shutdown()
        {
            // Queued messages and timer ticks run for 0.3 s before the host stops.
            RunUntil(() => false, 0.3);
            Host.Stop();
            Global.timerform.Dispose();
            Global.notifier.Dispose();
            Global.notifyIcon.Dispose();
            // Clearing Host keeps Dispose from shutting down a second time.
            Host = null;
        }

        public override void Dispose()
        {
            if (Host != null)
            {
                Shutdown();
            }
            base.Dispose();
        }
    }
}
