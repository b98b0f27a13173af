// Stand-in for the host client's framework: the host's environment, log, text table and on-screen keyboard.
namespace hs_client_framework
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Controls;

    public class CQuadEnvironment
    {
        static CQuadEnvironment myItem;

        public static CQuadEnvironment _item
        {
            get
            {
                if (myItem == null)
                    myItem = new CQuadEnvironment();
                return myItem;
            }
        }

        /// <summary>
        /// The top canvas of the host window, set by the host.
        /// </summary>
        public Canvas mainCanvas;

        Dictionary<int, double> myTags = new Dictionary<int, double>();

        String userDefPath(int _quadId)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "userdef_" + _quadId + ".xml");
        }

        public void uploadUserDef(int _quadId, byte[] _data)
        {
            File.WriteAllBytes(userDefPath(_quadId), _data);
        }

        /// <summary>
        /// The user data stored by uploadUserDef, or null when there is none.
        /// </summary>
        public byte[] loadUserDef(int _quadId)
        {
            return File.Exists(userDefPath(_quadId)) ? File.ReadAllBytes(userDefPath(_quadId)) : null;
        }

        public void writeTagNum(int _tag, double _value)
        {
            lock (myTags)
                myTags[_tag] = _value;
            CLog.logInfo("TAG " + _tag + " = " + _value);
        }
    }

    public static class CLog
    {
        public static void logError(String _text)
        {
            Console.WriteLine("ERROR: " + _text);
        }

        public static void logInfo(String _text)
        {
            Console.WriteLine("INFO: " + _text);
        }
    }

    public static class CTranslate
    {
        static Dictionary<String, String> myTexts = new Dictionary<String, String>
        {
            { "#pin_request", "Please enter the PIN" },
            { "#waiting_email", "Loading e-mail ..." },
            { "#html_mail", "This e-mail has only an HTML part, which is not shown here." },
        };

        public static String translate(String _key)
        {
            String text;
            return myTexts.TryGetValue(_key, out text) ? text : _key;
        }
    }

    /// <summary>
    /// The host's on-screen keyboard. Here the desktop keyboard types into the focused field, so
    /// the stand-in only logs when the keyboard is shown or hidden.
    /// </summary>
    public class CTastatur
    {
        static CTastatur myItem;

        public static CTastatur _item
        {
            get
            {
                if (myItem == null)
                    myItem = new CTastatur();
                return myItem;
            }
        }

        public void show()
        {
            CLog.logInfo("keyboard shown");
        }

        public void hide()
        {
            CLog.logInfo("keyboard hidden");
        }
    }
}
