/*
 * Tests Digester and DigestItem directly, without AddInRun. One crafted mail is checked against
 * each rule criterion and operator, TimeToRelease against periodic and set-time schedules, and
 * Localizer against the string resources. Each case replaces Global.digester with a fresh one
 * holding a single digest.
 */
using System;
using System.Threading;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PrinoRia.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Raw MIME with a Cc, extra headers, a plain body and one base64 attachment whose content
        /// fills {0}.
        /// </summary>
        private const string Mail =
            "From: Weekly <news@newsletter.example>\r\nTo: alice@example.com\r\nCc: carol@example.com\r\nSubject: Weekly news\r\n" +
            "X-Mailer: BulkMailer\r\nImportance: high\r\nSensitivity: Private\r\nContent-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n" +
            "--b1\r\nContent-Type: text/plain\r\n\r\nPlenty of news.\r\n" +
            "--b1\r\nContent-Disposition: attachment; filename=\"list.txt\"\r\nContent-Transfer-Encoding: base64\r\n\r\n{0}\r\n--b1--\r\n";

        [Fact]
        public void EveryCriterionAndOperatorMatchesItsPartOfTheMail()
        {
            Outlook.MAPIFolder inbox = new Outlook.Application().GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);
            // The attachment is 100 zero bytes.
            Outlook.MailItem mail = inbox.Deliver(string.Format(Mail, Convert.ToBase64String(new byte[100])));
            Global.digester = new Digester("");
            DigestItem digest = new DigestItem();
            digest.ID = 7;
            digest.Enabled = true;
            Global.digester.Digests.Add(digest);
            // Replaces the digest's rules with one rule and reports whether the filter sends the
            // mail to digest 7.
            Func<int, int, string, bool> matches = (criteria, op, value) =>
            {
                RuleItem rule = new RuleItem();
                rule.Criteria = criteria;
                rule.Operator = op;
                rule.Value = value;
                rule.DigestID = 7;
                digest.Rules.Clear();
                digest.Rules.Add(rule);
                return Global.digester.FilterMessage(mail) == 7;
            };

            // Criteria 0 is the sender. Operator 0 matches the whole address ignoring case, so a
            // part of it fails, while operator 1 matches a part.
            Assert.True(matches(0, 0, "NEWS@newsletter.example"));
            Assert.False(matches(0, 0, "@newsletter.example"));
            Assert.True(matches(0, 1, "@newsletter.example"));
            // Criteria 1 is the subject, compared ignoring case.
            Assert.True(matches(1, 0, "weekly news"));
            Assert.False(matches(1, 1, "lunch"));
            Assert.True(matches(2, 0, "Plenty of news."));
            Assert.True(matches(2, 1, "plenty"));
            Assert.True(matches(3, 0, "alice@example.com"));
            Assert.True(matches(4, 1, "carol@"));
            Assert.True(matches(5, 1, "X-Mailer: BulkMailer"));
            Assert.True(matches(6, 1, "plenty of"));
            Assert.True(matches(7, 0, "0"));
            Assert.False(matches(7, 0, "1"));
            Assert.True(matches(8, 2, "50"));
            Assert.True(matches(8, 3, "100"));
            Assert.False(matches(8, 4, "100"));
            Assert.True(matches(9, 0, "2"));
            // A disabled digest matches nothing, even with a rule that matched above.
            digest.Enabled = false;
            Assert.False(matches(0, 1, "@newsletter.example"));
        }

        [Fact]
        public void ReleaseTimeFollowsPeriodAndSetTimes()
        {
            // In the last seconds of a minute, waiting three seconds keeps the minute from
            // changing between now and the checks.
            if (DateTime.Now.Second > 57)
            {
                Thread.Sleep(3000);
            }
            DateTime now = DateTime.Now;
            int day = (int)now.DayOfWeek;
            Global.digester = new Digester("");
            DigestItem digest = new DigestItem();
            digest.Enabled = true;
            // A digest with no emails is never due, as the last check shows, so one empty
            // EmailItem is added.
            digest.Emails.Add(new EmailItem());
            Global.digester.Digests.Add(digest);

            // '0 0 0 1' is periodic: 29 minutes since the last release is not due, 31 minutes is.
            digest.timemask = "0 0 0 1";
            digest.lastreleasetime = PrinoRiaAddIn.ToUnixTime(now.AddMinutes(-29));
            Assert.False(digest.TimeToRelease(0));
            digest.lastreleasetime = PrinoRiaAddIn.ToUnixTime(now.AddMinutes(-31));
            Assert.True(digest.TimeToRelease(0));

            // Schedule type 1 uses set times as minute, hour and weekday. It is due in the current
            // minute on today's weekday, but not a minute later or on the next day.
            digest.SheduleType = 1;
            digest.timemask = now.Minute + " " + now.Hour + " " + day + " *";
            Assert.True(digest.TimeToRelease(0));
            // The modulo wraps minute 59 to 0, and Saturday, 6, to Sunday, 0.
            digest.timemask = (now.Minute + 1) % 60 + " " + now.Hour + " " + day + " *";
            Assert.False(digest.TimeToRelease(0));
            digest.timemask = now.Minute + " " + now.Hour + " " + (day + 1) % 7 + " *";
            Assert.False(digest.TimeToRelease(0));

            digest.timemask = now.Minute + " " + now.Hour + " " + day + " *";
            digest.Emails.Clear();
            Assert.False(digest.TimeToRelease(0));
        }

        [Fact]
        public void LocalizerReadsTheAddInsAndTheInstallersStringsFromTheDll()
        {
            // The add-in's and the installer's strings are read from resources in the DLL. The
            // installer's set gives an empty caption for the toolbar button.
            Assert.Equal("Digests", new Localizer("PrinoRia.languages", Global.LanguageID).GetString("DigestFolderName"));
            Assert.Equal("From: ", new Localizer("installer.languages", 1033).GetString("Mail_From"));
            Assert.Equal("", new Localizer("installer.languages", 1033).GetString("okiToolbar.okiCustomButton.Caption"));
        }
    }
}
