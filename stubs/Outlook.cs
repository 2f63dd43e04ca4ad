// STAND-IN for the Outlook object model (Microsoft.Office.Interop.Outlook), which no package registry serves.
// A small working mailbox: accounts and stores, each store with its root, Inbox, Sent Items and Deleted Items.
// new Application() opens the mailbox from the XML file that the environment variable OUTLOOK_MAILBOX names,
// Quit() writes it back. Only the members that PrinoRia, its Installer, its host example and tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderDeletedItems = 3, olFolderSentMail = 5, olFolderInbox = 6 }
    public enum OlItemType { olMailItem = 0 }
    /// <summary>
    /// This stub lacks olFormatUnspecified and olFormatRichText, which Outlook's OlBodyFormat also
    /// has.
    /// </summary>
    public enum OlBodyFormat { olFormatPlain = 1, olFormatHTML = 2 }
    public enum OlImportance { olImportanceLow = 0, olImportanceNormal = 1, olImportanceHigh = 2 }
    public enum OlSensitivity { olNormal = 0, olPersonal = 1, olPrivate = 2, olConfidential = 3 }
    public enum OlDownloadState { olHeaderOnly = 0, olFullItem = 1 }
    public enum OlAttachmentType { olByValue = 1, olEmbeddeditem = 5 }
    public enum OlAccountType { olExchange = 0, olImap = 1, olPop3 = 2 }

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void StoresEvents_12_StoreAddEventHandler(Store Store);
    public delegate void ApplicationEvents_11_ItemContextMenuDisplayEventHandler(CommandBar CommandBar, Selection Selection);
    public delegate void ApplicationEvents_11_MAPILogonCompleteEventHandler();

    public abstract class _Application
    {
        public Application Application { get { return (Application)this; } }
    }

    public class Application : _Application
    {
        private readonly SynchronizationContext context;
        private readonly NameSpace session;
        private readonly Explorer explorer;
        private readonly string fileName;
        private bool quitting;

        public event ApplicationEvents_11_ItemContextMenuDisplayEventHandler ItemContextMenuDisplay;
        public event ApplicationEvents_11_MAPILogonCompleteEventHandler MAPILogonComplete;

        public Application()
        {
            context = SynchronizationContext.Current;
            fileName = Environment.GetEnvironmentVariable("OUTLOOK_MAILBOX");
            session = new NameSpace(this);
            if (!String.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                session.Load(XDocument.Load(fileName).Root);
            }
            session.AddAccountStores();
            explorer = new Explorer(this);
        }

        /// <summary>
        /// The type argument is ignored in this stub; Outlook supports only "MAPI".
        /// </summary>
        public NameSpace GetNamespace(string Type)
        {
            return session;
        }

        /// <summary>
        /// This stub always returns its one Explorer, while Outlook returns null when no explorer
        /// window is open.
        /// </summary>
        public Explorer ActiveExplorer()
        {
            return explorer;
        }

        // Outlook's own right click on the selected items: raises ItemContextMenuDisplay and hands back the menu.
        public CommandBar ShowItemContextMenu()
        {
            CommandBar menu = new CommandBar();
            if (ItemContextMenuDisplay != null)
            {
                ItemContextMenuDisplay(menu, explorer.Selection);
            }
            return menu;
        }

        /// <summary>
        /// Here Quit delivers every queued message at once and saves the mailbox file instead of
        /// closing Outlook. Events raised afterwards are dropped.
        /// </summary>
        public void Quit()
        {
            quitting = true;
            session.DeliverPending();
            if (!String.IsNullOrEmpty(fileName))
            {
                session.ToXml().Save(fileName);
            }
        }

        internal void RaiseLogon()
        {
            if (MAPILogonComplete != null)
            {
                MAPILogonComplete();
            }
        }

        // Outlook raises its events on its main thread: the thread that created the Application.
        internal void Raise(System.Action handler)
        {
            if (quitting)
            {
                return;
            }
            if (context != null)
            {
                context.Post(delegate { handler(); }, null);
            }
            else
            {
                handler();
            }
        }
    }

    public class NameSpace
    {
        internal readonly object Sync = new object();
        private readonly Application application;
        private readonly List<Store> stores = new List<Store>();
        private readonly List<Account> accounts = new List<Account>();
        private readonly List<KeyValuePair<MAPIFolder, string>> pending = new List<KeyValuePair<MAPIFolder, string>>();

        internal NameSpace(Application application)
        {
            this.application = application;
            Stores = new Stores(this, stores);
            Accounts = new Accounts(accounts);
        }

        public Application Application { get { return application; } }
        public Stores Stores { get; private set; }
        public Accounts Accounts { get; private set; }
        /// <summary>
        /// Settable in this stub; Outlook's NameSpace.Offline is read-only.
        /// </summary>
        public bool Offline { get; set; }

        public Folders Folders
        {
            get { return new Folders(null, stores.Select(s => s.GetRootFolder()).ToList()); }
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            // This stub takes the folder from the first store in list order, while Outlook uses
            // the profile's default store.
            return stores[0].GetDefaultFolder(FolderType);
        }

        /// <summary>
        /// EntryIDStore is ignored in this stub, and every store is searched in turn. Outlook can
        /// use it to open the right store.
        /// </summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore)
        {
            lock (Sync)
            {
                foreach (Store store in stores)
                {
                    MailItem item = store.GetRootFolder().FindItem(EntryIDItem);
                    if (item != null)
                    {
                        return item;
                    }
                }
            }
            throw new COMException("The message could not be found: " + EntryIDItem);
        }

        public Recipient CreateRecipient(string RecipientName)
        {
            return new Recipient(this, RecipientName);
        }

        public void AddStore(object Store)
        {
            string path = (string)Store;
            Store store = new Store(this, System.IO.Path.GetFileNameWithoutExtension(path), path);
            lock (Sync)
            {
                stores.Add(store);
            }
            Stores.RaiseStoreAdd(store);
        }

        /// <summary>
        /// Profile, password, dialog and new-session arguments are all ignored here. Outlook uses
        /// them to pick and open a profile.
        /// </summary>
        public void Logon(object Profile = null, object Password = null, object ShowDialog = null, object NewSession = null)
        {
            application.RaiseLogon();
        }

        internal Account FindAccount(string address)
        {
            return accounts.FirstOrDefault(a => a.SmtpAddress.Equals(address, StringComparison.OrdinalIgnoreCase) ||
                a.DisplayName.Equals(address, StringComparison.OrdinalIgnoreCase));
        }

        // What the mail server does after a send: the message reaches the recipient's Inbox a moment later.
        internal void QueueDelivery(MAPIFolder inbox, string message)
        {
            KeyValuePair<MAPIFolder, string> delivery = new KeyValuePair<MAPIFolder, string>(inbox, message);
            lock (Sync)
            {
                pending.Add(delivery);
            }
            Timer timer = null;
            timer = new Timer(delegate
            {
                timer.Dispose();
                Deliver(delivery);
            }, null, 1000, Timeout.Infinite);
        }

        internal void DeliverPending()
        {
            KeyValuePair<MAPIFolder, string>[] all;
            lock (Sync)
            {
                all = pending.ToArray();
            }
            foreach (KeyValuePair<MAPIFolder, string> delivery in all)
            {
                Deliver(delivery);
            }
        }

        private void Deliver(KeyValuePair<MAPIFolder, string> delivery)
        {
            lock (Sync)
            {
                if (!pending.Remove(delivery))
                {
                    return;
                }
            }
            delivery.Key.Deliver(delivery.Value);
        }

        internal void AddAccountStores()
        {
            foreach (Account account in accounts)
            {
                account.DeliveryStore = stores.FirstOrDefault(s => s.DisplayName.Equals(account.DisplayName, StringComparison.OrdinalIgnoreCase));
                if (account.DeliveryStore == null)
                {
                    account.DeliveryStore = new Store(this, account.DisplayName, "");
                    stores.Add(account.DeliveryStore);
                }
            }
            if (stores.Count == 0)
            {
                stores.Add(new Store(this, "Personal Folders", ""));
            }
        }

        internal void Load(XElement root)
        {
            Offline = (bool?)root.Attribute("offline") ?? false;
            foreach (XElement a in root.Elements("account"))
            {
                accounts.Add(new Account((string)a.Attribute("name") ?? (string)a.Attribute("smtp"), (string)a.Attribute("smtp"),
                    (OlAccountType)Enum.Parse(typeof(OlAccountType), (string)a.Attribute("type") ?? "olImap")));
            }
            foreach (XElement s in root.Elements("store"))
            {
                stores.Add(new Store(this, s));
            }
        }

        internal XElement ToXml()
        {
            lock (Sync)
            {
                return new XElement("mailbox", new XAttribute("offline", Offline),
                    accounts.Select(a => new XElement("account", new XAttribute("name", a.DisplayName), new XAttribute("smtp", a.SmtpAddress), new XAttribute("type", a.AccountType))),
                    stores.Select(s => s.ToXml()));
            }
        }
    }

    public class Account
    {
        internal Account(string displayName, string smtpAddress, OlAccountType accountType)
        {
            DisplayName = displayName;
            SmtpAddress = smtpAddress;
            AccountType = accountType;
        }

        public string DisplayName { get; private set; }
        public string SmtpAddress { get; private set; }
        public OlAccountType AccountType { get; private set; }
        public Store DeliveryStore { get; internal set; }
    }

    public class Accounts : IEnumerable
    {
        private readonly List<Account> list;

        internal Accounts(List<Account> list)
        {
            this.list = list;
        }

        public int Count { get { return list.Count; } }

        public Account this[object Index] { get { return list[(int)Index - 1]; } }

        public IEnumerator GetEnumerator()
        {
            return list.ToArray().GetEnumerator();
        }
    }

    public class Store
    {
        private readonly MAPIFolder root;

        internal Store(NameSpace session, string displayName, string filePath)
        {
            Session = session;
            DisplayName = displayName;
            FilePath = filePath;
            StoreID = NewID();
            root = new MAPIFolder(this, null, displayName, NewID());
            foreach (string name in new string[] { "Inbox", "Sent Items", "Deleted Items" })
            {
                root.Folders.Add(name);
            }
        }

        internal Store(NameSpace session, XElement e)
        {
            Session = session;
            DisplayName = (string)e.Attribute("name");
            FilePath = (string)e.Attribute("path") ?? "";
            StoreID = (string)e.Attribute("id") ?? NewID();
            root = new MAPIFolder(this, null, e.Element("folder"));
        }

        internal NameSpace Session { get; private set; }
        public string DisplayName { get; private set; }
        public string StoreID { get; private set; }
        public string FilePath { get; private set; }
        public bool IsDataFileStore { get { return FilePath != ""; } }
        /// <summary>
        /// Always true in this stub; Outlook reports false for a store that is not open.
        /// </summary>
        public bool IsOpen { get { return true; } }

        public MAPIFolder GetRootFolder()
        {
            return root;
        }

        /// <summary>
        /// Only Inbox, Sent Items and Deleted Items are known here, and any other folder type
        /// yields Deleted Items. Outlook returns the folder that matches the requested type.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            string name = FolderType == OlDefaultFolders.olFolderInbox ? "Inbox" : FolderType == OlDefaultFolders.olFolderSentMail ? "Sent Items" : "Deleted Items";
            return (MAPIFolder)root.Folders[name];
        }

        internal XElement ToXml()
        {
            return new XElement("store", new XAttribute("name", DisplayName), new XAttribute("id", StoreID), new XAttribute("path", FilePath), root.ToXml());
        }

        internal static string NewID()
        {
            return "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }
    }

    public class Stores : IEnumerable
    {
        private readonly NameSpace session;
        private readonly List<Store> list;

        public event StoresEvents_12_StoreAddEventHandler StoreAdd;

        internal Stores(NameSpace session, List<Store> list)
        {
            this.session = session;
            this.list = list;
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToArray().GetEnumerator();
        }

        internal void RaiseStoreAdd(Store store)
        {
            session.Application.Raise(delegate
            {
                if (StoreAdd != null)
                {
                    StoreAdd(store);
                }
            });
        }
    }

    public class MAPIFolder
    {
        internal readonly List<MAPIFolder> SubFolders = new List<MAPIFolder>();

        internal MAPIFolder(Store store, MAPIFolder parent, string name, string entryID)
        {
            Store = store;
            ParentFolder = parent;
            Name = name;
            EntryID = entryID;
            Folders = new Folders(this, SubFolders);
            Items = new Items(this);
            PropertyAccessor = new PropertyAccessor();
        }

        internal MAPIFolder(Store store, MAPIFolder parent, XElement e)
            : this(store, parent, (string)e.Attribute("name"), (string)e.Attribute("id"))
        {
            PropertyAccessor.Load(e);
            foreach (XElement f in e.Elements("folder"))
            {
                SubFolders.Add(new MAPIFolder(store, this, f));
            }
            foreach (XElement i in e.Elements("item"))
            {
                Items.List.Add(new MailItem(this, i));
            }
        }

        internal MAPIFolder ParentFolder { get; private set; }
        public string Name { get; private set; }
        public string EntryID { get; private set; }
        public string StoreID { get { return Store.StoreID; } }
        public Store Store { get; private set; }
        public Folders Folders { get; private set; }
        public Items Items { get; private set; }
        public PropertyAccessor PropertyAccessor { get; private set; }
        public object Parent { get { return ParentFolder != null ? (object)ParentFolder : Store.Session; } }
        public string FolderPath { get { return ParentFolder != null ? ParentFolder.FolderPath + "\\" + Name : "\\\\" + Name; } }
        public string FullFolderPath { get { return FolderPath; } }

        // The mail server's part: an RFC 822 message (headers, a blank line, the body) is received into this folder.
        public MailItem Deliver(string message)
        {
            MailItem item = MailItem.Parse(message);
            item.UnRead = true;
            item.ReceivedTime = DateTime.Now;
            item.Place(this);
            return item;
        }

        internal MailItem FindItem(string entryID)
        {
            MailItem item = Items.List.FirstOrDefault(i => i.EntryID == entryID);
            foreach (MAPIFolder folder in SubFolders)
            {
                item = item ?? folder.FindItem(entryID);
            }
            return item;
        }

        internal XElement ToXml()
        {
            return new XElement("folder", new XAttribute("name", Name), new XAttribute("id", EntryID), PropertyAccessor.ToXml(),
                SubFolders.Select(f => f.ToXml()), Items.List.Select(i => i.ToXml()));
        }
    }

    public class Folders : IEnumerable
    {
        private readonly MAPIFolder owner;
        private readonly List<MAPIFolder> list;

        internal Folders(MAPIFolder owner, List<MAPIFolder> list)
        {
            this.owner = owner;
            this.list = list;
        }

        public int Count { get { return list.Count; } }

        public MAPIFolder this[object Index]
        {
            get
            {
                MAPIFolder folder = Index is int ? list[(int)Index - 1] : list.FirstOrDefault(f => f.Name.Equals((string)Index, StringComparison.OrdinalIgnoreCase));
                if (folder == null)
                {
                    throw new COMException("The folder was not found: " + Index);
                }
                return folder;
            }
        }

        /// <summary>
        /// Type is ignored in this stub; Outlook uses it to set the new folder's default item type.
        /// </summary>
        public MAPIFolder Add(string Name, object Type = null)
        {
            if (list.Any(f => f.Name.Equals(Name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new COMException("A folder of that name already exists: " + Name);
            }
            MAPIFolder folder = new MAPIFolder(owner.Store, owner, Name, Store.NewID());
            lock (owner.Store.Session.Sync)
            {
                list.Add(folder);
            }
            return folder;
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToArray().GetEnumerator();
        }
    }

    public class Items : IEnumerable
    {
        internal readonly List<MailItem> List = new List<MailItem>();
        private readonly MAPIFolder folder;

        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        internal Items(MAPIFolder folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// The type is ignored and a mail item is always made here; Outlook creates the item type
        /// requested.
        /// </summary>
        public object Add(object Type)
        {
            return new MailItem(folder);
        }

        public IEnumerator GetEnumerator()
        {
            lock (folder.Store.Session.Sync)
            {
                return List.ToArray().GetEnumerator();
            }
        }

        internal void RaiseItemAdd(MailItem item)
        {
            folder.Store.Session.Application.Raise(delegate
            {
                if (ItemAdd != null)
                {
                    ItemAdd(item);
                }
            });
        }
    }

    public class MailItem
    {
        internal const string TransportHeaders = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";
        private const string InternetHeaders = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";
        private MAPIFolder folder;
        private readonly MAPIFolder target;
        private string to;

        internal MailItem(MAPIFolder target)
        {
            this.target = target;
            EntryID = Store.NewID();
            Subject = "";
            Body = "";
            HTMLBody = "";
            BodyFormat = OlBodyFormat.olFormatPlain;
            Importance = OlImportance.olImportanceNormal;
            DownloadState = OlDownloadState.olFullItem;
            Recipients = new Recipients(this);
            Attachments = new Attachments();
            PropertyAccessor = new PropertyAccessor();
        }

        internal MailItem(MAPIFolder folder, XElement e) : this(folder)
        {
            this.folder = folder;
            EntryID = (string)e.Attribute("id");
            Subject = (string)e.Attribute("subject");
            SenderName = (string)e.Attribute("sendername");
            SenderEmailAddress = (string)e.Attribute("senderemail");
            to = (string)e.Attribute("to");
            CC = (string)e.Attribute("cc");
            SentOnBehalfOfName = (string)e.Attribute("onbehalf");
            ReceivedTime = (DateTime)e.Attribute("received");
            Sent = (bool)e.Attribute("sent");
            UnRead = (bool)e.Attribute("unread");
            BodyFormat = (OlBodyFormat)Enum.Parse(typeof(OlBodyFormat), (string)e.Attribute("format"));
            Importance = (OlImportance)Enum.Parse(typeof(OlImportance), (string)e.Attribute("importance"));
            Sensitivity = (OlSensitivity)Enum.Parse(typeof(OlSensitivity), (string)e.Attribute("sensitivity"));
            Body = (string)e.Element("body");
            HTMLBody = (string)e.Element("html");
            foreach (XElement r in e.Elements("recipient"))
            {
                Recipients.Add((string)r);
            }
            foreach (XElement a in e.Elements("attachment"))
            {
                Attachments.Add(new Attachment((string)a.Attribute("name"), Convert.FromBase64String((string)a)));
            }
            PropertyAccessor.Load(e);
        }

        public string EntryID { get; private set; }
        public object Parent { get { return folder; } }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string HTMLBody { get; set; }
        public OlBodyFormat BodyFormat { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public string CC { get; set; }
        public string SentOnBehalfOfName { get; set; }
        public Account SendUsingAccount { get; set; }
        /// <summary>
        /// Settable in this stub; ReceivedTime is read-only in Outlook.
        /// </summary>
        public DateTime ReceivedTime { get; set; }
        public bool Sent { get; private set; }
        public bool UnRead { get; set; }
        public OlImportance Importance { get; set; }
        public OlSensitivity Sensitivity { get; set; }
        /// <summary>
        /// Always olFullItem in this stub; Outlook reports olHeaderOnly for items whose bodies have
        /// not been downloaded.
        /// </summary>
        public OlDownloadState DownloadState { get; private set; }
        public Recipients Recipients { get; private set; }
        public Attachments Attachments { get; private set; }
        public PropertyAccessor PropertyAccessor { get; private set; }

        public string To
        {
            get { return to ?? String.Join("; ", Recipients.List.Select(r => r.Name)); }
            set { to = value; }
        }

        /// <summary>
        /// Counts only the UTF-8 bytes of the subject and both bodies plus the attachment bytes.
        /// Outlook reports the stored item's full size, so the numbers differ.
        /// </summary>
        public int Size
        {
            get { return Encoding.UTF8.GetByteCount(Subject + Body + HTMLBody) + Attachments.List.Sum(a => a.Size); }
        }

        // The folder the item is in, or, before its first Save, the folder it will land in.
        private MAPIFolder Home { get { return folder ?? target; } }

        internal NameSpace Session { get { return Home != null ? Home.Store.Session : null; } }

        public void Save()
        {
            if (folder == null)
            {
                Place(target);
            }
        }

        public object Move(MAPIFolder DestFldr)
        {
            MailItem moved = (MailItem)MemberwiseClone();
            moved.EntryID = Store.NewID();
            lock (Session.Sync)
            {
                if (folder != null)
                {
                    folder.Items.List.Remove(this);
                }
                folder = null;
            }
            moved.folder = null;
            moved.Place(DestFldr);
            return moved;
        }

        public void Delete()
        {
            MAPIFolder deleted = Home.Store.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
            if (folder == deleted)
            {
                lock (Session.Sync)
                {
                    folder.Items.List.Remove(this);
                }
                folder = null;
            }
            else
            {
                Move(deleted);
            }
        }

        /// <summary>
        /// Here a message reaches only recipients whose address or display name matches an account
        /// of this mailbox, and it arrives in that account's Inbox about a second later. Other
        /// recipients get nothing and no error is raised, while Outlook hands the message to the
        /// mail server for every recipient.
        /// </summary>
        public void Send()
        {
            Store store = SendUsingAccount != null && SendUsingAccount.DeliveryStore != null ? SendUsingAccount.DeliveryStore : Home.Store;
            if (SenderEmailAddress == null && SendUsingAccount != null)
            {
                SenderName = SendUsingAccount.DisplayName;
                SenderEmailAddress = SendUsingAccount.SmtpAddress;
            }
            string message = ToMessage();
            MailItem sent = (MailItem)Move(store.GetDefaultFolder(OlDefaultFolders.olFolderSentMail));
            sent.Sent = true;
            foreach (Recipient recipient in Recipients.List)
            {
                Account account = Session.FindAccount(recipient.Address ?? "");
                if (account != null && account.DeliveryStore != null)
                {
                    Session.QueueDelivery(account.DeliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderInbox), message);
                }
            }
        }

        internal void Place(MAPIFolder destination)
        {
            lock (destination.Store.Session.Sync)
            {
                folder = destination;
                destination.Items.List.Add(this);
            }
            destination.Items.RaiseItemAdd(this);
        }

        // The message as it leaves for the server: RFC 822 headers, a blank line, the body (multipart with attachments).
        private string ToMessage()
        {
            StringBuilder headers = new StringBuilder();
            string from = SentOnBehalfOfName ?? (SenderName + " <" + SenderEmailAddress + ">");
            headers.Append("From: " + from + "\r\nTo: " + String.Join(", ", Recipients.List.Select(r => r.Name + " <" + r.Address + ">")) + "\r\n");
            if (!String.IsNullOrEmpty(CC))
            {
                headers.Append("Cc: " + CC + "\r\n");
            }
            headers.Append("Subject: " + Subject + "\r\nDate: " + DateTime.Now.ToString("r") + "\r\n");
            headers.Append("Importance: " + Importance.ToString().Substring(12) + "\r\nSensitivity: " + Sensitivity.ToString().Substring(2) + "\r\n");
            foreach (KeyValuePair<string, object> property in PropertyAccessor.Values.Where(p => p.Key.StartsWith(InternetHeaders)))
            {
                headers.Append(property.Key.Substring(InternetHeaders.Length) + ": " + property.Value + "\r\n");
            }
            string type = BodyFormat == OlBodyFormat.olFormatHTML ? "text/html" : "text/plain";
            string text = BodyFormat == OlBodyFormat.olFormatHTML ? HTMLBody : Body;
            if (Attachments.Count == 0)
            {
                return headers + "Content-Type: " + type + "\r\n\r\n" + text;
            }
            string boundary = Guid.NewGuid().ToString("N");
            StringBuilder message = new StringBuilder(headers + "Content-Type: multipart/mixed; boundary=\"" + boundary + "\"\r\n\r\n");
            message.Append("--" + boundary + "\r\nContent-Type: " + type + "\r\n\r\n" + text + "\r\n");
            foreach (Attachment attachment in Attachments.List)
            {
                message.Append("--" + boundary + "\r\nContent-Disposition: attachment; filename=\"" + attachment.FileName +
                    "\"\r\nContent-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(attachment.Data) + "\r\n");
            }
            return message + "--" + boundary + "--\r\n";
        }

        internal byte[] ToBytes()
        {
            return Encoding.UTF8.GetBytes(ToMessage());
        }

        internal static MailItem Parse(string message)
        {
            MailItem item = new MailItem(null);
            Dictionary<string, string> headers;
            string body = SplitHeaders(message, out headers);
            item.PropertyAccessor.SetProperty(TransportHeaders, message.Substring(0, message.Length - body.Length));
            item.Sent = true;
            item.Subject = Header(headers, "subject");
            item.to = Header(headers, "to");
            item.CC = Header(headers, "cc");
            Recipient sender = new Recipient(null, Header(headers, "from"));
            item.SenderName = sender.Name;
            item.SenderEmailAddress = sender.Address;
            foreach (string address in (item.to + "," + item.CC).Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                item.Recipients.Add(address.Trim());
            }
            string importance = Header(headers, "importance").ToLowerInvariant() + Header(headers, "x-priority");
            item.Importance = importance.StartsWith("high") || importance.StartsWith("1") || importance.StartsWith("2") ? OlImportance.olImportanceHigh :
                importance.StartsWith("low") || importance.StartsWith("4") || importance.StartsWith("5") ? OlImportance.olImportanceLow : OlImportance.olImportanceNormal;
            string sensitivity = Header(headers, "sensitivity").ToLowerInvariant();
            item.Sensitivity = sensitivity == "personal" ? OlSensitivity.olPersonal : sensitivity == "private" ? OlSensitivity.olPrivate :
                sensitivity.EndsWith("confidential") ? OlSensitivity.olConfidential : OlSensitivity.olNormal;
            string contentType = Header(headers, "content-type");
            Match boundary = Regex.Match(contentType, "boundary=\"?([^\";]+)\"?");
            if (boundary.Success)
            {
                foreach (string part in body.Split(new string[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None).Skip(1))
                {
                    Dictionary<string, string> partHeaders;
                    string content = SplitHeaders(part.TrimStart('\r', '\n'), out partHeaders);
                    Match file = Regex.Match(Header(partHeaders, "content-disposition"), "filename=\"?([^\";]+)\"?");
                    if (file.Success)
                    {
                        item.Attachments.Add(new Attachment(file.Groups[1].Value, Header(partHeaders, "content-transfer-encoding").ToLowerInvariant() == "base64" ?
                            Convert.FromBase64String(content.Trim()) : Encoding.UTF8.GetBytes(content)));
                    }
                    else if (!part.StartsWith("--"))
                    {
                        item.SetBody(Header(partHeaders, "content-type"), content.TrimEnd('\r', '\n'));
                    }
                }
            }
            else
            {
                item.SetBody(contentType, body);
            }
            return item;
        }

        private void SetBody(string contentType, string text)
        {
            if (contentType.ToLowerInvariant().StartsWith("text/html"))
            {
                BodyFormat = OlBodyFormat.olFormatHTML;
                HTMLBody = text;
                Body = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            }
            else
            {
                Body = text;
                HTMLBody = "<html><body>" + WebUtility.HtmlEncode(text).Replace("\n", "<br>\n") + "</body></html>";
            }
        }

        private static string SplitHeaders(string message, out Dictionary<string, string> headers)
        {
            headers = new Dictionary<string, string>();
            string[] lines = message.Replace("\r\n", "\n").Split('\n');
            string last = null;
            int i = 0;
            for (; i < lines.Length && lines[i] != ""; i++)
            {
                if ((lines[i][0] == ' ' || lines[i][0] == '\t') && last != null)
                {
                    headers[last] += " " + lines[i].Trim();
                }
                else if (lines[i].IndexOf(':') > 0)
                {
                    last = lines[i].Substring(0, lines[i].IndexOf(':')).Trim().ToLowerInvariant();
                    headers[last] = lines[i].Substring(lines[i].IndexOf(':') + 1).Trim();
                }
            }
            return String.Join("\r\n", lines.Skip(i + 1));
        }

        private static string Header(Dictionary<string, string> headers, string name)
        {
            string value;
            return headers.TryGetValue(name, out value) ? value : "";
        }

        internal XElement ToXml()
        {
            return new XElement("item", new XAttribute("id", EntryID), new XAttribute("subject", Subject ?? ""),
                new XAttribute("sendername", SenderName ?? ""), new XAttribute("senderemail", SenderEmailAddress ?? ""),
                new XAttribute("to", To ?? ""), new XAttribute("cc", CC ?? ""), new XAttribute("received", ReceivedTime),
                new XAttribute("sent", Sent), new XAttribute("unread", UnRead), new XAttribute("format", BodyFormat),
                new XAttribute("importance", Importance), new XAttribute("sensitivity", Sensitivity),
                SentOnBehalfOfName != null ? new XAttribute("onbehalf", SentOnBehalfOfName) : null,
                new XElement("body", Body ?? ""), new XElement("html", HTMLBody ?? ""),
                Recipients.List.Select(r => new XElement("recipient", r.Name + " <" + r.Address + ">")),
                Attachments.List.Select(a => new XElement("attachment", new XAttribute("name", a.FileName), Convert.ToBase64String(a.Data))),
                PropertyAccessor.ToXml());
        }
    }

    public class Recipient
    {
        private readonly NameSpace session;

        internal Recipient(NameSpace session, string name)
        {
            this.session = session;
            Match m = Regex.Match(name ?? "", "^\\s*\"?([^\"<]*?)\"?\\s*<([^>]*)>");
            Name = m.Success && m.Groups[1].Value != "" ? m.Groups[1].Value : m.Success ? m.Groups[2].Value : (name ?? "").Trim();
            Address = m.Success ? m.Groups[2].Value : Name.Contains("@") ? Name : null;
        }

        public string Name { get; private set; }
        public string Address { get; private set; }
        public bool Resolved { get; private set; }

        /// <summary>
        /// Resolves only against this mailbox's accounts or an address that contains '@'; Outlook
        /// checks the address book.
        /// </summary>
        public bool Resolve()
        {
            Account account = session != null ? session.FindAccount(Address ?? Name) : null;
            if (Address == null && account != null)
            {
                Address = account.SmtpAddress;
            }
            Resolved = Address != null && Address.Contains("@");
            return Resolved;
        }
    }

    public class Recipients : IEnumerable
    {
        internal readonly List<Recipient> List = new List<Recipient>();
        private readonly MailItem item;

        internal Recipients(MailItem item)
        {
            this.item = item;
        }

        public int Count { get { return List.Count; } }

        public Recipient Add(string Name)
        {
            Recipient recipient = new Recipient(item.Session, Name);
            List.Add(recipient);
            return recipient;
        }

        public IEnumerator GetEnumerator()
        {
            return List.ToArray().GetEnumerator();
        }
    }

    public class Attachment
    {
        internal Attachment(string fileName, byte[] data)
        {
            FileName = fileName;
            Data = data;
            PropertyAccessor = new PropertyAccessor();
        }

        internal byte[] Data { get; private set; }
        public string FileName { get; private set; }
        public int Index { get; internal set; }
        public int Size { get { return Data.Length; } }
        public PropertyAccessor PropertyAccessor { get; private set; }
    }

    public class Attachments : IEnumerable
    {
        internal readonly List<Attachment> List = new List<Attachment>();

        public int Count { get { return List.Count; } }

        public Attachment this[object Index] { get { return List[(int)Index - 1]; } }

        /// <summary>
        /// Position is ignored in this stub; Outlook uses it to place the attachment within a
        /// rich-text body.
        /// </summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            MailItem mail = Source as MailItem;
            if (mail == null && Type is OlAttachmentType && (OlAttachmentType)Type == OlAttachmentType.olEmbeddeditem)
            {
                throw new COMException("Only an Outlook item can be embedded: " + Source);
            }
            string name = DisplayName as string ?? (mail != null ? mail.Subject + ".msg" : Path.GetFileName((string)Source));
            return Add(new Attachment(name, mail != null ? mail.ToBytes() : File.ReadAllBytes((string)Source)));
        }

        internal Attachment Add(Attachment attachment)
        {
            List.Add(attachment);
            attachment.Index = List.Count;
            return attachment;
        }

        public IEnumerator GetEnumerator()
        {
            return List.ToArray().GetEnumerator();
        }
    }

    public class PropertyAccessor
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public object GetProperty(string SchemaName)
        {
            object value;
            if (!Values.TryGetValue(SchemaName, out value))
            {
                throw new COMException("The property is not set: " + SchemaName);
            }
            return value;
        }

        public void SetProperty(string SchemaName, object Value)
        {
            Values[SchemaName] = Value;
        }

        internal void Load(XElement e)
        {
            foreach (XElement p in e.Elements("property"))
            {
                Values[(string)p.Attribute("name")] = (string)p;
            }
        }

        internal IEnumerable<XElement> ToXml()
        {
            return Values.Select(p => new XElement("property", new XAttribute("name", p.Key), Convert.ToString(p.Value)));
        }
    }

    public class Selection : IEnumerable
    {
        internal readonly List<object> List = new List<object>();

        public IEnumerator GetEnumerator()
        {
            return List.ToArray().GetEnumerator();
        }
    }

    public class Explorer
    {
        internal Explorer(Application application)
        {
            Application = application;
            Selection = new Selection();
        }

        public Application Application { get; private set; }
        public Selection Selection { get; private set; }
        public bool Active { get; private set; }

        public void AddToSelection(object Item)
        {
            Selection.List.Add(Item);
        }

        public void ClearSelection()
        {
            Selection.List.Clear();
        }

        public void Activate()
        {
            Active = true;
        }
    }

    /// <summary>
    /// Empty in this stub: none of the members of Outlook's Inspector exist here.
    /// </summary>
    public class Inspector
    {
    }
}
