/*
 * Tests the e-mail plug-in's account classes against a local mail server. Accounts are built from
 * one XML element through onProjectData. scanAll starts CEmailAccountList.ScanAll and waits on its
 * ScanThread, so the results are read only after the scan ends. Icon names and CMailClient's log
 * settings are static and shared by all tests; the log test puts its settings back in a finally
 * block.
 */
namespace tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using hs_client_quad_email;
    using Xunit;

    /// <summary>
    /// Against the Dovecot that tests/run starts on 127.0.0.1: POP3 on 1110, IMAP on 1143. Each of
    /// the users pop, imap, popdel and imapdel (password secret) holds three e-mails: Hello (plain
    /// text, 7 Dec), Report (with an attachment, 8 Dec) and News (HTML only, 9 Dec).
    /// </summary>
    public class CMailTests
    {
        /// <summary>
        /// MoveToContent puts the reader on the account element, so onProjectData reads the
        /// attributes from there.
        /// </summary>
        static CEmailAccount account(String _attributes)
        {
            XmlReader reader = XmlReader.Create(new StringReader("<account " + _attributes + " />"));
            reader.MoveToContent();
            CEmailAccount acc = new CEmailAccount();
            acc.onProjectData(reader);
            return acc;
        }

        /// <summary>
        /// IMAP gives port 1143 and any other protocol 1110. The account name is the user name,
        /// which is why the log test expects lines that start with "imap:".
        /// </summary>
        static CEmailAccount serverAccount(String _protocol, String _user)
        {
            int port = (_protocol == "IMAP") ? 1143 : 1110;
            return account("accountname=\"" + _user + "\" server=\"127.0.0.1\" port=\"" + port + "\" protocol=\"" + _protocol +
                           "\" user=\"" + _user + "\" password=\"secret\"");
        }

        static CEmailAccountList scanAll(int _max, params CEmailAccount[] _accounts)
        {
            CEmailAccountList list = new CEmailAccountList();
            list.myItemList.AddRange(_accounts);
            scanAll(list, _max);
            return list;
        }

        /// <summary>
        /// Join returns false if the scan thread still runs after 30 seconds, and the test then
        /// fails instead of reading half-filled lists.
        /// </summary>
        static void scanAll(CEmailAccountList _list, int _max)
        {
            _list.ScanAll(_max);
            Assert.True(_list.ScanThread.Join(30000));
        }

        [Theory]
        [InlineData("POP3", "pop")]
        [InlineData("IMAP", "imap")]
        public void receives_the_active_accounts_newest_first(String _protocol, String _user)
        {
            // getDisplayList names its icons from these static fields, and the _icon assertions
            // below compare against them.
            CEmailAccount.iconNewMail = "new";
            CEmailAccount.iconNewMailAttachment = "new+att";
            CEmailAccount.iconAttachment = "att";
            CEmailAccount.iconDeletedMail = "del";

            CEmailAccount acc = serverAccount(_protocol, _user);
            // A second account on the same mailbox is made inactive and put first in the list. So
            // the expected "before True 1" means the callback sees only the active account, which
            // is locked and at index 1. The lock is released by "after", and a single "changed"
            // follows because new mail arrived.
            CEmailAccount passive = serverAccount(_protocol, _user);
            passive.Active = false;
            List<String> events = new List<String>();
            CEmailAccountList list = new CEmailAccountList();
            list.myItemList.AddRange(new[] { passive, acc });
            list.myOnBeforeReceive = _acc => events.Add("before " + _acc.Lock + " " + _acc.Index);
            list.myOnAfterReceive = _acc => events.Add("after " + _acc.Lock);
            list.myOnMailChanged = _acc => events.Add("changed");

            scanAll(list, 200);

            Assert.Equal(new[] { "before True 1", "after False", "changed" }, events);
            Assert.Empty(passive.EmailList);
            // The newest mail comes first, by receive date: News (9 Dec), Report (8 Dec), Hello (7
            // Dec).
            Assert.Equal(new[] { "News", "Report", "Hello" }, acc.EmailList.Select(email => email.Subject));
            CEmailItem hello = acc.EmailList[2];
            Assert.Equal("Hello Bob,\nsee you tomorrow.", hello.Body.Trim());
            Assert.Contains("alice@example.com", hello.Sender);
            Assert.Equal(new DateTime(2026, 12, 7, 10, 0, 0, DateTimeKind.Utc), hello.ReceiveDate.ToUniversalTime());
            // The News mail is HTML only, so its body is expected to be empty.
            Assert.Equal("", acc.EmailList[0].Body);
            Assert.True(acc.EmailList[1].HasAttachment);
            Assert.False(hello.HasAttachment);
            Assert.Same(acc.EmailList[1], acc.GetEmailAt(1));
            // An index past the end gives null instead of an exception.
            Assert.Null(acc.GetEmailAt(3));

            // A deleted mail shows "del". The unread Report with its attachment shows "new+att".
            // Hello, now read and without an attachment, shows no icon. The row text is the
            // sender, a colon, then the subject.
            hello.IsNewEmail = false;
            acc.EmailList[0].DeleteFlag = true;
            Assert.Equal(new[] { "del", "new+att", null }, acc.getDisplayList().Select(row => row._icon));
            Assert.Equal(hello.Sender + ": Hello", acc.getDisplayList()[2]._text);

            // the next receive finds nothing new; a locked account is left to the receive that holds it
            acc.EmailList[0].DeleteFlag = false;
            // The second scan still calls before and after, but there is no "changed" and the
            // count stays at three.
            events.Clear();
            scanAll(list, 200);
            Assert.Equal(new[] { "before True 1", "after False" }, events);
            Assert.Equal(3, acc.EmailList.Count);

            // With the account locked, the scan adds no events, so the count stays at two.
            acc.Lock = true;
            scanAll(list, 200);
            Assert.Equal(2, events.Count);
        }

        [Fact]
        public void keeps_the_newest_max_emails()
        {
            // With a maximum of 2, only the two newest mails are kept.
            CEmailAccount acc = serverAccount("POP3", "pop");
            scanAll(2, acc);
            Assert.Equal(new[] { "News", "Report" }, acc.EmailList.Select(email => email.Subject));
        }

        [Theory]
        [InlineData("POP3", "popdel")]
        [InlineData("IMAP", "imapdel")]
        public void deletes_a_flagged_email_on_the_server(String _protocol, String _user)
        {
            // The popdel and imapdel users are used here, so the deletion does not change the
            // mailboxes the other tests read.
            CEmailAccount acc = serverAccount(_protocol, _user);
            scanAll(200, acc);
            CEmailItem report = acc.EmailList.Single(email => email.Subject == "Report");
            report.DeleteFlag = true;

            // The deletion happens during the next scan. The mail is then marked performed and
            // removed from the server, and it leaves the list.
            CEmailAccountList list = scanAll(200, acc);
            Assert.True(report.DeletePerformed);
            Assert.True(report.RemovedFromServer);
            Assert.Equal(new[] { "News", "Hello" }, acc.EmailList.Select(email => email.Subject));

            // A new account on the same mailbox confirms that the server no longer holds Report.
            CEmailAccount fresh = serverAccount(_protocol, _user);
            scanAll(200, fresh);
            Assert.Equal(new[] { "News", "Hello" }, fresh.EmailList.Select(email => email.Subject));
        }

        [Fact]
        public void the_log_holds_each_email_and_a_refused_login_which_keeps_the_emails()
        {
            // The log goes to a temporary file. The static flags are reset in finally so that the
            // other tests do not write to it.
            String logPath = Path.GetTempFileName();
            CMailClient.logPath = logPath;
            CMailClient.logEnable = true;
            CMailClient.logEmail = true;
            try
            {
                CEmailAccount acc = serverAccount("IMAP", "imap");
                CEmailAccountList list = scanAll(200, acc);
                List<CEmailItem> emails = acc.EmailList;
                // A wrong password gives a refused login. The test expects the same list instance
                // to be kept, the lock to be released, and an "error:" line in the log.
                acc.Password = "wrong";

                scanAll(list, 200);

                Assert.Same(emails, acc.EmailList);
                Assert.False(acc.Lock);
                Assert.Contains("imap: e-mail from \"Alice\" <alice@example.com>, Hello, ", File.ReadAllText(logPath));
                Assert.Contains("imap: error:", File.ReadAllText(logPath));
            }
            finally
            {
                CMailClient.logEnable = false;
                CMailClient.logEmail = false;
                File.Delete(logPath);
            }
        }

        /// <summary>
        /// The XML declaration is left out, so the text can be compared with a plain element
        /// string.
        /// </summary>
        static String userDefData(CEmailAccount _acc, bool _userDefine)
        {
            StringBuilder text = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                _acc.WriteUserDefData(w, _userDefine);
            return text.ToString();
        }

        static void readUserDefData(CEmailAccount _acc, String _xml, bool _userDefine)
        {
            XmlReader reader = XmlReader.Create(new StringReader(_xml));
            reader.MoveToContent();
            _acc.onUserDefData(reader, _userDefine);
        }

        [Fact]
        public void user_data_keeps_what_the_user_may_change()
        {
            CEmailAccount acc = account("accountname=\"Office\" server=\"mail.example.com\" port=\"993\" protocol=\"IMAP\" " +
                                        "user=\"bob\" password=\"pw\" pin=\"1234\" active=\"false\" dpt=\"7\"");

            CEmailAccount userAccount = new CEmailAccount();
            // With _userDefine true, reading and writing again gives identical text and keeps
            // IMAP. DPT stays at -1, so dpt="7" is not carried in this data.
            readUserDefData(userAccount, userDefData(acc, true), true);
            Assert.Equal(userDefData(acc, true), userDefData(userAccount, true));
            Assert.Equal(ServerProtocolType.IMAP, userAccount.Protocol.type);
            Assert.Equal(-1, userAccount.DPT);

            // With _userDefine false, only accountname, pin and active are written. An account
            // with no pin or active gets pin="" and active="True". Reading takes the pin and
            // active from that data, while server and protocol stay as the project set them (POP3
            // when no protocol is given).
            CEmailAccount projectAccount = account("accountname=\"Office\" server=\"other\" port=\"110\" dpt=\"7\"");
            Assert.Equal("<account accountname=\"Office\" pin=\"\" active=\"True\" />", userDefData(projectAccount, false));
            readUserDefData(projectAccount, userDefData(acc, false), false);
            Assert.Equal("1234", projectAccount.PIN);
            Assert.False(projectAccount.Active);
            Assert.Equal("other", projectAccount.Server);
            Assert.Equal(ServerProtocolType.POP3, projectAccount.Protocol.type);
        }

        [Fact]
        public void new_mail_counts_until_the_visit()
        {
            // With no LastVisit set, a mail dated 7 Dec counts as new.
            CEmailAccount acc = new CEmailAccount();
            CEmailItem email = new CEmailItem();
            email.ReceiveDate = new DateTime(2026, 12, 7);
            acc.EmailList.Add(email);
            Assert.True(acc.HasNewMail());

            // A visit after the mail's date means it no longer counts as new.
            acc.LastVisit = new DateTime(2026, 12, 8);
            Assert.False(acc.HasNewMail());

            // The mail is again newer than the visit, but a delete flag, or IsNewEmail set to
            // false, each keep it from counting.
            acc.LastVisit = new DateTime(2026, 12, 6);
            email.DeleteFlag = true;
            Assert.False(acc.HasNewMail());
            email.DeleteFlag = false;
            email.IsNewEmail = false;
            Assert.False(acc.HasNewMail());
        }
    }
}
