namespace PrinoRia
{
    using System;  
    using System.Runtime;
    using System.ComponentModel;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Security.Permissions;
    using System.Net.NetworkInformation;
    using System.Net;
    using System.Threading;
    using System.Windows.Forms;
    using System.Data.SQLite;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Collections.Generic;
    using Microsoft.VisualStudio.Tools.Applications;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;
    using PrinoRia;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Microsoft.Office.Tools.Outlook;
    using Microsoft.WindowsAPICodePack;
    using Microsoft.WindowsAPICodePack.Shell;
    using Microsoft.WindowsAPICodePack.Taskbar;

    [StartupObject(0)]
    [PermissionSet(SecurityAction.Demand, Name="FullTrust")]
    public sealed partial class PrinoRiaAddIn : Microsoft.Office.Tools.Outlook.OutlookAddIn, Microsoft.VisualStudio.Tools.Office.IOfficeEntryPoint, Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint
    {
        public static List<Outlook.Items> FolderItems;

        private Outlook.Stores stores;
        public static List<MoveTask> MoveTasks;
        public static List<AddStoreTask> AddStoreTasks;

        internal static IRibbonUI m_Ribbon;

        private CommandBarPopup okiCustomItem;
        private Outlook.Selection menuSelection;
        private List<CommandBarButton> menuButtons;

        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        internal Outlook.Application Application;

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        private object missing = System.Type.Missing;
        
        public delegate void ncheckDelegate();

        public static string GetTimeFromTicks(Int64 ticks)
        {
            string res = "";
            try
            {
                double minutes = ticks / 1000.0 / 60.0 % 60.0;
                double seconds = ticks / 1000.0 % 60.0;
                double hours = ticks / 1000.0 / 60.0 / 60.0;
                res = String.Format("{0:00}:{1:00}:{2:0.###}", (long)hours, (long)minutes, seconds);
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }

            return res;
        }

        public static DateTime FromUnixTime(long unixTime)
        {
            DateTime res = DateTime.Now;
            try
            {
                res = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }

            return res.AddSeconds(unixTime);
        }

        public static Int64 ToUnixTime(DateTime date)
        {
            Int64 res = 0;
            try
            {
                DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                res = (Int64)Math.Floor((date - epoch).TotalSeconds);
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }

            return res;
        }

        public static void LoadSettings(string Filename)
        {
            try
            {
                Global.Settings.Clear();
                using (SQLiteConnection conn = new SQLiteConnection(Global.ConnectionString))
                {
                    conn.Open();
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        using (SQLiteCommand SQLComm = conn.CreateCommand())
                        {
                            SQLComm.CommandText = "SELECT * FROM [tblSettings];";

                            SQLiteDataReader reader = SQLComm.ExecuteReader();
                            while (reader.Read())
                            {
                                try
                                {
                                    SettingItem setting = new SettingItem();

                                    setting.ID = reader.GetInt32(0);
                                    setting.Name = reader.GetString(1);
                                    setting.Value = "";
                                    setting.Changed = false;
                                    if (!reader.IsDBNull(2))
                                    {
                                        setting.Value = reader.GetString(2);
                                    }

                                    Global.Settings.Add(setting);
                                }
                                catch (Exception exc)
                                {
                                    Logger.Log(exc);
                                }
                            }
                            reader.Close();

                            SQLComm.CommandText = "SELECT * FROM [tblRules];";
                        }
                        conn.Close();
                    }
                    if (GetSetting("firstusedtime") == "")
                    {
                        long time_unix = ToUnixTime(DateTime.Now);
                        SetSetting("firstusedtime", time_unix.ToString());
                    }

                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Cannot connect to SQLite database: " + exc);
            }
        }

        public static void SaveSettings(string Filename)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(Global.ConnectionString))
                {
                    conn.Open();
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        using (SQLiteTransaction tr = conn.BeginTransaction())
                        {
                        for (int i = 0; i < Global.Settings.Count; i++)
                        {
                            SettingItem setting = Global.Settings[i];
                            if (setting.Changed)
                            {
                                using (SQLiteCommand comm = conn.CreateCommand())
                                {
                                    try
                                    {
                                        String query = "UPDATE [tblSettings] SET ";
                                        query += "value = @value ";
                                        query += "WHERE id = @id;";

                                        comm.CommandText = query;
                                        comm.Parameters.AddWithValue("@value", setting.Value);
                                        comm.Parameters.AddWithValue("@id", setting.ID);
                                        comm.ExecuteNonQuery();
                                        setting.Changed = false;
                                    }
                                    catch (Exception exc)
                                    {
                                        Logger.Log(exc);
                                    }
                                }
                                Global.Settings[i] = setting;
                            }
                        }
                            tr.Commit();                        
                        }
                        conn.Close();
                    }

                }
            }
            catch (Exception exc)
            {
                Logger.Log("Cannot connect to SQLite database: " + exc);
            }
        }

        public static string GetSetting(string name)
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

        public static void SetSetting(string name, string value)
        {
            for (int i = 0; i < Global.Settings.Count; i++)
            {
                if (Global.Settings[i].Name.Equals(name))
                {
                    try
                    {
                        SettingItem setting = Global.Settings[i];
                        setting.Value = value;
                        setting.Changed = true;
                        Global.Settings[i] = setting;

                        SaveSettings(Global.workFolder + "prinoria.db");
                    }
                    catch (Exception exc)
                    {
                        Logger.Log(exc);
                    }

                    break;
                }
            }
        }

        void PrinoRia_MAPILogonComplete()
        {
            try
            {
                Global.timerform = new TimerForm();
                Global.timerform.timer1.Enabled = true;
                if (GetSetting("showdigestviewer") == "1")
                {
                    Global.timerform.timer2.Enabled = true;
                }
                else
                    if (GetSetting("showdigestviewer") == "0")
                    {
                        Global.timerform.timer2.Enabled = false;
                    }
                Global.timerform.timer4.Enabled = true;
                Global.timerform.timer5.Enabled = true;
                Global.timerform.timer7.Enabled = true;
                Global.timerform.timer8.Enabled = true;
                Global.timerform.timer9.Enabled = true;
                Global.timerform.timer10.Enabled = true;
                Global.timerform.timer11.Enabled = true;
                Global.timerform.timer12.Enabled = true;

                Logger.Log("Shedule timer started");
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }

            try
            {
                Microsoft.Win32.RegistryKey OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\Outlook\\Addins\\PrinoRia");
                if (OurKey != null)
                {
                    OurKey.SetValue("Description", "PrinoRia - Do not disturb!");
                    OurKey.SetValue("FriendlyName", "PrinoRia");
                    OurKey.Close();
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }

            try
            {
                Microsoft.Win32.RegistryKey uninstKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
                if (uninstKey != null)
                {
                    string[] appKeyNames = uninstKey.GetSubKeyNames();
                    
                    foreach (string appKeyName in appKeyNames)
                    {
                        try
                        {
                            Microsoft.Win32.RegistryKey appKey = uninstKey.CreateSubKey(appKeyName);
                            if (appKey != null)
                            {
                                string displayName = (string)appKey.GetValue("DisplayName", "");
                                string publisher = (string)appKey.GetValue("Publisher", "");
                                if (displayName.ToUpper().Equals("PRINORIA") && publisher.ToUpper().Equals("FENROREX"))
                                {
                                    appKey.SetValue("Publisher", "Fenrorex");
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            Logger.Log(exc);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        public static void AddToDigestButtonClick(CommandBarButton cmdBarbutton, ref bool cancel)
        {
            try
            {
                Outlook.MailItem mailobj = null;
                string tag = "";
                int digestid;

                foreach (object objMail in Global.olApp.ActiveExplorer().Selection)
                {
                    if (objMail is Outlook.MailItem)
                    {
                        mailobj = objMail as Outlook.MailItem;
                        tag = cmdBarbutton.Tag;
                        digestid = -1;
                        try
                        {
                            if (tag.Length > 15)
                            {
                                tag = tag.Substring(15);
                                int.TryParse(tag, out digestid);
                            }
                            else
                            {
                                digestid = -1;
                                Logger.Log("Tag: " + tag);
                            }
                        }
                        catch (Exception exc)
                        {
                            digestid = -1;
                            Logger.Log(exc);
                        }

                        int dx = Global.digester.GetDigestIndexByID(digestid);
                        if (dx != -1)
                        {
                            RuleItem rule = new RuleItem();
                            rule.Criteria = 0;
                            rule.Operator = 0;
                            rule.DigestID = digestid;
                            rule.Value = mailobj.SenderEmailAddress.ToString();

                            Global.digester.Digests[dx].AddRule(rule);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        public static string AssemblyDirectory
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        public static Outlook.MAPIFolder CreateDigestFolder(Outlook.MAPIFolder parentfolder)
        {
            try
            {
                Outlook.MAPIFolder digest_folder = null;
                try
                {
                    try
                    {
                        digest_folder = parentfolder.Folders["Digests"];
                    }
                    catch (Exception exc)
                    {
                        Logger.Log(exc);
                        digest_folder = null;
                    }

                    if (digest_folder == null)
                    {
                        digest_folder = parentfolder.Folders.Add("Digests", Type.Missing);
                    }
                }
                catch (Exception exc)
                {
                    Logger.Log(exc);
                }
                if (digest_folder == null)
                {
                    try
                    {
                    Outlook.MAPIFolder root_folder = parentfolder.Store.GetRootFolder();
                    if (root_folder != null)
                    {
                        try
                        {
                            digest_folder = root_folder.Folders["Digests"];
                        }
                        catch (Exception exc)
                        {
                            Logger.Log(exc);
                            digest_folder = null;
                        }
                        if (digest_folder == null)
                        {
                            digest_folder = root_folder.Folders.Add("Digests", Type.Missing);
                        }
                    }
                    }
                    catch (Exception exc)
                    {
                        Logger.Log(exc);
                    }
                    
                }
                if (digest_folder != null)
                    return digest_folder;

            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
            return null;
        }
    
        public static Outlook.MAPIFolder GetDigestFolder(Outlook.MAPIFolder parentfolder)
        {
            Outlook.MAPIFolder digest_folder = null;
            try
            {
                foreach (Outlook.MAPIFolder folder in parentfolder.Folders)
                {
                    if (folder.Name.Equals("Digests"))
                    {
                        digest_folder = folder;
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
            if (digest_folder == null)
            {
                try
                {
                    Outlook.MAPIFolder root_folder = parentfolder.Store.GetRootFolder();
                    foreach (Outlook.MAPIFolder folder in root_folder.Folders)
                    {
                        if (folder.Name.Equals("Digests"))
                        {
                            digest_folder = folder;
                            break;
                        }
                    }
                }
                catch (Exception exc)
                {
                    Logger.Log(exc);
                }
            }
            if (digest_folder != null)
                return digest_folder;
            else
                return null;
        }

        public static int GetLastEmailsUnreadCount()
        {
            int res = 0;
            try
            {
                foreach (Outlook.MailItem item in Global.lastEmailsList)
                {
                    if (item.UnRead)
                        res++;
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
            return res;
        }

        public static void AddEmailToLastEmailsList(Outlook.MailItem mail)
        {
            try
            {
                if (Global.lastEmailsList == null)
                    Global.lastEmailsList = new List<Outlook.MailItem>();
                if (Global.lastEmailsList.Count >= Global.MaxLastEmailsCount)
                {
                    try
                    {
                        Global.lastEmailsList.RemoveAt(0);
                    }
                    catch (Exception exc)
                    {
                        Logger.Log(exc);
                    }
                }
                Global.lastEmailsList.Add(mail);
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        public static void items_ItemAdd(object Item)
        {
            int dt = Environment.TickCount;
            
            try
            {
                if (Item == null)
                {
                    if (Global.VerboseLogging)
                        Logger.Log("Incoming item not assigned");
                    return;
                }

            if (Item is Outlook.MailItem)
            {
                string id = "";
                try
                {
                    id = ((Outlook.MailItem)Item).EntryID;
                }
                catch (Exception exc)
                {
                    Logger.Log(exc);
                }

                try
                {
                    if (Global.IDsExceptions.IndexOf(id) != -1)
                    {
                        return;
                    }
                }
                catch (Exception exc)
                {
                    Logger.Log(exc);
                }

                bool ignoreincoming = false;
                int releaseidx = -1;
                try
                {
                    string subject = ((Outlook.MailItem)Item).Subject;
                    string folderpath = ((Outlook.MAPIFolder)((Outlook.MailItem)Item).Parent).FolderPath;
                    if (subject != null && subject != "" && folderpath != null && folderpath != "")
                    {
                        releaseidx = Global.digester.SubjectInReleases(subject, folderpath);
                        if (releaseidx != -1)
                        {
                            ignoreincoming = true;
                        }
                    }
                }
                catch (Exception exc)
                {
                    Logger.Log(exc);
                }

                if (((Outlook.MailItem)Item).Recipients.Count > 0 && ((Outlook.MailItem)Item).ReceivedTime >= Global.firstUsedTime && ((Outlook.MailItem)Item).Sent)
                {
                    IncreaseTotalReceivedCount();
                    int digestid = Global.digester.FilterMessage((Outlook.MailItem)Item);

                    int digestidx = Global.digester.GetDigestIndexByID(digestid);

                    bool emailAccountIsGmail = false;

                    try
                    {
                        //it's mail from Gmail account. Gmail use it's own mechanism of grouping and notify about new messages
                        Outlook.MAPIFolder pf = ((Outlook.MailItem)Item).Parent as Outlook.MAPIFolder;
                        if(pf != null)
                        {
                            foreach (Outlook.Account account in Global.ns.Accounts)
                            {
                                if (pf.Store.DisplayName.ToUpper().Equals(account.DisplayName.ToUpper()))
                                {
                                    string smtp_address = account.SmtpAddress.ToLower();
                                    Logger.Log("smtp: " + smtp_address);
                                    if(smtp_address.EndsWith("@gmail.com"))
                                    {
                                        emailAccountIsGmail = true;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.Log(exc);
                    }

                    if (digestidx != -1 && !emailAccountIsGmail && !ignoreincoming)
                    {
                        if (Global.active)
                        {
                            Outlook.MAPIFolder Digests = GetDigestFolder((Outlook.MAPIFolder)((Outlook.MailItem)Item).Parent);
                            if (Digests == null)
                            {
                                try
                                {
                                    Outlook.MAPIFolder InboxFolder = (Outlook.MAPIFolder)((Outlook.MailItem)Item).Parent;
                                    foreach (DigestFolder dfolder in Global.digestFolders)
                                    {
                                        if (dfolder.Inbox.EntryID.ToUpper().Equals(InboxFolder.EntryID.ToUpper()))
                                        {
                                            Digests = dfolder.Folder;
                                            break;
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    Logger.Log(exc);
                                }
                            }
                            Thread.Sleep(10);
                            if (Digests != null)
                            {
                                try
                                {
                                    ((Outlook.MailItem)Item).UnRead = false;
                                }
                                catch (Exception exc)
                                {
                                    Logger.Log(exc);
                                }

                                if (Global.VerboseLogging)
                                    Logger.Log("id before moving: " + id);

                                object res = null;
                                try
                                {
                                    long dt2 = Environment.TickCount;
                                    res = ((Outlook.MailItem)Item).Move(Digests);
                                    dt2 = Environment.TickCount - dt2;
                                    if (Global.VerboseLogging)
                                        Logger.Log("move time: " + dt2.ToString());
                                }
                                catch (Exception exc)
                                {
                                    Logger.Log(exc);
                                }

                                if (res == null)
                                {
                                    try
                                    {
                                        if (Global.VerboseLogging)
                                            Logger.Log("Error moving email. Will be processed later (" + id + ")");
                                        MoveTask mvtask = new MoveTask();
                                        mvtask.msg = Item;
                                        mvtask.dstFolder = Digests;
                                        mvtask.moved = false;
                                        MoveTasks.Add(mvtask);
                                    }
                                    catch (Exception exc)
                                    {
                                        Logger.Log(exc);
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        if (Global.VerboseLogging)
                                            Logger.Log("id after moving: " + ((Outlook.MailItem)res).EntryID);
                                    }
                                    catch (Exception exc)
                                    {
                                        Logger.Log(exc);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (((Outlook.MailItem)Item).Sent)
                        {
                            try
                            {
                                if (ignoreincoming)
                                {
                                    if (Global.showdigestnotifier)
                                    {
                                        try
                                        {
                                            DigestNotifier dnot = new DigestNotifier();
                                            dnot.topicsrichtextbox.Text = Global.digester.DigestReleases[releaseidx].Topics;
                                            dnot.digestcaptionlabel.Text = Global.digester.DigestReleases[releaseidx].Subject;
                                            dnot.Popup();
                                            dnot.PlayAlarm();
                                            dnot.InboxFolder = (Outlook.MAPIFolder)((Outlook.MailItem)Item).Parent;
                                        }
                                        catch (Exception exc)
                                        {
                                            Logger.Log(exc);
                                        }
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        Global.PlayNewMailSound();
                                    }
                                    catch (Exception exc)
                                    {
                                        Logger.Log(exc);
                                    }

                                    try
                                    {
                                        Global.notifyIcon.Visible = false;
                                        Global.notifyIcon.Visible = true;
                                    }
                                    catch (Exception exc)
                                    {
                                        Logger.Log(exc);
                                    }

                                    if (Global.notifier != null)
                                        if (Global.shownewmailnotifier)
                                            Global.notifier.Popup(((Outlook.MailItem)Item).EntryID);
                                }
                            }
                            catch (Exception exc)
                            {
                                Logger.Log(exc);
                            }

                            try
                            {
                                AddEmailToLastEmailsList((Outlook.MailItem)Item);
                            }
                            catch (Exception exc)
                            {
                                Logger.Log(exc);
                            }

                        }
                    }
                }
            }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
            

            dt = Environment.TickCount - dt;
            if (Global.VerboseLogging)
                Logger.Log("Email processing time (itemadd): " + dt);
        }

        public static Outlook.MAPIFolder GetInboxFolderByDigestFolderID(string id)
        {
            Outlook.MAPIFolder inbox = null;
            try
            {
                for (int d = 0; d < Global.digestFolders.Count; d++)
                {
                    if (Global.digestFolders[d].Folder.EntryID == id && Global.digestFolders[d].Folder != null)
                    {
                        inbox = Global.digestFolders[d].Inbox;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }

            return inbox;
        }

        public static void DigestFolder_ItemAdd(object Item)
        {
            int dt = Environment.TickCount;

            try
            {
                if (Item != null)
                {
                    if (Item is Outlook.MailItem)
                    {
                        string id = null;
                        try
                        {
                            id = ((Outlook.MailItem)Item).EntryID;
                        }
                        catch
                        {
                            id = null;
                        }

                        if (id != null)
                        {
                            if (Global.VerboseLogging)
                                Logger.Log("id after add to digest: " + id);
                            if (Global.VerboseLogging)
                                Logger.Log("subject: " + ((Outlook.MailItem)Item).Subject);
                            int digestid = Global.digester.FilterMessage((Outlook.MailItem)Item);

                            int digestidx = Global.digester.GetDigestIndexByID(digestid);

                            if (digestidx != -1 && Global.active)
                            {
                                Outlook.MAPIFolder item_parent = (Outlook.MAPIFolder)((Outlook.MailItem)Item).Parent;
                                Outlook.MAPIFolder Inbox = null;

                                try
                                {
                                    Inbox = GetInboxFolderByDigestFolderID(item_parent.EntryID);
                                }
                                catch (Exception exc)
                                {
                                    Logger.Log(exc);
                                }

                                EmailItem obj = new EmailItem();
                                obj.EntryID = id;
                                if (Global.VerboseLogging)
                                    Logger.Log("Moved to digests: " + id);

                                try
                                {
                                    obj.ParentID = Inbox.EntryID;
                                }
                                catch (Exception exc)
                                {
                                    Logger.Log(exc);
                                }
                                obj.Released = false;
                                obj.DigestID = Global.digester.Digests[digestidx].ID;
                                int unreleased = 0;
                                try
                                {
                                    foreach (EmailItem mail in Global.digester.Digests[digestidx].Emails)
                                    {
                                        if (!mail.Released)
                                            unreleased++;
                                    }
                                }
                                catch (Exception exc)
                                {
                                    Logger.Log(exc);
                                }
                                if ((Global.digester.Digests[digestidx].Emails.Count == 0 || unreleased == 0))
                                {
                                    try
                                    {
                                        DigestItem di = Global.digester.Digests[digestidx];
                                        di.lastreleasetime = ToUnixTime(DateTime.Now);
                                        Global.digester.EditDigest(di);
                                    }
                                    catch (Exception exc)
                                    {
                                        Logger.Log(exc);
                                    }
                                }
                                Global.digester.Digests[digestidx].AddEmail(obj);
                                IncreaseTotalDigestedCount();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }

            dt = Environment.TickCount - dt;
            if (Global.VerboseLogging)
                Logger.Log("Email processing time (digest_itemadd): " + dt);
        }

        public static void SetImage(CommandBarButton button, System.Drawing.Icon newIcon)
        {
            try
            {
                ImageList imageList = new ImageList();
                imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
                imageList.ImageSize = new System.Drawing.Size(16, 16);
                imageList.TransparentColor = System.Drawing.Color.Transparent;
                imageList.Images.Add(newIcon);
                button.Picture = ConvertImage.Convert(imageList.Images[0]);

                Bitmap mask = (Bitmap)imageList.Images[0].Clone();
                for (int x = 0; x < 16; x++)
                {
                    for (int y = 0; y < 16; y++)
                    {
                        System.Drawing.Color pixel = mask.GetPixel(x, y);
                        if (pixel == System.Drawing.Color.Transparent || pixel.Name == "0")
                            mask.SetPixel(x, y, System.Drawing.Color.White);
                        else
                            mask.SetPixel(x, y, System.Drawing.Color.Black);
                    }
                }
                button.Mask = ConvertImage.Convert(mask);
            }
            catch (Exception exc)
            {
                Logger.LogError(exc.Message);
            }
        }

        private void okiStoreAdd(Outlook.Store store)
        {
            if (store.IsDataFileStore || store.IsOpen)
            {
                try
                {
                    Logger.Log("Store add task was added to queue");
                    AddStoreTask storetask = new AddStoreTask();
                    storetask.store = store;
                    storetask.added = false;
                    storetask.attemptscount = 0;
                    AddStoreTasks.Add(storetask);
                }
                catch (Exception exc)
                {
                    Logger.Log(exc);
                }
            }
        }

        private bool DigestFolderExists(string digestfolderid, string inboxfolderid)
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
                    if (Global.digestFolders[i].Folder != null && Global.digestFolders[i].Inbox != null && Global.digestFolders[i].Folder.EntryID.Equals(digestfolderid) && Global.digestFolders[i].Inbox.EntryID.Equals(inboxfolderid))
                    {
                        return true;
                    }
                }
                catch (Exception exc)
                {
                    Logger.Log(exc);
                }
            }
            return false;
        }

        public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms,
                alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            cs.Close();
            byte[] encryptedData = ms.ToArray();

            return encryptedData;
        }

       
        public static string Encrypt(string clearText, string Password)
        {
            string EncryptedText = "";
            if(clearText == null)
                return EncryptedText;
            if(clearText.Length == 0)
                return EncryptedText;
            try
            {
                byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
                PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 } /* SALT_PLACEHOLDER */);
                byte[] encryptedData = Encrypt(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16));
                EncryptedText = Convert.ToBase64String(encryptedData);
                }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }

            return EncryptedText;
        }

        public static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
                MemoryStream ms = new MemoryStream();
                Rijndael alg = Rijndael.Create();

                alg.Key = Key;
                alg.IV = IV;
                CryptoStream cs = new CryptoStream(ms,
                    alg.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(cipherData, 0, cipherData.Length);
                cs.Close();
                byte[] decryptedData = ms.ToArray();
                return decryptedData;
        }

        public static string Decrypt(string cipherText, string Password)
        {
            string DecryptedText = "";
            if(cipherText == null)
                {
                    return DecryptedText;
                }

            if(cipherText.Length == 0)
                {
                    return DecryptedText;
                }
            try
            {
                            byte[] cipherBytes = Convert.FromBase64String(cipherText);
                            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 } /* SALT_PLACEHOLDER */);
                            byte[] decryptedData = Decrypt(cipherBytes,pdb.GetBytes(32), pdb.GetBytes(16));
                            DecryptedText = System.Text.Encoding.Unicode.GetString(decryptedData);

            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
            return DecryptedText;
        }

        public static bool c1()
        {
            string weeklycount = "";
            string weeklycount2 = "";
            Int64 weeklycountval = 0;
            Int64 weeklycount2val = 0;

            DateTime dt_start;
            DateTime dt_end;
            string username = System.Environment.UserName;
            string pass = "PASSWORD_PLACEHOLDER-" + username;
            string path = "Software\\Fenrorex\\PrinoRia\\";
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey indFile;

            try
            {
                indFile = key.CreateSubKey(path);
                if (indFile != null)
                {
                    weeklycount = (string)indFile.GetValue("0xb0");
                    weeklycount2 = (string)indFile.GetValue("0xb1");
                }
                
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }

            weeklycount = Decrypt(weeklycount, pass);
            weeklycount2 = Decrypt(weeklycount2, pass);

            Int64.TryParse(weeklycount, out weeklycountval);
            Int64.TryParse(weeklycount2, out weeklycount2val);

            dt_start = FromUnixTime(weeklycountval);
            dt_end = FromUnixTime(weeklycount2val);

            DateTime current = DateTime.Now;
            if (current >= dt_start && current <= dt_end)
                return true;
            else
                return false;
        }

        private static void c2()
        {
            string weeklycount = "";
            string weeklycount2 = "";

            string username = System.Environment.UserName;
            string pass = "PASSWORD_PLACEHOLDER-" + username;
            string path = "Software\\Fenrorex\\PrinoRia\\";

            long current_unix_time = ToUnixTime(DateTime.Now);
            long valid_unix_time = ToUnixTime(DateTime.Now.AddDays(15));


            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser;
                Microsoft.Win32.RegistryKey indFile = key.OpenSubKey(path);
                try
                {
                    weeklycount = (string)indFile.GetValue("0xb0", "");
                    weeklycount2 = (string)indFile.GetValue("0xb1", "");
                }
                catch (Exception exc)
                {
                    Logger.Log(exc);
                }
                if (weeklycount == "" && weeklycount2 == "")
                {
                    weeklycount = Encrypt(current_unix_time.ToString(), pass);
                    weeklycount2 = Encrypt(valid_unix_time.ToString(), pass);
                    try
                    {
                        indFile = key.CreateSubKey(path);
                        if (indFile != null)
                        {
                            indFile.SetValue("0xb0", weeklycount);
                            indFile.SetValue("0xb1", weeklycount2);
                            
                            indFile.SetValue("registeredto", "");
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.Log(exc);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        public static void ExecuteQuery(string query)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(Global.ConnectionString))
                {

                    if (conn == null)
                        return;
                    conn.Open();
                    using (SQLiteTransaction tr = conn.BeginTransaction())
                    {
                        using (SQLiteCommand comm = conn.CreateCommand())
                        {
                            comm.CommandText += query.Trim() + ";";
                            Logger.Log("Query: " + comm.CommandText);
                            comm.ExecuteNonQuery();
                        }
                        tr.Commit();
                    }
                    conn.Close();
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        private void UpgradeDB()
        {
            try
            {
                Logger.Log("Check if database need to update");

                int dbver = 0;
                int.TryParse(GetSetting("dbversion"), out dbver);
                Logger.Log("Database version: " + dbver.ToString());
                Logger.Log("Current database version: " + Global.current_db_version.ToString());
                string upgradequery = "";

                if (dbver < Global.current_db_version)
                {
                    Logger.Log("Datebase will be updated now");
                    foreach (Global.DBUpgradeItem item in Global.dbupgrades)
                    {
                        if (item.dbversion >= Global.current_db_version)
                            break;
                        if (item.dbversion >= dbver && item.upgradequery.Length > 5)
                        {
                            upgradequery += item.upgradequery;
                        }
                    }

                    if (upgradequery != "")
                    {
                        Logger.Log("Database update started");
                        string[] queries = upgradequery.Split('\n');
                        foreach (string query in queries)
                        {
                            try
                            {
                                if (query.Length > 5)
                                {
                                    ExecuteQuery(query);
                                }
                            }
                            catch (Exception exc)
                            {
                                Logger.Log(exc);
                            }
                        }
                        Logger.Log("Database update completed");

                        LoadSettings(Global.workFolder + "prinoria.db");
                    }
                    else
                    {
                        Logger.Log("Database is up to date");
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }

        }

        private void NotifyIcon1_Click(object sender, EventArgs e)
        {
            try
            {
                Global.ns.Application.ActiveExplorer().Activate();

            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        private static void SetWarnDelete(int value)
        {
            try
            {
                Microsoft.Win32.RegistryKey OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\11.0\\Outlook\\Options\\General");
                if (OurKey != null)
                {
                    OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\11.0\\Outlook\\Options\\General");
                }
                if (OurKey == null)
                {
                    OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Options\\General");
                    if (OurKey != null)
                    {
                        OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Options\\General");
                    }
                }
                if (OurKey == null)
                {
                    OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\14.0\\Outlook\\Options\\General");
                    if (OurKey != null)
                    {
                        OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\14.0\\Outlook\\Options\\General");
                    }
                }
                if (OurKey == null)
                {
                    OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\15.0\\Outlook\\Options\\General");
                    if (OurKey != null)
                    {
                        OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\15.0\\Outlook\\Options\\General");
                    }
                }
                if (OurKey != null)
                {
                    Int32 orgWarnDelete = (int)OurKey.GetValue("WarnDelete", -1);
                    if (orgWarnDelete == -1)
                    {
                        OurKey.SetValue("WarnDelete", value, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                    else
                    {
                        OurKey.SetValue("WarnDelete", value, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        private static void SetPlaySound(int value)
        {
            try
            {
                Microsoft.Win32.RegistryKey OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\11.0\\Outlook\\Preferences");
                Microsoft.Win32.RegistryKey backupKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Fenrorex\\PrinoRia");
                if (OurKey != null)
                {
                    OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\11.0\\Outlook\\Preferences");
                }
                if (OurKey == null)
                {
                    OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Preferences");
                    if (OurKey != null)
                    {
                        OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Preferences");
                    }
                }
                if (OurKey == null)
                {
                    OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\14.0\\Outlook\\Preferences");
                    if (OurKey != null)
                    {
                        OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\14.0\\Outlook\\Preferences");
                    }
                }
                if (OurKey == null)
                {
                    OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\15.0\\Outlook\\Preferences");
                    if (OurKey != null)
                    {
                        OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\15.0\\Outlook\\Preferences");
                    }
                }
                if (OurKey != null)
                {
                    Int32 orgPlaySound = (int)OurKey.GetValue("PlaySound", -1);
                    if (orgPlaySound == -1)
                    {
                        OurKey.SetValue("PlaySound", value, Microsoft.Win32.RegistryValueKind.DWord);
                        if (backupKey != null)
                        {
                            backupKey.SetValue("PlaySound", 1, Microsoft.Win32.RegistryValueKind.DWord);
                        }
                    }
                    else
                    {
                        OurKey.SetValue("PlaySound", value, Microsoft.Win32.RegistryValueKind.DWord);
                        if (backupKey != null)
                        {
                            backupKey.SetValue("PlaySound", 1, Microsoft.Win32.RegistryValueKind.DWord);
                        }
                    }
                }
                if (backupKey != null)
                    backupKey.Close();
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        private static void SetShowEnvelope(int value)
        {
            try
            {
                Microsoft.Win32.RegistryKey OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\11.0\\Outlook\\Preferences");
                Microsoft.Win32.RegistryKey backupKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Fenrorex\\PrinoRia");
                if (OurKey != null)
                {
                    OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\11.0\\Outlook\\Preferences");
                }
                if (OurKey == null)
                {
                    OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Preferences");
                    if (OurKey != null)
                    {
                        OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Preferences");
                    }
                }
                if (OurKey == null)
                {
                    OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\14.0\\Outlook\\Preferences");
                    if (OurKey != null)
                    {
                        OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\14.0\\Outlook\\Preferences");
                    }
                }
                if (OurKey == null)
                {
                    OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\15.0\\Outlook\\Preferences");
                    if (OurKey != null)
                    {
                        OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\15.0\\Outlook\\Preferences");
                    }
                }
                if (OurKey != null)
                {
                    Int32 orgPlaySound = (int)OurKey.GetValue("PlaySound", -1);
                    if (orgPlaySound == -1)
                    {
                        OurKey.SetValue("ShowEnvelope", value, Microsoft.Win32.RegistryValueKind.DWord);
                        if (backupKey != null)
                        {
                            backupKey.SetValue("ShowEnvelope", 1, Microsoft.Win32.RegistryValueKind.DWord);
                        }
                    }
                    else
                    {
                        OurKey.SetValue("ShowEnvelope", value, Microsoft.Win32.RegistryValueKind.DWord);
                        if (backupKey != null)
                        {
                            backupKey.SetValue("ShowEnvelope", orgPlaySound, Microsoft.Win32.RegistryValueKind.DWord);
                        }
                    }
                }
                if (backupKey != null)
                    backupKey.Close();
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        private static void SetDesktopAlerts(int value)
        {
            try
            {
                Microsoft.Win32.RegistryKey OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\11.0\\Outlook\\Preferences");
                Microsoft.Win32.RegistryKey backupKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Fenrorex\\PrinoRia");
                if (OurKey != null)
                {
                    OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\11.0\\Outlook\\Preferences");
                }
                if (OurKey == null)
                {
                    OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Preferences");
                    if (OurKey != null)
                    {
                        OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\12.0\\Outlook\\Preferences");
                    }
                }
                if (OurKey == null)
                {
                    OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\14.0\\Outlook\\Preferences");
                    if (OurKey != null)
                    {
                        OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\14.0\\Outlook\\Preferences");
                    }
                }
                if (OurKey == null)
                {
                    OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\15.0\\Outlook\\Preferences");
                    if (OurKey != null)
                    {
                        OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\15.0\\Outlook\\Preferences");
                    }
                }
                if (OurKey != null)
                {
                    int orgNewmailDesktopAlerts = (int)OurKey.GetValue("NewmailDesktopAlerts", -1);
                    if (orgNewmailDesktopAlerts == -1)
                    {
                        OurKey.SetValue("NewmailDesktopAlerts", value, Microsoft.Win32.RegistryValueKind.DWord);
                        if (backupKey != null)
                        {
                            backupKey.SetValue("NewmailDesktopAlerts", 1, Microsoft.Win32.RegistryValueKind.DWord);
                        }
                    }
                    else
                    {
                        OurKey.SetValue("NewmailDesktopAlerts", value,  Microsoft.Win32.RegistryValueKind.DWord);
                        if (backupKey != null)
                        {
                            backupKey.SetValue("NewmailDesktopAlerts", orgNewmailDesktopAlerts, Microsoft.Win32.RegistryValueKind.DWord);
                        }
                    }
                }
                if (backupKey != null)
                    backupKey.Close();
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        private static void SetPurgeOnSwitchFolder(int value)
        {
            string profilepath = "Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows Messaging Subsystem\\Profiles";
            string default_profile = "";
            string accountsSubkey = "9375CFF0413111d3B88A00104B2A6676";
            List<string> subkeys = new List<string>();
            try
            {
                Microsoft.Win32.RegistryKey OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(profilepath);
                if (OurKey != null)
                {
                    default_profile = (string)OurKey.GetValue("DefaultProfile", null);
                    if (default_profile != null)
                    {
                        profilepath = profilepath + "\\" + default_profile + "\\" + accountsSubkey;
                        OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(profilepath);
                        if (OurKey != null)
                        {
                            string[] subkeysnames = OurKey.GetSubKeyNames();
                            foreach (string keyname in subkeysnames)
                            {
                                subkeys.Add(profilepath + "\\" + keyname);
                            }
                            foreach (string subkey in subkeys)
                            {
                                OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subkey);
                                object imapPort = OurKey.GetValue("IMAP Port", null);
                                if (imapPort != null)
                                {
                                    OurKey.SetValue("EnablePurgeOnSwitch", value, Microsoft.Win32.RegistryValueKind.DWord);
                                }
                            }
                        }
                    }
                }
            
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        private void UpdateAddinInfo()
        {
            try
            {
                Microsoft.Win32.RegistryKey OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Office\\Outlook\\Addins\\PrinoRia");
                if (OurKey != null)
                {
                    OurKey.SetValue("FriendlyName", "PrinoRia");
                    OurKey.SetValue("Description", "PrinoRia - Do not disturb!");
                    OurKey.Close();
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        private System.Drawing.Icon GetMailItemIcon(bool smallicon)
        {
            
            Shell32.SHFILEINFO shFileInfo = new Shell32.SHFILEINFO();
            uint flags = Shell32.SHGFI_USEFILEATTRIBUTES | Shell32.SHGFI_ICON;
            if (smallicon)
                flags = flags + Shell32.SHGFI_SMALLICON;
            System.Drawing.Icon ico = null;
            try
            {
                Shell32.SHGetFileInfo("msg.msg",
                    Shell32.FILE_ATTRIBUTE_NORMAL,
                    ref shFileInfo,
                    (uint)Marshal.SizeOf(shFileInfo),
                    flags);

                ico = (Icon)Icon.FromHandle(shFileInfo.hIcon).Clone();
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }

            User32.DestroyIcon(shFileInfo.hIcon);

            return ico;
        }

        public static void SetOutlookOverlayIcon(int value)
        {
            try
            {
                OperatingSystem os = Environment.OSVersion;

                if (os.Version.Major < 6)
                {
                    return;
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
            try
            {
                Global.OutlookWndHandle = User32.FindWindow("rctrl_renwnd32\0", null);

                if (Global.OutlookWndHandle != IntPtr.Zero)
                {
                    TaskbarManager tm = TaskbarManager.Instance;
                    switch (value)
                    {
                        case 0:
                            tm.SetOverlayIcon(Global.OutlookWndHandle, null, "Outlook");
                            break;
                        case 1:
                            tm.SetOverlayIcon(Global.OutlookWndHandle, PrinoRia.Properties.Resources.mailItemIcon, "Outlook");
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        
        private void ShowDigestFolder(bool visible)
        {
            try
            {
                if (Global.digestFolders == null)
                    return;
                if (Global.digestFolders.Count == 0)
                    return;
                foreach (DigestFolder oldDigestFolder in Global.digestFolders)
                {
                    try
                    {
                        Outlook.MAPIFolder folder = oldDigestFolder.Folder;
                        if (folder != null)
                        {
                            Outlook.PropertyAccessor pa = folder.PropertyAccessor;
                            if (pa != null)
                            {
                                pa.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10F4000B", visible);
                                pa = null;
                            }
                            folder = null;
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.Log(exc);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        public static void IncreaseTotalReceivedCount()
        {
            
            try
            {
                Global.TotalReceivedCount++;
                SetSetting("totalemailsreceived", Global.TotalReceivedCount.ToString());
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        public static void IncreaseTotalDigestedCount()
        {

            try
            {
                Global.TotalDigestedCount++;
                SetSetting("emailsdigested", Global.TotalDigestedCount.ToString());
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        private void CheckConnection(object state)
        {
            try
            {
                string[] hosts = ((string)state).Split(',');

                Logger.Log("Check connectivity...");

                Ping p = new System.Net.NetworkInformation.Ping();
                byte[] buffer = new byte[32];
                int timeout = 1000;
                int attemptsCount = 5;
                int minSuccessAttempts = 3;
                int successAttempts = 0;
                PingOptions po = new PingOptions();
                Global.fenrorexavailable = false;
                Global.cdnfenrorexavailable = false;
                Global.youtubeavailable = false;

                foreach (string host in hosts)
                {
                    successAttempts = 0;
                    Logger.Log("Ping " + host);
                    for (int i = 0; i < attemptsCount; i++)
                    {
                        try
                        {
                            PingReply reply = p.Send(host, timeout, buffer, po);
                            if (reply.Status == IPStatus.Success)
                            {
                                successAttempts++;
                            }
                        }
                        catch (Exception exc)
                        {
                            Logger.Log(exc);
                        }
                    }
                    if (successAttempts >= minSuccessAttempts)
                    {
                        Logger.Log("Ping finished. Host " + host + " available (" + successAttempts.ToString() + "/" + attemptsCount.ToString() + ")");
                        switch (host)
                        {
                            case "fenrorex.com":
                                Global.fenrorexavailable = true;
                                break;
                            case "cdn.fenrorex.com":
                                Global.cdnfenrorexavailable = true;
                                break;
                            case "youtube.com":
                                Global.youtubeavailable = true;
                                break;
                        }

                    }
                    else
                    {
                        Logger.Log("Ping failed. Host " + host + " temporarily or permanently unavailable(" + successAttempts.ToString() + "/" + attemptsCount.ToString() + ")");
                    }
                }

                Logger.Log("Try to get default proxy settings...");
                foreach (string host in hosts)
                {
                    try
                    {
                        WebProxy proxy = WebProxy.GetDefaultProxy();
                        Uri targetUri = new Uri("http://" + host);
                        Uri proxyUri = proxy.GetProxy(targetUri);
                        if (proxyUri == targetUri) Logger.Log(String.Format("No proxy for {0}", targetUri));
                        else Logger.Log(String.Format("Proxy for {0} is {1}", targetUri.ToString() + "\r\n", proxyUri.ToString()));
                    }
                    catch (Exception exc)
                    {
                        Logger.Log(exc);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
            try
            {
                if (Global.fenrorexavailable)
                {
                    HttpWebRequest wreq = (HttpWebRequest)WebRequest.Create(Global.yvideourl);
                    wreq.Method = "HEAD";
                    wreq.AllowAutoRedirect = true;

                    HttpWebResponse wres = (HttpWebResponse)wreq.GetResponse();

                    if (wres.ResponseUri != null)
                        if (wres.ResponseUri.AbsoluteUri != "")
                            Logger.Log("Tutorial video url (redirected): " + wres.ResponseUri.AbsoluteUri);
                    wres.Close();
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        public static List<Account> GetInboxEntryIds()
        {
            List<Account> accounts = new List<Account>();


            string profilepath = "Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows Messaging Subsystem\\Profiles";
            string default_profile = "";
            string accountsSubkey = "9375CFF0413111d3B88A00104B2A6676";
            List<string> subkeys = new List<string>();
            try
            {
                Microsoft.Win32.RegistryKey OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(profilepath);
                if (OurKey != null)
                {
                    default_profile = (string)OurKey.GetValue("DefaultProfile", null);
                    if (default_profile != null)
                    {
                        profilepath = profilepath + "\\" + default_profile + "\\" + accountsSubkey;
                        OurKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(profilepath);
                        if (OurKey != null)
                        {
                            string[] subkeysnames = OurKey.GetSubKeyNames();
                            foreach (string keyname in subkeysnames)
                            {
                                subkeys.Add(profilepath + "\\" + keyname);
                            }
                            foreach (string subkey in subkeys)
                            {
                                OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subkey);
                                if (OurKey != null)
                                {

                                    string deliveryfolderentryid = String.Empty;
                                    string deliverystoreentryid = String.Empty;
                                    string StringForAccount = String.Empty;
                                    StringBuilder sb = new StringBuilder();

                                    try
                                    {
                                        byte[] valueFolder = (byte[])OurKey.GetValue("Delivery Folder EntryID", null);

                                        if (valueFolder != null)
                                        {
                                            for (int i = 0; i < valueFolder.Length; i++)
                                            {
                                                deliveryfolderentryid += valueFolder[i].ToString("x2");
                                            }
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        Logger.Log(exc);
                                    }

                                    try
                                    {
                                        byte[] valueStore = (byte[])OurKey.GetValue("Delivery Store EntryID", null);

                                        if (valueStore != null)
                                        {
                                            for (int i = 0; i < valueStore.Length; i++)
                                            {
                                                deliverystoreentryid += valueStore[i].ToString("x2");
                                            }
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        Logger.Log(exc);
                                    }


                                    try
                                    {
                                        StringForAccount = String.Empty;
                                        byte[] displayName = (byte[])OurKey.GetValue("Display Name", null);

                                        if (displayName != null)
                                        {
                                            StringForAccount = System.Text.Encoding.Unicode.GetString(displayName);
                                        }


                                        if (StringForAccount != String.Empty)
                                        {
                                            sb.Append(StringForAccount);
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        Logger.Log(exc);
                                    }



                                    if (deliveryfolderentryid != string.Empty && deliverystoreentryid != string.Empty && sb.ToString() != string.Empty &&
                                        deliveryfolderentryid.Length > 0 && deliverystoreentryid.Length > 0 && sb.ToString().Length > 0)
                                    {
                                        Account acc = new Account();
                                        acc.DeliveryFolderEntryID = deliveryfolderentryid;
                                        acc.DeliveryStoreEntryID = deliverystoreentryid;
                                        acc.DisplayName = sb.ToString();

                                        accounts.Add(acc);
                                    }

                                    OurKey.Close();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }

        
            if (accounts.Count == 0)
            {
                {
                    default_profile = "";
                    try
                    {
                        Microsoft.Win32.RegistryKey ofcKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\15.0\\Outlook");
                        if (ofcKey != null)
                        {
                            default_profile = (string)ofcKey.GetValue("DefaultProfile", "");
                            ofcKey.Close();
                        }
                        if (default_profile != "")
                        {
                            string profilepath_p = "Software\\Microsoft\\Office\\15.0\\Outlook\\Profiles\\" + default_profile + "\\" + accountsSubkey + "\\";
                            ofcKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(profilepath_p);
                            if (ofcKey != null)
                            {
                                subkeys.Clear();
                                string[] subkeysnames = ofcKey.GetSubKeyNames();
                                foreach (string keyname in subkeysnames)
                                {
                                    subkeys.Add(profilepath_p + "\\" + keyname);
                                }
                                foreach (string subkey in subkeys)
                                {
                                    Microsoft.Win32.RegistryKey OurKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subkey);
                                    if (OurKey != null)
                                    {
                                        string deliveryfolderentryid = String.Empty;
                                        string deliverystoreentryid = String.Empty;
                                        string StringForAccount = String.Empty;
                                        
                                
                                        try
                                        {
                                            byte[] valueFolder = (byte[])OurKey.GetValue("Delivery Folder EntryID", null);

                                            if (valueFolder != null)
                                            {
                                                for (int i = 0; i < valueFolder.Length; i++)
                                                {
                                                    deliveryfolderentryid += valueFolder[i].ToString("x2");
                                                }
                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            Logger.Log(exc);
                                        }
                                
                                        try
                                        {
                                            byte[] valueStore = (byte[])OurKey.GetValue("Delivery Store EntryID", null);

                                            if (valueStore != null)
                                            {
                                                for (int i = 0; i < valueStore.Length; i++)
                                                {
                                                    deliverystoreentryid += valueStore[i].ToString("x2");
                                                }
                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            Logger.Log(exc);
                                        }
                                
                                        try
                                        {
                                            StringForAccount = String.Empty;
                                            byte[] displayName = (byte[])OurKey.GetValue("Display Name", null);

                                            if (displayName != null)
                                            {
                                                StringForAccount = System.Text.Encoding.Unicode.GetString(displayName);
                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            Logger.Log(exc);
                                        }
                                
                                
                                
                                        if (deliveryfolderentryid != string.Empty && deliverystoreentryid != string.Empty && StringForAccount != string.Empty &&
                                            deliveryfolderentryid.Length > 0 && deliverystoreentryid.Length > 0 && StringForAccount.Length > 0)
                                        {
                                            Account acc = new Account();
                                            acc.DeliveryFolderEntryID = deliveryfolderentryid;
                                            acc.DeliveryStoreEntryID = deliverystoreentryid;
                                            acc.DisplayName = StringForAccount;

                                            accounts.Add(acc);
                                        }

                                        OurKey.Close();
                                    }
                                }
                            }
                        }

                    
                    }
                    catch (Exception exc)
                    {
                        Logger.Log(exc);
                    }
                }
            }

            return accounts;
        }

        private void PrinoRia_Shutdown(object sender, System.EventArgs e)
        {
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new okiRibbon();
        }

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(PrinoRia_Startup);
            this.Shutdown += new System.EventHandler(PrinoRia_Shutdown);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        public PrinoRiaAddIn() : base("AddIn", "ThisAddIn")
        {
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Outlook.Application>(typeof(Outlook.Application), "Application");
            Globals.PrinoRiaAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void InitializeDataBindings()
        {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeCachedData()
        {
            if (this.DataHost == null)
            {
                return;
            }
            if (this.DataHost.IsCacheInitialized)
            {
                this.DataHost.FillCachedData(this);
            }
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void BindToData()
        {
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            this.BeginInit();
            this.CustomTaskPanes.BeginInit();
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.CustomTaskPanes.EndInit();
            this.EndInit();
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeControls()
        {
            this.CustomTaskPanes = new Microsoft.Office.Tools.CustomTaskPaneCollection(this.ItemProvider, this.HostContext, "CustomTaskPanes", this, "CustomTaskPanes");
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            this.CustomTaskPanes.Dispose();
            base.OnShutdown();
        }
    }
}
