/*
 * Holds one mail account's settings and e-mails and turns them into display rows. Settings come
 * from the project element through onProjectData and from user data through onUserDefData, both
 * via readSettings, and go back to user data through WriteUserDefData. The bool passed decides
 * whether all settings take part or only pin and active. A receive replaces EmailList, the display
 * reads it through getDisplayList and GetEmailAt, and Lock, DeleteFlag and Frame are shared with
 * the account list.
 */
namespace hs_client_quad_email
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using hs_client_framework;

    /// <summary>
    /// One mail account: its settings from the project or user data, its e-mails, newest first,
    /// and the state that the receive and the display keep of it.
    /// </summary>
    class CEmailAccount
    {
        public static String iconNewMail;
        public static String iconDeletedMail;
        public static String iconNewMailAttachment;
        public static String iconAttachment;

        public String AccountName = "";
        public String Server = "";
        public int Port = 0;
        public ServerProtocol Protocol = new ServerProtocol();
        public String User = "";
        public String Password = "";
        public String PIN = "";
        public bool Active = true;
        /// <summary>
        /// Stays -1 when the project element has no dpt attribute.
        /// </summary>
        public int DPT = -1;

        public int Index = 0;
        /// <summary>
        /// Set and cleared by a receive in CEmailAccountList under a lock on the list, so a second
        /// receive skips an account that one already holds.
        /// </summary>
        public bool Lock = false;
        public bool KillFlag = false;
        public bool DeleteFlag = false;
        /// <summary>
        /// While this is MinValue, HasNewMail counts every new e-mail that has a receive date.
        /// </summary>
        public DateTime LastVisit = DateTime.MinValue;
        public int LastDPTState = -1;
        public CAccountFrame Frame = null;

        /// <summary>
        /// Replaced as a whole by each receive, so that a reader never sees it half changed.
        /// </summary>
        public List<CEmailItem> EmailList = new List<CEmailItem>();

        public void onProjectData(XmlReader _xml)
        {
            readSettings(_xml, true);

            String cs = _xml.GetAttribute("dpt");
            if (cs != null)
            {
                DPT = int.Parse(cs);
            }
        }

        /// <summary>
        /// A user-defined account reads every setting but dpt; a project account only what the
        /// user may change, pin and active.
        /// </summary>
        public void onUserDefData(XmlReader _xml, bool _userDefine)
        {
            readSettings(_xml, _userDefine);
        }

        public void WriteUserDefData(XmlWriter _w, bool _userDefine)
        {
            _w.WriteStartElement("account");
            _w.WriteAttributeString("accountname", AccountName);
            // Server, port, protocol, user and password are written only for a user-defined
            // account; these are the same settings readSettings reads only when _all is true.
            if (_userDefine)
            {
                _w.WriteAttributeString("server", Server);
                _w.WriteAttributeString("port", Port.ToString());
                _w.WriteAttributeString("protocol", Protocol.ToString());
                _w.WriteAttributeString("user", User);
                _w.WriteAttributeString("password", Password);
            }
            _w.WriteAttributeString("pin", PIN);
            _w.WriteAttributeString("active", Active.ToString());
            _w.WriteEndElement();
        }

        void readSettings(XmlReader _xml, bool _all)
        {
            String cs = null;
            if (_all)
            {
                // A missing string attribute becomes empty, while a missing port or active leaves
                // the current value.
                AccountName = _xml.GetAttribute("accountname") ?? "";
                Server      = _xml.GetAttribute("server") ?? "";
                cs = _xml.GetAttribute("port");
                if (cs != null)
                {
                    Port = int.Parse(cs);
                }
                Protocol.type = ServerProtocol.Parse(_xml.GetAttribute("protocol"));
                User        = _xml.GetAttribute("user") ?? "";
                Password    = _xml.GetAttribute("password") ?? "";
            }
            PIN = _xml.GetAttribute("pin") ?? "";
            cs = _xml.GetAttribute("active");
            if (cs != null)
            {
                Active = Boolean.Parse(cs);
            }
        }

        /// <summary>
        /// Takes over the settings of _acc and keeps the e-mails.
        /// </summary>
        public void UpdateSettings(CEmailAccount _acc)
        {
            AccountName   = _acc.AccountName;
            Server        = _acc.Server;
            Port          = _acc.Port;
            // Copies the protocol type, not the ServerProtocol object, so the two accounts never
            // share one.
            Protocol.type = _acc.Protocol.type;
            User          = _acc.User;
            Password      = _acc.Password;
            PIN           = _acc.PIN;
            Active        = _acc.Active;
            DPT           = _acc.DPT;
        }

        public bool HasNewMail()
        {
            // With LastVisit at 10:00, a new, not deleted e-mail received at 10:05 counts and one
            // received at 9:55 doesn't; an e-mail with no date (DateTime.MinValue) never counts.
            return EmailList.Any(email => email.IsNewEmail && !email.DeleteFlag && (email.ReceiveDate > LastVisit));
        }

        public List<CQuadListeItem> getDisplayList()
        {
            List<CQuadListeItem> rows = new List<CQuadListeItem>();
            foreach (CEmailItem email in EmailList)
            {
                CQuadListeItem row = new CQuadListeItem();
                // Icon order: deleted first, then new (with or without attachment), then
                // attachment only; a read e-mail without attachment gets no icon set.
                if (email.DeleteFlag)
                    row._icon = iconDeletedMail;
                else if (email.IsNewEmail)
                    row._icon = email.HasAttachment ? iconNewMailAttachment : iconNewMail;
                else if (email.HasAttachment)
                    row._icon = iconAttachment;
                row._text = email.Sender + ": " + email.Subject;
                rows.Add(row);
            }
            return rows;
        }

        public CEmailItem GetEmailAt(int _row)
        {
            // Read once into a local, so a receive that replaces EmailList mid-call can't split
            // the bounds check from the lookup. Row i matches row i of getDisplayList only while
            // the list hasn't been replaced in between.
            List<CEmailItem> list = EmailList;
            return ((_row >= 0) && (_row < list.Count)) ? list[_row] : null;
        }
    }
}
