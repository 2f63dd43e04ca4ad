/*
 * Holds the add-in's process-wide state in public static fields that any code can read or replace:
 * Outlook objects, digest and settings lists, notification UI handles, product metadata, database
 * connection settings and usage counters. It also supplies small helpers. Elapsed-time
 * calculations are built on Unix-time conversion. A throttled new-mail sound reads the user's
 * Windows mail-beep sound path from the registry. A shell launcher opens links. The upgrade table
 * pairs each database version with the SQL that moves it one step forward, and current_db_version
 * names the version reached by the last non-empty script. Each helper logs exceptions and carries
 * on instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace PrinoRia
{
    public class Global
    {
        public static string workFolder;
        public static int LanguageID = 4147;
        public static Microsoft.Office.Interop.Outlook.Application olApp;
        public static NameSpace ns;
        public static Digester digester;
        public static Localizer localizer;
        public static List<DigestFolder> digestFolders;
        public static List<SettingItem> Settings;
        public static TimerForm timerform;
        public static List<Release> ReleasesList;
        public static List<string> IDsExceptions;
        public static bool active = false;
        public static string registeredto = "";
        /// <summary>
        /// Starts five minutes in the past so the first PlayNewMailSound call passes the throttle:
        /// MinutesGone then returns at least 5, which is not below 5.
        /// </summary>
        public static DateTime lastnewmailalarm = DateTime.Now.AddMinutes(-5);

        public static string installfolder = "";
        public static string ProductCode = "27";
        public static string ProductDocumentationUrl = "http://www.vendor.example/en/products/prinoria-stops-email-overload/support";
        public static string ProductSupportEmail = "mailto:support@vendor.example";
        public static string ProductOrderUrl = "https://secure.vendor.example/cart/items/add/ok2010";
        public static string ProductUrl = "http://www.vendor.example/en/products/prinoria-stops-email-overload";
        public static string yvideourl = "";

        public static int MaxLastEmailsCount = 10;
        public static List<MailItem> lastEmailsList;
        public static Notifier notifier;
        public static System.Windows.Forms.NotifyIcon notifyIcon;

        public static IntPtr OutlookWndHandle = IntPtr.Zero;

        /// <summary>
        /// Returns whole days from date2 to date1, treating the Unix-time difference as seconds.
        /// The difference is divided by 86,400 and the cast truncates toward zero, so a 36-hour gap
        /// gives 1.5 and then 1, and date1 36 hours before date2 gives -1. If the conversion
        /// throws, the exception is logged and 0 is returned, which looks the same as a same-day
        /// result.
        /// </summary>
        public static long DaysGone(DateTime date1, DateTime date2)
        {
            long result = 0;
            try
            {
                double diff = (PrinoRiaAddIn.ToUnixTime(date1) - PrinoRiaAddIn.ToUnixTime(date2)) / 60d / 60d / 24d;
                result = (long)diff;
            }
            catch (System.Exception ex)
            {
                Logger.Log(ex);
            }
            return result;
        }

        /// <summary>
        /// Same calculation as DaysGone but divided only by 60, so a 150-second gap yields 2.5 and
        /// truncates to 2; it also returns 0 after logging a failure.
        /// </summary>
        private static long MinutesGone(DateTime date1, DateTime date2)
        {
            long result = 0;
            try
            {
                double diff = (PrinoRiaAddIn.ToUnixTime(date1) - PrinoRiaAddIn.ToUnixTime(date2)) / 60d;
                result = (long)diff;
            }
            catch (System.Exception ex)
            {
                Logger.Log(ex);
            }
            return result;
        }

        public static void PlayNewMailSound()
        {
            long lastalarmbefore = MinutesGone(DateTime.Now, Global.lastnewmailalarm);
            // A gap of 4 minutes 59 seconds truncates to 4 and returns here; the timestamp is not
            // touched on this path, so suppressed calls do not extend the quiet period.
            if (lastalarmbefore < 5)
                return; //don't alert alarm more than once in 5 min
            // Set before the sound lookup, so a missing or unreadable sound still uses up the
            // five-minute window.
            Global.lastnewmailalarm = DateTime.Now;

            string s = "";
            try
            {
                // Reads the current scheme's MailBeep event; the empty value name asks for the
                // key's default value, and the second argument supplies an empty string when that
                // value is absent.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"AppEvents\Schemes\Apps\.Default\MailBeep\.Current");
                if (key != null)
                {
                    // A default value that is not a string makes this cast throw, which the catch
                    // logs, leaving s empty.
                    s = (string)(key.GetValue("", ""));
                    key.Close();
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(ex);
            }

            // An empty or nonexistent path fails this check, so nothing plays and nothing is
            // logged.
            if (File.Exists(s))
            {
                try
                {
                    SoundPlayer simpleSound = new SoundPlayer
                    {
                        SoundLocation = s
                    };
                    // Play loads and plays the file on another thread and returns at once, so this
                    // method does not wait for playback.
                    simpleSound.Play();
                }
                catch (System.Exception ex)
                {
                    Logger.Log(ex);
                }
            }
        }

        /// <summary>
        /// Plain data record for subscription details; the fields carry no validation.
        /// </summary>
        public struct Subscription
        {
            public int id;
            public string key;
            public string keyversion;
            public string quantity;
            public DateTime start;
            public DateTime stop;
        }

        /// <summary>
        /// Plain data record for client details, carrying error and errordescription alongside the
        /// nested Subscription in one value.
        /// </summary>
        public struct ClientInfo
        {
            public string Firstname;
            public string LastName;
            public string Email;
            public string Company;
            public int ProductID;
            public int error;
            public string errordescription;
            public PrinoRia.Global.Subscription subscription;
        }

        /// <summary>
        /// Immutable pairing of a database version with the SQL text to run from that version; the
        /// readonly fields are exposed only through getters.
        /// </summary>
        public struct DBUpgradeItem
        {
            private readonly int _dbversion;
            private readonly string _upgradequery;

            public DBUpgradeItem(int _dbversion, string _upgradequery)
            {
                this._dbversion = _dbversion;
                this._upgradequery = _upgradequery;
            }

            public int dbversion
            {
                get { return _dbversion; }
            }

            public string upgradequery
            {
                get { return _upgradequery; }
            }
        }

        /// <summary>
        /// Upgrade scripts keyed by the version they start from, wrapped read-only so the list
        /// cannot be changed at runtime. Scripts 0 to 7 each end with dbversion one higher than
        /// their key, deleting the old row first so tblSettings keeps a single dbversion entry.
        /// Entries 8 to 10 hold empty scripts. Script 3 removes any Social Media digest with that
        /// time mask before recreating it. It then finds the new id with a subquery on name and
        /// time mask, so the three sender rules attach to the digest just inserted.
        /// </summary>
        public static readonly IList<DBUpgradeItem> dbupgrades = new System.Collections.ObjectModel.ReadOnlyCollection<DBUpgradeItem>(new DBUpgradeItem[] {
            new DBUpgradeItem(0, 
                "DELETE FROM tblSettings WHERE name = '0xb0';\n" +
                "DELETE FROM tblSettings WHERE name = '0xb1';\n" +
                "DELETE FROM tblSettings WHERE name = 'registeredto';\n" +
                "DELETE FROM tblSettings WHERE name = 'yvideourl';\n" +
                "DELETE FROM tblSettings WHERE name = 'yvideourl2010';\n" +
                "DELETE FROM tblSettings WHERE name = 'dbversion';\n" +
                "INSERT INTO tblSettings (name, value) VALUES('yvideourl', 'http://youtube.googleapis.com/v/2A0e_svExhE?version=3&feature=player_detailpage&autoplay=0&showinfo=0&autohide=1&theme=dark');\n" +
                "INSERT INTO tblSettings (name, value) VALUES('yvideourl2010', 'http://www.youtube.com/v/2A0e_svExhE?version=3&feature=player_detailpage&autoplay=0&showinfo=0&autohide=1&theme=dark');\n" +
                "INSERT INTO tblSettings (name, value) VALUES('dbversion', '1');\n" +
                "UPDATE tblSettings SET value = '180' WHERE name = 'timeperemail';\n"),
            new DBUpgradeItem(1,
                "DELETE FROM tblSettings WHERE name = 'yvideourl';\n" +
                "DELETE FROM tblSettings WHERE name = 'yvideourl2010';\n" +
                "INSERT INTO tblSettings (name, value) VALUES('yvideourl', 'http://www.vendor.example/products/prinoria/videos/tutorial-2007');\n" +
                "INSERT INTO tblSettings (name, value) VALUES('yvideourl2010', 'http://www.vendor.example/products/prinoria/videos/tutorial-2010');\n" +
                "INSERT INTO tblSettings (name, value) VALUES ('showdigestviewer', '0');\n" +
                "DELETE FROM tblSettings WHERE name = 'dbversion';\n" +
                "INSERT INTO tblSettings (name, value) VALUES('dbversion', '2');\n" +
                "INSERT INTO tblSettings (name, value) VALUES('showdigestsfolder', '0');\n"),
            new DBUpgradeItem(2,
                "INSERT INTO tblSettings (name, value) VALUES('lastupdatescheck', '0')\n" +
                "INSERT INTO tblSettings (name, value) VALUES('version', '1.0.2012')\n" +
                "DELETE FROM tblSettings WHERE name = 'dbversion';\n" +
                "INSERT INTO tblSettings (name, value) VALUES('dbversion', '3');\n"),
            new DBUpgradeItem(3,
                "DELETE FROM tblDigests WHERE name = 'Social Media' AND timemask = '30 18 0,1,2,3,4,5,6 *'\n" +
                "INSERT INTO tblDigests (name, sheduletype, enabled, timemask, lastreleasetime, releasecount) VALUES('Social Media', '1', '0', '30 18 0,1,2,3,4,5,6 *', '0', '0');\n" +
                "INSERT INTO [tblRules] (type, criteria, operator, value, digestid) VALUES ('0', '0', '1', '@facebookmail.com', (SELECT id FROM tblDigests WHERE name = 'Social Media' AND timemask = '30 18 0,1,2,3,4,5,6 *'));\n" +
                "INSERT INTO [tblRules] (type, criteria, operator, value, digestid) VALUES ('0', '0', '1', '@twitter.com', (SELECT id FROM tblDigests WHERE name = 'Social Media' AND timemask = '30 18 0,1,2,3,4,5,6 *'));\n" +
                "INSERT INTO [tblRules] (type, criteria, operator, value, digestid) VALUES ('0', '0', '1', '@linkedin.com', (SELECT id FROM tblDigests WHERE name = 'Social Media' AND timemask = '30 18 0,1,2,3,4,5,6 *'));\n" +
                "DELETE FROM tblSettings WHERE name = 'dbversion';\n" +
                "INSERT INTO tblSettings (name, value) VALUES('dbversion', '4');\n"),
            new DBUpgradeItem(4,
                "INSERT INTO tblSettings (name, value) VALUES('updateurl', 'http://updates.vendor.example/update.xml');\n" +
                "INSERT INTO tblSettings (name, value) VALUES('verboselogging', '1');\n" +
                "DELETE FROM tblSettings WHERE name = 'dbversion';\n" +
                "INSERT INTO tblSettings (name, value) VALUES('dbversion', '5');\n"),
            new DBUpgradeItem(5,
                "DELETE FROM tblSettings WHERE name = 'updateurl';\n" +
                "INSERT INTO tblSettings (name, value) VALUES('updateurl', 'http://cdn.vendor.example/downloads/PrinoRia/update.xml');\n" +
                "DELETE FROM tblSettings WHERE name = 'dbversion';\n" +
                "INSERT INTO tblSettings (name, value) VALUES('dbversion', '6');\n"),
            new DBUpgradeItem(6, 
                "DELETE FROM tblSettings WHERE name = 'dbversion';\n" +
                "INSERT INTO tblSettings (name, value) VALUES('dbversion', '7');\n" +
                "INSERT INTO tblSettings (name, value) VALUES('handleinboxsubfolders', '1');\n" +
                "INSERT INTO tblSettings (name, value) VALUES('senddigest', '1');\n"),
            new DBUpgradeItem(7, 
                "DELETE FROM tblSettings WHERE name = 'dbversion';\n" +
                "INSERT INTO tblSettings (name, value) VALUES('dbversion', '8');\n" +
                "CREATE TABLE [tblDigestReleases] (   [id] INTEGER  PRIMARY KEY NULL,    [subject] TEXT  NULL,    [inboxentryid] TEXT NULL,    [topics] TEXT NULL   );\n"),
            new DBUpgradeItem(8,
                ""),
            new DBUpgradeItem(9,
                ""),
            new DBUpgradeItem(10,
                "")
        }
        );

        /// <summary>
        /// Equals the dbversion value written by script 7, the last script that is not empty.
        /// </summary>
        public static int current_db_version = 8;

        /// <summary>
        /// Same address that upgrade script 5 stores as the updateurl setting.
        /// </summary>
        public static string updateurl = "http://cdn.vendor.example/downloads/PrinoRia/update.xml";
        public static string updatekey = "url2010x64";
        public static string FullProductName = "PrinoRia for Microsoft Outlook 2010 x64";
        public static Updater updater;
        public static int tVersion = 10115;
        public static string version = "12.01.2013";

        public static string db_name = "prinoria.db";
        /// <summary>
        /// {0} is a composite-format placeholder for the database file path. New=False keeps the
        /// provider from creating a fresh database. synchronous=off and journal_mode=off skip disk
        /// syncing and the rollback journal, so writes are faster but an interrupted write is not
        /// rolled back.
        /// </summary>
        public static string ConnectionStringTemplate = @"Data Source={0};Version=3;New=False;Compress=False;cache_size=32000;page_size=32768;synchronous=off;journal_mode = off;";
        public static string ConnectionString = "";

        public static long eFirstUsedTime;
        public static DateTime firstUsedTime;
        public static int TotalReceivedCount;
        public static int TotalDigestedCount;

        public static bool VerboseLogging;
        public static bool HandleInboxSubfolders;
        public static bool SendDigest;

        public static bool fenrorexavailable; //product web site is available
        public static bool cdnfenrorexavailable; //download server is available
        public static bool youtubeavailable; //youtube.com is available
        
        public static bool showdigestnotifier;
        public static bool shownewmailnotifier;
        public static bool showuninstallreleaseprogress;

        /// <summary>
        /// Hands the URL to the Windows shell with the open verb, so its registered handler opens
        /// it, such as a browser for http links or the mail client for mailto: addresses;
        /// exceptions are logged and not rethrown.
        /// </summary>
        public static void OpenLink(string url)
        {
            try
            {
                Shell32.ShellExecute(0, "open", url, String.Empty, String.Empty, Shell32.ShowWindowCommands.Show);
            }
            catch (System.Exception ex)
            {
                Logger.Log(ex);
            }
        }
    }
}
