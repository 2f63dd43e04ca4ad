/*
 * Data holders shared across the add-in: setting rows, digest-folder pairings, stored email and
 * rule records, release content, queued move and store-add tasks, and account identities.
 * SettingItem, DigestFolder and Releasesubject are structs. A copy read from a list is
 * independent, so a change to it must be written back into the list.
 */
using System;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PrinoRia
{
    public struct SettingItem
    {
        public int ID;
        public string Name;
        public string Value;
        public bool Changed;
    }

    /// <summary>
    /// General is true for an Inbox paired with its own digest folder. It is false for an Inbox
    /// subfolder: that entry's Folder is its Inbox's digest folder, ID is that folder's EntryID,
    /// and ParentID is the subfolder's EntryID.
    /// </summary>
    public struct DigestFolder
    {
        public string ID;
        public string ParentID;
        public Outlook.MAPIFolder Folder;
        public Outlook.MAPIFolder Inbox;
        public bool General;
    }

    public class EmailItem
    {
        public int ID;
        public string EntryID;
        public int DigestID;
        public string ParentID;
        public bool Released;
    }

    public class RuleItem
    {
        public int ID;
        public int Type;
        public int Criteria;
        public int Operator;
        public string Value;
        public int DigestID;
    }

    public class TimeMask
    {
        public List<int> minute;
        public List<int> hour;
        public List<int> dayofweek;
        public List<int> specific;
    }

    public class DigestRelease
    {
        public string Subject;
        public string InboxEntryID;
        public string Topics;
    }

    public class Release
    {
        public string Name;
        public string AccountName;
        public string Body;
        public string Topics;
        public List<ReleaseEmail> emails;
        public Outlook.MAPIFolder inbox;
        public bool released;
    }

    public class ReleaseEmail
    {
        public string Subject;
        public List<string> Headers;
        public string Body;
        public string name;
        public int AttachIndex;
        public long Size;
    }

    public struct Releasesubject
    {
        public string Subject;
        public int count;
        public string anchor;
    }

    public class EmbeddedImage
    {
        public string ContentID;
        public string Filename;
        public string LocalFilename;
        public string remoteFilename;
        public bool Loaded;
    }

    /// <summary>
    /// The move timer casts msg to MailItem. moved becomes true when Move returns non-null, and the
    /// task is then removed. A failed move stays queued.
    /// </summary>
    public class MoveTask
    {
        public object msg;
        public Outlook.MAPIFolder dstFolder;
        public bool moved;
    }

    /// <summary>
    /// attemptscount rises before each try. The task is removed once added is true or after 10
    /// attempts.
    /// </summary>
    public class AddStoreTask
    {
        public Outlook.Store store;
        public bool added;
        public int attemptscount;
    }

    public class Account
    {
        public string DeliveryFolderEntryID;
        public string DeliveryStoreEntryID;
        public string DisplayName;
    }

    public class Updater
    {
    }
}
