/*
 * Represents one digest: its schedule settings, the time of its last release, and in-memory lists
 * of its rules and emails, which are kept in step with the SQLite tables tblRules and tblEmails.
 * Each add, edit or remove method opens its own connection from Global.ConnectionString, runs one
 * statement inside a transaction and commits, then updates the matching list. Exceptions are
 * caught and passed to Logger.Log rather than rethrown, so a failed write leaves the list
 * unchanged. TimeToRelease reads the digest at a given index in Global.digester to decide whether
 * it is due. ReleaseDigest either flags this digest for a delayed release while offline or hands
 * its ID to a Worker on a new thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace PrinoRia
{
    public class DigestItem
    {
        public string Name;
        public int ID;
        /// <summary>
        /// Selects how TimeToRelease reads the time mask: 0 means a fixed interval since the last
        /// release, 1 means set days of the week at set times; any other value is never due.
        /// </summary>
        public int SheduleType;
        public bool Enabled;
        /// <summary>
        /// Text that Global.digester.ParseTimeMask turns into the TimeMask lists read by
        /// TimeToRelease.
        /// </summary>
        public string timemask;
        /// <summary>
        /// Unix time of the last release; TimeToRelease turns it back into a DateTime with
        /// PrinoRiaAddIn.FromUnixTime and measures elapsed time from it.
        /// </summary>
        public long lastreleasetime;
        public int releasecount;
        public List<RuleItem> Rules;
        public List<EmailItem> Emails;
        public string ConnectionString;
        /// <summary>
        /// ReleaseDigest returns at once while this is true.
        /// </summary>
        public bool releaseBusy = false;
        /// <summary>
        /// Set to true by ReleaseDigest when the namespace is offline, then saved through
        /// Global.digester.EditDigest.
        /// </summary>
        public bool delayedRelease = false;

        /// <summary>
        /// Both lists start empty, so the lookups and loops below can assume they are not null.
        /// </summary>
        public DigestItem()
        {
            Rules = new List<RuleItem>();
            Emails = new List<EmailItem>();
        }

        /// <summary>
        /// Finalizer that empties both lists; any exception is logged rather than left to escape
        /// the finalizer thread.
        /// </summary>
        ~DigestItem()
        {
            try
            {
                Rules.Clear();
                Emails.Clear();
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Linear search that returns the index of the first rule with this ID, or -1 if none has
        /// it; RemoveRule uses it after the database delete.
        /// </summary>
        public int GetRuleIndexByID(int ID)
        {
            for (int i = 0; i < Rules.Count; i++)
            {
                if (Rules[i].ID == ID)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Reports a duplicate when an existing rule matches on criteria, type, operator, value and
        /// digest ID; the ID is ignored because a new rule has none yet. An exception from one
        /// comparison is logged and that rule counts as no match, so the loop goes on with the next
        /// one.
        /// </summary>
        private bool RuleExists(RuleItem rule)
        {
            for (int i = 0; i < Rules.Count; i++)
            {
                try
                {
                    if (rule.Criteria == Rules[i].Criteria &&
                        rule.Type == Rules[i].Type &&
                        rule.Operator == Rules[i].Operator &&
                        rule.Value.Equals(Rules[i].Value) &&
                        rule.DigestID == Rules[i].DigestID)
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike RuleExists, this also compares ID and uses == rather than Equals for Value.
        /// </summary>
        public bool RulesEquals(RuleItem rule1, RuleItem rule2)
        {
            bool b = false;

            if (rule1.ID == rule2.ID &&
                rule1.Criteria == rule2.Criteria &&
                rule1.DigestID == rule2.DigestID &&
                rule1.Operator == rule2.Operator &&
                rule1.Type == rule2.Type &&
                rule1.Value == rule2.Value)
            {
                b = true;
            }

            return b;
        }

        /// <summary>
        /// Ignores a rule that RuleExists already finds. Otherwise it inserts the rule, commits,
        /// reads back the row ID the database assigned, and only then appends the rule to Rules.
        /// </summary>
        public void AddRule(RuleItem rule)
        {
            // Stays -1 unless the read-back finds a row, in which case rule.ID is left as the
            // caller set it.
            int ID = -1;

            if (RuleExists(rule))
            {
                return;
            }

            try
            {
                SQLiteConnection db = new SQLiteConnection(Global.ConnectionString);
                if (db == null)
                {
                    return;
                }

                // Opened before the using block, so the using block closes it even when a command
                // throws.
                db.Open();

                using (db)
                {
                    using (DbTransaction trans = db.BeginTransaction())
                    {
                        using (SQLiteCommand command = db.CreateCommand())
                        {
                            // Only Value goes in as a parameter; the numeric fields are written
                            // into the SQL as their ToString text.
                            string commandString = "INSERT INTO [tblRules] (type, criteria, operator, value, digestid) VALUES(";
                            commandString += rule.Type.ToString() + ", ";
                            commandString += rule.Criteria.ToString() + ", ";
                            commandString += rule.Operator.ToString() + ", ";
                            commandString += "@value, ";
                            commandString += rule.DigestID.ToString();
                            commandString += ");";
                            command.CommandText = commandString;
                            command.Parameters.AddWithValue("@value", rule.Value.ToString());
                            command.ExecuteNonQuery();
                        }

                        // Committed before the ID lookup, so the new row is stored even if the
                        // lookup below fails.
                        trans.Commit();

                        // A failure here is logged on its own, so the rule is still added to
                        // Rules, keeping whatever ID it already had.
                        try
                        {
                            using (SQLiteCommand command = db.CreateCommand())
                            {
                                // Finds the new row by the same five values that were just
                                // inserted, because no generated key is returned by the insert.
                                command.CommandText = "SELECT id FROM tblRules WHERE " +
                                    " type = " + rule.Type.ToString() +
                                    " AND criteria = " + rule.Criteria.ToString() +
                                    " AND operator = " + rule.Operator.ToString() +
                                    " AND value = @value" +
                                    " AND digestid = " + rule.DigestID.ToString() + ";";
                                command.Parameters.AddWithValue("@value", rule.Value.ToString());
                                SQLiteDataReader reader = command.ExecuteReader();

                                // Only the first matching row is read; a NULL id leaves ID at -1.
                                if (reader.Read())
                                {
                                    if (!reader.IsDBNull(0))
                                    {
                                        ID = reader.GetInt32(0);
                                    }
                                }
                                reader.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex);
                        }
                    }
                }
                if (ID != -1)
                {
                    rule.ID = ID;
                }
                // Reached only when the insert succeeded; an insert failure jumps to the outer
                // catch and the list stays unchanged.
                Rules.Add(rule);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Updates type, criteria, operator and value of the row with rule.ID; digest ID is not
        /// changed. Rules is not touched, so the in-memory rule changes only if rule is the same
        /// object held in that list.
        /// </summary>
        public void EditRule(RuleItem rule)
        {
            try
            {
                SQLiteConnection db = new SQLiteConnection(Global.ConnectionString);
                if (db == null)
                {
                    return;
                }

                db.Open();

                using (db)
                {
                    using (DbTransaction trans = db.BeginTransaction())
                    {
                        using (SQLiteCommand command = db.CreateCommand())
                        {
                            // An ID with no row updates nothing and raises no error.
                            string commandString = "UPDATE [tblRules] SET ";
                            commandString += "type = " + rule.Type.ToString() + ", ";
                            commandString += "criteria = " + rule.Criteria.ToString() + ", ";
                            commandString += "operator = " + rule.Operator.ToString() + ", ";
                            commandString += "value = @value ";
                            commandString += "WHERE id = " + rule.ID.ToString() + ";";
                            command.CommandText = commandString;
                            command.Parameters.AddWithValue("@value", rule.Value.ToString());
                            command.ExecuteNonQuery();
                        }

                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Deletes the row first and removes the list entry only after the commit, so a failed
        /// delete leaves Rules as it was.
        /// </summary>
        public void RemoveRule(int RuleID)
        {
            try
            {
                SQLiteConnection db = new SQLiteConnection(Global.ConnectionString);
                if (db == null)
                {
                    return;
                }

                db.Open();

                using (db)
                {
                    using (DbTransaction trans = db.BeginTransaction())
                    {
                        using (SQLiteCommand command = db.CreateCommand())
                        {
                            string commandString = "DELETE FROM [tblRules] WHERE id = " + RuleID.ToString() + ";";
                            command.CommandText = commandString;
                            command.ExecuteNonQuery();
                        }

                        trans.Commit();
                    }
                }

                // An ID that is not in Rules leaves the list alone after the database delete.
                int i = GetRuleIndexByID(RuleID);
                if (i != -1)
                {
                    Rules.RemoveAt(i);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Linear search by numeric ID, returning the first match or -1.
        /// </summary>
        public int GetEmailIndexByID(int ID)
        {
            for (int i = 0; i < Emails.Count; i++)
            {
                if (Emails[i].ID == ID)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Matches EntryID with string Equals, which is case-sensitive, and returns the first match
        /// or -1. AddEmail uses it as its duplicate check.
        /// </summary>
        public int GetEmailIndexByEntryID(string EntryID)
        {
            for (int i = 0; i < Emails.Count; i++)
            {
                if (Emails[i].EntryID.Equals(EntryID))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// An email whose EntryID is already in Emails is skipped. Otherwise the row is inserted as
        /// unreleased and, after the commit, the email is appended to the list.
        /// </summary>
        public void AddEmail(EmailItem email)
        {
            try
            {
                int index = GetEmailIndexByEntryID(email.EntryID);
                if (index != -1)
                {
                    return;
                }

                SQLiteConnection db = new SQLiteConnection(Global.ConnectionString);
                if (db == null)
                {
                    return;
                }

                db.Open();

                using (db)
                {
                    using (DbTransaction trans = db.BeginTransaction())
                    {
                        using (SQLiteCommand command = db.CreateCommand())
                        {
                            string commandString = "INSERT INTO [tblEmails] (entryid, digestid, parentid, released) VALUES(";
                            commandString += "@entryid, ";
                            commandString += email.DigestID.ToString() + ", ";
                            commandString += "@parentid, ";
                            commandString += "\"" + "false" + "\"";
                            commandString += ");";
                            command.CommandText = commandString;
                            command.Parameters.AddWithValue("@entryid", email.EntryID.ToString());
                            // EntryID and ParentID are passed as parameters; DigestID goes into
                            // the SQL as numeric text.
                            command.Parameters.AddWithValue("@parentid", email.ParentID.ToString());
                            command.ExecuteNonQuery();
                        }
                        trans.Commit();
                    }
                }

                Emails.Add(email);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Writes only the released flag, as 1 or 0, to every row with this entry ID. Emails is not
        /// changed here.
        /// </summary>
        public void EditEmail(EmailItem email)
        {
            try
            {
                SQLiteConnection db = new SQLiteConnection(Global.ConnectionString);
                if (db == null)
                {
                    return;
                }

                db.Open();

                using (db)
                {
                    using (DbTransaction trans = db.BeginTransaction())
                    {
                        using (SQLiteCommand command = db.CreateCommand())
                        {
                            string commandString = "UPDATE [tblEmails] SET ";
                            if (email.Released)
                            {
                                commandString += "released = 1 ";
                            }
                            else
                            {
                                commandString += "released = 0 ";
                            }
                            commandString += "WHERE entryid = @entryid;";
                            command.CommandText = commandString;
                            command.Parameters.AddWithValue("@entryid", email.EntryID);
                            command.ExecuteNonQuery();
                        }
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Elapsed whole minutes from date2 to date1, computed as the difference of their Unix
        /// times divided by 60. The cast to long truncates toward zero, so 899 seconds gives 14.
        /// The result is negative when date1 is earlier, and 0 if the conversion throws.
        /// </summary>
        private long MinutesGone(DateTime date1, DateTime date2)
        {
            long mins = 0;
            try
            {
                double d1 = PrinoRiaAddIn.ToUnixTime(date1);
                double d2 = PrinoRiaAddIn.ToUnixTime(date2);
                double d = ((d1 - d2) / 60);
                mins = (long)d;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return mins;
        }

        /// <summary>
        /// Same as MinutesGone but divided by 3600; for example 7,140 seconds (119 minutes) gives 1
        /// hour.
        /// </summary>
        private long HoursGone(DateTime date1, DateTime date2)
        {
            long hours = 0;
            try
            {
                double d1 = PrinoRiaAddIn.ToUnixTime(date1);
                double d2 = PrinoRiaAddIn.ToUnixTime(date2);
                double d = ((d1 - d2) / 60 / 60);
                hours = (long)d;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return hours;
        }

        /// <summary>
        /// Same as MinutesGone but divided by 86,400; for example 47 hours gives 1 day.
        /// </summary>
        public long DaysGone(DateTime date1, DateTime date2)
        {
            long days = 0;
            try
            {
                double d1 = PrinoRiaAddIn.ToUnixTime(date1);
                double d2 = PrinoRiaAddIn.ToUnixTime(date2);
                double d = ((d1 - d2) / 60 / 60 / 24);
                days = (long)d;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return days;
        }

        /// <summary>
        /// Decides whether the digest at position index in Global.digester.Digests is due, reading
        /// that entry rather than this instance. It returns false for a disabled digest, a digest
        /// with no emails, an index out of range (caught and logged), or a schedule type other than
        /// 0 or 1.
        /// </summary>
        public bool TimeToRelease(int index)
        {
            try
            {
                if (!Global.digester.Digests[index].Enabled)
                {
                    return false;
                }

                if (Global.digester.Digests[index].Emails.Count == 0)
                {
                    return false;
                }

                // The mask's lists may be null or empty, so each branch checks the lists it reads
                // before using them.
                TimeMask mask = Global.digester.ParseTimeMask(Global.digester.Digests[index].timemask);
                DateTime date = PrinoRiaAddIn.FromUnixTime(Global.digester.Digests[index].lastreleasetime);

                long mins = 0;
                long hours = 0;
                long days = 0;

                int specificvalue = 0;
                bool dow_success = false;
                int j;
                switch (Global.digester.Digests[index].SheduleType)
                {
                    // Interval schedule: specific[0] picks a threshold, which is compared with the
                    // time since lastreleasetime. Any further entries in the list are ignored.
                    case 0:
                        if (mask.specific == null)
                        {
                            return false;
                        }
                        if (mask.specific.Count == 0)
                        {
                            return false;
                        }

                        // Maps 0–2 to 15, 30 and 60 minutes, 3–13 to 2–12 hours, 14 to 18 hours,
                        // 15 to 24 hours, 16–18 to 2–4 days, 19–22 to 7, 14, 21 and 30 days. Any
                        // other value is never due.
                        specificvalue = mask.specific[0];
                        mins = MinutesGone(DateTime.Now, date);
                        hours = HoursGone(DateTime.Now, date);
                        days = DaysGone(DateTime.Now, date);
                        switch (specificvalue)
                        {
                            case 0: // 15 minutes
                                if (mins >= 15)
                                {
                                    return true;
                                }
                                break;
                            case 1: // 30 minutes
                                if (mins >= 30)
                                {
                                    return true;
                                }
                                break;
                            case 2: // 1 hour
                                if (mins >= 60)
                                {
                                    return true;
                                }
                                break;
                            case 3:
                                // Truncated hours are used here; for example, 119 minutes after
                                // the last release gives hours = 1, so option 3 waits until a full
                                // 120 minutes has passed.
                                if (hours >= 2)
                                {
                                    return true;
                                }
                                break;
                            case 4:
                                if (hours >= 3)
                                {
                                    return true;
                                }
                                break;
                            case 5:
                                if (hours >= 4)
                                {
                                    return true;
                                }
                                break;
                            case 6:
                                if (hours >= 5)
                                {
                                    return true;
                                }
                                break;
                            case 7:
                                if (hours >= 6)
                                {
                                    return true;
                                }
                                break;
                            case 8:
                                if (hours >= 7)
                                {
                                    return true;
                                }
                                break;
                            case 9:
                                if (hours >= 8)
                                {
                                    return true;
                                }
                                break;
                            case 10:
                                if (hours >= 9)
                                {
                                    return true;
                                }
                                break;
                            case 11:
                                if (hours >= 10)
                                {
                                    return true;
                                }
                                break;
                            case 12:
                                if (hours >= 11)
                                {
                                    return true;
                                }
                                break;
                            case 13:
                                if (hours >= 12)
                                {
                                    return true;
                                }
                                break;
                            case 14:
                                if (hours >= 18)
                                {
                                    return true;
                                }
                                break;
                            case 15:
                                if (hours >= 24)
                                {
                                    return true;
                                }
                                break;
                            case 16:
                                if (days >= 2)
                                {
                                    return true;
                                }
                                break;
                            case 17:
                                if (days >= 3)
                                {
                                    return true;
                                }
                                break;
                            case 18:
                                if (days >= 4)
                                {
                                    return true;
                                }
                                break;
                            case 19: // 1 week
                                if (days >= 7)
                                {
                                    return true;
                                }
                                break;
                            case 20: // 2 weeks
                                if (days >= 14)
                                {
                                    return true;
                                }
                                break;
                            case 21: // 3 weeks
                                if (days >= 21)
                                {
                                    return true;
                                }
                                break;
                            case 22: // 1 month
                                if (days >= 30)
                                {
                                    return true;
                                }
                                break;
                        }
                        // Falls through to the final return false when the threshold has not been
                        // reached.
                        break;

                    // Weekly schedule: due when today is one of the listed weekdays and the
                    // current hour and minute equal a pair in the hour and minute lists.
                    // lastreleasetime is not consulted, so every call made within a matching
                    // minute returns true.
                    case 1:
                        if (mask.dayofweek == null)
                        {
                            return false;
                        }
                        if (mask.hour == null)
                        {
                            return false;
                        }
                        if (mask.minute == null)
                        {
                            return false;
                        }

                        if (mask.dayofweek.Count == 0)
                        {
                            return false;
                        }
                        if (mask.hour.Count == 0)
                        {
                            return false;
                        }

                        if (mask.dayofweek.Count > 0)
                        {
                            // Mask weekday numbers 0–6 stand for Sunday through Saturday; the loop
                            // stops at the first match.
                            for (j = 0; j < mask.dayofweek.Count; j++)
                            {
                                switch (DateTime.Now.DayOfWeek)
                                {
                                    case DayOfWeek.Sunday:
                                        if (mask.dayofweek[j] == 0)
                                        {
                                            dow_success = true;
                                        }
                                        break;
                                    case DayOfWeek.Monday:
                                        if (mask.dayofweek[j] == 1)
                                        {
                                            dow_success = true;
                                        }
                                        break;
                                    case DayOfWeek.Tuesday:
                                        if (mask.dayofweek[j] == 2)
                                        {
                                            dow_success = true;
                                        }
                                        break;
                                    case DayOfWeek.Wednesday:
                                        if (mask.dayofweek[j] == 3)
                                        {
                                            dow_success = true;
                                        }
                                        break;
                                    case DayOfWeek.Thursday:
                                        if (mask.dayofweek[j] == 4)
                                        {
                                            dow_success = true;
                                        }
                                        break;
                                    case DayOfWeek.Friday:
                                        if (mask.dayofweek[j] == 5)
                                        {
                                            dow_success = true;
                                        }
                                        break;
                                    case DayOfWeek.Saturday:
                                        if (mask.dayofweek[j] == 6)
                                        {
                                            dow_success = true;
                                        }
                                        break;
                                }
                                if (dow_success)
                                {
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            if (dow_success)
                            {
                                // hour[i] is paired with minute[i]. If minute has fewer entries
                                // than hour, the indexing throws, the exception is logged, and the
                                // method returns false.
                                for (int hourIndex = 0; hourIndex < mask.hour.Count; hourIndex++)
                                {
                                    if (DateTime.Now.Hour == mask.hour[hourIndex])
                                    {
                                        if (DateTime.Now.Minute == mask.minute[hourIndex])
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return false;
        }

        /// <summary>
        /// Starts a release of this digest unless releaseBusy is set or there are no emails.
        /// </summary>
        public void ReleaseDigest()
        {
            try
            {
                if (releaseBusy)
                {
                    return;
                }

                if (Emails == null)
                {
                    return;
                }
                if (Emails.Count == 0)
                {
                    return;
                }

                // While offline, the release is not run. Instead, the copy of this digest held by
                // Global.digester, found by ID, is flagged delayedRelease and saved. If no digest
                // has this ID, nothing is recorded.
                if (Global.ns.Offline)
                {
                    int digest_index = Global.digester.GetDigestIndexByID(this.ID);
                    if (digest_index != -1)
                    {
                        DigestItem digest = Global.digester.Digests[digest_index];
                        digest.delayedRelease = true;
                        Global.digester.EditDigest(digest);
                    }
                    return;
                }

                // The namespace and digest ID are handed to the worker before Start, so they are
                // in place before DoWork runs. The empty loop that follows spins until the thread
                // reports it is alive, so the method returns only after the worker has started.
                Worker w = new Worker();
                System.Threading.Thread t = new System.Threading.Thread(w.DoWork);
                w.SetNamespace(Global.ns);
                w.SetDigestID(this.ID);
                t.Start();
                while (!t.IsAlive) ;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

    } // class
} // namespace
