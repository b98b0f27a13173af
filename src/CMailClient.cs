/*
 * Runs one mail receive for one account with MailKit's IMAP or POP3 client and builds the
 * account's new e-mail list. Receive connects and logs in, lists the server's message ids and
 * removes the e-mails flagged for deletion. It then keeps the last _max ids and fetches the
 * messages not yet known. Only after disconnecting does it swap the sorted list into the account.
 * An optional log file records each step.
 */
namespace hs_client_quad_email
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using MailKit;
    using MailKit.Net.Imap;
    using MailKit.Net.Pop3;
    using MailKit.Search;
    using MailKit.Security;
    using MimeKit;
    using hs_client_framework;

    /// <summary>
    /// One receive pass for one account over POP3 or IMAP: deletes the e-mails flagged for
    /// deletion on the server, drops those the server no longer lists and fetches the new ones.
    /// </summary>
    class CMailClient
    {
        public static bool logEnable = false;
        public static String logPath = "hs_client_quad_email.log";
        public static bool logEmail = false;

        /// <summary>
        /// Static, so passes for different accounts on different threads append to the log one at a
        /// time.
        /// </summary>
        static Object myLogLock = new Object();

        CEmailAccount myAccount;

        public CMailClient(CEmailAccount _account)
        {
            myAccount = _account;
        }

        static void log(String _text)
        {
            if (logEnable)
                lock (myLogLock)
                    File.AppendAllText(logPath, DateTime.Now.ToString() + " " + _text + Environment.NewLine);
        }

        /// <summary>
        /// Keeps the newest _max e-mails of the server. True when the account's e-mails changed;
        /// a failed pass is logged and leaves them as they were.
        /// </summary>
        public bool Receive(int _max)
        {
            String name = myAccount.AccountName;
            bool isImap = (myAccount.Protocol.type == ServerProtocolType.IMAP);
            // Both clients derive from MailService, so connect, login, disconnect and dispose
            // share one code path.
            MailService client = isImap ? (MailService)new ImapClient() : new Pop3Client();
            try
            {
                log(name + ": connect " + myAccount.Server + ":" + myAccount.Port + " " + myAccount.Protocol);
                // Auto lets MailKit choose SSL or STARTTLS from the port and what the server
                // offers.
                client.Connect(myAccount.Server, myAccount.Port, SecureSocketOptions.Auto);
                client.Authenticate(myAccount.User, myAccount.Password);
                log(name + ": logged in");

                Pop3Client pop = client as Pop3Client;
                IMailFolder inbox = null;
                IList<UniqueId> imapIds = null;
                List<String> uids;
                if (isImap)
                {
                    inbox = ((ImapClient)client).Inbox;
                    // Read-write access is needed to set the Deleted flag and expunge.
                    inbox.Open(FolderAccess.ReadWrite);
                    imapIds = inbox.Search(SearchQuery.All);
                    // uids and imapIds share positions, so an index found in uids addresses the
                    // same message in imapIds.
                    uids = imapIds.Select(id => id.Id.ToString()).ToList();
                }
                else
                {
                    // For POP3, a position in uids is also the message index that DeleteMessage
                    // and GetMessage take.
                    uids = pop.GetMessageUids().ToList();
                }

                List<CEmailItem> oldList = myAccount.EmailList;
                // Only deletions not yet done on the server; an e-mail whose UID the server no
                // longer lists is skipped here but still drops out below.
                List<CEmailItem> deleted = oldList.Where(email => email.DeleteFlag && !email.DeletePerformed).ToList();
                foreach (CEmailItem email in deleted)
                {
                    int pos = uids.IndexOf(email.UID);
                    if (pos >= 0)
                    {
                        if (isImap)
                            inbox.AddFlags(imapIds[pos], MessageFlags.Deleted, true);
                        else
                            pop.DeleteMessage(pos);
                        log(name + ": delete " + email.UID);
                    }
                }
                if (isImap)
                    inbox.Expunge();

                // With 12 ids and _max 10, first is 2 and ids 2 to 11 are kept; with _max 0 or
                // less nothing is kept and every e-mail is dropped.
                int first = Math.Max(0, uids.Count - _max);
                List<String> kept = uids.Skip(first).ToList();
                List<CEmailItem> newList = new List<CEmailItem>();
                foreach (CEmailItem email in oldList)
                {
                    // A flagged e-mail drops out even if it wasn't on the server, as does any
                    // e-mail outside the kept ids.
                    email.RemovedFromServer = deleted.Contains(email) || !kept.Contains(email.UID);
                    if (!email.RemovedFromServer)
                        newList.Add(email);
                }
                bool changed = (newList.Count != oldList.Count);

                for (int pos = first; pos < uids.Count; pos++)
                {
                    // An id already in the old list isn't fetched again, flagged e-mails included,
                    // so only new ids cost a download.
                    if (oldList.Any(email => email.UID == uids[pos]))
                        continue;

                    MimeMessage message = isImap ? inbox.GetMessage(imapIds[pos]) : pop.GetMessage(pos);
                    CEmailItem item = new CEmailItem();
                    item.UID           = uids[pos];
                    item.Sender        = message.From.ToString();
                    item.Subject       = message.Subject ?? "";
                    item.Body          = message.TextBody ?? "";
                    // A message without a date gets DateTime.MinValue, which sorts last and never
                    // counts for HasNewMail.
                    item.ReceiveDate   = (message.Date == DateTimeOffset.MinValue) ? DateTime.MinValue : message.Date.LocalDateTime;
                    item.HasAttachment = message.Attachments.Any();
                    newList.Add(item);
                    changed = true;

                    if (logEmail)
                        log(name + ": e-mail from " + item.Sender + ", " + item.Subject + ", " + item.ReceiveDate);
                }

                // POP3 carries out the deletions at this point.
                client.Disconnect(true);
                // Marked only after Disconnect succeeded, so when disconnecting fails the
                // deletions are tried again on the next pass.
                foreach (CEmailItem email in deleted)
                    email.DeletePerformed = true;
                log(name + ": " + newList.Count + " e-mails, disconnected");

                // Assigned last, so readers see either the old list or the complete new one,
                // newest first.
                myAccount.EmailList = newList.OrderByDescending(email => email.ReceiveDate).ToList();
                return changed;
            }
            catch (Exception e)
            {
                log(name + ": error: " + e.Message);
                CLog.logError("EMAIL " + name + ": " + e.Message);
                return false;
            }
            finally
            {
                client.Dispose();
            }
        }
    }
}
