/*
 * Holds one email's UID, sender, subject, body, receive date, and flags for attachment, new status
 * and deletion progress.
 */
namespace hs_client_quad_email
{
    using System;

    class CEmailItem
    {
        public String UID;
        public String Sender;
        public String Subject;
        public String Body;

        public DateTime ReceiveDate = DateTime.MinValue;

        public bool HasAttachment;
        public bool DeleteFlag;
        public bool DeletePerformed;
        public bool RemovedFromServer;
        public bool IsNewEmail = true;
    }
}
