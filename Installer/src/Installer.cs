/*
 * Command-line helper for an Outlook add-in. Main reads the add-in's folders from the current
 * user's registry, loads settings from a SQLite database and dispatches on its first argument to
 * install, uninstall, release or check. Install copies the database between the settings and
 * install folders, records a first-run time window, changes several Outlook preferences and
 * extends the user PATH. Uninstall restores saved Outlook preferences, runs the registered
 * uninstallers silently, then deletes matching cache folders and files under the user's Apps and
 * assembly folders. Release opens Outlook through COM, builds digest folders for every inbox and
 * its subfolders, and hands each stored digest with emails to a Worker thread before quitting
 * Outlook. The static lists and Global fields carry state between these steps, so Main must set
 * them up before any command runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PrinoRia;
using Microsoft.Office.Interop;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Net.Mail;

using System.Data;
using System.Data.SQLite;
using System.Security.Cryptography;

using System.Xml;
using System.Threading;

/// <summary>
/// Every member is static. Most methods catch and log their own exceptions, so a failed step
/// normally lets the caller go on with the next one rather than ending the program.
/// </summary>
public class Installer
{
    /// <summary>
    /// Client data that ParseClientInfo reads from the activation server's XML. The error field
    /// stays 0 unless an error element supplies a numeric code, and c2 treats the codes 221 and 223
    /// as a refused activation.
    /// </summary>
    private struct ClientInfo
    {
        public string Firstname;
        public string LastName;
        public string Email;
        public string Company;
        public int ProductID;
        public int error;
        public string errordescription;
        public Subscription subscription;

    }

    /// <summary>
    /// Subscription part of ClientInfo. The key and quantity are kept as text. When the XML's stop
    /// element is empty, stop is set to start plus 90 days.
    /// </summary>
    private struct Subscription
    {
        public int id;
        public string key;
        public string keyversion;
        public string quantity;
        public DateTime start;
        public DateTime stop;

    }

    /// <summary>
    /// File names matched, ignoring case, as suffixes of the paths found in assembly info files.
    /// Main fills this list and FileInProductFilesList reads it.
    /// </summary>
    public static List<string> productFilesList;
    /// <summary>
    /// Existing "Apps" folders under roaming AppData, local AppData and the parent of local
    /// AppData, as found by GetAppsDirs. The manifest scan and the folder deletion both start from
    /// here.
    /// </summary>
    public static List<string> appsDirectories;
    /// <summary>
    /// Existing "assembly" folders under roaming and local AppData, as found by GetAssemblyDirs.
    /// They are scanned for assembly info files.
    /// </summary>
    public static List<string> assemblyDirectories;
    /// <summary>
    /// Paths of __AssemblyInfo__.ini files that reference a product file. One ini can appear more
    /// than once when several of its entries match.
    /// </summary>
    public static List<string> assembliesList;
    /// <summary>
    /// Identity strings taken from assembly info files and from manifest publicKeyToken attributes.
    /// Every folder under an Apps directory whose name contains one of these strings is marked for
    /// deletion.
    /// </summary>
    public static List<string> identitiesList;
    /// <summary>
    /// Manifest files that yielded an identity. PrepareFilesListToDelete turns them into file
    /// deletions.
    /// </summary>
    public static List<string> manifestsList;
    /// <summary>
    /// Folders that RemoveAddinCache deletes recursively. Each entry ends with a backslash and
    /// appears only once, compared exactly, including case.
    /// </summary>
    public static List<string> directoriesToDelete;
    /// <summary>
    /// Files that RemoveAddinCache deletes after the folders. These lists are created only in Main,
    /// and every method that fills or reads them assumes they exist.
    /// </summary>
    public static List<string> filesToDelete;
    

    /// <summary>
    /// Treats its argument as milliseconds rather than .NET ticks and formats it as
    /// hours:minutes:seconds. Hours are not wrapped at 24, and seconds keep up to three decimals
    /// with no zero padding. For example, 3723500 gives hours 1.03, cast to 1; minutes 62.06 % 60,
    /// cast to 2; seconds 3723.5 % 60 = 3.5. The result is "01:02:3.5". It returns "" only if the
    /// formatting throws.
    /// </summary>
    public static string GetTimeFromTicks(long ticks)
    {
        string s = "";

        try
        {
            // The modulo keeps minutes and seconds below 60 while hours take the whole quotient.
            // The (long) casts below truncate rather than round, so 59.9 minutes shows as 59.
            double minutes = ticks / 1000.0d / 60.0d % 60.0d;
            double seconds = ticks / 1000.0d % 60.0d;
            double hours = ticks / 1000.0d / 60.0d / 60.0d;

            s = string.Format("{0:00}:{1:00}:{2:0.###}", (long ) hours, (long ) minutes, seconds);

        }
        catch (Exception e)
        {
            Logger.Log(e);
        }

        return s;
    }

    /// <summary>
    /// Adds unixTime seconds to the Unix epoch with DateTimeKind.Unspecified and makes no time zone
    /// conversion. For example, 86400 gives exactly one day after the epoch, and negative values go
    /// before it.
    /// </summary>
    public static DateTime FromUnixTime(long unixTime)
    {
        // Now is only a fallback in case the epoch constructor throws. In that case the result
        // would be Now plus the seconds.
        DateTime dt = DateTime.Now;
        try
        {
            dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }

        return dt.AddSeconds(unixTime);
    }

    /// <summary>
    /// Whole seconds between date and the Unix epoch, rounded down by Math.Floor. So 90.7 seconds
    /// after the epoch gives 90, and 0.5 seconds before it gives -1. The argument's Kind is
    /// ignored. Callers here pass DateTime.Now or parsed dates, so the numbers follow that clock
    /// rather than UTC. It returns 0 if the subtraction throws.
    /// </summary>
    public static long ToUnixTime(DateTime date)
    {
        long timestamp = 0;
        try
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            timestamp = (long)Math.Floor((date - epoch).TotalSeconds);
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }

        return timestamp;
    }


    /// <summary>
    /// Appends every row of tblSettings to Global.Settings, which must already exist; Main creates
    /// it first. Calling this twice duplicates the entries. Column 0 is the id, column 1 the name
    /// and column 2 the optional value; a NULL value leaves Value unset. Any failure, including a
    /// missing or unreadable database, is shown in a message box instead of being logged.
    /// </summary>
    public static void LoadSettings(string Filename)
    {
        try
        {
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + Filename + ";Version=3;New=False;Compress=False;");
            conn.Open();

            // The using disposes the connection when the block ends, including when Read or a Get
            // call throws partway through the rows.
            using (conn)
            if (conn.State == ConnectionState.Open)
            {
                using(SQLiteCommand command = conn.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM [tblSettings];";

                    // GetInt32 and GetString throw when a column holds another type. The whole
                    // load then stops at that row, and the rows read so far stay in
                    // Global.Settings.
                    SQLiteDataReader reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        SettingItem item = new SettingItem();
                        item.ID = reader.GetInt32(0);
                        item.Name = reader.GetString(1);

                        if (!reader.IsDBNull(2))
                        {
                            item.Value = reader.GetString(2);
                        }

                        Global.Settings.Add(item);
                    }

                    reader.Close();

                    command.CommandText = "SELECT * FROM [tblRules];";
                }

                conn.Close();
            }

            // Set FirstUsedTime

            if (GetSetting("firstusedtime") == "")
            {
                // Reached when GetSetting returns "", which means the name is absent or its value
                // is the empty string. SetSetting changes only an existing entry, so nothing is
                // stored when tblSettings has no firstusedtime row. Its save goes to prinoria.db
                // in Global.workFolder, which need not be Filename.
                long ft = Installer.ToUnixTime (DateTime.Now);
                Installer.SetSetting("firstusedtime", ft.ToString() );
            }


        }
        catch (Exception e)
        {
            MessageBox.Show("Cannot connect to SQLite database: " + e + "");
        }
    }

    /// <summary>
    /// Writes each in-memory setting's value back to its row by id, all inside one transaction.
    /// Rows are only updated, never inserted, so a setting whose id is not in the table is skipped
    /// without notice. A null Value is stored as "". An update that throws is logged, the loop
    /// continues, and the commit still covers the updates that succeeded.
    /// </summary>
    public static void SaveSettings(string Filename)
    {
        try
        {
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + Filename + ";Version=3;New=False;Compress=False;");
            conn.Open();

            if (conn.State == ConnectionState.Open)
            {
                using (SQLiteTransaction t = conn.BeginTransaction())
                {
                    // A new command per setting, disposed after each use, so parameters added for
                    // one item never carry over to the next.
                    for (int i = 0; i < Global.Settings.Count; i++)
                    {
                        using (SQLiteCommand command = conn.CreateCommand())
                        {
                            try
                            {
                                string sql = "UPDATE [tblSettings] SET ";

                                sql += "value = @value ";
                                sql += "WHERE id = @id;";

                                command.CommandText = sql;
                                command.Parameters.AddWithValue("@value", Global.Settings[i].Value ?? "");
                                command.Parameters.AddWithValue("@id", Global.Settings[i].ID);

                                command.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                Logger.Log(e);
                            }
                        }
                    }

                    // Without this commit, disposing the transaction would roll back every update
                    // made in the loop.
                    t.Commit();
                }

                conn.Close();

            }


        }
        catch (Exception e)
        {
            MessageBox.Show("Cannot connect to SQLite database: " + e + "");
        }
    }

    /// <summary>
    /// Case-sensitive linear search by name through Global.Settings. It returns the first match's
    /// value, which can be unset when the row held NULL. It returns "" when no name matches, so
    /// callers cannot tell a missing setting from an empty one.
    /// </summary>
    public static String GetSetting(String name)
    {
        for (int i = 0; i < Global.Settings.Count; i++)
        {
            if (Global.Settings[i].Name.Equals(name))
            {
                return Global.Settings[i].Value;
            }
        }

        return "";
    }

    /// <summary>
    /// Changes the first entry with the given name and at once saves all settings to prinoria.db in
    /// Global.workFolder. Every call therefore costs a full write of the settings table. An unknown
    /// name does nothing, and nothing is saved.
    /// </summary>
    public static void SetSetting(String name, String value)
    {
        for (int i = 0; i < Global.Settings.Count; i++)
        {
            if (Global.Settings[i].Name.Equals(name))
            {
                // The new SettingItem is replaced on the next line. The element is copied out,
                // changed and assigned back, so the list holds the new value before the save reads
                // it.
                SettingItem item = new SettingItem();
                item = Global.Settings[i];
                item.Value = value;
                Global.Settings[i] = item;
                Installer.SaveSettings(Global.workFolder + "prinoria.db");
                break;
            }
        }
    }

   

    /// <summary>
    /// Runs the uninstall in phases. It collects the uninstall commands of per-user Uninstall
    /// entries whose DisplayName matches a fixed name, runs each silently and waits for it, then
    /// builds the cache-cleanup lists and deletes what they name. Each phase catches its own
    /// exceptions, so a failure in one does not stop the next. The static lists must already have
    /// been created by Main, or the logging loops throw.
    /// </summary>
    private static void RemoveAddin()
    {

        List<String> uninstallerList = new List<string>();

        String uninstallkey = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        String outlookaddinskey = "Software\\Microsoft\\Office\\Outlook\\Addins";
        
        RegistryKey localkey = Registry.CurrentUser;

        RegistryKey uninstallKeyRegistry;
        RegistryKey appKey;
        RegistryKey inner;

        try
        {
            // OpenSubKey returns null when the key is absent. The enumeration is then skipped, and
            // no uninstaller runs.
            uninstallKeyRegistry = localkey.OpenSubKey(uninstallkey);

            if (uninstallKeyRegistry != null)
            {

                foreach (string keyName in uninstallKeyRegistry.GetSubKeyNames())
                {
                    appKey = uninstallKeyRegistry.OpenSubKey(keyName);

                    if (appKey != null)
                    {

                        foreach (string value in appKey.GetValueNames())
                        {
                            // Value names are compared upper-cased, so any spelling of DisplayName
                            // matches. The data must equal the fixed name exactly after
                            // upper-casing; containing it is not enough.
                            if (value.ToUpper().Equals("DISPLAYNAME"))
                            {
                                String valueData = (String)appKey.GetValue(value);

                                if (valueData.ToUpper().Equals("PRINORIA"))
                                {
                                    // An entry without an UninstallString adds null. ToLower then
                                    // throws for that entry below, and the exception is logged
                                    // without affecting the others.
                                    String uninstallString = (String)appKey.GetValue("UninstallString");

                                    uninstallerList.Add(uninstallString);
                                }
                            }
                            
                        }

                        appKey.Close();
                    }
                    
                }

                uninstallKeyRegistry.Close();
            }

        }
        catch (Exception e)
        {
            Logger.Log(e);
        }

        foreach (String unistr in uninstallerList)
        {
            try
            {
                int index = -1;
                string fileName = "";
                string param = "";

                index = unistr.ToLower ().IndexOf("/uninstall");
                if (index > 0)
                {
                    fileName = "\"" + unistr.Substring (0, index).Trim() + "\"";
                    param = "\"" + unistr.Substring (index+11).Trim() + "\"";

                    if (fileName.Length > 0 && param.Length > 0)
                    {
                        System.Diagnostics.Process unProcess = new System.Diagnostics.Process();
                        unProcess.StartInfo.FileName = fileName;
                        unProcess.StartInfo.Arguments = " /Silent /U " + param;
                        Logger.Log("Addin uninstaller command line: " + fileName + " /Silent /U " + param);
                        unProcess.Start();
                        // WaitForExit runs the uninstallers one after another. The cache cleanup
                        // below begins only after the last of them has exited.
                        unProcess.WaitForExit();
                    }
                    else
                    {
                        Logger.Log("Uninstaller command line not found");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        try
        {
            List<String> regKeysList = new List<string>();

            uninstallKeyRegistry = localkey.OpenSubKey(outlookaddinskey);

            if (uninstallKeyRegistry != null)
            {

                foreach (string keyName in uninstallKeyRegistry.GetSubKeyNames())
                {

                    inner = uninstallKeyRegistry.OpenSubKey(keyName);

                    if (inner != null)
                    {

                        regKeysList.Add(inner.Name.ToLower());
                        inner.Close();
                    }
                }

                uninstallKeyRegistry.Close();
            }

        }
        catch (Exception e)
        {
            Logger.Log(e);
        }

        // The order matters. The Apps and assembly folders must be known before files are scanned.
        // Identities, manifests and assembly files must be collected before the folder and file
        // lists are built from them.
        try
        {
            GetAppsDirs();
            GetAssemblyDirs();
            GetAssembliesList();
            GetManifestsList();
            PrepareFoldersListToDelete();
            PrepareFilesListToDelete();
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }

        // The full plan is logged before RemoveAddinCache acts on it, so the log shows what was
        // targeted even when a deletion later fails.
        foreach(string dir in appsDirectories)
        {
            Logger.Log("Apps dir: " + dir);
        }
        foreach (string dir in assemblyDirectories)
        {
            Logger.Log("Assemblies dir: " + dir);
        }
        foreach (string assembly in assembliesList)
        {
            Logger.Log("Assembly: " + assembly);
        }
        foreach (string identity in identitiesList)
        {
            Logger.Log("Identity: " + identity);
        }
        foreach (string manifest in manifestsList)
        {
            Logger.Log("manifest: " + manifest);
        }
        foreach (string dir in directoriesToDelete)
        {
            Logger.Log("Delete folder: " + dir);
        }
        foreach (string file in filesToDelete)
        {
            Logger.Log("Delete file: " + file);
        }

        // Deletion runs even if list building failed partway, acting on whatever the lists hold by
        // then.
        RemoveAddinCache();
    }

    /// <summary>
    /// Wraps RemoveAddin. The completion message is logged only when RemoveAddin returns without
    /// throwing.
    /// </summary>
    private static void uninstall()
    {
        try
        {
            RemoveAddin();
            Logger.Log("Uninstall process completed");
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }


    /// <summary>
    /// Sets the PlaySound DWORD under Preferences for the first Office version, in the order 11.0,
    /// 12.0, 14.0, 15.0, whose key already exists. Later versions are left alone once one is found,
    /// and nothing is written when none exists. OpenSubKey opens read-only, so an existing key is
    /// reopened with CreateSubKey, which returns it writable.
    /// </summary>
    private static void SetPlaySound(int value)
    {
        try
        {
            RegistryKey outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\11.0\\Outlook\\Preferences");

            if (outlookKey != null)
            {
                outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\11.0\\Outlook\\Preferences");
            }

            if (outlookKey == null)
            {
                outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Preferences");

                if (outlookKey != null)
                {
                    outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Preferences");
                }
            }

            if (outlookKey == null)
            {
                outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\14.0\\Outlook\\Preferences");

                if (outlookKey != null)
                {
                    outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\14.0\\Outlook\\Preferences");
                }
            }

            if (outlookKey == null)
            {
                outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\15.0\\Outlook\\Preferences");

                if (outlookKey != null)
                {
                    outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\15.0\\Outlook\\Preferences");
                }
            }

            if (outlookKey != null)
            {
                // The (int) cast throws if PlaySound exists with a non-integer type. The exception
                // is logged and no value is written.
                int ival = (int)outlookKey.GetValue("PlaySound", -1);

                if (ival == -1)
                {
                    outlookKey.SetValue("PlaySound", value, RegistryValueKind.DWord);
                }
                else
                {
                    outlookKey.SetValue("PlaySound", value, RegistryValueKind.DWord);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }

    /// <summary>
    /// Uses the same version search as SetPlaySound and writes the ShowEnvelope DWORD to the first
    /// Office version whose Preferences key exists. Once a key is found, the value is written
    /// whether or not it existed before. A missing key for every version leaves the registry
    /// unchanged.
    /// </summary>
    private static void SetShowEnvelope(int value)
    {
        try
        {
            RegistryKey outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\11.0\\Outlook\\Preferences");

            if (outlookKey != null)
            {
                outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\11.0\\Outlook\\Preferences");
            }

            if (outlookKey == null)
            {
                outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Preferences");

                if (outlookKey != null)
                {
                    outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Preferences");
                }
            }

            if (outlookKey == null)
            {
                outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\14.0\\Outlook\\Preferences");

                if (outlookKey != null)
                {
                    outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\14.0\\Outlook\\Preferences");
                }
            }

            if (outlookKey == null)
            {
                outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\15.0\\Outlook\\Preferences");

                if (outlookKey != null)
                {
                    outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\15.0\\Outlook\\Preferences");
                }
            }

            if (outlookKey != null)
            {
                int ival = (int)outlookKey.GetValue("PlaySound", -1);

                if (ival == -1)
                {
                    outlookKey.SetValue("ShowEnvelope", value, RegistryValueKind.DWord);
                }
                else
                {
                    outlookKey.SetValue("ShowEnvelope", value, RegistryValueKind.DWord);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }


    /// <summary>
    /// Writes the WarnDelete DWORD under Options\General for the first existing Office version, in
    /// the order 11.0, 12.0, 14.0, 15.0. Version 12.0 gets an extra step. When its Options key
    /// exists but General does not, General is created and then reopened for writing.
    /// </summary>
    private static void SetWarnDelete(int value)
    {
        try
        {
            RegistryKey outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\11.0\\Outlook\\Options\\General");

            if (outlookKey != null)
            {
                outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\11.0\\Outlook\\Options\\General");
            }

            if (outlookKey == null)
            {
                outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Options\\General");

                if (outlookKey != null)
                {
                    outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Options\\General");
                }
            }

            if (outlookKey == null)
            {
                // Reached only when neither an 11.0 key nor a 12.0 General key was found. Creating
                // General here stops the later 14.0 and 15.0 checks from running, since outlookKey
                // is no longer null.
                outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Options\\");
                if (outlookKey != null)
                {
                    outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Options\\");
                    outlookKey.CreateSubKey("General");
                    outlookKey.Close();

                    outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Options\\General");

                    if (outlookKey != null)
                    {
                        outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Options\\General");
                    }
                }
            }
        
            if (outlookKey == null)
            {
                outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\14.0\\Outlook\\Options\\General");

                if (outlookKey != null)
                {
                    outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\14.0\\Outlook\\Options\\General");
                }
            }

            if (outlookKey == null)
            {
                outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\15.0\\Outlook\\Options\\General");

                if (outlookKey != null)
                {
                    outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\15.0\\Outlook\\Options\\General");
                }
            }

            // A WarnDelete value stored as a non-integer makes the cast throw. The exception is
            // logged and the value stays as it was.
            if (outlookKey != null)
            {
                int ival = (int)outlookKey.GetValue("WarnDelete", -1);

                if (ival == -1)
                {
                    outlookKey.SetValue("WarnDelete", value, RegistryValueKind.DWord);
                }
                else
                {
                    outlookKey.SetValue("WarnDelete", value, RegistryValueKind.DWord);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }


    /// <summary>
    /// Sets EnablePurgeOnSwitch on each account of the default Windows Messaging profile that has
    /// an "IMAP Port" value, leaving other accounts untouched. The profile name comes from
    /// DefaultProfile under the Profiles key, and the accounts are the subkeys of a fixed subkey
    /// name inside that profile. CreateSubKey is used throughout, so keys open writable and any
    /// missing key on these paths is created.
    /// </summary>
    private static void SetPurgeOnSwitchFolder ( int value)
    {
        string profilesKey = "Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows Messaging Subsystem\\Profiles";
        string profileName = "";
        string accountsSubkey = "9375CFF0413111d3B88A00104B2A6676";
        List<String> subkeys = new List<string>();

        try
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(profilesKey);

            if ( key != null )
            {
                // A missing DefaultProfile returns null and ends the method without changes.
                profileName = (string)key.GetValue("DefaultProfile", null);

                if (profileName != null)
                {
                    profilesKey = profilesKey + "\\" + profileName + "\\" + accountsSubkey;

                    key = Registry.CurrentUser.CreateSubKey(profilesKey);
                    if (key != null)
                    {
                        // The full paths are gathered before the loop because key is reassigned
                        // inside it.
                        foreach (string subkeyName in key.GetSubKeyNames())
                        {
                            subkeys.Add(profilesKey + "\\" + subkeyName);
                        }

                        foreach (String subkeyString in subkeys)
                        {
                            key = Registry.CurrentUser.CreateSubKey(subkeyString);

                            object imapPort = key.GetValue("IMAP Port", null);

                            if (imapPort != null)
                            {
                                key.SetValue("EnablePurgeOnSwitch", value, RegistryValueKind.DWord);
                            }
                        }
                    }
                    
                }
            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }

    
    /// <summary>
    /// Appends the add-in's install Path from the current user's registry to the user-level PATH,
    /// separated by ";". There is no check for an existing entry, so each run adds the path again.
    /// When the user PATH is unset, the result starts with ";". Only the stored user variable
    /// changes, not this process's own environment.
    /// </summary>
    private static void AddFTBridgePathToEnv()
    {
        try
        {
            Microsoft.Win32.RegistryKey key;
            key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Fenrorex\\PrinoRia");

            if (key != null)
            {
                String path = (string)key.GetValue("Path");

                if (path != null)
                {
                    String CurrentVal = System.Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.User);
                    String NewVal = CurrentVal + ";" + path;
                    System.Environment.SetEnvironmentVariable("Path", NewVal, EnvironmentVariableTarget.User);
                }

            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }

    /// <summary>
    /// Reads SettingsPath and Path from the add-in's registry key, makes sure both folders hold
    /// prinoria.db by copying it from whichever has it, then calls c1 to record the first-run
    /// window. An existing database is never overwritten. A failure in this step skips c1, but
    /// "Install process completed" is still logged.
    /// </summary>
    private static void install()
    {
        try
        {
            try
            {
                
                string settingsPath = "";
                string installPath = "";
                Microsoft.Win32.RegistryKey key;

                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Fenrorex\\prinoRia");

                try
                {
                    if (key != null)
                    {
                        settingsPath = (string)key.GetValue("SettingsPath");
                        installPath = (string)key.GetValue("Path");

                        key.Close();
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }

                Global.digester = null;
                System.Threading.Thread.Sleep(100);
                // Directory.Exists is false for an empty or null path, so without SettingsPath
                // nothing is copied. A missing or empty Path with an existing settings folder
                // makes the index below throw. The inner handler then logs the error, and c1 does
                // not run.
                if (Directory.Exists(settingsPath))
                {
                    if (settingsPath[settingsPath.Length - 1] != '\\')
                    {
                        settingsPath += "\\";
                    }

                    if (installPath[installPath.Length - 1] != '\\')
                    {
                        installPath += "\\";
                    }

                    // Copy direction: the file goes from settings to install when only the
                    // settings folder has it, and from install to settings when only the install
                    // folder has it. Nothing is copied when both folders or neither folder holds
                    // it.
                    if (File.Exists(settingsPath + "prinoria.db"))
                    {
                        if (!File.Exists(installPath + "prinoria.db"))
                        {
                            File.Copy(settingsPath + "prinoria.db", installPath + "prinoria.db");
                        }

                    }
                    else
                        if (File.Exists(installPath + "prinoria.db"))
                        {
                            File.Copy(installPath + "prinoria.db", settingsPath + "prinoria.db");
                        }
                }
                
                // c1 writes only when its registry values are empty, so running install again
                // keeps the first window.
                c1();
            }
            catch (Exception e)
            {
                Logger.LogError(e.Message);
            }
            Logger.Log("Install process completed");
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }

    /// <summary>
    /// Runs the given SQL text, trimmed and followed by ";", on Global.ConnectionString inside one
    /// transaction, and logs the exact text. The text runs as given, so it can contain several
    /// statements. Any exception is logged, and the uncommitted transaction is rolled back when it
    /// is disposed.
    /// </summary>
    public static void ExecuteQuery(String query)
    {
        try
        {
            using (SQLiteConnection connection = new SQLiteConnection(Global.ConnectionString))
            {
                if (connection == null)
                {
                    return;
                }

                connection.Open();

                using (SQLiteTransaction t = connection.BeginTransaction())
                {
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        // A new command's CommandText starts empty, so the final text is just the
                        // trimmed query plus ";". For example, "DELETE FROM t " becomes "DELETE
                        // FROM t;".
                        command.CommandText = command.CommandText + query.Trim() + ";";
                        Logger.Log("Query: " + command.CommandText);
                        command.ExecuteNonQuery();
                    }


                    t.Commit();
                }

                connection.Close();
            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }

    /// <summary>
    /// Releases held digests. It opens Outlook through COM, builds Global.digestFolders, loads the
    /// digests from prinoria.db and runs one Worker thread per digest that has emails, showing
    /// progress. It then quits Outlook and releases the COM objects. Folder building runs only when
    /// prinoria.db exists in Global.workFolder, and the release part relies on the Global.digester
    /// created there. Global.localizer must already be set, since digest folders are found by its
    /// localized name.
    /// </summary>
    private static void release()
    {
        Outlook.NameSpace l_ns = null;
        ProgressForm pf = new ProgressForm();
        Outlook.MAPIFolder inbox = null;

        try
        {
            Global.olApp = null;
            Global.ns = null;

            // Global.ns is handed to each Worker through SetNamespace, so this Outlook instance
            // must stay open until every worker thread has stopped.
            Global.olApp = new Outlook.Application();
            Global.ns = Global.olApp.GetNamespace("MAPI");

            if (File.Exists(Global.workFolder + "prinoria.db"))
            {
                Global.digestFolders = new List<DigestFolder>();


                l_ns = Global.olApp.Application.GetNamespace("MAPI");

                try
                {
                    // If the default inbox cannot be read, inbox stays null. The EntryID read
                    // below then throws, which ends the folder step in the outer handler.
                    inbox = Global.olApp.Application.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }

                Outlook.MAPIFolder digestFolder = null;

                // An existing digest folder is looked for first, and one is created only if none
                // is found, so repeated runs reuse the same folder.
                digestFolder = GetDigestFolder(inbox);
                if (digestFolder == null)
                {
                    digestFolder = CreateDigestFolder(inbox);
                }

                // The default inbox entry is added without the duplicate check. When the store
                // loop below meets that inbox again, DigestFolderExists keeps it from being added
                // twice.
                DigestFolder d1 = new DigestFolder();
                d1.ID = (digestFolder != null) ? digestFolder.EntryID : null;
                d1.ParentID = inbox.EntryID;
                d1.Folder = digestFolder;
                d1.Inbox = inbox;
                d1.General = true;

                if (d1.Folder != null)
                {
                    Global.digestFolders.Add(d1);
                }

                // Only the top-level folders of each store are checked. A folder counts as an
                // inbox when its upper-cased name matches the default inbox's name, "INBOX" or a
                // fixed Cyrillic name.
                foreach (Outlook.MAPIFolder storeFolder in l_ns.Folders)
                {
                    foreach (Outlook.MAPIFolder folder in storeFolder.Folders)
                    {
                        bool isInbox = false;

                        if (folder.Name.ToUpper().Equals(inbox.Name.ToUpper()))
                        {
                            isInbox = true;
                        }
                        else
                            if (folder.Name.ToUpper().Equals("INBOX"))
                            {
                                isInbox = true;
                            }
                            else
                                if (folder.Name.ToUpper().Equals("ВХОДЯЩИЕ"))
                                {
                                    isInbox = true;
                                }

                        if (isInbox == true)
                        {
                            // Inbox digest folder

                            #region general

                            digestFolder = GetDigestFolder(folder);
                            if (digestFolder == null)
                            {
                                digestFolder = CreateDigestFolder(folder);
                            }

                            DigestFolder dd = new DigestFolder();
                            dd.ID = (digestFolder != null) ? digestFolder.EntryID : null;
                            dd.ParentID = folder.EntryID;
                            dd.Folder = digestFolder;
                            dd.Inbox = folder;
                            dd.General = true;

                            if (dd.Folder != null && DigestFolderExists(dd.Folder.EntryID, dd.Inbox.EntryID) == false)
                            {
                                try
                                {
                                    Global.digestFolders.Add(dd);
                                }
                                catch (Exception e)
                                {
                                    Logger.Log(e);
                                }
                            }

                            #endregion general
                        }
                    }
                }

                    // Count is re-read on every pass, so entries appended inside the loop are
                    // visited too. This walks every subfolder of every inbox to any depth. Each
                    // subfolder not named "Digests" gets a non-general entry that shares its
                    // parent entry's digest folder and ID, with the subfolder as its Inbox.
                    for (int i = 0; i < Global.digestFolders.Count; i++)
                    {
                        try
                        {
                            foreach (Object subFolder in Global.digestFolders[i].Inbox.Folders)
                            {
                                try
                                {
                                    if (subFolder is Outlook.MAPIFolder)
                                    {
                                        Outlook.MAPIFolder subOutlookFolder = (Outlook.MAPIFolder)subFolder;

                                        if (subOutlookFolder.Name.Equals("Digests") == false)
                                        {
                                            #region subfolders

                                            DigestFolder d3 = new DigestFolder();
                                            d3.ID = Global.digestFolders[i].Folder.EntryID;
                                            d3.ParentID = subOutlookFolder.EntryID;
                                            d3.Folder = Global.digestFolders[i].Folder; ;
                                            d3.Inbox = subOutlookFolder;
                                            d3.General = false;

                                            Global.digestFolders.Add(d3);

                                            #endregion subfolders
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.Log(e);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Log(e);
                        }
                    }

                    Logger.Log("Digest folders: " + Global.digestFolders.Count);

                    // This loop only logs. An entry whose Folder or Inbox is null throws here, and
                    // only that entry's lines are skipped.
                    for (int i = 0; i < Global.digestFolders.Count; i++)
                    {
                        try
                        {
                            Logger.Log("Digestid: " + Global.digestFolders[i].ParentID);
                            Logger.Log("Digest folder: " + Global.digestFolders[i].Folder.FullFolderPath.ToString());
                            Logger.Log("Inbox folder: " + Global.digestFolders[i].Inbox.FullFolderPath.ToString());
                        }
                        catch (Exception e)
                        {
                            Logger.Log(e);
                        }
                    }

                    // The digester reads the same database file whose presence enabled this block.
                    Global.digester = new Digester(Global.workFolder + "prinoria.db");

                    try
                    {
                        // These flags come from the settings Main loaded, and a flag is on only
                        // when its value is exactly "1". VerboseLogging is set only to true here,
                        // never back to false.
                        if (Installer.GetSetting("verboselogging") == "1")
                        {
                            Global.VerboseLogging = true;
                        }

                        Global.HandleInboxSubfolders = false;
                        if (Installer.GetSetting("handleinboxsubfolders") == "1")
                        {
                            Global.HandleInboxSubfolders = true;
                        }

                        Global.SendDigest = false;
                        if ( Installer.GetSetting("senddigest") == "1")
                        {
                            Global.SendDigest = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Log(e);
                    }

                    try
                    {
                        RegistryKey outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Fenrorex\\PrinoRia");

                        if (outlookKey != null)
                        {
                            // A missing ShowUninstallReleaseProgress value counts as 0, and the
                            // form then keeps its own window state. A non-DWORD value makes the
                            // cast throw, which is logged.
                            int ival = (int)outlookKey.GetValue("ShowUninstallReleaseProgress", 0);

                            Global.showuninstallreleaseprogress = (ival == 1) ? true : false;

                            outlookKey.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Log(e);
                    }

                    Global.digester.LoadDigests();

                    Logger.Log("Digests count: " + Global.digester.Digests.Count);
            }

        }
        catch (Exception e)
        {
            Logger.Log(e);
        }

        {
            // This block runs even when the folder step failed. Any exception in it, including one
            // from an unset Global.digester, jumps to the final handler, past the shutdown steps
            // below.
            try
            {
                using (pf)
                {
                    // The email total decides only whether the form is shown. The bar moves one
                    // step per digest, and its maximum is the digest count plus one. For example,
                    // with 3 digests the maximum is 4 and the value ends at 3.
                    int ctr = 0;
                    foreach (DigestItem di in Global.digester.Digests)
                    {
                        if (di.Emails != null)
                        {
                            if (di.Emails.Count > 0)
                            {
                                ctr += di.Emails.Count;
                            }
                        }
                    }
                    if (ctr > 0)
                    {
                        pf.StatusLabel.Text = "Release all digests...";

                        pf.progressBar1.Visible = true;

                        pf.progressBar1.Value = 0;
                        pf.progressBar1.Maximum = Global.digester.Digests.Count + 1;

                        // Places the form two thirds of the way down the primary screen's working
                        // area and 25 pixels from its right edge. For example, a 1920 by 1080 area
                        // and a 300-pixel-wide form give Top 1080/3*2 = 720 and Left 1920 - 300 -
                        // 25 = 1595.
                        pf.Top = Screen.PrimaryScreen.WorkingArea.Height / 3 * 2;
                        pf.Left = Screen.PrimaryScreen.WorkingArea.Width - pf.Width - 25;

                        if (Global.showuninstallreleaseprogress == true)
                        {
                            pf.WindowState = FormWindowState.Normal;
                        }

                        pf.Show();
                    }
                    for (int i = 0; i < Global.digester.Digests.Count; i++)
                    {
                        try
                        {
                            DigestItem di = Global.digester.Digests[i];

                            // Emails.Count is read before the null check, so a digest with null
                            // Emails throws here and is logged. The bar still advances for it.
                            pf.StatusLabel.Text = "Release \"" + Global.digester.Digests[i].Name + "\" (" + Global.digester.Digests[i].Emails.Count + ")";

                            if (di.Emails != null)
                            {
                                if (di.Emails.Count > 0)
                                {
                                    // Each digest gets its own Worker and thread, but they run one
                                    // at a time. This thread waits for each worker to finish
                                    // before starting the next. The digest ID and namespace are
                                    // set on the worker before Start, so DoWork sees them.
                                    Worker worker = new PrinoRia.Worker();
                                    Thread thread = new Thread(new ThreadStart(worker.DoWork));
                                    worker.SetDigestID(di.ID);
                                    worker.SetNamespace(Global.ns);

                                    thread.Start();

                                    // The first loop waits until the thread has started or already
                                    // ended. The second polls every 50 ms and calls pf.Update so
                                    // the form repaints while this thread is otherwise blocked.
                                    do
                                    {
                                        System.Threading.Thread.Sleep(1);
                                    }
                                    while (!thread.IsAlive && thread.ThreadState != ThreadState.Stopped);

                                    while (thread.ThreadState != ThreadState.Stopped)
                                    {
                                        pf.Update();
                                        System.Threading.Thread.Sleep(50);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Log(e);
                        }

                        // Advances once per digest, whether or not the digest had emails or its
                        // release threw.
                        pf.progressBar1.Value += 1;
            
                    }

                    pf.StatusLabel.Text = "Closing MS Outlook...";

                    // Outlook is asked to quit before this process releases its COM references
                    // below.
                    Global.olApp.Quit();

                    try
                    {
                        Marshal.ReleaseComObject(Global.ns);
                        Marshal.ReleaseComObject(l_ns);
                        Marshal.ReleaseComObject(inbox);
                        Marshal.ReleaseComObject(Global.olApp);

                        Global.olApp = null;
                        Global.ns = null;
                        inbox = null;
                        l_ns = null;

                        // Each folder release has its own try, so one failure does not stop the
                        // rest. Writing df back stores the nulled fields before the list is
                        // cleared.
                        for (int i = 0; i < Global.digestFolders.Count; i++)
                        {
                            DigestFolder df = Global.digestFolders[i];

                            try
                            {
                                Marshal.ReleaseComObject(df.Folder);

                                df.Folder = null;
                            }
                            catch (Exception e)
                            {
                                Logger.Log(e);
                            }
                            try
                            {
                                Marshal.ReleaseComObject(df.Inbox);

                                df.Inbox = null;
                            }
                            catch (Exception e)
                            {
                                Logger.Log(e);
                            }

                            Global.digestFolders[i] = df;
                        }

                        Global.digestFolders.Clear();
                    }
                    catch (Exception e)
                    {
                        Logger.Log(e);
                    }

                    pf.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }
    }

    /// <summary>
    /// Finds the digest folder by its localized name with an exact, case-sensitive match. It
    /// searches parentfolder's direct subfolders first, then the direct subfolders of its store's
    /// root. Deeper folders are not searched. It returns null when neither level has the folder, or
    /// when parentfolder is null and both attempts throw and are logged.
    /// </summary>
    private static Outlook.MAPIFolder GetDigestFolder(Outlook.MAPIFolder parentfolder)
    {
        Outlook.MAPIFolder sfolder = null;
        
        try
        {
            foreach (Outlook.MAPIFolder folder in parentfolder.Folders)
            {
                if (folder.Name.Equals(Global.localizer.GetString("DigestFolderName")))
                {
                    sfolder = folder;
                    break;
                }
            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }

        if (sfolder == null)
        {
            try
            {
                Outlook.MAPIFolder root = parentfolder.Store.GetRootFolder();


                foreach (Outlook.MAPIFolder folder in root.Folders)
                {
                    if (folder.Name.Equals(Global.localizer.GetString("DigestFolderName")))
                    {
                        sfolder = folder;

                        break;
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        if (sfolder != null)
        {
            return sfolder;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Creates the localized digest folder under parentfolder, and falls back to the store's root
    /// folder when that fails. It returns null when both attempts fail. Every exception is logged
    /// rather than passed to the caller.
    /// </summary>
    private static Outlook.MAPIFolder CreateDigestFolder(Outlook.MAPIFolder parentfolder)
    {
        try
        {
            string foldername = Global.localizer.GetString("DigestFolderName");
            Outlook.MAPIFolder folder = null;
            try
            {
                folder = parentfolder.Folders.Add(foldername);
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }


            if (folder == null)
            {
                try
                {
                    Outlook.MAPIFolder root = parentfolder.Store.GetRootFolder();

                    if (root != null)
                    {

                        folder = root.Folders.Add(foldername);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }
        

            if (folder != null)
            {
                return folder;
            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }

        return null;
    }

    /// <summary>
    /// Returns true when any entry has both the given digest folder EntryID and the given inbox
    /// EntryID. It returns false for a null or empty list. Entries with a null Folder or Inbox are
    /// skipped, and an entry whose property access throws is logged and skipped.
    /// </summary>
    private static bool DigestFolderExists(String digestfolderid, string inboxfolderid)
    {
        if (Global.digestFolders == null)
        {
            return false;
        }

        if (Global.digestFolders.Count < 1)
        {
            return false;
        }

        for (int i = 0; i < Global.digestFolders.Count; i++)
        {
            try
            {
                if (Global.digestFolders[i].Folder != null &&
                   Global.digestFolders[i].Inbox != null)
                {
                    if (Global.digestFolders[i].Folder.EntryID.Equals(digestfolderid) &&
                       Global.digestFolders[i].Inbox.EntryID.Equals(inboxfolderid))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        return false;
    }

    /// <summary>
    /// Pull-parses the server's XML into a ClientInfo. Plain fields take the text of firstname,
    /// lastname, email and company elements wherever they occur, and a later element overwrites an
    /// earlier one. For error, product and subscription, ReadToFollowing moves forward to each
    /// named child, so the children must appear in the order read here. A missing child sends the
    /// reader to the end, leaving later fields empty. Malformed XML is logged, and the partly
    /// filled result is returned.
    /// </summary>
    private static ClientInfo ParseClientInfo(String source)
    {
        ClientInfo cif = new ClientInfo();
        cif.error = 0;

        try
        {

            XmlReader reader = XmlReader.Create(new StringReader(source));


            while ( reader.Read ())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "error")
                    {
                        reader.ReadToFollowing ( "code");
                        reader.MoveToContent();

                        String scode = reader.ReadString ();

                        // TryParse leaves 0 for a missing or non-numeric code, which cannot be
                        // told apart from having no error element.
                        Int32.TryParse(scode, out cif.error);

                        reader.ReadToFollowing ( "desc");
                        reader.MoveToContent();
                        cif.errordescription = reader.ReadString ();
                    }

                    if (reader.Name == "firstname")
                    {
                        cif.Firstname = reader.ReadString();
                    }
                    if (reader.Name == "lastname")
                    {
                        cif.LastName = reader.ReadString();
                    }
                    if (reader.Name == "email")
                    {
                        cif.Email = reader.ReadString();
                    }
                    if (reader.Name == "company")
                    {
                        cif.Company = reader.ReadString();
                    }

                    if (reader.Name == "product")
                    {
                        reader.ReadToFollowing ( "id");
                        reader.MoveToContent();

                        String sid =  reader.ReadString ();

                        // ProductID becomes 0 when the id is not a number, and c2 then compares
                        // "0" with the given code.
                        Int32.TryParse(sid, out cif.ProductID);
                    }

                    if (reader.Name == "subscription")
                    {
                        reader.ReadToFollowing("id");
                        reader.MoveToContent();

                        String sid = reader.ReadString();

                        Int32.TryParse(sid, out cif.subscription.id);

                        reader.ReadToFollowing("key");
                        reader.MoveToContent();
                        cif.subscription.key = reader.ReadString();

                        reader.ReadToFollowing("key_version");
                        reader.MoveToContent();
                        cif.subscription.keyversion = reader.ReadString();

                        reader.ReadToFollowing("quantity");
                        reader.MoveToContent();
                        cif.subscription.quantity = reader.ReadString();

                        reader.ReadToFollowing("start");
                        reader.MoveToContent();

                        String sstart = reader.ReadString();

                        // A start that fails to parse becomes DateTime.MinValue.
                        DateTime.TryParse(sstart, out cif.subscription.start);

                        reader.ReadToFollowing("stop");
                        reader.MoveToContent();

                        String sstop = reader.ReadString ();

                        // An empty stop gives a 90-day subscription counted from start. A stop
                        // that is present but cannot be parsed becomes DateTime.MinValue instead.
                        if (sstop != "")
                        {
                            DateTime.TryParse(sstop, out cif.subscription.stop);
                        }
                        else
                        {
                            cif.subscription.stop = cif.subscription.start.AddDays(90);
                        }

                    }
                }
            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }

        return cif;
    }

    /// <summary>
    /// Records a first-run window on first use by writing two encrypted Unix times to the add-in's
    /// key under the current user. "0xb0" holds now, "0xb1" holds now plus 15 days, and
    /// registeredto is written empty. Existing values are kept; the window is written only when
    /// both values are empty or cannot be read. The encryption key is a fixed prefix plus the
    /// Windows user name, so the stored strings depend on which user ran this.
    /// </summary>
    private static void c1()
    {
        String ov = "";
        String nv = "";

        String sn = Environment.UserName;
                

        String key = "PASSWORD_PLACEHOLDER-" + sn;

        String subkey = "Software\\Fenrorex\\PrinoRia\\";

        // Both times are taken before the registry read, using the clock handling described in
        // ToUnixTime.
        long timenov = ToUnixTime(DateTime.Now);
        long timenext = ToUnixTime(DateTime.Now.AddDays(15));


        try
        {
            RegistryKey localmachine = Registry.CurrentUser;
            RegistryKey configsubkey = localmachine.OpenSubKey(subkey);

            try
            {
                // When the key is missing, configsubkey is null and GetValue throws. The catch
                // leaves both strings "", so the values are created below.
                ov = (String)configsubkey.GetValue("0xb0", "");
                nv = (String)configsubkey.GetValue("0xb1", "");
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }

            if (ov == "" && nv == "")
            {
                ov = PrinoRiaAddIn.Encrypt(timenov.ToString(), key);
                nv = PrinoRiaAddIn.Encrypt(timenext.ToString(), key);

                try
                {
                    // CreateSubKey reopens the key writable, creating it when missing. The earlier
                    // handle came from OpenSubKey and is read-only.
                    configsubkey = localmachine.CreateSubKey(subkey);

                    if (configsubkey != null)
                    {
                        configsubkey.SetValue("0xb0", ov);
                        configsubkey.SetValue("0xb1", nv);
                        configsubkey.SetValue("registeredto", "");

                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }

    }

    /// <summary>
    /// Encrypts with the platform Rijndael under its defaults of CBC mode and PKCS7 padding, using
    /// the given key and IV. The output is padded to the next multiple of 16 bytes, always adding
    /// at least one byte. So 20 input bytes give 32, and exactly 32 give 48.
    /// </summary>
    public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
    {
        MemoryStream ms = new MemoryStream();
        Rijndael alg = Rijndael.Create();
        alg.Key = Key;
        alg.IV = IV;
        CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
        cs.Write(clearData, 0, clearData.Length);
        // Closing the CryptoStream writes the final padded block. Reading ms before this would
        // lose the last block. ToArray still works after the stream is closed.
        cs.Close();
        byte[] encryptedData = ms.ToArray();
        return encryptedData;
    }

    /// <summary>
    /// String wrapper around the byte Encrypt. It takes the UTF-16LE bytes of clearText, derives
    /// the key and IV from Password with PasswordDeriveBytes, and returns Base64. The first
    /// GetBytes(32) call supplies the key and the next GetBytes(16) the IV, so Decrypt must call
    /// them in the same order. For example, a 10-character string gives 20 bytes, 32 encrypted
    /// bytes and 44 Base64 characters. It returns "" on failure.
    /// </summary>
    public static string Encrypt(string clearText, string Password)
    {
        string es = "";
        try
        {
            byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[] {0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00});
            byte[] encryptedData = Encrypt(clearBytes,
                     pdb.GetBytes(32), pdb.GetBytes(16));
            es =  Convert.ToBase64String(encryptedData);
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }

        return es;
    }

    /// <summary>
    /// Reverses the byte Encrypt. A wrong key, wrong IV or truncated data normally fails the
    /// padding check when the stream closes, throwing a CryptographicException to the caller.
    /// </summary>
    public static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
    {
        MemoryStream ms = new MemoryStream();
        Rijndael alg = Rijndael.Create();
        alg.Key = Key;
        alg.IV = IV;
        CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(cipherData, 0, cipherData.Length);
        cs.Close();
        byte[] decryptedData = ms.ToArray();
        return decryptedData;
    }

    /// <summary>
    /// Returns "" on bad Base64 or a failed decryption, the same result as an empty plaintext.
    /// Password must match the one given to Encrypt.
    /// </summary>
    public static string Decrypt(string cipherText, string Password)
    {
        string decrypted = "";

        try
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[] {0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00});
            byte[] decryptedData = Decrypt(cipherBytes,
                pdb.GetBytes(32), pdb.GetBytes(16));
            decrypted = System.Text.Encoding.Unicode.GetString(decryptedData);
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }

        return decrypted;
    }

    /// <summary>
    /// Activation. It sends key and code through a bridge object built on the install folder and
    /// parses the returned XML. On acceptance it stores the subscription's encrypted start and stop
    /// Unix times, registeredto and an encrypted summary in the add-in's key, overwriting what c1
    /// wrote. Acceptance needs an error other than 221 or 223 and ProductID's decimal text equal to
    /// code. So a code of "042" never matches 42. Any other outcome only logs the error code and
    /// description.
    /// </summary>
    public static void c2( string key, string code)
    {
        

            try 
            {

                Logger.Log("Registration started");

                // The key itself is never logged; a non-empty key shows as "***".
                Logger.Log("Key: " + (string.IsNullOrEmpty(key) ? "" : "***"));
                Logger.Log("Product code: " + code);

                Logger.Log("Debug on: " + "yes");

        // FTBridge configuration
        FTBridge ftbridge = new FTBridge(Global.installfolder, key, code, 1);

        // task name "ActivationRequest"
        ftbridge.ActivationRequest();


        // this method will return server's response
        string result = ftbridge.GetXMLCertificate();


        // The full server response goes to the log, here and again on success.
        Logger.Log("Certificate: " + result);


            try
            {
                String sn = Environment.UserName;
                String key_ = "PASSWORD_PLACEHOLDER-" + sn;

                String subkey = "Software\\Fenrorex\\PrinoRia\\";

                // ParseClientInfo always returns a value and logs its own exceptions. A garbled
                // response therefore gives error 0 and ProductID 0, and it passes only if code is
                // "0".
                ClientInfo clientinfo = ParseClientInfo(result);

                if (clientinfo.error != 221 &&
                    clientinfo.error != 223 &&
                    clientinfo.ProductID.ToString().Equals(code) )
                {
                    try
                    {
                        String ov = "";
                        String nv = "";
                        String registeredto = "";

                        long timenov = ToUnixTime(clientinfo.subscription.start);
                        long timenext = ToUnixTime(clientinfo.subscription.stop);
                        // registeredto becomes "First Last". A null first name leaves just the
                        // last name, and a null last name leaves "First " with a trailing space.
                        if (clientinfo.Firstname != null)
                        {
                            registeredto += clientinfo.Firstname + " ";
                        }

                        if (clientinfo.LastName != null)
                        {
                            registeredto += clientinfo.LastName;
                        }
                        


                        // Uses the same key scheme and the same value names as c1, so these values
                        // take the place of the first-run window.
                        ov = PrinoRiaAddIn.Encrypt(timenov.ToString(), key_);
                        nv = PrinoRiaAddIn.Encrypt(timenext.ToString(), key_);

                        RegistryKey localmachine = Registry.CurrentUser;
                        
                        try
                        {
                            RegistryKey configsubkey = localmachine.CreateSubKey(subkey);

                            if (configsubkey != null)
                            {
                                configsubkey.SetValue("0xb0", ov);
                                configsubkey.SetValue("0xb1", nv);
                                configsubkey.SetValue("registeredto", registeredto );

                                Logger.Log("Certificate: " + result);
                                Logger.Log("Registration completed");

                                try
                                {
                                    // The summary lines are joined with "\n": name, email,
                                    // company, quantity and key, with null parts becoming empty
                                    // lines. The lines are encrypted with this class's own
                                    // Encrypt.
                                    string reg = "";
                                    reg += clientinfo.Firstname + " " + clientinfo.LastName + "\n";
                                    reg += clientinfo.Email + "\n";
                                    reg += clientinfo.Company + "\n";
                                    reg += clientinfo.subscription.quantity + "\n";
                                    reg += clientinfo.subscription.key + "\n";

                                    reg = Encrypt(reg, key_);

                                    configsubkey.SetValue("subscription", reg);
                                }
                                catch (Exception e)
                                {
                                    Logger.Log(e);
                                }

                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Log(e);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Log(e);
                    }
                }
                else
                {
                    Logger.Log("Registration failed. Error code: " + clientinfo.error.ToString () + " Description: " + clientinfo.errordescription );
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }



        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }

    /// <summary>
    /// Copies the NewmailDesktopAlerts, PlaySound and ShowEnvelope values saved under the add-in's
    /// key back into the first existing Office Preferences key, searched in the order 11.0, 12.0,
    /// 14.0, 15.0. A saved value that is missing counts as 1. If the add-in key itself is missing,
    /// all three stay -1 and nothing is restored. The values are ints, so SetValue stores them as
    /// DWORDs.
    /// </summary>
    private static void RestoreNotificationSettings()
    {
        try
        {
            int nmda = -1;
            int ps = -1;
            int se = -1;


            RegistryKey outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Fenrorex\\PrinoRia");

            if (outlookKey != null)
            {
                // The (int) casts throw if a value was stored as another type. The method then
                // ends after logging, with nothing restored.
                nmda = (int)outlookKey.GetValue("NewmailDesktopAlerts", 1);
                ps = (int)outlookKey.GetValue("PlaySound", 1);
                se = (int)outlookKey.GetValue("ShowEnvelope", 1);

                outlookKey.Close();
            }

            if ( nmda != -1 && ps != -1 && se != -1 ) 
            {
                outlookKey = null;
                outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\11.0\\Outlook\\Preferences");

                if (outlookKey != null)
                {
                    outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\11.0\\Outlook\\Preferences");
                }

                if (outlookKey == null)
                {
                    outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Preferences");

                    if (outlookKey != null)
                    {
                        outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Preferences");
                    }
                }

                if (outlookKey == null)
                {
                    outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\14.0\\Outlook\\Preferences");

                    if (outlookKey != null)
                    {
                        outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\14.0\\Outlook\\Preferences");
                    }
                }

                if (outlookKey == null)
                {
                    outlookKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\15.0\\Outlook\\Preferences");

                    if (outlookKey != null)
                    {
                        outlookKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\15.0\\Outlook\\Preferences");
                    }
                }

                if (outlookKey != null)
                {
                    outlookKey.SetValue("NewmailDesktopAlerts", nmda);
                    outlookKey.SetValue("PlaySound", ps);
                    outlookKey.SetValue("ShowEnvelope", se );

                    outlookKey.Close();
                }
            }

            
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }

    /// <summary>
    /// Adds the "Apps" subfolder of roaming AppData, of local AppData and of local AppData's parent
    /// to appsDirectories, but only each one that exists. Entries are appended, never replaced, so
    /// a second call duplicates them.
    /// </summary>
    private static void GetAppsDirs()
    {
        try
        {
            String appsPath1 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            if (appsPath1[appsPath1.Length - 1] != '\\')
            {
                appsPath1 += '\\';
            }

            String appsPath2 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

            // The parent is taken before a trailing backslash is added, because
            // Directory.GetParent on a path ending in a separator returns that same folder. For
            // example, "...\AppData\Local" gives "...\AppData".
            String appsPath3 = Directory.GetParent(appsPath2).FullName;
            if (appsPath3[appsPath3.Length - 1] != '\\')
            {
                appsPath3 += '\\';
            }

            if (appsPath2[appsPath2.Length - 1] != '\\')
            {
                appsPath2 += '\\';
            }

            if (Directory.Exists(appsPath1 + "Apps\\") == true)
            {
                appsDirectories.Add(appsPath1 + "Apps\\");
            }

            if (Directory.Exists(appsPath2 + "Apps\\") == true)
            {
                appsDirectories.Add(appsPath2 + "Apps\\");
            }

            if (Directory.Exists(appsPath3 + "Apps\\") == true)
            {
                appsDirectories.Add(appsPath3 + "Apps\\");
            }

            Logger.Log("apps path: " + appsPath1);
            Logger.Log("local apps path: " + appsPath2);
            Logger.Log("local settings path: " + appsPath3);
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }

    /// <summary>
    /// Adds the "assembly" subfolder of roaming and of local AppData to assemblyDirectories when
    /// each exists. Like GetAppsDirs, it appends on every call.
    /// </summary>
    private static void GetAssemblyDirs()
    {
        try
        {
            String appsPath1 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            if (appsPath1[appsPath1.Length - 1] != '\\')
            {
                appsPath1 += '\\';
            }

            String appsPath2 = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            if (appsPath2[appsPath2.Length - 1] != '\\')
            {
                appsPath2 += '\\';
            }

            if (Directory.Exists(appsPath1 + "assembly\\") == true)
            {
                assemblyDirectories.Add(appsPath1 + "assembly\\");
            }

            if (Directory.Exists(appsPath2 + "assembly\\") == true)
            {
                assemblyDirectories.Add(appsPath2 + "assembly\\");
            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }

    /// <summary>
    /// Returns true when path ends with any listed file name, ignoring case. A null path throws
    /// inside the loop; the exception is logged and the result is false.
    /// </summary>
    private static bool FileInProductFilesList(String path)
    {
        try
        {
            foreach (String str in productFilesList)
            {
                if (path.ToUpper().EndsWith(str.ToUpper()))
                {
                    return true;
                }
            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }

        return false;
    }

    /// <summary>
    /// Walks every file under each assembly directory at any depth and reads only the files named
    /// __AssemblyInfo__.ini. It fills assembliesList and identitiesList. Failures are logged at
    /// each level, so one unreadable folder or file skips only itself.
    /// </summary>
    private static void GetAssembliesList()
    {
        try
        {
            foreach (String dirname in assemblyDirectories)
            {
                try
                {
                    String[] files;

                    files = Directory.GetFiles(dirname, "*.*", SearchOption.AllDirectories);

                    foreach (String file in files)
                    {
                        if (File.Exists(file) == true)
                        {
                            try
                            {
                                if (file.ToUpper().EndsWith("__ASSEMBLYINFO__.INI"))
                                {
                                    try
                                    {
                                        String iniString;
                                        iniString = File.ReadAllText(file, System.Text.Encoding.Unicode);
                                        string[] ss = null;
                                        if (iniString != null)
                                        {
                                            ss = iniString.Split(new char[] { ',', '\0' });
                                            if (ss != null)
                                            {
                                                foreach (String s in ss)
                                                {
                                                    String path = s.Replace(" ", System.String.Empty);

                                                    if (path.ToUpper().Contains("FILE:///"))
                                                    {
                                                        if (FileInProductFilesList(path) == true)
                                                        {
                                                            assembliesList.Add(file);
                                                        }
                                                    }
                                                }

                                                // Separately from the file match, when the split
                                                // yields more than four pieces, the piece at index 3
                                                // is recorded as an identity if it is not empty.
                                                if (ss.Length > 4)
                                                {
                                                    if (ss[3] != null)
                                                    {
                                                        if (ss[3] != System.String.Empty)
                                                        {
                                                            identitiesList.Add(ss[3]);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Log(e);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Log(e);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }

    /// <summary>
    /// Scans each Apps directory at any depth for *.manifest files and reads each one as XML. The
    /// first assembly identity with a public key token adds that token to identitiesList and the
    /// file to manifestsList. Files that fail to parse are logged and skipped.
    /// </summary>
    public static void GetManifestsList()
    {
        try
        {
            foreach (String dirname in appsDirectories)
            {
                try
                {
                    String[] files;

                    files = Directory.GetFiles(dirname, "*.manifest", SearchOption.AllDirectories);

                    foreach (String file in files)
                    {
                        if (File.Exists(file) == true)
                        {
                            try
                            {
                                // Only files whose immediate parent folder is named "manifests",
                                // in any case, are read.
                                String parentname = Directory.GetParent(file).Name;

                                if (parentname.ToUpper().Equals("MANIFESTS"))
                                {
                                    String s = File.ReadAllText(file);
                                    try
                                    {
                                        String res = null;
                                        XmlReader reader = XmlReader.Create(new StringReader(s));

                                        while (reader.Read())
                                        {
                                            if (reader.NodeType == XmlNodeType.Element)
                                            {
                                                // Matches the element name with or without the
                                                // "asmv1" prefix after upper-casing. The first such
                                                // element with a non-empty publicKeyToken records
                                                // the token and the manifest path, and break stops
                                                // reading that file.
                                                if (reader.Name.ToUpper().Equals("ASMV1:ASSEMBLYIDENTITY") ||
                                                    reader.Name.ToUpper().Equals("ASSEMBLYIDENTITY"))
                                                {
                                                    res = null;

                                                    try
                                                    {
                                                        res = reader.GetAttribute("publicKeyToken");
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Logger.Log(e);
                                                        res = null;
                                                    }
                                                    if (res != null && res != "")
                                                    {
                                                        identitiesList.Add(res);
                                                        manifestsList.Add(file);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Log(e);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Log(e);
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }

            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }


    /// <summary>
    /// Builds directoriesToDelete from two sources. The first is every folder, at any depth under
    /// each Apps directory, whose name contains an identity. The second is the grandparent folder
    /// of each collected assembly info file. A folder and its own subfolders can both be listed,
    /// and RemoveAddinCache skips the ones already gone.
    /// </summary>
    private static void PrepareFoldersListToDelete()
    {
        try
        {
            foreach (String dirname in appsDirectories)
            {
                try
                {
                    foreach (String id in identitiesList)
                    {
                        try
                        {
                            String[] dirs;

                            // The identity is used as a wildcard fragment, so identity "abc"
                            // matches a folder named "x_abc_1" at any depth.
                            dirs = Directory.GetDirectories(dirname, "*" + id + "*", SearchOption.AllDirectories);

                            foreach (String dir in dirs)
                            {
                                try
                                {
                                    String s = dir;

                                    if (s[s.Length - 1] != '\\')
                                    {
                                        s += '\\';
                                    }

                                    if (Directory.Exists(s) == true)
                                    {
                                        // IndexOf compares exactly, so the same folder in
                                        // different letter case would be listed twice.
                                        if (directoriesToDelete.IndexOf(s) < 0)
                                        {
                                            directoriesToDelete.Add(s);
                                        }
                                    }

                                }
                                catch (Exception e)
                                {
                                    Logger.Log(e);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Log(e);
                        }
                    }

                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }

            foreach (String str in assembliesList)
            {
                try
                {
                    String s = str;

                    // For example, "A\B\C\__AssemblyInfo__.ini" gives "A\B\C", then "A\B", then
                    // "A\B\".
                    s = Path.GetDirectoryName(s);
                    s = Directory.GetParent(s).FullName;

                    if (Directory.Exists(s) == true)
                    {
                        if (s[s.Length - 1] != '\\')
                        {
                            s += '\\';
                        }

                        if (Directory.Exists(s) == true)
                        {
                            if (directoriesToDelete.IndexOf(s) < 0)
                            {
                                directoriesToDelete.Add(s);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }

        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }

    /// <summary>
    /// For each manifest still present, lists the manifest and a ".cdf-ms" file of the same name
    /// beside it, if one exists. For example, "x.manifest" brings along "x.cdf-ms". Duplicates are
    /// not removed.
    /// </summary>
    private static void PrepareFilesListToDelete()
    {
        try
        {
            foreach (String manifest in manifestsList)
            {
                try
                {
                    if (File.Exists(manifest) == true)
                    {
                        filesToDelete.Add(manifest);

                        String folder = Path.GetDirectoryName(manifest);

                        if (folder[folder.Length - 1] != '\\')
                        {
                            folder += '\\';
                        }

                        String name = Path.GetFileNameWithoutExtension(manifest);

                        if (File.Exists(folder + name + ".cdf-ms") == true)
                        {
                            filesToDelete.Add(folder + name + ".cdf-ms");
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }

    /// <summary>
    /// Deletes the listed folders recursively, then the listed files, each in its own try so one
    /// failure does not stop the rest. The existence checks skip entries that are already gone,
    /// such as a manifest inside a folder deleted just before.
    /// </summary>
    private static void RemoveAddinCache()
    {
        try
        {
            foreach (String dir in directoriesToDelete)
            {
                try
                {
                    if (Directory.Exists(dir) == true)
                    {
                        Directory.Delete(dir, true);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }

            foreach (String file in filesToDelete)
            {
                try
                {
                    if (File.Exists(file) == true)
                    {
                        File.Delete(file);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }


    /// <summary>
    /// Collects Account entries for the default profile's mail accounts. It reads the Windows
    /// Messaging Subsystem profiles first and uses the Office 15.0 Outlook profiles key only when
    /// that gives no accounts. An account is added only when its delivery folder ID, delivery store
    /// ID and display name are all non-empty.
    /// </summary>
    public static List<Account> GetInboxEntryIds()
    {
        List<Account> IDs = new List<Account>();

        String profilesKey = "Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows Messaging Subsystem\\Profiles";
        String profileName = "";
        String accountsSubkey = "9375CFF0413111d3B88A00104B2A6676";
        List<String> subkeys = new List<string>();

        try
        {
            // CreateSubKey opens for writing and creates any missing key, so the profiles path
            // exists after this call even where it did not before.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(profilesKey);

            if (key != null)
            {
                profileName = (string)key.GetValue("DefaultProfile", null);

                if (profileName != null)
                {
                    profilesKey = profilesKey + "\\" + profileName + "\\" + accountsSubkey;

                    key = Registry.CurrentUser.CreateSubKey(profilesKey);

                    if (key != null)
                    {
                        foreach (string subkeyName in key.GetSubKeyNames())
                        {
                            subkeys.Add(profilesKey + "\\" + subkeyName);
                        }

                        foreach (String subkeyString in subkeys)
                        {
                            key = Registry.CurrentUser.OpenSubKey(subkeyString);

                            if (key != null)
                            {
                                String folderID = String.Empty;
                                String storeID = String.Empty;
                                String accountName = String.Empty;

                                try
                                {
                                    byte[] EntryID = (byte[])key.GetValue("Delivery Folder EntryID", null);

                                    if (EntryID != null)
                                    {
                                        // Binary IDs become lowercase two-digit hex with no
                                        // separators. For example, the bytes 0x0A and 0xFF give
                                        // "0aff".
                                        for (int i = 0; i < EntryID.Length; i++)
                                        {
                                            folderID += EntryID[i].ToString("x2");

                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.Log(e);
                                }
                                
                                try
                                {
                                    // A value stored as another type makes the byte[] cast throw.
                                    // That ID is logged and stays empty, which keeps the account
                                    // out.
                                    byte[] sid = (byte[])key.GetValue("Delivery Store EntryID", null);
                                    if (sid != null)
                                    {
                                        for (int i = 0; i < sid.Length; i++)
                                        {
                                            storeID += sid[i].ToString("x2");

                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.Log(e);
                                }

                                try
                                {
                                    string displayname = string.Empty;
                                    byte[] name = (byte[])key.GetValue("Display Name", null);
                                    if (name != null)
                                    {
                                        // The display name is stored as UTF-16 bytes. Decoding
                                        // keeps every character, including any trailing null
                                        // character.
                                        displayname = Encoding.Unicode.GetString(name);
                                    }
                                    if (displayname != string.Empty)
                                    {
                                        accountName = displayname;
                                    }

                                }
                                catch (Exception e)
                                {
                                    Logger.Log(e);
                                }

                                if (folderID != string.Empty && storeID != string.Empty && accountName != string.Empty)
                                {
                                    if (folderID.Length > 0 && storeID.Length > 0 && accountName.Length > 0)
                                    {
                                        Account account = new Account();

                                        account.DeliveryFolderEntryID = folderID;
                                        account.DeliveryStoreEntryID = storeID;
                                        account.DisplayName = accountName;

                                        IDs.Add(account);
                                    }
                                }

                                key.Close();

                            }

                        }
                    }

                }
            }

        }
        catch (Exception e)
        {
            Logger.Log(e);
        }

        //
        // Outlook version 2013, registry key "Software\Microsoft\Office\15.0\Outlook\Profiles"
        //

        if (IDs.Count == 0)
        {
            // Fallback source. The profile name comes from DefaultProfile under Office 15.0's
            // Outlook key and is "" when missing, which skips this source.
            try
            {
                profileName = "";
                RegistryKey outlook = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\15.0\\Outlook");

                if (outlook != null)
                {
                    profileName = (String)outlook.GetValue("DefaultProfile", "");
                    outlook.Close ();
                }

                if (profileName != "")
                {
                    profilesKey = "Software\\Microsoft\\Office\\15.0\\Outlook\\Profiles" + "\\" + profileName + "\\" + accountsSubkey + "\\";

                    outlook = Registry.CurrentUser.OpenSubKey(profilesKey);

                    if (outlook != null)
                    {
                        // Clears the paths left over from the first source before listing this
                        // profile's accounts.
                        subkeys.Clear();

                        foreach (string subkeyName in outlook.GetSubKeyNames())
                        {
                            subkeys.Add(profilesKey + "\\" + subkeyName);
                        }

                        foreach (String subkeyString in subkeys)
                        {
                            RegistryKey key = Registry.CurrentUser.OpenSubKey(subkeyString);

                            if (key != null)
                            {
                                String folderID = String.Empty;
                                String storeID = String.Empty;
                                String accountName = String.Empty;

                                try
                                {
                                    byte[] EntryID = (byte[])key.GetValue("Delivery Folder EntryID", null);

                                    if (EntryID != null)
                                    {
                                        for (int i = 0; i < EntryID.Length; i++)
                                        {
                                            folderID += EntryID[i].ToString("x2");

                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.Log(e);
                                }

                                try
                                {
                                    byte[] sid = (byte[])key.GetValue("Delivery Store EntryID", null);
                                    if (sid != null)
                                    {
                                        for (int i = 0; i < sid.Length; i++)
                                        {
                                            storeID += sid[i].ToString("x2");

                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.Log(e);
                                }

                                try
                                {
                                    string displayname = string.Empty;
                                    byte[] name = (byte[])key.GetValue("Display Name", null);
                                    if (name != null)
                                    {
                                        displayname = Encoding.Unicode.GetString(name);
                                    }
                                    if (displayname != string.Empty)
                                    {
                                        accountName = displayname;
                                    }

                                }
                                catch (Exception e)
                                {
                                    Logger.Log(e);
                                }

                                if (folderID != string.Empty && storeID != string.Empty && accountName != string.Empty)
                                {
                                    if (folderID.Length > 0 && storeID.Length > 0 && accountName.Length > 0)
                                    {
                                        Account account = new Account();

                                        account.DeliveryFolderEntryID = folderID;
                                        account.DeliveryStoreEntryID = storeID;
                                        account.DisplayName = accountName;

                                        IDs.Add(account);
                                    }
                                }

                                key.Close();
                            }

                        }
                    }
                }


            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        return IDs;
    }

    /// <summary>
    /// Entry point. It reads the work and install folders from the add-in's registry key, sets up
    /// logging, settings and the shared lists, creates the localizer, then runs the command named
    /// by args[0]. It always returns 0, whatever the outcome.
    /// </summary>
    static int Main(string[] args)
    {
        try
        {
            Microsoft.Win32.RegistryKey key;

            key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Fenrorex\\prinoRia");

            try
            {
                if (key != null)
                {
                    // SettingsPath becomes the work folder for the log, the database and the
                    // connection string, with a trailing backslash appended. If it is missing, the
                    // Length check throws and the rest of this setup block is skipped.
                    Global.workFolder = (string)key.GetValue("SettingsPath");
                    if (Global.workFolder.Length > 0)
                    {
                        if (Global.workFolder[Global.workFolder.Length - 1] != '\\')
                        {
                            Global.workFolder += "\\";
                        }
                    }

                    Global.ConnectionString = string.Format("Data Source={0};Version=3;New=False;Compress=False;", Global.workFolder + "prinoria.db");

                    // The install folder is used later by c2's bridge object. A missing value
                    // leaves it null without throwing.
                    Global.installfolder = (string)key.GetValue("Path");
                    if (Global.installfolder != null)
                    {
                        if (Global.installfolder.Length > 0)
                        {
                            if (Global.installfolder[Global.installfolder.Length - 1] != '\\')
                            {
                                Global.installfolder += "\\";
                            }
                        }
                    }

                    key.Close();
                }

                // Logging is pointed at the work folder before anything below can log, including
                // the saves that LoadSettings may trigger.
                Logger.fileName = Global.workFolder + "installer.log";
                Logger.folderName = Global.workFolder;

                // Global.Settings must exist before LoadSettings appends to it, and GetSetting
                // reads it during release.
                Global.Settings = new List<SettingItem> ();

               if (File.Exists(Global.workFolder + "prinoria.db") == true)
                {
                    Installer.LoadSettings(Global.workFolder + "prinoria.db");

                }

               Logger.SetDebugMode();

                Logger.Log("----------------------");
                Logger.Log("Work folder: " + Global.workFolder);

                try
                {
                    // Suffixes that GetAssembliesList compares against file URLs found in assembly
                    // info files.
                    productFilesList = new List<string>();
                productFilesList.Add("AxInterop.ShockwaveFlashObjects.dll");
                productFilesList.Add("FTBridge.dll");
                productFilesList.Add("FTClientNode.dll");
                productFilesList.Add("Interop.ShockwaveFlashObjects.dll");
                productFilesList.Add("PrinoRia.dll");
                productFilesList.Add("PrinoRia.vsto");
                productFilesList.Add("System.Data.SQLite.dll");
                productFilesList.Add("PrinoRia.resources.dll");
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
                
                try
                {
                    // The only place these lists are created. Every uninstall helper appends to or
                    // reads them.
                    appsDirectories = new List<string>();
                    assemblyDirectories = new List<string>();
                    assembliesList = new List<string>();
                    identitiesList = new List<string>();
                    directoriesToDelete = new List<string>();
                    manifestsList = new List<string>();
                    filesToDelete = new List<string>();
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }

            }
            catch (Exception e)
            {
                Logger.Log(e);
            }

            // The localizer is created even if setup failed. It supplies the digest folder name
            // that release looks up.
            Global.localizer = new Localizer("installer.languages", Global.LanguageID);

            // No argument, or an argument that is not one of the four commands, does nothing.
            if (args.Length >= 1)
            {
                try
                {
                    switch (args[0])
                    {
                        case "uninstall":
                            {
                                // Outlook preferences are restored from their saved values before
                                // the add-in is removed.
                                RestoreNotificationSettings();
                                uninstall();

                                break;
                            }
                        case "install":
                            {
                                // After install, Outlook's new-mail sound and envelope are turned
                                // off, purge on folder switch is turned on for IMAP accounts,
                                // delete warnings are turned off, and the install path is added to
                                // the user PATH. Each setter catches its own errors, so the later
                                // ones run even if an earlier one fails.
                                install();


                                SetPlaySound(0);
                                SetShowEnvelope(0);
                                SetPurgeOnSwitchFolder(1);
                                SetWarnDelete(0);
                                AddFTBridgePathToEnv();
                                break;
                            }
                        case "release":
                            {
                                release();
                                break;
                            }
                        case "check":
                            {
                                // "check" alone writes the first-run window through c1, and "check
                                // key code" runs activation through c2. Two arguments, or more
                                // than three, do nothing.
                                int count = args.Length;
                                if (count == 1)
                                {
                                    c1();
                                }

                                if (count == 3)
                                {
                                    c2(args[1], args[2]);
                                }
                                break;
                            }
                    }

                }
                catch (Exception e)
                {
                    // Errors that escape a command are shown in a message box, unlike the other
                    // failures here, which are logged.
                    MessageBox.Show(e.Message);
                }

            }

            Logger.Log("----------------------");

        }
        catch (Exception e)
        {
            Logger.Log(e);
        }

        return 0;
    }
}
