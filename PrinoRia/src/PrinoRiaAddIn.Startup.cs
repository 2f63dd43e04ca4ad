/*
 * Startup wiring for the add-in. It reads the work and install folders from the current user's
 * registry and points the log and the database connection string at the work folder. It then loads
 * settings and digests and hooks new-item events on each Inbox and digest folder it finds. It also
 * subscribes to store-add, context-menu and logon events and shows a tray icon. The Items and
 * Stores objects that raise these events are kept in fields so their handlers keep firing. The
 * context-menu handler rebuilds a popup with one button per loaded digest each time it runs.
 */
namespace PrinoRia
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Office.Core;
    using Outlook = Microsoft.Office.Interop.Outlook;

    public sealed partial class PrinoRiaAddIn
    {
        /// <summary>
        /// The order matters: Global.ns and workFolder must be set before the log, settings and
        /// digester use them. A single try block covers everything, so an exception at any step is
        /// logged and skips every later step, for example the event hooks and the tray icon.
        /// </summary>
        private void PrinoRia_Startup(object sender, System.EventArgs e)
        {
            try
            {
                Global.olApp = this.Application;
                Global.ns = this.Application.GetNamespace("MAPI");

                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Fenrorex\\PrinoRia");
                // Without the key, workFolder keeps its prior value, and the database and log
                // paths are built from that value.
                if (key != null)
                {
                    Global.workFolder = (string)key.GetValue("SettingsPath", "");
                    // Adds a trailing backslash so that plain concatenation forms paths. For
                    // example, C:\Data becomes C:\Data\ and the log becomes C:\Data\prinoria.log.
                    // An empty value stays empty, which leaves the paths relative.
                    if (Global.workFolder.Length > 0 && Global.workFolder[Global.workFolder.Length - 1] != '\\')
                    {
                        Global.workFolder += "\\";
                    }
                    Global.installfolder = (string)key.GetValue("Path", "");
                    if (Global.installfolder.Length > 0 && Global.installfolder[Global.installfolder.Length - 1] != '\\')
                    {
                        Global.installfolder += "\\";
                    }
                    key.Close();
                }
                // The template's placeholder receives the full database file path.
                Global.ConnectionString = String.Format(Global.ConnectionStringTemplate, Global.workFolder + Global.db_name);
                Logger.fileName = Global.workFolder + "prinoria.log";
                Logger.folderName = Global.workFolder;
                Logger.Log("----------------------");
                Logger.Log("PrinoRia started. Work folder: " + Global.workFolder);

                // The lists are created fresh before anything adds to them. AddDigestFolder fills
                // digestFolders and FolderItems, and the context menu fills menuButtons.
                Global.Settings = new List<SettingItem>();
                Global.IDsExceptions = new List<string>();
                Global.lastEmailsList = new List<Outlook.MailItem>();
                Global.digestFolders = new List<DigestFolder>();
                MoveTasks = new List<MoveTask>();
                AddStoreTasks = new List<AddStoreTask>();
                FolderItems = new List<Outlook.Items>();
                menuButtons = new List<CommandBarButton>();

                // Settings load before UpgradeDB and before every GetSetting read below.
                LoadSettings(Global.workFolder + Global.db_name);
                UpgradeDB();
                // A flag is on only for the exact string "1". Any other value, such as "0" or
                // "true", means off.
                Global.VerboseLogging = GetSetting("verboselogging") == "1";
                Global.HandleInboxSubfolders = GetSetting("handleinboxsubfolders") == "1";
                Global.SendDigest = GetSetting("senddigest") == "1";
                // TryParse leaves 0 on missing or bad input, so 0 is what FromUnixTime then
                // receives.
                long.TryParse(GetSetting("firstusedtime"), out Global.eFirstUsedTime);
                Global.firstUsedTime = FromUnixTime(Global.eFirstUsedTime);
                int.TryParse(GetSetting("totalemailsreceived"), out Global.TotalReceivedCount);
                int.TryParse(GetSetting("emailsdigested"), out Global.TotalDigestedCount);
                Global.shownewmailnotifier = GetSetting("shownewmailnotifier") == "1";
                Global.showdigestnotifier = GetSetting("showdigestnotifier") == "1";
                Global.localizer = new Localizer("PrinoRia.languages", Global.LanguageID);

                c2();
                Global.active = c1();
                Logger.Log("Active: " + Global.active.ToString());

                // The default Inbox is added first; the loop below then scans the top-level
                // folders of every store.
                Outlook.MAPIFolder inbox = Global.ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);
                AddDigestFolder(inbox);
                foreach (Outlook.MAPIFolder storeFolder in Global.ns.Folders)
                {
                    foreach (Outlook.MAPIFolder folder in storeFolder.Folders)
                    {
                        string name = folder.Name.ToUpper();
                        // Names are compared upper-cased against the default Inbox's name and two
                        // fixed names. The default Inbox matches as well, and AddDigestFolder's
                        // DigestFolderExists check is what skips it the second time.
                        if (name.Equals(inbox.Name.ToUpper()) || name.Equals("INBOX") || name.Equals("ВХОДЯЩИЕ"))
                        {
                            AddDigestFolder(folder);
                        }
                    }
                }
                if (Global.HandleInboxSubfolders)
                {
                    // ToArray takes a snapshot because the loop adds to Global.digestFolders, and
                    // changing a List while enumerating it throws. Only direct subfolders of each
                    // Inbox are covered.
                    foreach (DigestFolder general in Global.digestFolders.ToArray())
                    {
                        foreach (Outlook.MAPIFolder subFolder in general.Inbox.Folders)
                        {
                            // Skips the Digests subfolder, matched by exact, case-sensitive name.
                            // The other subfolders share their Inbox's digest folder: ID is that
                            // folder's EntryID, General is false, and only the subfolder gets an
                            // ItemAdd hook.
                            if (!subFolder.Name.Equals("Digests"))
                            {
                                DigestFolder df = new DigestFolder();
                                df.ID = general.Folder.EntryID;
                                df.ParentID = subFolder.EntryID;
                                df.Folder = general.Folder;
                                df.Inbox = subFolder;
                                df.General = false;
                                Global.digestFolders.Add(df);
                                HookItemAdd(subFolder, items_ItemAdd);
                            }
                        }
                    }
                }
                Logger.Log("Digest folders: " + Global.digestFolders.Count);

                // The digester opens the same database file as the settings and is created after
                // the digest folders are known.
                Global.digester = new Digester(Global.workFolder + Global.db_name);
                Global.digester.LoadDigests();
                Logger.Log("Digests count: " + Global.digester.Digests.Count);

                // Held in a field so that the StoreAdd subscription stays alive. An unreferenced
                // interop wrapper can be collected and stop raising events.
                stores = Global.ns.Stores;
                stores.StoreAdd += new Outlook.StoresEvents_12_StoreAddEventHandler(okiStoreAdd);
                this.Application.ItemContextMenuDisplay += new Outlook.ApplicationEvents_11_ItemContextMenuDisplayEventHandler(Application_ItemContextMenuDisplay);
                this.Application.MAPILogonComplete += new Outlook.ApplicationEvents_11_MAPILogonCompleteEventHandler(PrinoRia_MAPILogonComplete);

                // A single Notifier instance is created here; its tick only hides it, so it can be
                // reused.
                Global.notifier = new Notifier();
                Global.notifyIcon = new System.Windows.Forms.NotifyIcon();
                Global.notifyIcon.Icon = PrinoRia.Properties.Resources.mailItemIcon;
                Global.notifyIcon.Text = "PrinoRia";
                Global.notifyIcon.Click += new EventHandler(NotifyIcon1_Click);
                Global.notifyIcon.Visible = true;

                SetDesktopAlerts(0);
                SetPlaySound(0);
                SetShowEnvelope(0);
                SetWarnDelete(0);
                SetPurgeOnSwitchFolder(1);
                UpdateAddinInfo();
                ShowDigestFolder(GetSetting("showdigestsfolder") == "1");
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        // The Digests folder of an Inbox, found or made, with the new-mail hooks of both; true when it is in Global.digestFolders.
        internal bool AddDigestFolder(Outlook.MAPIFolder inbox)
        {
            // An existing digest folder is preferred. Creation is tried only when none is found,
            // and a null from both means this Inbox is left out.
            Outlook.MAPIFolder digestFolder = GetDigestFolder(inbox);
            if (digestFolder == null)
            {
                digestFolder = CreateDigestFolder(inbox);
            }
            if (digestFolder == null)
            {
                return false;
            }
            // Entries are keyed by the pair of digest-folder and Inbox IDs, so repeated calls for
            // the same Inbox add no second entry and no second pair of hooks.
            if (!DigestFolderExists(digestFolder.EntryID, inbox.EntryID))
            {
                DigestFolder df = new DigestFolder();
                df.ID = digestFolder.EntryID;
                df.ParentID = inbox.EntryID;
                df.Folder = digestFolder;
                df.Inbox = inbox;
                df.General = true;
                Global.digestFolders.Add(df);
                // New mail in the Inbox goes to items_ItemAdd; items that land in the digest
                // folder itself go to DigestFolder_ItemAdd.
                HookItemAdd(inbox, items_ItemAdd);
                HookItemAdd(digestFolder, DigestFolder_ItemAdd);
            }
            return true;
        }

        /// <summary>
        /// Keeping each Items object in FolderItems keeps its ItemAdd handler alive. A fresh
        /// folder.Items wrapper with no reference can be collected and stop raising events.
        /// </summary>
        private static void HookItemAdd(Outlook.MAPIFolder folder, Outlook.ItemsEvents_ItemAddEventHandler handler)
        {
            Outlook.Items items = folder.Items;
            items.ItemAdd += handler;
            FolderItems.Add(items);
        }

        /// <summary>
        /// Runs each time Outlook shows an item context menu. The selection is kept in
        /// menuSelection, and menuButtons is cleared and refilled so that it holds only this menu's
        /// buttons. Those references keep their Click handlers alive.
        /// </summary>
        private void Application_ItemContextMenuDisplay(CommandBar CommandBar, Outlook.Selection Selection)
        {
            try
            {
                menuSelection = Selection;
                menuButtons.Clear();
                // The final true adds the control as temporary, so Office does not save it with
                // the command bar.
                okiCustomItem = (CommandBarPopup)CommandBar.Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);
                okiCustomItem.Caption = Global.localizer.GetString("okiToolbar.okiCustomButton.Caption");
                okiCustomItem.Visible = true;
                foreach (DigestItem digest in Global.digester.Digests)
                {
                    CommandBarButton button = (CommandBarButton)okiCustomItem.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
                    button.Caption = digest.Name;
                    // The tag carries the digest ID; for example, digest 7 gives okiCustomButton7.
                    button.Tag = "okiCustomButton" + digest.ID.ToString();
                    SetImage(button, PrinoRia.Properties.Resources.mailItemIcon);
                    button.Click += new _CommandBarButtonEvents_ClickEventHandler(AddToDigestButtonClick);
                    menuButtons.Add(button);
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }
    }
}
