/*
 * Turns the queued messages of one digest into Outlook digest messages. For each parent ID found
 * among the digest's emails, it resolves a digest folder and an inbox folder, loads the unreleased
 * messages, and embeds each one as an attachment in a new mail item. It also builds an HTML body
 * with a topics list, a header table per message and the message bodies. Remote images in HTML
 * bodies are downloaded to the temp folder, attached with content IDs and referenced through cid:
 * links. The digest is then moved into the inbox or sent through a chosen account, the source
 * messages are marked released and deleted, and the digest's release count and time are updated.
 * Callers set the digest ID and the Outlook namespace before calling DoWork, which runs a single
 * pass; the embeddedImages list is shared by ObtainBody, GenerateReleaseBody and DoWork for the
 * parent group being built.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using System.IO;
using System.Net;
using System.Collections;
using System.Collections.ObjectModel;
using PrinoRia;

using HtmlAgilityPack;
using Outlook = Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace PrinoRia
{
    /// <summary>
    /// Holds the state of one release run: the digest to release, the Outlook session, a stop flag
    /// and the images gathered for the digest message being built. The methods read and change the
    /// shared Global.digester and Global.digestFolders collections.
    /// </summary>
    public class Worker
    {
        /// <summary>
        /// MAPI property tag set on each image attachment to the GUID that the digest body refers
        /// to as cid:, so the inline image can be linked to its attachment.
        /// </summary>
        private const string SchemaPR_ATTACH_CONTENT_ID = "http://schemas.microsoft.com/mapi/proptag/0x3712001E";
        /// <summary>
        /// Images found in the HTML bodies of the current parent group. ObtainBody appends to it,
        /// GenerateReleaseBody rewrites the body URLs to cid: references, and DoWork attaches the
        /// files and then deletes them. DoWork creates it at the start of a pass and clears it for
        /// each parent ID, so it is null until DoWork reaches that point.
        /// </summary>
        private List<EmbeddedImage> embeddedImages;

        /// <summary>
        /// Set by RequestStop; DoWork tests it only before its single pass, so it cannot interrupt
        /// a pass that is already running.
        /// </summary>
        private volatile bool _shouldStop;
        /// <summary>
        /// Identifies the digest to release, looked up through GetDigestIndexByID; set through
        /// SetDigestID before DoWork.
        /// </summary>
        private volatile int DigestID = 0;
        /// <summary>
        /// Outlook session used for item lookups, recipient resolution and account lists;
        /// CheckConditions refuses to start a pass while it is null.
        /// </summary>
        private volatile NameSpace OutlookNS = null;

        /// <summary>
        /// Collects the digest's emails with the given parent ID that are not yet released and
        /// whose EntryID still resolves to an Outlook item. Items that fail to resolve are left out
        /// of the result but stay unreleased in the digest. Inner errors are logged only when
        /// verbose logging is on, and an error in the outer loop returns whatever was collected up
        /// to that point.
        /// </summary>
        private List<EmailItem> GetEmailsByParentID(int digestIndex, string ParentID)
        {
            List<EmailItem> list = new List<EmailItem>();
            MailItem msg = null;
            try
            {
                for (int i = 0; i < Global.digester.Digests[digestIndex].Emails.Count; i++)
                {
                    // Adds 5 ms per email, so a digest holding 200 emails spends at least one
                    // second in this loop.
                    Thread.Sleep(5);
                    if ((Global.digester.Digests[digestIndex].Emails[i].ParentID.Equals(ParentID)) && (Global.digester.Digests[digestIndex].Emails[i].Released == false))
                    {
                        msg = null;
                        try
                        {
                            // The item is fetched only to prove it still exists; the list returns
                            // the digest's EmailItem records, and DoWork fetches each item again
                            // by EntryID.
                            msg = (MailItem)OutlookNS.GetItemFromID(Global.digester.Digests[digestIndex].Emails[i].EntryID, Type.Missing);
                        }
                        catch (Exception ex)
                        {
                            if (Global.VerboseLogging)
                            {
                                Logger.Log(ex);
                            }
                        }
                        if (msg != null)
                        {
                            list.Add(Global.digester.Digests[digestIndex].Emails[i]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (Global.VerboseLogging)
                {
                    Logger.Log(ex);
                }
            }
            Logger.Log("Emails count: " + list.Count);
            return list;
        }
        /// <summary>
        /// Scans the registered digest folders for entries with this parent ID and a non-null
        /// Folder; when several match, the last one wins. Returns null when none matches or when
        /// the scan throws before a match.
        /// </summary>
        private MAPIFolder GetDigestFolder(string id)
        {
            MAPIFolder folder = null;
            try
            {
                for (int i = 0; i < Global.digestFolders.Count; i++)
                {
                    // A 5 ms pause per registered folder, so the cost grows with the length of
                    // Global.digestFolders.
                    Thread.Sleep(5);
                    if ((Global.digestFolders[i].ParentID == id) && (Global.digestFolders[i].Folder != null))
                    {
                        folder = Global.digestFolders[i].Folder;
                        Thread.Sleep(5);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return folder;
        }
        /// <summary>
        /// Finds the inbox that a released digest goes to. The last registered entry for the parent
        /// ID supplies a candidate inbox and its General flag, and a General candidate is returned
        /// as it is. Otherwise the search starts at the candidate's parent folder and climbs toward
        /// the root, looking for a registered inbox marked General. Returns null when nothing
        /// qualifies.
        /// </summary>
        private MAPIFolder GetInboxFolder(string id)
        {
            MAPIFolder folder = null;
            bool generalinbox = false;
            try
            {
                for (int i = 0; i < Global.digestFolders.Count; i++)
                {
                    Thread.Sleep(5);
                    // Matches on Folder being non-null, the same test as GetDigestFolder, so both
                    // methods pick the same entry; the Inbox read from it may still be null.
                    if ((Global.digestFolders[i].ParentID == id) && (Global.digestFolders[i].Folder != null))
                    {
                        folder = Global.digestFolders[i].Inbox;
                        generalinbox = Global.digestFolders[i].General;
                    }                    
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            // A null candidate, or a General one, skips the climb and is returned directly.
            if ((folder != null) && (generalinbox == false))
            {
                try
                {
                    MAPIFolder mapifolder = folder.Parent as MAPIFolder;
                    // Cleared so that only a General ancestor found below can be returned; if none
                    // is found the method returns null.
                    folder = null;
                    // At most five passes over the registered entries. In each pass, an entry
                    // whose inbox equals the current folder either ends the search when it is
                    // General or moves the current folder one level up. If the current folder is
                    // not registered at all, later passes repeat the same scan and the result
                    // stays null. A General folder two levels above the candidate is found within
                    // two passes.
                    for (int i = 0; i < 5; i++)
                    {
                        try
                        {
                            if (mapifolder != null)
                            {
                                for (int j = 0; j < Global.digestFolders.Count; j++)
                                {
                                    // Folders are compared by EntryID, so renamed or same-named
                                    // folders do not affect the match.
                                    if ((Global.digestFolders[j].Inbox != null) && (Global.digestFolders[j].Inbox.EntryID == mapifolder.EntryID))
                                    {
                                        if (Global.digestFolders[j].General == true)
                                        {
                                            folder = Global.digestFolders[j].Inbox;
                                            break;
                                        }
                                        else
                                        {
                                            // Because the climb happens inside the inner loop,
                                            // entries later in the list are compared with the new
                                            // parent during the same pass.
                                            mapifolder = mapifolder.Parent as MAPIFolder;
                                            folder = null;
                                        }
                                    }
                                }
                            }
                            if (folder != null) break;
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
            }            
            return folder;
        }
        
        /// <summary>
        /// Returns the distinct parent IDs in the order they are first seen; IndexOf uses exact
        /// string equality, so IDs that differ only by case stay separate. For example, IDs A, B, A
        /// give the list A, B.
        /// </summary>
        private List<string> GetParentIDs(DigestItem digest)
        {
            List<string> list = new List<string>();
            try
            {
                for (int i = 0; i < digest.Emails.Count; i++)
                {
                    try
                    {
                        if (list.IndexOf(digest.Emails[i].ParentID) == -1)
                        {
                            list.Add(digest.Emails[i].ParentID);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return list;
        }
        /// <summary>
        /// Builds the From value as the display name followed by the address in HTML-escaped angle
        /// brackets, ready to be placed inside the digest HTML. When the item has no sender
        /// address, the name is resolved through the Outlook session to find one. Returns false
        /// only when both name and address end up empty; a name alone still gives true.
        /// </summary>
        private bool GetSenderEmailAddress(MailItem msg, out string SenderEmailAddress)
        {
            SenderEmailAddress = "";
            string senderEmail = "";
            try
            {                
                string address = "";
                string SenderName = "";

                if (msg.SenderEmailAddress != null)
                {
                    address = msg.SenderEmailAddress;
                }

                if (msg.SenderName != null)
                {
                    SenderName = msg.SenderName;
                }
                senderEmail = SenderName;
                if (address != "")
                {
                    // &lt; and &gt; are used because the text is inserted straight into HTML,
                    // where plain brackets would be read as a tag. Name N with address A gives "N
                    // &lt;A&gt;".
                    senderEmail += " &lt;" + address + "&gt;";
                }
                else
                {

                    try
                    {
                        // The recipient is created from the display name alone; if it does not
                        // resolve, senderEmail stays as the bare name.
                        Recipient recip = OutlookNS.CreateRecipient(SenderName);
                        recip.Resolve();
                        if (recip.Resolved) 
                        {                            
                            address = recip.Address;
                            senderEmail += " &lt;" + address + "&gt;";
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                    }
                }
            }
            catch (Exception ex2)
            {
                Logger.Log(ex2);
            }
            if (senderEmail.Length > 0)
            {
                SenderEmailAddress = senderEmail;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Copies the subject. For a null or empty subject it returns false and leaves subject as
        /// an empty string, so callers such as DoWork always get a non-null value.
        /// </summary>
        private bool GetSubject(MailItem msg, out string subject)
        {
            subject = "";
            string text = "";
            try
            {
                if (msg.Subject != null)
                {
                    text = msg.Subject;
                }
            }
            catch (Exception ex1)
            {
                Logger.Log(ex1);
            }
            if (text.Length > 0)
            {
                subject = text;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Formats ReceivedTime with the current culture's default date and time pattern. The text
        /// is never empty unless reading the property throws, and only then does the method return
        /// false.
        /// </summary>
        private bool GetReceivedTime(MailItem msg, out string ReceivedTime)
        {
            ReceivedTime = "";
            string text = "";

            try
            {
                text = string.Format("{0}", msg.ReceivedTime);

            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            if (text.Length > 0)
            {
                ReceivedTime = text;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds an HTML list of every entry in the item's Recipients collection. Each entry is
        /// "&lt;b&gt;Name&lt;/b&gt;&amp;nbsp;&amp;lt;address&amp;gt;", with "&lt;br&gt;\r\n"
        /// between entries but not after the last. Returns false when nothing was collected.
        /// </summary>
        private bool GetRecipient(MailItem msg, out string Recipient)
        {
            Recipient = "";
            string list = "";
            try
            {
                if (msg.Recipients != null)
                {
                    string entry = "";
                    // i counts every recipient, including null or failing ones, and is compared
                    // with Count so that the separator is left off the last entry. With two
                    // recipients, the first adds "<b>N1</b>&nbsp;&lt;A1&gt;<br>\r\n" and the
                    // second adds its entry without a separator.
                    int i = 0;
                    foreach (Microsoft.Office.Interop.Outlook.Recipient recipient in msg.Recipients)
                    {
                        entry = "";
                        try
                        {
                            if (recipient != null)
                            {
                                if ((recipient.Address != null) && (recipient.Address != ""))
                                {
                                    entry = "&lt;" + recipient.Address + "&gt;";
                                }

                                if ((recipient.Name != null) && (recipient.Name != ""))
                                {
                                    // A recipient with a name but no address gives only the bold
                                    // name; one with neither still adds its separator unless it is
                                    // the last.
                                    entry = "<b>" + recipient.Name + "</b>&nbsp;" + entry;
                                }
                                if ((msg.Recipients.Count > 0) && (i < msg.Recipients.Count - 1))
                                {
                                    entry += "<br>\r\n";                                    
                                }
                            }
                            if (entry != "")
                            {
                                list += entry;                                
                            }                            
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex);
                        }                            
                        i++;
                    }                    
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            if (list.Length > 0)
            {
                Recipient = list;
                return true;
            }
            return false;            
        }
        /// <summary>
        /// Returns the item's CC string as Outlook stores it, without HTML escaping or the
        /// per-recipient formatting of GetRecipient.
        /// </summary>
        private bool GetCC(MailItem msg, out string CC)
        {
            CC = "";
            string text = "";
            try
            {
                if (msg.CC != null)
                {
                    text = msg.CC;
                }
            }
            catch (Exception ex1)
            {
                Logger.Log(ex1);
            }
            if (text.Length > 0)
            {
                CC = text;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Item size as Outlook reports it, or 0 when the property cannot be read.
        /// </summary>
        private long GetSize(MailItem msg)
        {
            long result = 0;
            try
            {
                result = msg.Size;
            }
            catch (Exception ex1)
            {
                Logger.Log(ex1);
            }
            return result;
        }
        /// <summary>
        /// Produces the header lines shown above each message in the digest, in the order date,
        /// from, to, cc, subject, each prefixed by its localized label. A field whose getter
        /// returns false is left out, so the list holds between zero and five lines.
        /// GenerateReleaseBody later splits each line at its first colon into a label cell and a
        /// value cell.
        /// </summary>
        private void ObtainHeaders(MailItem msg, out List<string> Headers)
        {
            Headers = new List<string>();
            string str = "";
            try
            {
                if (GetReceivedTime(msg, out str))
                {
                    Headers.Add(Global.localizer.GetString("Mail_Date") + str);
                }
                if (GetSenderEmailAddress(msg, out str))
                {
                    Headers.Add(Global.localizer.GetString("Mail_From") + str);
                }
                if (GetRecipient(msg, out str))
                {
                    Headers.Add(Global.localizer.GetString("Mail_To") + str);
                }
                
                if (GetCC(msg, out str))
                {
                    Headers.Add(Global.localizer.GetString("Mail_CC") + str);
                }
                if (GetSubject(msg, out str))
                {
                    // Only the subject is HTML-encoded here; the other values go in as their
                    // getters built them.
                    Headers.Add(Global.localizer.GetString("Mail_Subject") + "<b>" + WebUtility.HtmlEncode(str) + "</b>");
                }
            }
            catch (Exception ex1)
            {
                Logger.Log(ex1);
            }            
        }
        /// <summary>
        /// Converts plain text to HTML. The quote, ampersand and angle brackets become entities,
        /// characters 160 to 255 become their named entities from htmleqs, and every line ends with
        /// &lt;br&gt;. Other characters, including those above 255, are copied unchanged, and null
        /// or empty input gives an empty string. For example, "a&lt;b", a line break, then "c"
        /// gives "a&amp;lt;b&lt;br&gt;c&lt;br&gt;".
        /// </summary>
        private string Text2HTML(string text)
        {            
            if (text == null) return "";
            if (text.Length == 0) return "";

            StringBuilder strb;            

            try
            {
                strb = new StringBuilder();
                for (int i = 0; i < text.Length; i++)
                {
                    try
                    {
                        if (text[i] == '"')
                        {
                            // Entries 0 to 3 of htmleqs are tied by position to these four
                            // characters, so reordering the table would change this mapping.
                            strb.Append(htmleqs[0].eq);
                        }
                        else if (text[i] == '&')
                        {
                            strb.Append(htmleqs[1].eq);
                        }
                        else if (text[i] == '<')
                        {
                            strb.Append(htmleqs[2].eq);
                        }
                        else if (text[i] == '>')
                        {
                            strb.Append(htmleqs[3].eq);
                        }
                        else if ((text[i] >= 160) && (text[i] <= 255))
                        {
                            // Linear search from index 4. htmleqs lists one entity for each code
                            // from 160 to 255, so every character in this range finds its entry.
                            for (int j = 4; j < htmleqs.Count; j++)
                            {
                                if (text[i] == htmleqs[j].code)
                                {
                                    strb.Append(htmleqs[j].eq);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            strb.Append(text[i]);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                    }                    
                }
                // ReadLine splits on CRLF, LF and CR alike. A trailing line break adds no extra
                // <br>, and an empty line becomes a bare <br>.
                StringReader sr = new StringReader(strb.ToString());
                StringWriter sw = new StringWriter();
                while (sr.Peek() > -1)
                {
                    string s = sr.ReadLine();                    
                    sw.Write(s + "<br>");                    
                }
                return sw.GetStringBuilder().ToString();
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            // Reached only after an exception; the caller then gets an empty body.
            return "";
         }
        /// <summary>
        /// Downloads an http or https URL into the temp folder, under the file name taken from the
        /// URL path, and returns the local path through localfilename. Any other scheme such as
        /// cid:, a relative URL that Uri rejects, or any network or file error leaves localfilename
        /// empty, which ObtainBody detects with File.Exists. Two URLs ending in the same file name
        /// map to the same temp file, so the later download replaces the earlier one.
        /// </summary>
        public void downloadFile(string url, out string localfilename)
        {
            localfilename = "";
            try
            {
                Uri uri = new Uri(url);
                // Non-web schemes return with localfilename still empty, so images already
                // embedded in the message are not fetched.
                if ((uri.Scheme != Uri.UriSchemeHttp) && (uri.Scheme != Uri.UriSchemeHttps)) return;
                HttpWebRequest imageRequest = (HttpWebRequest)WebRequest.Create(uri);
                // Ten-second limits for getting the response and for each read; the request goes
                // out directly, without a proxy, and the connection is not kept alive.
                imageRequest.Timeout = 10000;
                imageRequest.ReadWriteTimeout = 10000;
                imageRequest.Proxy = null;
                imageRequest.KeepAlive = false;
                string temppath = System.IO.Path.GetTempPath();
                // Makes sure a separator comes before the file name that is appended below.
                if (temppath[temppath.Length - 1] != '\\') temppath += "\\";
                using (Stream responseStream = imageRequest.GetResponse().GetResponseStream())
                {                    
                    using (Stream fileStream = File.Create(temppath + Path.GetFileName(uri.LocalPath)))
                    {
                        // Set once the file is created; if the copy then fails, the catch below
                        // resets it to empty.
                        localfilename = temppath + Path.GetFileName(uri.LocalPath);
                        StreamHelper.CopyTo(responseStream, fileStream);
                    }
                }
            }
            catch (Exception ex)
            {                               
                localfilename = "";
            }
        }
        /// <summary>
        /// Produces the HTML fragment for one message in the digest. An HTML message keeps its
        /// markup: image sources are downloaded and recorded in embeddedImages, then only the
        /// content between the body tags is kept, so it can be nested inside the digest page. Other
        /// formats go through Text2HTML. Returns true when the result is not empty.
        /// </summary>
        private bool ObtainBody(MailItem msg, out string body)
        {            
            body = "";
            try
            {
                if (msg.BodyFormat == OlBodyFormat.olFormatHTML)
                {                    
                    try
                    {
                        if (msg.HTMLBody != null)
                        {
                            // Trimmed copy; if trimming leaves nothing, the untrimmed whitespace
                            // body is used instead, so a whitespace-only body still counts as
                            // present.
                            body = msg.HTMLBody.Trim();                            
                        }
                        if (body == "" && msg.HTMLBody != null)
                        {
                            body = msg.HTMLBody;
                        }                        
                    }
                    catch (System.Exception ex3)
                    {
                        Logger.Log(ex3);
                    }
                    if (body != "")
                    {
                        try
                        {
                            string ssrc = "";
                            string slocalfilename = "";
                            string sfilename = "";
                            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                            doc.LoadHtml(body);
                            // The XPath selects every img element that has a src attribute.
                            // SelectNodes returns null rather than an empty collection when
                            // nothing matches, which is why null is checked first.
                            HtmlNodeCollection imgNodes = doc.DocumentNode.SelectNodes("//img[@src]");
                             
                            if (imgNodes != null)
                            {
                                if (imgNodes.Count > 0)
                                {
                                    foreach (HtmlAgilityPack.HtmlNode img in imgNodes)
                                    {
                                        try
                                        {
                                            ssrc = img.Attributes["src"].Value;
                                            if ((ssrc != null) && (ssrc != ""))
                                            {
                                                // Each src is downloaded separately. A src that
                                                // appears twice gets two files and two entries with
                                                // different GUIDs, and the Replace in
                                                // GenerateReleaseBody points both occurrences at the
                                                // first entry's cid.
                                                downloadFile(ssrc, out slocalfilename);                                        
                                                if (File.Exists(slocalfilename))
                                                {                                        
                                                    sfilename = Path.GetFileName(slocalfilename);
                                                    EmbeddedImage emb = new EmbeddedImage();
                                                    // A fresh GUID per image becomes its Content-ID.
                                                    // remoteFilename keeps the exact src text, so
                                                    // GenerateReleaseBody can replace it with cid: and
                                                    // the GUID.
                                                    emb.ContentID = Guid.NewGuid().ToString();
                                                    emb.Filename = sfilename;
                                                    emb.Loaded = true;
                                                    emb.LocalFilename = slocalfilename;
                                                    emb.remoteFilename = ssrc;
                                                    embeddedImages.Add(emb);                                            
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Log(ex);
                                        }
                                    }                                    
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex);
                        } 
                    }
                    {                        
                        {
                            // Keeps only the inner body. For "<html><body
                            // class=x>Hi</body></html>", "<BODY" is found at 6, the text from
                            // there has its first ">" at 13, leaving "Hi</body></html>", and
                            // cutting at "</BODY" (index 2) leaves "Hi".
                            string bstr = body;
                            int pos;
                            try
                            {
                                try
                                {
                                    pos = bstr.ToUpper().IndexOf("<BODY");
                                    // The opening tag is removed only when "<BODY" occurs after
                                    // the first character; it is then cut up to and including its
                                    // closing ">".
                                    if (pos > 0)
                                    {
                                        bstr = bstr.Substring(pos);
                                        pos = bstr.ToUpper().IndexOf(">");
                                        if (pos > 0)
                                        {
                                            bstr = bstr.Substring(pos + 1);
                                        }
                                    }
                                    // Everything from the closing body tag on is dropped; text
                                    // without body tags passes through unchanged.
                                    pos = bstr.ToUpper().IndexOf("</BODY");
                                    if (pos > 0)
                                    {
                                        bstr = bstr.Substring(0, pos);
                                    }
                                    body = bstr;
                                }
                                catch (Exception ex1)
                                {
                                    Logger.Log(ex1);
                                }
                            }                                
                            catch (Exception ex1)
                            {
                                Logger.Log(ex1);
                            }
                        }
                    }
                }
                else
                {
                    try
                    {
                        if (msg.Body != null)
                        {
                            body = msg.Body;
                            // Every non-HTML format, rich text included, uses the plain Body text
                            // converted by Text2HTML, so its formatting does not carry over.
                            body = Text2HTML(body);
                        }
                    }
                    catch (Exception ex1)
                    {
                        Logger.Log(ex1);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(ex);
            }
            if (body.Length > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Checks the preconditions for a release pass: a namespace with at least one folder, and a
        /// digest found for DigestID. Each failure is logged and stops DoWork before any data is
        /// changed.
        /// </summary>
        private bool CheckConditions(int index)
        {
            if (OutlookNS == null)
            {
                Logger.Log("Outlook NS not assigned");
                return false;
            }
            if (OutlookNS.Folders == null)
            {
                Logger.Log("Outlook NS folders not assigned");
                return false;
            }

            if (OutlookNS.Folders.Count < 1)
            {
                Logger.Log("Outlook NS folders count = 0");
                return false;
            }            
            // -1 is the value DoWork treats as "digest not found" for the result of
            // GetDigestIndexByID.
            if (index == -1)
            {
                Logger.Log("Cannot find digest by id: " + DigestID + ". Exit.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds the full HTML body of one digest message and two side results: date, the span of
        /// received times, and topics, a numbered plain-text list of subjects. The page is a header
        /// table and a topics list of links to anchors, followed by each distinct subject's
        /// messages, each with its header table and body and separated by horizontal rules. Remote
        /// image URLs in the message bodies are replaced by cid: references to the attachments that
        /// DoWork adds. After an exception the error is logged and an empty string is returned,
        /// though date and topics may already be set.
        /// </summary>
        private string GenerateReleaseBody(DigestItem digest, List<ReleaseEmail> releaseEmails, List<DateTime> dates, out string date, out string topics)
        {
            date = "";
            string result = "";
            topics = "";
            // Horizontal rule markup, used between the header and the messages and after each
            // message.
            string horizLine = @"<div class=MsoNormal align=center style='text-align:center'><span " + 
@"style='font-size:12.0pt;font-family:""Times New Roman"",""serif""'><hr size=1 width=""100%"" noshade " + 
@"style='color:#D8D8D8' align=center></span></div>";
            // Placeholders: {0} and {1} hold the list label and the digest name, {2} today's date,
            // {3} to {6} the volume line (label, year, issue label, issue number), and {7} the
            // number of messages. The ordered list opened at the end gets one item per topic and
            // is closed further down.
            string sbody = @"<div align=center><table class=MsoNormalTable border=0 cellspacing=0 cellpadding=0 width=""100%"" " +
@"style='width:100.0%;border-collapse:collapse'>
 <tr>
  <td width=""33%"" valign=top style='width:33.0%;padding:0in 5.4pt 0in 5.4pt'>
  <p class=MsoNormal>
	<b><span style='font-size:8.0pt;font-family:""Arial"",""sans-serif""'>{0}:</span></b>
	<span style='font-size:8.0pt;font-family:""Arial"",""sans-serif""'>{1}<o:p></o:p></span></p>
  </td>
  <td width=""33%"" valign=top style='width:33.34%;padding:0in 5.4pt 0in 5.4pt'>
  <p class=MsoNormal align=center style='text-align:center'>
	<span style='font-size:8.0pt;font-family:""Arial"",""sans-serif"";color:black'>{2}</span>
	<span style='font-size:8.0pt;font-family:""Arial"",""sans-serif""'><o:p></o:p></span></p>
  </td>
  <td width=""33%"" valign=top style='width:33.34%;padding:0in 5.4pt 0in 5.4pt'>
  <p class=MsoNormal align=right style='text-align:right'>
	<b><span style='font-size:8.0pt;font-family:""Arial"",""sans-serif""'>{3}</span></b>
	<span style='font-size:8.0pt;font-family:""Arial"",""sans-serif""'> {4} : 
	<b>{5}</b>{6}<o:p></o:p></span></p>
  </td>
 </tr>
</table>
</div>" + 
@"<p class=MsoNormal style='margin-bottom:12.0pt'>
<span style='font-size:10.0pt;font-family:""Arial"",""sans-serif"";color:black'>There are {7} messages in this issue.<span class=apple-converted-space>&nbsp;</span><br>
<br>
<span style='font-size:10.0pt;font-family:""Arial"",""sans-serif""'>Topics of the day:<o:p></o:p></span></p><br>
<ol style='margin-top:0in' start=1 type=1>
";
            // Both placeholders take DateTime.Now: the first prints the abbreviated weekday and
            // the second the day, month and year. The trailing line break ends up inside the HTML
            // cell.
            string strdate = string.Format("{0:ddd}, {1:dd MMM yyyy}\r\n", DateTime.Now, DateTime.Now);

            // The issue number is releasecount + 1, padded to four digits, so a digest released
            // three times before shows "Issue 0004". {7} counts every ReleaseEmail, even when
            // several share a subject.
            string strheader = string.Format(
                        sbody
                        , "List Name", digest.Name, strdate, "Volume", string.Format("{0:yyyy}", DateTime.Now), "Issue ", string.Format("{0:0000}", digest.releasecount + 1), releaseEmails.Count);


            string list = "";
            List<string> topicslist = new List<string>();
            try
            {
                // Starting values: earliest at now and latest one year back, so only dates before
                // now can lower the start and only dates less than a year old can raise the end.
                DateTime earliestDate = DateTime.Now;
                DateTime latestDate = DateTime.Now.AddYears(-1);
                for (int i = 0; i < dates.Count; i++)
                {
                    if (dates[i] < earliestDate) earliestDate = dates[i];
                    if (dates[i] > latestDate) latestDate = dates[i];
                }
                // With no dates both ends are now, and with one past date both ends are that date;
                // either way a single day is shown.
                if (dates.Count <= 1)
                {
                    latestDate = earliestDate;
                }

                List<string> listOfStrings = new List<string>();
                for (int i = 0; i < releaseEmails.Count; i++)
                {
                    listOfStrings.Add(releaseEmails[i].Subject);
                }

                var distinctStrings = new List<string>();
                // Case-insensitive under the current culture: "Re: Hi" and "RE: HI" are one topic,
                // the first spelling seen is kept, and topics stay in order of first appearance.
                var uniqueHash = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
                foreach (var item in listOfStrings)
                {
                    if (uniqueHash.Add(item))
                        distinctStrings.Add(item);
                }

                int count = 0;
                List<Releasesubject> rsbj = new List<Releasesubject>();
                foreach (string subj in distinctStrings)
                {
                    // Occurrences are counted by comparing upper-cased strings, the same test used
                    // further down to gather each topic's messages.
                    count = 0;
                    foreach (string listsubj in listOfStrings)
                    {
                        if (listsubj.ToUpper().Equals(subj.ToUpper()))
                        {
                            count++;
                        }
                    }
                    Releasesubject rs;
                    rs.Subject = subj;
                    rs.count = count;
                    // Anchors are a0, a1 and so on, in topic order; each topic link and the anchor
                    // tag written before that topic's messages share the same value.
                    rs.anchor = "a" + rsbj.Count.ToString();
                    rsbj.Add(rs);
                }

                foreach (Releasesubject rs in rsbj)
                {
                    string strsubjh = "";
                    string strsubjt = "";
                    strsubjh = WebUtility.HtmlEncode(rs.Subject);
                    strsubjt = rs.Subject;
                    // A repeated subject shows its count: three messages titled T give the topic
                    // "T (3)". strsubjh is HTML-encoded for the page, while strsubjt stays plain
                    // for the topics text.
                    if (rs.count > 1)
                    {
                        strsubjh += string.Format(" ({0})", rs.count);
                        strsubjt += string.Format(" ({0})", rs.count);
                    }
                    topicslist.Add(strsubjt);
                    string strtemp = "<li class=MsoNormal style='color:black;margin-top:3.0pt;margin-bottom:" +
@"3.0pt;mso-list:l0 level1 lfo1'>
    <span style='font-size:10.0pt;font-family:""Arial"",""sans-serif""'>
        <a href=""#" + rs.anchor + "\" title=\"" + strsubjh + "\">" + strsubjh + "</a><o:p></o:p></span>\r\n</li>\r\n";
                    strheader += strtemp;
                }
                for (int c = 0; c < topicslist.Count; c++)
                {
                    // Numbered from 1, one line per topic, for example "1. T (3)\r\n2. U\r\n".
                    topics += string.Format("{0}. {1}\r\n", c + 1, topicslist[c]);
                }

                strheader += "</ol><br>\r\n" + horizLine + "<br>\r\n";
                foreach (Releasesubject rs in rsbj)
                {
                    list += string.Format("<a name=\"{0}\"></a>", rs.anchor);
                    foreach (ReleaseEmail email in releaseEmails)
                    {
                        // Messages whose subject matches the topic, ignoring case, are listed here
                        // in the order of releaseEmails, each with its own header table and body.
                        if (email.Subject.ToUpper().Equals(rs.Subject.ToUpper()))
                        {
                            int rowIndex = 0;
                            list += "<table class=MsoNormalTable border=0 cellspacing=0 cellpadding=0 width=\"95%\"" +
" style=\'width:95.0%;border-collapse:collapse\'>\r\n";
                            
                            foreach (string header in email.Headers)
                            {
                                // Splits at the first colon into a label and a value. A line with
                                // no colon, or one that starts with a colon, gets no row but still
                                // advances rowIndex.
                                int index = header.IndexOf(':');
                                if (index > 0)
                                {
                                    string first = header.Substring(0, index);
                                    string last = header.Substring(index + 1, header.Length - index - 1);

                                    list += @"<tr>
";
list += "<td width=155 valign=top style='width:116.6pt;border:solid #D9D9D9 1.0pt;\r\n";
// Border rules for a table with several rows: the first row drops its bottom border, the middle
// rows drop top and bottom, and the last row drops its top, so only the outer top and bottom lines
// are drawn. With five headers, rows 0, 1 to 3 and 4 get these three styles; a single header keeps
// its full border.
if (email.Headers.Count > 1)
{
    if (rowIndex == 0) list += "border-bottom: none;";
    if (rowIndex > 0 && rowIndex < email.Headers.Count)
    {
        if (rowIndex == email.Headers.Count - 1)
        {
            list += "border-top: none;";
        }
        else
        {
            list += "border-top: none;border-bottom: none;";
        }
    }
}
list += " background:#F8F8F8;padding:0in 5.4pt 0in 5.4pt'>\r\n" +
"<p class=MsoNormal align=right style=\'mso-margin-top-alt:3.0pt;margin-right: " +
"0in;margin-bottom:3.0pt;margin-left:0in;text-align:right\'>\r\n" +
"      <span style='font-size:8.0pt;font-family:\"Arial\",\"sans-serif\";color:#888888'>" + first + @":
          <span class=apple-converted-space>&nbsp;
          </span>
      </span>
      <span style='font-size: 10.0pt;font-family:""Arial"",""sans-serif""'>
          <o:p></o:p>
      </span>
</p>
</td>
";

// The value cell repeats the border rule of the label cell, so both columns line up.
list += "<td width=954 valign=top style='width:715.55pt;border:solid #D9D9D9 1.0pt;\r\n";
if (email.Headers.Count > 1)
{
    if (rowIndex == 0) list += "border-bottom: none;";
    if (rowIndex > 0 && rowIndex < email.Headers.Count)
    {
        if (rowIndex == email.Headers.Count - 1)
        {
            list += "border-top: none;";
        }
        else
        {
            list += "border-top: none;border-bottom: none;";
        }
    }
}
list += "padding:0in 5.4pt 0in 5.4pt'>\r\n" +
"<p class=MsoNormal style=\'mso-margin-top-alt:3.0pt;margin-right:0in;margin-bottom:" +
"3.0pt;margin-left:.1in\'>\r\n" +
"    <span style=\'font-size:8.0pt;font-family:\"Arial\",\"sans-serif\";color:black\'>\r\n" +
last + "        <span class=apple-converted-space><b>&nbsp;</b></span>\r\n      </span>\r\n" +
"    <span style=\'font-size:10.0pt;font-family:\"Arial\",\"sans-serif\"\'><o:p></o:p></span></p>\r\n" +
"</td>\r\n";
list += "</tr>\r\n";
                                }
                                rowIndex++;
                            }
                            list += "</table>\r\n";
                            // Each message body follows its header table and is closed by a rule
                            // and blank lines.
                            list += "<br>\r\n" + email.Body + "<br>" + horizLine + @"<br>
<br>
";
                        }
                    }
                }

                try
                {

                    Logger.Log("mindate: " + earliestDate.ToString());
                    Logger.Log("maxdate: " + latestDate.ToString());

                    // The same calendar day gives " d MMM yyyy" with a leading space; otherwise
                    // the result is the range "d MMM yyyy to d MMM yyyy". Messages received on the
                    // 3rd and the 5th of one month produce the range form.
                    if ((earliestDate.Year == latestDate.Year) &&
                        (earliestDate.Month == latestDate.Month) &&
                        (earliestDate.Day == latestDate.Day))
                    {
                        date = " " + string.Format("{0:d MMM yyyy}", earliestDate);
                    }
                    else
                        if (latestDate < earliestDate)
                        {
                            date = " " + string.Format("{0:d MMM yyyy}", earliestDate);
                        }
                        else date = string.Format("{0:d MMM yyyy} to {1:d MMM yyyy}", earliestDate, latestDate);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }

                foreach (EmbeddedImage image in embeddedImages)
                {
                    Logger.Log("Remote image: " + image.remoteFilename);
                    try
                    {
                        // The replacement runs only on the message part, not the header. Each
                        // remote URL becomes cid: plus the GUID that DoWork sets as Content-ID on
                        // the matching attachment.
                        list = list.Replace(image.remoteFilename, "cid:" + image.ContentID);

                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                    }
                }
                // The header and the message part are joined only after every step has succeeded,
                // so a failure leaves result empty.
                result += strheader;
                result += "<br>" + list;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return result;
        }
        /// <summary>
        /// Chooses the Outlook account that owns or sends the digest, in three steps. First, an
        /// account whose display name or SMTP address equals the folder's store name and whose type
        /// is IMAP, POP3 or Exchange. Failing that, an account matched through the collected
        /// recipient addresses, and failing that, the first account. Comparisons ignore case by
        /// upper-casing; null comes back only if an exception escapes before the default is taken.
        /// </summary>
        private Outlook.Account GetAccountByFolder(MAPIFolder folder, List<string> recipients, List<string> ToList)
        {
            Outlook.Account accnt = null;
            Logger.Log("Try to get account for inbox folder...");
            try
            {
                string storeName;
                try
                {
                    storeName = folder.Store.DisplayName;
                    Logger.Log("Folder path: " + folder.FolderPath);
                    Logger.Log("Folder ID: " + folder.EntryID);
                    Logger.Log("Folder store ID: " + folder.StoreID);
                    Logger.Log("Folder store name: " + folder.Store.DisplayName);
                    foreach (Outlook.Account currAccount in OutlookNS.Accounts)
                    {
                        try
                        {
                            Logger.Log("-------");
                            Logger.Log("Account name: " + currAccount.DisplayName);
                            Logger.Log("Account address: " + currAccount.SmtpAddress);
                            // The store name is compared with both the display name and the SMTP
                            // address, since either can equal the store's display name.
                            if ((currAccount.DisplayName.ToUpper().Equals(storeName.ToUpper())) ||
                                (currAccount.SmtpAddress.ToUpper().Equals(storeName.ToUpper())))
                            {
                                if ((currAccount.AccountType == OlAccountType.olImap) ||
                                    (currAccount.AccountType == OlAccountType.olPop3) ||
                                    (currAccount.AccountType == OlAccountType.olExchange))
                                {
                                    accnt = currAccount;
                                    Logger.Log("Account match.");
                                    break;
                                }
                                else 
                                    Logger.Log("Account not match.");
                            }
                            else 
                                Logger.Log("Account not match.");
                            Logger.Log("-------");
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
                if (accnt == null)
                {
                    Logger.Log("Try to find account by recipient...");
                    try
                    {
                        if (recipients != null)
                        {
                            // Exactly one recipient address across the whole group: choose the
                            // account with that SMTP address.
                            if (recipients.Count == 1)
                            {
                                foreach (Outlook.Account currAccount in OutlookNS.Accounts)
                                {
                                    try
                                    {                                        
                                        if (recipients[0].ToUpper().Equals(currAccount.SmtpAddress.ToUpper()))
                                        {
                                            Logger.Log("Account match: " + currAccount.SmtpAddress);
                                            accnt = currAccount;
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log(ex);
                                    }
                                }
                            }

                            
                            else
                            {

                                try
                                {
                                    string re = "";
                                    // With several addresses, the first one, in recipients order,
                                    // that appears inside any collected To string is chosen, then
                                    // matched against the accounts' SMTP addresses. Recipients A
                                    // and B, with To text containing only B, select B. With no
                                    // addresses, re stays empty and this step finds nothing.
                                    if ((recipients != null) && (recipients.Count > 0))
                                    {
                                        foreach (string addr in recipients)
                                        {
                                            foreach (string toaddr in ToList)
                                            {
                                                if (toaddr.ToUpper().Contains(addr.ToUpper()))
                                                {
                                                    re = addr;
                                                    break;
                                                }
                                            }
                                            if (re != "") break;
                                        }
                                    }
                                    Logger.Log("Address: " + re);
                                    if (re != "")
                                        foreach (Outlook.Account currAccount in OutlookNS.Accounts)
                                        {
                                            Logger.Log("Account address: " + currAccount.SmtpAddress);
                                            if (currAccount.SmtpAddress.ToUpper().Equals(re.ToUpper()))
                                            {
                                                accnt = currAccount;
                                                Logger.Log("Account match: " + currAccount.SmtpAddress);
                                                break;
                                            }
                                            else
                                                Logger.Log("Account not match.");
                                        }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(ex);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                    }
                }
                if (accnt == null)
                {
                    // Accounts is a 1-based COM collection, so index 1 is the first account.
                    accnt = OutlookNS.Accounts[1];  //getting first account here
                    Logger.Log("Used account by default");
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return accnt;
        }
        /// <summary>
        /// Performs one release of the digest identified by DigestID. Every path through the while
        /// body ends in break, so it runs at most once and break serves as an early exit. For each
        /// parent ID it builds one digest message from that group's unreleased messages, and the
        /// digest's counters are updated if at least one message was produced.
        /// </summary>
        public void DoWork()
        {            
            while (!_shouldStop)
            {                
                List<string> parentIDs = new List<string>();
                List<DateTime> dates = new List<DateTime>();
                List<ReleaseEmail> releaseEmails = new List<ReleaseEmail>();
                MAPIFolder digestfolder = null;
                MAPIFolder inboxfolder = null;
                string releaseaccname = "";
                int count = 0;
                int index = -1;
                DateTime stampdate = DateTime.MinValue;
                MailItem mailitem = null;
                List<string> recipients = new List<string>();
                List<string> ToList = new List<string>();                
                try
                {
                    // Start of the pass. The elapsed time logged after each parent group is
                    // measured from here, so it adds up across groups.
                    long mscount = Environment.TickCount;
                    index = Global.digester.GetDigestIndexByID(DigestID);
                    if (!CheckConditions(index))
                    {
                        break;
                    }
                    if (Global.digester.Digests[index].Emails.Count == 0)
                    {
                        Logger.Log("Digest does not have emails to release. Exit.");
                        break;
                    }
                    try
                    {
                        // The digest entry is read, changed and written back at the same index so
                        // the change is kept in the list. releaseBusy marks the digest as being
                        // released until it is reset after the pass.
                        DigestItem digest = Global.digester.Digests[index];
                        digest.lastreleasetime = PrinoRiaAddIn.ToUnixTime(DateTime.Now);
                        digest.releaseBusy = true;
                        Global.digester.Digests[index] = digest;
                        Logger.Log("Digest release started (" + digest.Name + ")");
                        Logger.Log("Digest emails count: " + digest.Emails.Count);                        
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                    }                    

                    // Each distinct parent ID becomes one digest message; an empty list ends the
                    // pass.
                    parentIDs = GetParentIDs(Global.digester.Digests[index]);
                    if (parentIDs == null)
                    {
                        Logger.Log("Parent IDs are null");
                        break;
                    };
                    if (parentIDs.Count == 0)
                    {
                        Logger.Log("Parent IDs list count = 0");
                        break;
                    }

                    // Created once per pass and cleared for each parent ID, so each digest message
                    // carries only its own images.
                    embeddedImages = new List<EmbeddedImage>();

                    for (int i = 0; i < parentIDs.Count; i++)
                    {
                        // Per-group accumulators are reset: recipients and ToList feed
                        // GetAccountByFolder, and dates feeds the date range.
                        recipients.Clear();
                        ToList.Clear();
                        dates.Clear();
                        PrinoRiaAddIn.GetInboxEntryIds();

                        embeddedImages.Clear();
                        try
                        {
                            digestfolder = GetDigestFolder(parentIDs[i]);
                            inboxfolder = GetInboxFolder(parentIDs[i]);
                            stampdate = DateTime.MinValue;
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex);
                        }

                        // When neither folder is found, the group's rows are deleted from
                        // tblEmails by parent ID; single quotes are doubled to keep the ID a
                        // literal inside the SQL string.
                        if ((digestfolder == null) && (inboxfolder == null))
                        {
                            try
                            {
                                string qpr = "DELETE FROM tblEmails WHERE parentid = '" + (parentIDs[i] ?? "").Replace("'", "''") + "';" ;
                                PrinoRiaAddIn.ExecuteQuery(qpr);
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(ex);
                            }
                        }

                        if (digestfolder == null) Logger.Log("Digest folder not assigned");
                        if (inboxfolder == null) Logger.Log("Inbox folder not assigned");

                        // Both folders are needed: the digest message is created in digestfolder
                        // and later moved to inboxfolder or sent.
                        if ((digestfolder != null) && (inboxfolder != null))
                        {
                            try
                            {                               
                                // An empty list skips to the next parent ID without creating a
                                // digest message or logging the time.
                                List<EmailItem> list = GetEmailsByParentID(index, parentIDs[i]);
                                if (list != null)
                                    if (list.Count == 0)
                                        continue;

                                Logger.Log("parentid: " + parentIDs[i]);
                                Logger.Log("Digest folder: " + digestfolder.FullFolderPath);
                                Logger.Log("Inbox folder: " + inboxfolder.FullFolderPath);


                                if (list != null)
                                    if (list.Count > 0)
                                    {
                                        MailItem msgDigest = null;
                                        try
                                        {
                                            // The digest message is created in the digest folder
                                            // first. If this fails, msgDigest stays null, every
                                            // attach below throws, and no message of the group is
                                            // released or deleted.
                                            msgDigest = (MailItem)digestfolder.Items.Add(OlItemType.olMailItem);
                                            Thread.Sleep(10);
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Log(ex);
                                        }
                                        releaseEmails.Clear();
                                        foreach (EmailItem email in list)
                                        {
                                            mailitem = null;
                                            bool attached = false;
                                            try
                                            {
                                                mailitem = (MailItem)OutlookNS.GetItemFromID(email.EntryID,
                                                    Type.Missing);
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Log(ex);
                                                mailitem = null;
                                            }       

                                            // releaseaccname is filled only when the profile has
                                            // exactly one account, and it is kept for the rest of
                                            // the pass; it is stored on the Release record and
                                            // logged.
                                            if (releaseaccname == "")
                                            {
                                                try
                                                {
                                                    if (OutlookNS.Accounts.Count == 1)
                                                        releaseaccname = OutlookNS.Accounts[1].SmtpAddress;
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Log(ex);
                                                }
                                            }

                                            try
                                            {
                                                // A message that no longer resolves is marked
                                                // released, so later passes stop looking for it.
                                                if (mailitem == null)
                                                {                                                    
                                                    Logger.Log("Message not found. EntryID: " + email.EntryID);
                                                    try
                                                    {
                                                        email.Released = true;
                                                        Global.digester.Digests[index].EditEmail(email);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Logger.Log(ex);
                                                    }
                                                }

                                                if (mailitem != null)
                                                {                                                
                                                    try
                                                    {
                                                        // Gathers the subject, header lines, HTML body,
                                                        // attachment name and index, and size for
                                                        // GenerateReleaseBody and the Release record.
                                                        ReleaseEmail re = new ReleaseEmail();
                                                        GetSubject(mailitem, out re.Subject);
                                                        ObtainHeaders(mailitem, out re.Headers);
                                                        // Besides filling the body, ObtainBody adds this
                                                        // message's downloaded images to embeddedImages.
                                                        ObtainBody(mailitem, out re.Body);
                                                        try
                                                        {
                                                            Microsoft.Office.Interop.Outlook.Attachment att;
                                                            // Embeds a copy of the source message in the digest
                                                            // as an attachment named after its subject; attached
                                                            // becomes true only when this succeeds.
                                                            att = msgDigest.Attachments.Add(mailitem,
                                                                OlAttachmentType.olEmbeddeditem, Type.Missing,
                                                                mailitem.Subject + ".eml");
                                                            re.name = re.Subject + ".eml";
                                                            re.AttachIndex = att.Index;
                                                            attached = true;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Logger.Log(ex);
                                                        }
                                                        re.Size = GetSize(mailitem);
                                                        // Added even when attaching failed, so the message
                                                        // text still appears in the digest body although the
                                                        // message itself is not released.
                                                        releaseEmails.Add(re);
                                                        try
                                                        {
                                                            stampdate = mailitem.ReceivedTime;
                                                            Thread.Sleep(10);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Logger.Log(ex);
                                                        }

                                                        try
                                                        {
                                                            // The addresses of every recipient of every message
                                                            // in the group are collected for the account search.
                                                            if ((mailitem.Recipients != null) &&
                                                                (mailitem.Recipients.Count > 0))
                                                            {
                                                                foreach (Microsoft.Office.Interop.Outlook.Recipient rec
                                                                    in mailitem.Recipients)
                                                                {
                                                                    if (rec.Address != null)
                                                                        recipients.Add(rec.Address);
                                                                }
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Logger.Log(ex);
                                                        }

                                                        try
                                                        {
                                                            if ((mailitem.To != null) && (mailitem.To.Length > 0))
                                                            {
                                                                ToList.Add(mailitem.To);
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Logger.Log(ex);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Logger.Log(ex);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Log(ex);
                                            }                                            

                                            // A resolved message that could not be attached is
                                            // neither released nor deleted, so a later pass picks
                                            // it up again.
                                            if (mailitem != null && !attached) continue;
                                            try
                                            {
                                                // Marks the email released, records its date and
                                                // deletes the source from its folder; the embedded
                                                // copy in the digest stays.
                                                email.Released = true;
                                                Global.digester.Digests[index].EditEmail(email);
                                                if (stampdate != DateTime.MinValue)
                                                {
                                                    dates.Add(stampdate);
                                                }
                                                mailitem.Delete();
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Log(ex);
                                            }
                                        }

                                        string date = "";
                                        string topics = "";
                                        // Must run after every message of the group is processed,
                                        // because it reads releaseEmails, dates and
                                        // embeddedImages.
                                        string body = GenerateReleaseBody(Global.digester.Digests[index], releaseEmails, dates, out date, out topics);
                                        // The subject is the localized caption, the digest name in
                                        // backquotes and the date range, then the year and
                                        // releasecount + 1 with at least two digits. With
                                        // releasecount 3 the tail reads "(#Y-04)", where Y is the
                                        // current year.
                                        string subj = string.Format("{0} `{1}` - {2} (#{3}-{4:00})"
                                            , Global.localizer.GetString("DigestCaption"), Global.digester.Digests[index].Name, date, DateTime.Now.Year, Global.digester.Digests[index].releasecount + 1);

                                        if (msgDigest != null)
                                        {
                                            try
                                            {
                                                msgDigest.Subject = subj;
                                                msgDigest.BodyFormat = OlBodyFormat.olFormatHTML;
                                                msgDigest.HTMLBody = body;
                                                Outlook.Account releaseaccount;                                            
                                                releaseaccount = GetAccountByFolder(inboxfolder,
                                                    recipients,
                                                    ToList);
                                                Microsoft.Office.Interop.Outlook.Recipients mailrecipients = msgDigest.Recipients;
                                                // The digest is addressed to the chosen account's
                                                // own SMTP address, with PrinoRia as display name,
                                                // and the same value is set as the on-behalf-of
                                                // sender.
                                                Microsoft.Office.Interop.Outlook.Recipient oRecip = mailrecipients.Add("PrinoRia <" + releaseaccount.SmtpAddress + ">");
                                                msgDigest.SentOnBehalfOfName = "PrinoRia <" + releaseaccount.SmtpAddress + ">";
                                                oRecip.Resolve();
                                                try
                                                {
                                                    Microsoft.Office.Interop.Outlook.PropertyAccessor propAccessor = msgDigest.PropertyAccessor;
                                                    // A named string property is set to the current
                                                    // local time as "ddd, dd MMM yyyy HH:mm:ss",
                                                    // followed by the UTC offset without its colon
                                                    // (+hh:mm from %K becomes +hhmm). It is read back
                                                    // only to log the stored value.
                                                    string stDate = string.Format("{0:ddd, dd MMM yyyy HH:mm:ss}{1}", DateTime.Now.ToLocalTime(), DateTime.Now.ToLocalTime().ToString("%K").Replace(":", ""));
                                                    propAccessor.SetProperty("http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/X-PRINORIA-DATE", stDate);
                                                    stDate = (string)propAccessor.GetProperty("http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/X-PRINORIA-DATE");
                                                    Logger.Log("X-PRINORIA-DATE: " + stDate);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Log(ex);
                                                }                                                
                                                try
                                                {
                                                    foreach (EmbeddedImage image in embeddedImages)
                                                    {
                                                        try
                                                        {
                                                            // Each downloaded image is attached by value. The
                                                            // newest attachment, at index Count in the 1-based
                                                            // collection, gets the Content-ID that matches the
                                                            // cid: reference in the body.
                                                            msgDigest.Attachments.Add(image.LocalFilename, OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                                                            Microsoft.Office.Interop.Outlook.PropertyAccessor propAccessor = msgDigest.Attachments[msgDigest.Attachments.Count].PropertyAccessor;
                                                            if (propAccessor != null)
                                                            {
                                                                propAccessor.SetProperty(Worker.SchemaPR_ATTACH_CONTENT_ID, image.ContentID);
                                                                propAccessor = null;
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Logger.Log(ex);
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Log(ex);
                                                }
                                                // Saved before moving or sending, so the body,
                                                // properties and attachments are stored with the
                                                // item.
                                                msgDigest.Save();                                                
                                                MailItem movedItem = null;
                                                // With SendDigest off, the digest is moved into the
                                                // inbox. A failed move is retried up to three more
                                                // times, 20 ms apart, and a digest that still cannot
                                                // be moved stays in the digest folder.
                                                if (Global.SendDigest == false)
                                                {
                                                    try
                                                    {
                                                        movedItem = (MailItem) msgDigest.Move(inboxfolder);                                                        
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Logger.Log(ex);
                                                    }
                                                    if (movedItem == null)
                                                        for (int j = 0; j < 3; j++)
                                                        {
                                                            Thread.Sleep(20);
                                                            try
                                                            {
                                                                movedItem = (MailItem) msgDigest.Move(inboxfolder);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Logger.Log(ex);
                                                                movedItem = null;
                                                            }                                                            
                                                            if (movedItem != null) break;
                                                        }
                                                }
                                                else
                                                {
                                                    Logger.Log("sendviaaccount: " + releaseaccount.SmtpAddress);
                                                    // With SendDigest on, the digest is sent through the
                                                    // chosen account instead of being moved.
                                                    msgDigest.SendUsingAccount = releaseaccount;
                                                    msgDigest.Send();
                                                }
                                                try
                                                {
                                                    // The temp image files are deleted only after the
                                                    // message has been saved and moved or sent, since
                                                    // the attachments are read from them.
                                                    foreach (EmbeddedImage image in embeddedImages)
                                                    {
                                                        try
                                                        {
                                                            if (File.Exists(image.LocalFilename))
                                                            {
                                                                File.Delete(image.LocalFilename);
                                                            }

                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Logger.Log(ex);
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Log(ex);
                                                }
                                                Thread.Sleep(5);
                                                // Release record for this digest message; only its
                                                // name, inbox folder path and topics are passed to
                                                // AddDigestRelease.
                                                Release rel = new Release();
                                                rel.AccountName = releaseaccname;
                                                rel.Body = body;
                                                rel.Name = subj;
                                                rel.emails = new List<ReleaseEmail>();
                                                rel.Topics = topics;
                                                try
                                                {
                                                    rel.inbox = null;
                                                    if (inboxfolder != null)
                                                    {
                                                        rel.inbox = inboxfolder;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Log(ex);
                                                }
                                                try
                                                {
                                                    for (int j = 0; j < releaseEmails.Count; j++)
                                                    {
                                                        rel.emails.Add(releaseEmails[j]);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Log(ex);
                                                }
                                                rel.released = false;
                                                try
                                                {
                                                    Global.digester.AddDigestRelease(rel.Name, rel.inbox.FolderPath, rel.Topics);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Log(ex);
                                                }
                                                // Counts the digest messages produced in this pass;
                                                // zero skips the digest update below.
                                                count++;
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Log(ex);
                                            }                                           
                                        }                                        
                                    }
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(ex);
                            }
                            mscount = Environment.TickCount - mscount;
                            Logger.Log("Digest time: " + PrinoRiaAddIn.GetTimeFromTicks(mscount));
                        }

                    }
                    if (count > 0)
                    {
                        try
                        {
                            DigestItem digestitem = Global.digester.Digests[index];
                            digestitem.lastreleasetime = PrinoRiaAddIn.ToUnixTime(DateTime.Now);
                            // releasecount goes up by one per pass, not per digest message, so
                            // every parent group in one pass gets the same issue number.
                            digestitem.releasecount++;

                            try
                            {
                                Logger.Log("---------------------");
                                Logger.Log("Digest released: " + digestitem.Name);
                                Logger.Log("Total emails count: " + releaseEmails.Count);
                                Logger.Log("Last release time: " + PrinoRiaAddIn.FromUnixTime(digestitem.lastreleasetime));
                                Logger.Log("Current release time: " + DateTime.Now);                            
                                Logger.Log("Account name: " + releaseaccname);
                                Logger.Log("---------------------");
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(ex);
                            }

                            int unreleasedEmailCount = 0;
                            try
                            {
                                foreach(EmailItem ei in digestitem.Emails)
                                {
                                    if (ei.Released == false)
                                    {
                                        unreleasedEmailCount++;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(ex);
                            }
                            // When nothing is left to release, the time is stamped again before
                            // the entry is written back through EditDigest.
                            if ((digestitem.Emails.Count == 0) || (unreleasedEmailCount == 0))
                            {
                                digestitem.lastreleasetime = PrinoRiaAddIn.ToUnixTime(DateTime.Now);
                            }
                            Global.digester.EditDigest(digestitem);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex);
                        }                                              
                    }


                }



                catch (Exception ex)
                {
                    Logger.Log(ex);
                }

                try
                {
                    // Clears the busy flag set at the start, using the same read, change and
                    // write-back pattern; a digest that was never found is left alone.
                    if (index != -1)
                    {
                        DigestItem digest = Global.digester.Digests[index];
                        digest.releaseBusy = false;
                        Global.digester.Digests[index] = digest;
                        Logger.Log("Digest not busy");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
                // Ends the single pass; the loop condition is never tested a second time.
                break;
            }
        }
        /// <summary>
        /// Sets the stop flag; it only takes effect if DoWork has not yet begun its pass.
        /// </summary>
        public void RequestStop()
        {
            _shouldStop = true;
        }
        /// <summary>
        /// Must be called before DoWork, which resolves this ID to a digest index at the start of
        /// the pass.
        /// </summary>
        public void SetDigestID(int ID)
        {
            DigestID = ID;
        }
        /// <summary>
        /// Must be called before DoWork; CheckConditions fails while the namespace is null or has
        /// no folders.
        /// </summary>
        public void SetNamespace(NameSpace ns)
        {
            OutlookNS = ns;
        }
        /// <summary>
        /// Pairs a character code with its HTML entity text for Text2HTML.
        /// </summary>
        private struct HTMLeqItem
        {
            private readonly int _code;
            private readonly string _eq;

            public HTMLeqItem(int _code, string _eq)
            {
                this._code = _code;
                this._eq = _eq;
            }


            public int code { get { return _code; } }

            public string eq { get { return _eq; } }
        }
        /// <summary>
        /// Read-only entity table shared by all instances. The first four entries are used by
        /// position in Text2HTML, and the rest cover each code from 0xA0 to 0xFF once and are
        /// searched by code.
        /// </summary>
        static readonly IList<HTMLeqItem> htmleqs = new ReadOnlyCollection<HTMLeqItem>
        (
            new[] {
                new HTMLeqItem(0x22, "&quot;"),
                new HTMLeqItem(0x26, "&amp;"),
                new HTMLeqItem(0x3c, "&lt;"),
                new HTMLeqItem(0x3e, "&gt;"),
                new HTMLeqItem(0xA0, "&nbsp;"),
                new HTMLeqItem(0xA1, "&iexcl;"),
                new HTMLeqItem(0xA2, "&cent;"),
                new HTMLeqItem(0xA3, "&pound;"),
                new HTMLeqItem(0xA4, "&curren;"),
                new HTMLeqItem(0xA5, "&yen;"),
                new HTMLeqItem(0xA6, "&brvbar;"),
                new HTMLeqItem(0xA7, "&sect;"),
                new HTMLeqItem(0xA8, "&uml;"),
                new HTMLeqItem(0xA9, "&copy;"),
                new HTMLeqItem(0xAA, "&ordf;"),
                new HTMLeqItem(0xAB, "&laquo;"),
                new HTMLeqItem(0xAC, "&not;"),
                new HTMLeqItem(0xAD, "&shy"),
                new HTMLeqItem(0xAE, "&reg;"),
                new HTMLeqItem(0xAF, "&macr;"),
                new HTMLeqItem(0xB0, "&deg"),
                new HTMLeqItem(0xB1, "&plusmn;"),
                new HTMLeqItem(0xB2, "&sup2;"),
                new HTMLeqItem(0xB3, "&sup3;"),
                new HTMLeqItem(0xB4, "&acute;"),
                new HTMLeqItem(0xB5, "&micro;"),
                new HTMLeqItem(0xB6, "&para;"),
                new HTMLeqItem(0xB7, "&middot;"),
                new HTMLeqItem(0xB8, "&cedil;"),
                new HTMLeqItem(0xB9, "&sup1;"),
                new HTMLeqItem(0xBA, "&ordm;"),
                new HTMLeqItem(0xBB, "&raquo;"),
                new HTMLeqItem(0xBC, "&frac14;"),
                new HTMLeqItem(0xBD, "&frac12;"),
                new HTMLeqItem(0xBE, "&frac34;"),
                new HTMLeqItem(0xBF, "&iquest;"),
                new HTMLeqItem(0xC0, "&Agrave;"),
                new HTMLeqItem(0xC1, "&Aacute;"),
                new HTMLeqItem(0xC2, "&Acirc;"),
                new HTMLeqItem(0xC3, "&Atilde;"),
                new HTMLeqItem(0xC4, "&Auml;"),
                new HTMLeqItem(0xC5, "&Aring;"),
                new HTMLeqItem(0xC6, "&AElig;"),
                new HTMLeqItem(0xC7, "&Ccedil;"),
                new HTMLeqItem(0xC8, "&Egrave;"),
                new HTMLeqItem(0xC9, "&Eacute;"),
                new HTMLeqItem(0xCA, "&Ecirc;"),
                new HTMLeqItem(0xCB, "&Euml;"),
                new HTMLeqItem(0xCC, "&Igrave;"),
                new HTMLeqItem(0xCD, "&Iacute;"),
                new HTMLeqItem(0xCE, "&Icirc;"),
                new HTMLeqItem(0xCF, "&Iuml;"),
                new HTMLeqItem(0xD0, "&ETH;"),
                new HTMLeqItem(0xD1, "&Ntilde;"),
                new HTMLeqItem(0xD2, "&Ograve;"),
                new HTMLeqItem(0xD3, "&Oacute;"),
                new HTMLeqItem(0xD4, "&Ocirc;"),
                new HTMLeqItem(0xD5, "&Otilde;"),
                new HTMLeqItem(0xD6, "&Ouml;"),
                new HTMLeqItem(0xD7, "&times;"),
                new HTMLeqItem(0xD8, "&Oslash;"),
                new HTMLeqItem(0xD9, "&Ugrave;"),
                new HTMLeqItem(0xDA, "&Uacute;"),
                new HTMLeqItem(0xDB, "&Ucirc;"),
                new HTMLeqItem(0xDC, "&Uuml;"),
                new HTMLeqItem(0xDD, "&Yacute;"),
                new HTMLeqItem(0xDE, "&THORN;"),
                new HTMLeqItem(0xDF, "&szlig;"),
                new HTMLeqItem(0xE0, "&agrave;"),
                new HTMLeqItem(0xE1, "&aacute;"),
                new HTMLeqItem(0xE2, "&acirc;"),
                new HTMLeqItem(0xE3, "&atilde;"),
                new HTMLeqItem(0xE4, "&auml;"),
                new HTMLeqItem(0xE5, "&aring;"),
                new HTMLeqItem(0xE6, "&aelig;"),
                new HTMLeqItem(0xE7, "&ccedil;"),
                new HTMLeqItem(0xE8, "&egrave;"),
                new HTMLeqItem(0xE9, "&eacute;"),
                new HTMLeqItem(0xEA, "&ecirc;"),
                new HTMLeqItem(0xEB, "&euml;"),
                new HTMLeqItem(0xEC, "&igrave;"),
                new HTMLeqItem(0xED, "&iacute;"),
                new HTMLeqItem(0xEE, "&icirc;"),
                new HTMLeqItem(0xEF, "&iuml;"),
                new HTMLeqItem(0xF0, "&eth;"),
                new HTMLeqItem(0xF1, "&ntilde;"),
                new HTMLeqItem(0xF2, "&ograve;"),
                new HTMLeqItem(0xF3, "&oacute;"),
                new HTMLeqItem(0xF4, "&ocirc;"),
                new HTMLeqItem(0xF5, "&otilde;"),
                new HTMLeqItem(0xF6, "&ouml;"),
                new HTMLeqItem(0xF7, "&divide;"),
                new HTMLeqItem(0xF8, "&oslash;"),
                new HTMLeqItem(0xF9, "&ugrave;"),
                new HTMLeqItem(0xFA, "&uacute;"),
                new HTMLeqItem(0xFB, "&ucirc;"),
                new HTMLeqItem(0xFC, "&uuml;"),
                new HTMLeqItem(0xFD, "&yacute;"),
                new HTMLeqItem(0xFE, "&thorn;"),
                new HTMLeqItem(0xFF, "&yuml;"),
            }
        );
    }
}
