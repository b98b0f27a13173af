/*
 * Maps protocol names to POP3 or IMAP and back; Parse gives IMAP only for the exact string "IMAP",
 * and any other text, including null, gives POP3.
 */
namespace hs_client_quad_email
{
    using System;

    enum ServerProtocolType
    {
        POP3,
        IMAP
    }

    class ServerProtocol
    {
        public ServerProtocolType type;

        public static ServerProtocolType Parse(String strg)
        {
            if (strg == "IMAP")
                return ServerProtocolType.IMAP;

            return ServerProtocolType.POP3;
        }

        public override String ToString()
        {
            if (type == ServerProtocolType.IMAP)
                return "IMAP";

            return "POP3";
        }
    }
}
