/*
 * Keeps an in-memory model of digests, their filtering rules, pending e-mails and past releases,
 * loaded from a SQLite database, and uses it to send incoming Outlook mail items to a digest and
 * to start releases when a digest's schedule comes due. LoadDigests fills Digests and
 * DigestReleases from four tables and then prunes released e-mails; AddDigest, EditDigest,
 * RemoveDigest and AddDigestRelease each write one change to the database and mirror it in the
 * lists. FilterMessage runs every enabled digest's rules through the CheckMessageBy_ helpers, each
 * of which returns the rule's digest ID or -1. ReleaseOverdueTimePredefinedDigests parses each
 * scheduled digest's time mask and hands a due digest to a Worker on a new thread. Several methods
 * read Global.digester and Global.ConnectionString rather than this instance's fields, and almost
 * every error is logged through Logger and swallowed, so failure shows only as -1 or an unchanged
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Data.SQLite;
using System.Threading;

namespace PrinoRia
{
    /// <summary>
    /// Digests and DigestReleases are public lists that callers and the methods below read and
    /// change directly; nothing in this class locks them.
    /// </summary>
    public class Digester
    {

        /// <summary>
        /// Built in the constructor from the given file name and copied onto each DigestItem by
        /// LoadDigests; the database calls in this class open Global.ConnectionString instead.
        /// </summary>
        string ConnectionString;

        /// <summary>
        /// LoadDigests fills this in descending ID order and AddDigest appends at the end; the
        /// order decides which digest wins when several match in CheckMessageConformsRules.
        /// </summary>
        public List<DigestItem> Digests;

        /// <summary>
        /// Records of digests already sent, searched by SubjectInReleases; appended to by
        /// LoadDigests and AddDigestRelease.
        /// </summary>
        public List<DigestRelease> DigestReleases;

        /// <summary>
        /// Only prepares the connection string and two empty lists; LoadDigests must run before the
        /// lists hold anything.
        /// </summary>
        public Digester(string dbFilename)
        {
            ConnectionString = "Data Source=" + dbFilename + ";Version=3;New=False;Compress=False;";
            Digests = new List<DigestItem>();
            DigestReleases = new List<DigestRelease>();
        }

        /// <summary>
        /// Runs at garbage collection and only empties Digests; DigestReleases and any open
        /// connection are left alone.
        /// </summary>
        ~Digester()
        {
            Digests.Clear();
        }

        /// <summary>
        /// Comparison for List.Sort that compares y to x, so larger IDs come first; IDs 3, 7, 5
        /// sort to 7, 5, 3.
        /// </summary>
        static int CompareDigests(DigestItem x, DigestItem y)
        {
            return (y.ID.CompareTo(x.ID));
        }

        /// <summary>
        /// Restores the descending-ID order LoadDigests produces, for example after AddDigest
        /// appended an item at the end; an exception from the sort is logged rather than thrown.
        /// </summary>
        public void SortDigests()
        {
            try
            {
                Digests.Sort(CompareDigests);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Digests must be read before rules and e-mails, because those are attached through
        /// GetDigestIndexByID; after the reads, released e-mail rows are deleted, the file is
        /// compacted and low-ID digests get a stored start time. An exception in the digest, rule
        /// or e-mail reads abandons the rest of the method and is logged; the connection is closed
        /// in finally whenever it was created.
        /// </summary>
        public void LoadDigests()
        {
            SQLiteConnection cn = null;
            try
            {
                // Only Digests is emptied; release rows read below are appended to whatever
                // DigestReleases already holds.
                Digests.Clear();
                cn = new SQLiteConnection(Global.ConnectionString);
                if (cn == null) return;
                cn.Open();

                // Taken once so that every digest lacking a release time and the UPDATE at the end
                // share the same timestamp.
                long currtimestamp = PrinoRiaAddIn.ToUnixTime(DateTime.Now);

                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // Columns are read by position, so the indexes below assume the table order
                    // id, name, sheduletype, enabled, timemask, lastreleasetime, releasecount.
                    cmd.CommandText = "SELECT * FROM tblDigests order by id desc;";
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        DigestItem digest = new DigestItem();
                        // A reloaded digest always starts not busy and not delayed, whatever flags
                        // the previous list held.
                        digest.delayedRelease = false;
                        digest.releaseBusy = false;
                        digest.ConnectionString = ConnectionString;

                        // Each field gets a default first and is overwritten only when its column
                        // is not NULL.
                        digest.ID = -1;
                        if (reader.IsDBNull(0) == false)
                        {
                            digest.ID = reader.GetInt32(0);
                        }
                        digest.Name = "";
                        if (reader.IsDBNull(1) == false)
                        {
                            digest.Name = reader.GetString(1);
                        }
                        digest.SheduleType = 0;
                        if (reader.IsDBNull(2) == false)
                        {
                            digest.SheduleType = reader.GetInt32(2);
                        }
                        digest.Enabled = false;
                        if (reader.IsDBNull(3) == false)
                        {
                            // Only the integer 1 counts as enabled; 0, 2 or any other value leaves
                            // the digest disabled.
                            digest.Enabled = (reader.GetInt32(3) == 1);
                        }
                        // Four zero fields match the four-field layout ParseTimeMask splits on
                        // spaces.
                        digest.timemask = "0 0 0 0";
                        if (reader.IsDBNull(4) == false)
                        {
                            digest.timemask = reader.GetString(4);
                        }
                        digest.lastreleasetime = 0;
                        if (reader.IsDBNull(5) == false)
                        {
                            // The stored value is read as a double and the cast truncates toward
                            // zero, e.g. 12345.9 becomes 12345.
                            digest.lastreleasetime = (long)reader.GetDouble(5);
                        }
                        digest.releasecount = 0;
                        if (reader.IsDBNull(6) == false)
                        {
                            digest.releasecount = reader.GetInt32(6);
                        }

                        // A digest never released gets the load time in memory, so the in-memory
                        // value is never 0; the table keeps 0 unless the UPDATE near the end
                        // rewrites it, which happens only for id below 3.
                        if (digest.lastreleasetime == 0)
                        {
                            digest.lastreleasetime = currtimestamp;
                        }

                        Digests.Add(digest);
                    }
                    reader.Close();

                    // Rule columns are read by position: id, type, criteria, operator, value,
                    // digest id.
                    cmd.CommandText = "SELECT * FROM [tblRules];";

                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {

                        RuleItem rule = new RuleItem();
                        rule.ID = -1;
                        if (reader.IsDBNull(0) == false)
                        {
                            rule.ID = reader.GetInt32(0);
                        }
                        // FilterMessage treats type 0 as a rule that selects a digest and type 1
                        // as an exception that cancels a selection; Criteria picks the
                        // CheckMessageBy_ helper and Operator the comparison.
                        rule.Type = 0;
                        if (reader.IsDBNull(1) == false)
                        {
                            rule.Type = reader.GetInt32(1);
                        }
                        rule.Criteria = 0;
                        if (reader.IsDBNull(2) == false)
                        {
                            rule.Criteria = reader.GetInt32(2);
                        }
                        rule.Operator = 0;
                        if (reader.IsDBNull(3) == false)
                        {
                            rule.Operator = reader.GetInt32(3);
                        }
                        rule.Value = "";
                        if (reader.IsDBNull(4) == false)
                        {
                            rule.Value = reader.GetString(4);
                        }
                        rule.DigestID = 0;
                        if (reader.IsDBNull(5) == false)
                        {
                            rule.DigestID = reader.GetInt32(5);
                        }

                        // A rule whose digest ID matches no loaded digest is dropped without
                        // notice; with duplicate digest IDs it goes to the first one in the list.
                        int didx = GetDigestIndexByID(rule.DigestID);
                        if (didx != -1)
                        {
                            Digests[didx].Rules.Add(rule);
                        }
                    }
                    reader.Close();

                    // E-mail columns are read by position: id, entry id, digest id, parent id,
                    // released.
                    cmd.CommandText = "SELECT * FROM tblEmails";
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        EmailItem email = new EmailItem();
                        email.ID = -1;
                        if (reader.IsDBNull(0) == false)
                        {
                            email.ID = reader.GetInt32(0);
                        }
                        email.EntryID = "";
                        if (reader.IsDBNull(1) == false)
                        {
                            email.EntryID = reader.GetString(1);
                        }
                        email.DigestID = -1;
                        if (reader.IsDBNull(2) == false)
                        {
                            email.DigestID = reader.GetInt32(2);
                        }
                        email.ParentID = "";
                        if (reader.IsDBNull(3) == false)
                        {
                            email.ParentID = reader.GetString(3);
                        }
                        email.Released = false;
                        // Read in its own try so a missing fifth column or a non-integer value
                        // leaves Released false instead of abandoning the whole load.
                        try
                        {
                            if (reader.IsDBNull(4) == false)
                            {
                                email.Released = (reader.GetInt32(4) == 1);
                            }
                        }
                        catch
                        {
                        }

                        int didx = GetDigestIndexByID(email.DigestID);
                        // Only pending e-mails of a known digest are kept in memory; released rows
                        // are skipped here and deleted from the table further down.
                        if (didx != -1 && email.Released == false)
                        {
                            Digests[didx].Emails.Add(email);
                        }
                    }
                    reader.Close();

                    // Wrapped separately so a failing release table does not lose the digests,
                    // rules and e-mails already loaded, and the maintenance steps below still run.
                    try
                    {
                        cmd.CommandText = "SELECT * FROM tblDigestReleases";
                        reader = cmd.ExecuteReader();
                        string subject = "";
                        string inboxEntryID = "";

                        while (reader.Read())
                        {
                            // Reset at the top of each row so that a row whose subject is NULL or
                            // fails to read is skipped by the check below.
                            subject = null;
                            try
                            {
                                if (reader.IsDBNull(1) == false)
                                {
                                    subject = reader.GetString(1);
                                }
                                if (reader.IsDBNull(2) == false)
                                {
                                    inboxEntryID = reader.GetString(2);
                                }
                                if (reader.IsDBNull(3) == false)
                                {
                                    string topics = reader.GetString(3);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(ex);
                            }

                            if (subject != null && inboxEntryID != null)
                            {
                                DigestRelease dr = new DigestRelease();
                                dr.Subject = subject;
                                dr.InboxEntryID = inboxEntryID;
                                DigestReleases.Add(dr);
                            }
                        }
                        reader.Close();

                    }
                    catch (Exception ex1)
                    {
                        Logger.Log(ex1);
                    }
                }

                // Each maintenance statement has its own try, so one failing does not stop the
                // next.
                try
                {
                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {
                        // Released rows are removed on every load; they were never put into memory
                        // above, so nothing in the lists refers to them.
                        cmd.CommandText = "DELETE FROM tblEmails WHERE released = 1;";
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                }
                catch (Exception xe1)
                {
                    Logger.Log(xe1);
                }

                try
                {
                    using (SQLiteCommand cmd4 = cn.CreateCommand())
                    {
                        // VACUUM rebuilds the database file to reclaim space freed by the delete,
                        // and SQLite requires it to run outside a transaction, as it does here.
                        cmd4.CommandText = "vacuum;";
                        cmd4.ExecuteNonQuery();
                        cmd4.Dispose();
                    }
                }
                catch (Exception xe4)
                {
                    Logger.Log(xe4);
                }

                try
                {
                    using (SQLiteCommand cmd5 = cn.CreateCommand())
                    {
                        // Stamps only rows with id below 3 that still hold 0, using the same
                        // currtimestamp given to digests in memory; other rows with 0 keep 0 in
                        // the table and are stamped again in memory on each load.
                        cmd5.CommandText = "UPDATE [tblDigests] SET lastreleasetime = " + currtimestamp.ToString() + " WHERE id < 3 AND lastreleasetime = 0;";
                        cmd5.ExecuteNonQuery();
                        cmd5.Dispose();
                    }
                }
                catch (Exception xe5)
                {
                    Logger.Log(xe5);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            finally
            {
                // Runs whether the load finished or was abandoned by an exception.
                if (cn != null) cn.Close();
            }
        }

        /// <summary>
        /// Linear scan returning the position of the first digest with that ID, or -1; positions
        /// shift when RemoveDigest removes an entry, so an index is only good until the list
        /// changes.
        /// </summary>
        public int GetDigestIndexByID(int ID)
        {
            for (int i = 0; i < Digests.Count; i++)
            {
                if (Digests[i].ID == ID) return i;
            }
            return -1;
        }

        /// <summary>
        /// Inserts the digest as a new row and appends the same object to Digests, returning the ID
        /// read back or -1 on failure. The row is written with enabled = 1 whatever digest.Enabled
        /// holds, and releasecount is not part of the insert.
        /// </summary>
        public int AddDigest(DigestItem digest)
        {
            int ID = -1;
            try
            {
                SQLiteConnection cn = new SQLiteConnection(Global.ConnectionString);
                if (cn == null) return -1;
                // If Open throws, the catch returns -1 and nothing is added to Digests.
                cn.Open();

                // using (cn) disposes the connection when the block ends, after both the insert
                // and the ID lookup have run on it.
                using (cn)
                using (SQLiteTransaction txn = cn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {
                        string query = "INSERT INTO [tblDigests] (name, sheduletype, enabled, timemask, lastreleasetime) VALUES(";
                        query += "@name, ";
                        // Numeric fields are written into the SQL text; name and timemask go in as
                        // parameters.
                        query += digest.SheduleType.ToString() + ", ";
                        query += "1, ";
                        query += "@timemask, ";
                        query += digest.lastreleasetime.ToString();
                        query += ");";
                        cmd.CommandText = query;
                        // A null Name or timemask throws here, before the insert; the exception is
                        // logged and -1 is returned.
                        cmd.Parameters.AddWithValue("@name", digest.Name.ToString());
                        cmd.Parameters.AddWithValue("@timemask", digest.timemask.ToString());
                        cmd.ExecuteNonQuery();
                    }
                    // The insert is committed before the lookup, so if the lookup then fails the
                    // row stays in the table while the digest is not appended to Digests.
                    txn.Commit();


                    using (SQLiteCommand cmd1 = cn.CreateCommand())
                    {
                        // There is no WHERE or ORDER BY, so ID ends as the id of the last row the
                        // reader returns; rows 1, 4, 9 returned in that order give 9.
                        cmd1.CommandText = "SELECT id FROM tblDigests;";
                        SQLiteDataReader reader = cmd1.ExecuteReader();
                        while (reader.Read())
                        {
                            ID = reader.GetInt32(0);
                        }
                        reader.Close();
                    }

                }

                // The returned ID is not written into digest.ID here; the appended object keeps
                // whatever ID the caller set.
                Digests.Add(digest);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return ID;
        }

        /// <summary>
        /// Writes every editable field to the row with digest.ID, then replaces the entry with that
        /// ID in Global.digester.Digests by the passed object. The two steps sit in separate try
        /// blocks, so the in-memory replacement still happens when the database update failed, and
        /// nothing is added when no entry has that ID.
        /// </summary>
        public void EditDigest(DigestItem digest)
        {
            try
            {
                SQLiteConnection cn = new SQLiteConnection(Global.ConnectionString);
                if (cn == null) return;
                cn.Open();

                using (cn)
                using (SQLiteTransaction txn = cn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {
                        string query = "UPDATE [tblDigests] SET ";
                        query += @"name = @name, ";
                        // Schedule type, last release time, release count and ID are written into
                        // the SQL text; only name and timemask are parameters.
                        query += @"sheduletype = " + digest.SheduleType.ToString() + ", ";
                        if (digest.Enabled)
                        {
                            query += @"enabled = 1 , ";
                        }
                        else
                        {
                            query += @"enabled = 0 , ";
                        }
                        query += @"timemask = @timemask, ";
                        query += @"lastreleasetime = " + digest.lastreleasetime.ToString() + ", ";
                        query += @"releasecount = " + digest.releasecount.ToString() + " ";
                        // An ID that matches no row updates nothing and raises no error.
                        query += @"WHERE id = " + digest.ID.ToString() + ";";

                        cmd.CommandText = query;
                        cmd.Parameters.AddWithValue("@name", digest.Name.ToString());
                        cmd.Parameters.AddWithValue("@timemask", digest.timemask.ToString());
                        cmd.ExecuteNonQuery();
                    }
                    txn.Commit();
                }

            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }

            try
            {
                int idx = Global.digester.GetDigestIndexByID(digest.ID);
                if (idx != -1)
                {
                    Global.digester.Digests[idx] = digest;
                }

            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Deletes the tblDigests row with that ID, then the in-memory entry. Rule and e-mail rows
        /// with that digest ID are not touched here; the next LoadDigests leaves them out of memory
        /// because no digest matches them.
        /// </summary>
        public void RemoveDigest(int DigestID)
        {
            try
            {
                SQLiteConnection cn = new SQLiteConnection(Global.ConnectionString);
                if (cn == null) return;
                cn.Open();
                using (cn)
                using (SQLiteTransaction txn = cn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {
                        string query = "DELETE FROM [tblDigests] WHERE id = " + DigestID.ToString() + ";";
                        cmd.CommandText = query;
                        cmd.ExecuteNonQuery();
                    }
                    txn.Commit();
                }

                // Reached only after the delete committed; an exception earlier skips it, so the
                // list keeps the digest whenever the delete did not complete.
                int idx = GetDigestIndexByID(DigestID);
                if (idx != -1)
                {
                    Digests.RemoveAt(idx);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Inserts a release record and appends a matching DigestRelease; a null argument throws at
        /// its ToString before the insert, which is logged and leaves table and list unchanged.
        /// </summary>
        public void AddDigestRelease(string Subject, string InboxEntryID, string Topics)
        {
            try
            {
                SQLiteConnection cn = new SQLiteConnection(Global.ConnectionString);
                if (cn == null) return;
                cn.Open();
                using (cn)
                using (SQLiteTransaction txn = cn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {
                        string query = "INSERT INTO [tblDigestReleases] (subject, inboxentryid, topics) VALUES(";
                        query += "@subject, ";
                        query += "@inboxentryid, ";
                        query += "@topics";
                        query += ");";
                        cmd.CommandText = query;
                        cmd.Parameters.AddWithValue("@subject", Subject.ToString());
                        cmd.Parameters.AddWithValue("@inboxentryid", InboxEntryID.ToString());
                        cmd.Parameters.AddWithValue("@topics", Topics.ToString());
                        cmd.ExecuteNonQuery();
                    }
                    txn.Commit();
                }
                // The list is updated only after the insert committed, so DigestReleases does not
                // gain an entry the table lacks.
                try
                {
                    DigestRelease dr = new DigestRelease();
                    dr.InboxEntryID = InboxEntryID;
                    dr.Subject = Subject;
                    dr.Topics = Topics;

                    DigestReleases.Add(dr);

                }
                catch (Exception xe)
                {
                    Logger.Log(xe);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Returns the index in DigestReleases of the first release whose stored entry ID starts
        /// with inboxentryid and whose subject equals subject exactly, case included, or -1. A
        /// stored entry ID "ABC123" matches the argument "ABC" but not "ABC1234".
        /// </summary>
        public int SubjectInReleases(string subject, string inboxentryid)
        {
            // An empty inboxentryid would match every release by prefix, so empty and null
            // arguments return -1 at once.
            if (subject == null) return -1;
            if (subject == "") return -1;
            if (inboxentryid == null) return -1;
            if (inboxentryid == "") return -1;
            try
            {
                int idx = 0;
                foreach (DigestRelease dr in DigestReleases)
                {
                    // A release with a null InboxEntryID or Subject throws here; the catch logs it
                    // and the method returns -1 even if a later entry would match.
                    if ((dr.InboxEntryID.StartsWith(inboxentryid) &&
                        dr.Subject.Equals(subject)))
                    {
                        return idx;
                    }
                    idx++;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }

            return -1;
        }

        private int CheckMessageBy_From(Outlook.MailItem mail, RuleItem rule)
        {
            int digestID = -1;
            try
            {
                if (rule.Operator == 0)
                {
                    // Empty strings on either side never match, so an empty rule value cannot act
                    // as a catch-all for Contains.
                    if (mail.SenderEmailAddress != null &&
                        rule.Value != null &&
                        mail.SenderEmailAddress.Length > 0 &&
                        rule.Value.Length > 0 &&
                        mail.SenderEmailAddress.ToUpper().Equals(
                        rule.Value.ToUpper()))
                    {
                        digestID = rule.DigestID;
                    }
                }
                if (rule.Operator == 1)
                {
                    if (mail.SenderEmailAddress != null &&
                        rule.Value != null &&
                        mail.SenderEmailAddress.Length > 0 &&
                        rule.Value.Length > 0 &&
                        mail.SenderEmailAddress.ToUpper().Contains(
                        rule.Value.ToUpper()))
                    {
                        digestID = rule.DigestID;
                    }
                }
            }
            catch (Exception ex)
            {
                digestID = -1;
                Logger.Log(ex);
            }
            return digestID;
        }

        /// <summary>
        /// Same equal and contains comparison as CheckMessageBy_From, applied to the subject line.
        /// </summary>
        private int CheckMessageBy_Subject(Outlook.MailItem mail, RuleItem rule)
        {
            int digestID = -1;
            try
            {
                if (rule.Operator == 0)
                {
                    if (mail.Subject != null &&
                        rule.Value != null &&
                        mail.Subject.Length > 0 &&
                        rule.Value.Length > 0 &&
                        mail.Subject.ToUpper().Equals(
                        rule.Value.ToUpper()))
                    {
                        digestID = rule.DigestID;
                    }
                }
                if (rule.Operator == 1)
                {
                    if (mail.Subject != null &&
                        rule.Value != null &&
                        mail.Subject.Length > 0 &&
                        rule.Value.Length > 0 &&
                        mail.Subject.ToUpper().Contains(
                        rule.Value.ToUpper()))
                    {
                        digestID = rule.DigestID;
                    }
                }
            }
            catch (Exception ex)
            {
                digestID = -1;
                Logger.Log(ex);
            }
            return digestID;
        }

        /// <summary>
        /// Only fully downloaded items are checked; a header-only item returns -1 without its body
        /// being read. Body is tried first and HTMLBody only if Body did not match, so with
        /// operator 1 a value present in either form matches.
        /// </summary>
        private int CheckMessageBy_Body(Outlook.MailItem mail, RuleItem rule)
        {
            int digestID = -1;
            try
            {
                if (mail.DownloadState == Outlook.OlDownloadState.olFullItem)
                {
                    if (rule.Operator == 0)
                    {
                        if (mail.Body != null &&
                            rule.Value != null &&
                            mail.Body.Length > 0 &&
                            rule.Value.Length > 0 &&
                            mail.Body.ToUpper().Equals(
                            rule.Value.ToUpper()))
                        {
                            digestID = rule.DigestID;
                        }
                        if (digestID == -1)
                        {
                            if (mail.HTMLBody != null &&
                                rule.Value != null &&
                                mail.HTMLBody.Length > 0 &&
                                rule.Value.Length > 0 &&
                                mail.HTMLBody.ToUpper().Equals(
                                rule.Value.ToUpper()))
                            {
                                digestID = rule.DigestID;
                            }
                        }
                    }
                    if (rule.Operator == 1)
                    {
                        if (mail.Body != null &&
                            rule.Value != null &&
                            mail.Body.Length > 0 &&
                            rule.Value.Length > 0 &&
                            mail.Body.ToUpper().Contains(
                            rule.Value.ToUpper()))
                        {
                            digestID = rule.DigestID;
                        }
                        if (digestID == -1)
                        {
                            if (mail.HTMLBody != null &&
                                rule.Value != null &&
                                mail.HTMLBody.Length > 0 &&
                                rule.Value.Length > 0 &&
                                mail.HTMLBody.ToUpper().Contains(
                                rule.Value.ToUpper()))
                            {
                                digestID = rule.DigestID;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                digestID = -1;
                Logger.Log(ex);
            }
            return digestID;
        }

        /// <summary>
        /// Tries the whole To display string first, then each recipient's Address, stopping at the
        /// first match. A recipient whose Address throws is logged and skipped, so the remaining
        /// recipients are still compared.
        /// </summary>
        private int CheckMessageBy_To(Outlook.MailItem mail, RuleItem rule)
        {
            int digestID = -1;
            try
            {
                if (rule.Operator == 0)
                {
                    if (mail.To != null &&
                        mail.To.Length > 0 &&
                        rule.Value.Length > 0 &&
                        mail.To.ToUpper().Equals(
                        rule.Value.ToUpper()))
                    {
                        digestID = rule.DigestID;
                    }
                    if (digestID == -1)
                    {
                        if (mail.Recipients != null &&
                            mail.Recipients.Count > 0)
                        {
                            foreach (Outlook.Recipient rcp in mail.Recipients)
                            {
                                try
                                {
                                    if (rcp.Address != null &&
                                        rule.Value != null &&
                                        rcp.Address.Length > 0 &&
                                        rule.Value.Length > 0 &&
                                        rcp.Address.ToUpper().Equals(
                                        rule.Value.ToUpper()))
                                    {
                                        digestID = rule.DigestID;
                                        break;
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
                if (rule.Operator == 1)
                {
                    if (mail.To != null &&
                        mail.To.Length > 0 &&
                        rule.Value.Length > 0 &&
                        mail.To.ToUpper().Contains(
                        rule.Value.ToUpper()))
                    {
                        digestID = rule.DigestID;
                    }
                    if (digestID == -1)
                    {
                        if (mail.Recipients != null &&
                            mail.Recipients.Count > 0)
                        {
                            foreach (Outlook.Recipient rcp in mail.Recipients)
                            {
                                try
                                {
                                    if (rcp.Address != null &&
                                        rule.Value != null &&
                                        rcp.Address.Length > 0 &&
                                        rule.Value.Length > 0 &&
                                        rcp.Address.ToUpper().Contains(
                                        rule.Value.ToUpper()))
                                    {
                                        digestID = rule.DigestID;
                                        break;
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
            }
            catch (Exception ex)
            {
                digestID = -1;
                Logger.Log(ex);
            }
            return digestID;
        }

        /// <summary>
        /// CC is compared as one string only; individual recipients are not examined as they are in
        /// CheckMessageBy_To.
        /// </summary>
        private int CheckMessageBy_CC(Outlook.MailItem mail, RuleItem rule)
        {
            int digestID = -1;
            try
            {
                if (rule.Operator == 0)
                {
                    if (mail.CC != null &&
                        rule.Value != null &&
                        mail.CC.Length > 0 &&
                        rule.Value.Length > 0 &&
                        mail.CC.ToUpper().Equals(
                        rule.Value.ToUpper()))
                    {
                        digestID = rule.DigestID;
                    }
                }
                if (rule.Operator == 1)
                {
                    if (mail.CC != null &&
                        rule.Value != null &&
                        mail.CC.Length > 0 &&
                        rule.Value.Length > 0 &&
                        mail.CC.ToUpper().Contains(
                        rule.Value.ToUpper()))
                    {
                        digestID = rule.DigestID;
                    }
                }
            }
            catch (Exception ex)
            {
                digestID = -1;
                Logger.Log(ex);
            }
            return digestID;
        }

        /// <summary>
        /// Reads a header string through the item's PropertyAccessor and compares it with the rule
        /// value; operator 0 needs the whole header text to equal the value, operator 1 only to
        /// contain it. A failure getting the accessor or the property is logged and leaves headers
        /// empty, which gives -1.
        /// </summary>
        private int CheckMessageBy_Header(Outlook.MailItem mail, RuleItem rule)
        {
            int digestID = -1;
            Outlook.PropertyAccessor pa = null;
            string headers = "";
            try
            {
                try
                {
                    pa = mail.PropertyAccessor;
                }
                catch (Exception e0)
                {
                    Logger.Log(e0);
                }
                if (pa != null)
                {
                    try
                    {
                        headers = (string)pa.GetProperty(
                            "http://schemas.microsoft.com/mapi/proptag/0x007D001E");
                    }
                    catch (Exception e1)
                    {
                        Logger.Log(e1);
                    }
                    if (headers != null &&
                        headers.Length > 0 &&
                        rule.Value.Length > 0)
                    {
                        if (rule.Operator == 0)
                        {
                            if (headers.ToUpper().Equals(
                                rule.Value.ToUpper()))
                            {
                                digestID = rule.DigestID;
                            }
                        }
                        else if (rule.Operator == 1)
                        {
                            if (headers.ToUpper().Contains(
                                rule.Value.ToUpper()))
                            {
                                digestID = rule.DigestID;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                digestID = -1;
                Logger.Log(ex);
            }
            return digestID;
        }

        /// <summary>
        /// Checks headers, then the plain body, then the HTML body, stopping at the first match.
        /// Bodies are collected only for fully downloaded items and default to empty strings so the
        /// ToUpper calls below never see null.
        /// </summary>
        private int CheckMessageBy_EntireEmail(Outlook.MailItem mail, RuleItem rule)
        {
            int digestID = -1;
            Outlook.PropertyAccessor pa = null;
            string headers = "", body = "", htmlBody = "";
            try
            {
                try
                {
                    pa = mail.PropertyAccessor;
                }
                catch (Exception e0)
                {
                    Logger.Log(e0);
                }
                if (pa != null)
                {
                    try
                    {
                        headers = (string)pa.GetProperty(
                            "http://schemas.microsoft.com/mapi/proptag/0x007D001E");
                    }
                    catch (Exception e1)
                    {
                        Logger.Log(e1);
                    }
                    if (mail.DownloadState == Outlook.OlDownloadState.olFullItem)
                    {
                        if (mail.Body != null &&
                            mail.Body.Length > 0)
                        {
                            body = mail.Body;
                        }
                        if (mail.HTMLBody != null &&
                            mail.HTMLBody.Length > 0)
                        {
                            htmlBody = mail.HTMLBody;
                        }
                    }
                    // All three checks sit inside this condition, so a message whose headers
                    // cannot be read is not matched even when its body contains the value.
                    if (headers != null &&
                        headers.Length > 0 &&
                        rule.Value.Length > 0)
                    {
                        if (rule.Operator == 0)
                        {
                            if (headers.ToUpper().Equals(
                                rule.Value.ToUpper()))
                            {
                                digestID = rule.DigestID;
                            }
                            if (digestID == -1)
                            {
                                if (body.ToUpper().Equals(
                                rule.Value.ToUpper()))
                                {
                                    digestID = rule.DigestID;
                                }
                                if (digestID == -1)
                                {
                                    if (htmlBody.ToUpper().Equals(
                                    rule.Value.ToUpper()))
                                    {
                                        digestID = rule.DigestID;
                                    }
                                }
                            }
                        }
                        else if (rule.Operator == 1)
                        {
                            if (headers.ToUpper().Contains(
                                rule.Value.ToUpper()))
                            {
                                digestID = rule.DigestID;
                            }
                            if (digestID == -1)
                            {
                                if (body.ToUpper().Contains(
                                rule.Value.ToUpper()))
                                {
                                    digestID = rule.DigestID;
                                }
                                if (digestID == -1)
                                {
                                    if (htmlBody.ToUpper().Contains(
                                    rule.Value.ToUpper()))
                                    {
                                        digestID = rule.DigestID;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                digestID = -1;
                Logger.Log(ex);
            }
            return digestID;
        }

        /// <summary>
        /// Only operator 0 is handled. Rule value "0" selects high, "1" normal and "2" low
        /// importance, so a low-importance message matches only a rule whose value is "2".
        /// </summary>
        private int CheckMessageBy_Importance(Outlook.MailItem mail, RuleItem rule)
        {
            int digestID = -1;
            try
            {
                if (rule.Operator == 0)
                {
                    if (mail.Importance == Outlook.OlImportance.olImportanceHigh)
                    {
                        if (rule.Value != null &&
                            rule.Value.Length > 0 &&
                            rule.Value.Equals("0"))
                        {
                            digestID = rule.DigestID;
                        }
                    }
                    else
                        if (mail.Importance == Outlook.OlImportance.olImportanceNormal)
                        {
                            if (rule.Value != null &&
                                rule.Value.Length > 0 &&
                                rule.Value.Equals("1"))
                            {
                                digestID = rule.DigestID;
                            }
                        }
                        else
                            if (mail.Importance == Outlook.OlImportance.olImportanceLow)
                            {
                                if (rule.Value != null &&
                                    rule.Value.Length > 0 &&
                                    rule.Value.Equals("2"))
                                {
                                    digestID = rule.DigestID;
                                }
                            }
                }
            }
            catch (Exception ex)
            {
                digestID = -1;
                Logger.Log(ex);
            }
            return digestID;
        }

        /// <summary>
        /// Sums the sizes of all attachments and compares the total with the rule value as an
        /// integer; operators 2, 3 and 4 mean greater, equal and less. Attachments of 100 and 250
        /// give 350, which matches operator 2 with value "300". A message without attachments keeps
        /// msgSize at -1 and never matches.
        /// </summary>
        private int CheckMessageBy_AttachmentSize(Outlook.MailItem mail, RuleItem rule)
        {
            int digestID = -1;
            try
            {
                int msgSize = -1, ruleSize = -1;
                if (mail.Attachments != null)
                {
                    if (mail.Attachments.Count > 0)
                    {
                        msgSize = 0;
                        foreach (Outlook.Attachment attmnt in mail.Attachments)
                        {
                            msgSize = msgSize + attmnt.Size;
                        }
                    }
                    try
                    {
                        // TryParse sets ruleSize to 0 when the value is not a number, so "abc"
                        // with operator 2 matches any message whose attachments total more than 0.
                        int.TryParse(rule.Value, out ruleSize);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                    }
                    // A negative parsed value such as "-5" fails this check and never matches.
                    if (msgSize >= 0 && ruleSize >= 0)
                    {
                        switch (rule.Operator)
                        {
                            case 2: //greater than
                                if (msgSize > ruleSize)
                                {
                                    digestID = rule.DigestID;
                                }
                                break;
                            case 3: //equal to
                                if (msgSize == ruleSize)
                                {
                                    digestID = rule.DigestID;
                                }
                                break;
                            case 4: //less than
                                if (msgSize < ruleSize)
                                {
                                    digestID = rule.DigestID;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                digestID = -1;
                Logger.Log(ex);
            }
            return digestID;
        }

        /// <summary>
        /// Only operator 0 with a non-empty value is handled. Values "0", "1", "2" and "4" select
        /// normal, personal, private and confidential; any other value, "3" included, matches
        /// nothing.
        /// </summary>
        private int CheckMessageBy_Sensitivity(Outlook.MailItem mail, RuleItem rule)
        {
            int digestID = -1;
            try
            {
                if (rule.Value != null && rule.Value.Length > 0)
                {
                    if (rule.Operator == 0)
                    {
                        if (mail.Sensitivity == Outlook.OlSensitivity.olNormal &&
                            rule.Value.Equals("0"))
                        {
                            digestID = rule.DigestID;
                        }

                        if (mail.Sensitivity == Outlook.OlSensitivity.olPersonal &&
                            rule.Value.Equals("1"))
                        {
                            digestID = rule.DigestID;
                        }

                        if (mail.Sensitivity == Outlook.OlSensitivity.olPrivate &&
                            rule.Value.Equals("2"))
                        {
                            digestID = rule.DigestID;
                        }

                        if (mail.Sensitivity == Outlook.OlSensitivity.olConfidential &&
                            rule.Value.Equals("4"))
                        {
                            digestID = rule.DigestID;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                digestID = -1;
                Logger.Log(ex);
            }
            return digestID;
        }


        /// <summary>
        /// Scans enabled digests in list order and, within each, its rules of the requested type,
        /// returning the digest ID from the first rule that matches. An unknown criteria leaves the
        /// result at -1 and the scan moves on. After LoadDigests the list is in descending ID
        /// order, so a higher-ID digest wins when several have matching rules.
        /// </summary>
        private int CheckMessageConformsRules(Outlook.MailItem mail, int RuleType)
        {
            int digestID = -1;
            try
            {
                // Reads Global.digester rather than this instance.
                foreach (DigestItem digest in Global.digester.Digests)
                {
                    if (digest.Enabled == true)
                    {
                        foreach (RuleItem rule in digest.Rules)
                        {
                            if (rule.Type == RuleType)
                            {
                                switch (rule.Criteria)
                                {
                                    case 0: //from
                                               digestID = CheckMessageBy_From(mail, rule);
                                        break;
                                    case 1: //subject
                                                digestID = CheckMessageBy_Subject(mail, rule);
                                        break;
                                    case 2: // body
                                                digestID = CheckMessageBy_Body(mail, rule);
                                        break;
                                    case 3: // to
                                                digestID = CheckMessageBy_To(mail, rule);
                                        break;
                                    case 4: // cc
                                                digestID = CheckMessageBy_CC(mail, rule);
                                        break;
                                    case 5: // internet header tag
                                                digestID = CheckMessageBy_Header(mail, rule);
                                        break;
                                    case 6: // email in whole
                                                digestID = CheckMessageBy_EntireEmail(mail, rule);
                                        break;
                                    case 7: // importance
                                                digestID = CheckMessageBy_Importance(mail, rule);
                                        break;
                                    case 8: // size if attachments
                                                digestID = CheckMessageBy_AttachmentSize(mail, rule);
                                        break;
                                    case 9: // sensitivity
                                                digestID = CheckMessageBy_Sensitivity(mail, rule);
                                        break;
                                }
                            }
                            // Checked after every rule, including rules of the other type, which
                            // leave digestID unchanged; a match returns at once.
                            if (digestID != -1)
                            {
                                return digestID;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return digestID;
        }

        /// <summary>
        /// Returns the ID of the digest the mail belongs to, or -1. Type 0 rules choose the digest;
        /// type 1 rules are then checked across all enabled digests, and a match there cancels the
        /// choice. If a type 0 rule of digest 5 matches and a type 1 rule of digest 2 also matches,
        /// the result is -1, not 5.
        /// </summary>
        public int FilterMessage(Outlook.MailItem mail)
        {
            int digestID = -1;
            int ruleDigestID, exceptionDigestID;
            exceptionDigestID = -1;
            ruleDigestID = -1;
            try
            {
                // Global.digester must be set and hold at least one digest, and mail must be
                // non-null; otherwise -1 is returned before any rule runs.
                if (Global.digester == null) return -1;
                if (Global.digester.Digests == null) return -1;
                if (Global.digester.Digests.Count < 1) return -1;
                if (mail == null) return -1;

                ruleDigestID = CheckMessageConformsRules(mail, 0);
                if (ruleDigestID != -1)
                {
                    // Exception rules are evaluated only after an including rule matched.
                    exceptionDigestID = CheckMessageConformsRules(mail, 1);
                }
                if (ruleDigestID != -1 && exceptionDigestID == -1)
                {
                    digestID = ruleDigestID;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }

            return digestID;
        }

        /// <summary>
        /// Splits the mask into up to four space-separated fields, each either "*", stored as -1,
        /// or comma-separated integers. "30 9,17 1,3 *" gives minute [30], hour [9, 17], dayofweek
        /// [1, 3] and specific [-1]. Fields past the fourth are ignored, and a missing field leaves
        /// its list empty.
        /// </summary>
        public TimeMask ParseTimeMask(string timemask)
        {
            TimeMask tm = new TimeMask();
            // minute, hour, dayofweek, specific
            tm.minute = new List<int>() { };
            tm.hour = new List<int>() { };
            tm.dayofweek = new List<int>() { };
            tm.specific = new List<int>() { };
            // Split runs outside the try blocks, so a null mask throws to the caller. Two spaces
            // in a row make an empty field that fails int.Parse: "9  1" leaves hour empty and puts
            // 1 in dayofweek.
            string[] masks = timemask.Split(' ');
            try
            {
                for (int i = 0; i < masks.Length; i++)
                {
                    try
                    {
                        switch (i)
                        {
                            case 0:
                                if (masks[i].Equals("*"))
                                {
                                    tm.minute.Add(-1);
                                }
                                else
                                {
                                    // A number that fails to parse stops this field, keeping the
                                    // values parsed before it; "5,x,7" leaves [5].
                                    try
                                    {
                                        string[] numbers;
                                        numbers = masks[i].Split(',');
                                        for (int j = 0; j < numbers.Length; j++)
                                        {
                                            tm.minute.Add(int.Parse(numbers[j]));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log(ex);
                                    }
                                }
                                break;
                            case 1:
                                if (masks[i].Equals("*"))
                                {
                                    tm.hour.Add(-1);
                                }
                                else
                                {
                                    try
                                    {
                                        string[] numbers;
                                        numbers = masks[i].Split(',');
                                        for (int j = 0; j < numbers.Length; j++)
                                        {
                                            tm.hour.Add(int.Parse(numbers[j]));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log(ex);
                                    }
                                }
                                break;
                            case 2:
                                if (masks[i].Equals("*"))
                                {
                                    tm.dayofweek.Add(-1);
                                }
                                else
                                {
                                    try
                                    {
                                        string[] numbers;
                                        numbers = masks[i].Split(',');
                                        for (int j = 0; j < numbers.Length; j++)
                                        {
                                            tm.dayofweek.Add(int.Parse(numbers[j]));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log(ex);
                                    }
                                }
                                break;
                            case 3:
                                if (masks[i].Equals("*"))
                                {
                                    tm.specific.Add(-1);
                                }
                                else
                                {
                                    try
                                    {
                                        string[] numbers;
                                        numbers = masks[i].Split(',');
                                        for (int j = 0; j < numbers.Length; j++)
                                        {
                                            tm.specific.Add(int.Parse(numbers[j]));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log(ex);
                                    }
                                }
                                break;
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
            return tm;
        }

        /// <summary>
        /// For each digest with schedule type 1 that holds pending e-mails, checks whether today is
        /// one of its mask days and the current time has passed one of its hour and minute pairs,
        /// and if so starts a Worker thread for that digest. This method does not change
        /// releaseBusy or the e-mail list, so whether a later call releases again depends on what
        /// the worker does to them.
        /// </summary>
        public void ReleaseOverdueTimePredefinedDigests()
        {
            try
            {
                // Iterates Global.digester.Digests rather than this instance.
                foreach (DigestItem item in Global.digester.Digests)
                {
                    if (item.SheduleType == 1)
                    {
                        if (item.Emails.Count > 0)
                        {
                            TimeMask tm = Global.digester.ParseTimeMask(item.timemask);
                            DateTime lastreleasedt = PrinoRiaAddIn.FromUnixTime(item.lastreleasetime);

                            // Day and hour lists must be non-empty; the minute list is not checked
                            // for length here but is indexed by position alongside hour below.
                            if (tm.dayofweek != null && tm.hour != null && tm.minute != null &&
                                tm.dayofweek.Count != 0 && tm.hour.Count != 0)
                            {
                                if (tm.dayofweek.Count > 0)
                                {
                                    bool release = false;
                                    // Today's DayOfWeek is numbered Sunday 0 through Saturday 6
                                    // and compared with each listed day; the -1 stored for "*"
                                    // equals none of these numbers.
                                    for (int i = 0; i < tm.dayofweek.Count; i++)
                                    {
                                        DateTime dt = DateTime.Now;
                                        switch (dt.DayOfWeek)
                                        {
                                           case DayOfWeek.Sunday:
                                                if (tm.dayofweek[i] == 0)
                                                {
                                                    release = true;
                                                }
                                                break;
                                            case DayOfWeek.Monday:
                                                if (tm.dayofweek[i] == 1)
                                                {
                                                    release = true;
                                                }
                                                break;
                                            case DayOfWeek.Tuesday:
                                                if (tm.dayofweek[i] == 2)
                                                {
                                                    release = true;
                                                }
                                                break;
                                            case DayOfWeek.Wednesday:
                                                if (tm.dayofweek[i] == 3)
                                                {
                                                    release = true;
                                                }
                                                break;
                                            case DayOfWeek.Thursday:
                                                if (tm.dayofweek[i] == 4)
                                                {
                                                    release = true;
                                                }
                                                break;
                                            case DayOfWeek.Friday:
                                                if (tm.dayofweek[i] == 5)
                                                {
                                                    release = true;
                                                }
                                                break;
                                            case DayOfWeek.Saturday:
                                                if (tm.dayofweek[i] == 6)
                                                {
                                                    release = true;
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                        if (release == true) break;
                                    }
                                    if (release == true)
                                    {
                                        for (int j = 0; j < tm.hour.Count; j++)
                                        {
                                            // hour[j] is paired with minute[j] by position, so
                                            // "0,30 9,17 1 *" means 9:00 and 17:30 on Mondays. At
                                            // 17:45 the first pair already passes because 17 is
                                            // past 9.
                                            if (DateTime.Now.Hour >= tm.hour[j])
                                            {
                                                // Once the hour is reached, the minute matters only
                                                // within that same hour: a 9:30 slot is not due at
                                                // 9:10 but is at 10:05.
                                                if ((DateTime.Now.Hour > tm.hour[j]) || (DateTime.Now.Minute >= tm.minute[j]))
                                                {
                                                    try
                                                    {
                                                        // A digest already being released skips this slot
                                                        // and moves to the next hour entry, so no second
                                                        // thread is started for it.
                                                        if (item.releaseBusy)
                                                        {
                                                            continue;
                                                        }
                                                        // These use return, not continue: a null or empty
                                                        // e-mail list ends the whole method, so later
                                                        // digests are not examined in this call.
                                                        if (item.Emails == null)
                                                        {
                                                            return;
                                                        }
                                                        if (item.Emails.Count == 0)
                                                        {
                                                            return;
                                                        }

                                                        // The worker receives Global.ns and the digest ID
                                                        // before its thread starts.
                                                        Worker myWorker = new Worker();
                                                        Thread myThread = new Thread(new ThreadStart(myWorker.DoWork));
                                                        myWorker.SetNamespace(Global.ns);
                                                        myWorker.SetDigestID(item.ID);
                                                        // The loop after Start busy-waits until the thread
                                                        // reports alive, and the break then leaves the hour
                                                        // loop, so at most one thread starts per digest per
                                                        // call.
                                                        myThread.Start();
                                                        while (!(myThread.IsAlive));
                                                        break;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Logger.Log(ex);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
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

    }
}
