/*
 * Edits one mail account in a popup laid over the quad's whole main canvas. loadXmlData first
 * fills static layout data from popup_server, which every dialog shares. run then builds the
 * controls from it, storeData binds an account and fills the fields, and show and hide toggle
 * visibility. OK writes the fields back into the bound account and delete flags it; both then call
 * _onOk, while abort only calls _onAbort. clear takes the popup off the main canvas.
 */
namespace hs_client_quad_email
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Xml;
    using hs_client_framework;

    /// <summary>
    /// Popup to edit one account in setup. loadXmlData reads the design element popup_server:
    /// label elements, an input element for each setting, named by its key attribute
    /// (accountname, server, port, protocol, user, password, pin, active), and the buttons btn_ok,
    /// btn_abort and btn_del.
    /// </summary>
    class CConfigEmailAccountDialog : Canvas
    {
        public delegate void dlgOnAction();

        public dlgOnAction _onOk = null;
        public dlgOnAction _onAbort = null;

        /// <summary>
        /// 1 for a new account, 0 for an existing one.
        /// </summary>
        public int AccountState = 0;

        static int myWidth;
        static int myHeight;
        static String myBgIcon;
        static List<CTextData> myLabelData;
        static Dictionary<String, CTextData> myInputData;
        static CButtonData myBtnOkData;
        static CButtonData myBtnAbortData;
        static CButtonData myBtnDelData;

        Dictionary<String, TextBox> myInputs = new Dictionary<String, TextBox>();
        CheckBox myActive = null;
        CEmailAccount myAccount;

        public static void loadXmlData(XmlReader _xml)
        {
            // int.Parse uses the current culture and throws on a missing or non-integer width or
            // height.
            myWidth     = int.Parse(_xml.GetAttribute("width"));
            myHeight    = int.Parse(_xml.GetAttribute("height"));
            myBgIcon    = _xml.GetAttribute("ico");
            myLabelData = new List<CTextData>();
            myInputData = new Dictionary<String, CTextData>();

            if (!_xml.IsEmptyElement)
            {
                String sStack = _xml.Name;
                while (_xml.Read())
                {
                    if ((_xml.NodeType == XmlNodeType.EndElement) && (_xml.Name == sStack))
                        break;
                    else
                        if (_xml.NodeType == XmlNodeType.Element)
                        {
                            switch (_xml.Name)
                            {
                                case "label":
                                    myLabelData.Add(new CTextData(_xml));
                                    break;
                                case "input":
                                    // Keyed by the key attribute; a second input with the same key
                                    // replaces the first, so each setting gets one field.
                                    myInputData[_xml.GetAttribute("key")] = new CTextData(_xml);
                                    break;
                                case "btn_ok":
                                    myBtnOkData = new CButtonData(_xml);
                                    break;
                                case "btn_abort":
                                    myBtnAbortData = new CButtonData(_xml);
                                    break;
                                case "btn_del":
                                    myBtnDelData = new CButtonData(_xml);
                                    break;
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Builds the popup, hidden. A project account (not _userDefine) only lets PIN and active
        /// be changed and can't be deleted.
        /// </summary>
        public void run(bool _userDefine)
        {
            // Needs CQuadEnvironment._item.mainCanvas set and sized, and loadXmlData already run,
            // since the layout fields used below are static.
            Canvas mainCanvas = CQuadEnvironment._item.mainCanvas;
            Width      = mainCanvas.Width;
            Height     = mainCanvas.Height;
            SetValue(Canvas.TopProperty, 0.0);
            SetValue(Canvas.LeftProperty, 0.0);
            // Fully transparent yet not null, so while shown the overlay takes clicks over the
            // whole main canvas and keeps them from the quad beneath.
            Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

            Canvas baseCanvas = new Canvas();
            baseCanvas.Width  = myWidth;
            baseCanvas.Height = myHeight;
            // Centers the popup: a 300-high popup on a 600-high canvas starts at (600 - 300) / 2 =
            // 150.
            baseCanvas.SetValue(Canvas.TopProperty, (mainCanvas.Height - myHeight) / 2);
            baseCanvas.SetValue(Canvas.LeftProperty, (mainCanvas.Width - myWidth) / 2);

            CIconVector.create(myBgIcon, myWidth, myHeight, baseCanvas);

            foreach (CTextData label in myLabelData)
                CText.create(label, baseCanvas);

            foreach (KeyValuePair<String, CTextData> input in myInputData)
            {
                Control field;
                // The active key gets a check box held in myActive; every other key gets a text
                // box stored in myInputs under that key.
                if (input.Key == "active")
                {
                    myActive = new CheckBox();
                    field = myActive;
                }
                else
                {
                    TextBox box = new TextBox();
                    // For a project account only pin stays editable, so server is read-only while
                    // pin is not; a user-defined account can edit every text field.
                    box.IsReadOnly = !_userDefine && (input.Key != "pin");
                    myInputs[input.Key] = box;
                    field = box;
                }
                field.Width    = input.Value.width;
                field.Height   = input.Value.height;
                field.FontSize = input.Value.size;
                field.SetValue(Canvas.LeftProperty, input.Value.x);
                field.SetValue(Canvas.TopProperty, input.Value.y);
                baseCanvas.Children.Add(field);
            }

            if (myBtnOkData != null)
                new CButton(myBtnOkData).run(baseCanvas, callOk);
            if (myBtnAbortData != null)
                new CButton(myBtnAbortData).run(baseCanvas, callAbort);
            if ((myBtnDelData != null) && _userDefine)
                new CButton(myBtnDelData).run(baseCanvas, callDelete);

            Visibility = Visibility.Collapsed;
            Children.Add(baseCanvas);
            // Added hidden to the main canvas; show must be called to display it, and clear to
            // remove it.
            mainCanvas.Children.Add(this);
        }

        /// <summary>
        /// Keeps _acc and fills the fields from it.
        /// </summary>
        public void storeData(CEmailAccount _acc)
        {
            // The account is kept by reference, so OK and delete change this object itself.
            myAccount = _acc;
            setField("accountname", _acc.AccountName);
            setField("server", _acc.Server);
            // Port and protocol are shown as text and parsed back in callOk.
            setField("port", _acc.Port.ToString());
            setField("protocol", _acc.Protocol.ToString());
            setField("user", _acc.User);
            setField("password", _acc.Password);
            setField("pin", _acc.PIN);
            if (myActive != null)
                myActive.IsChecked = _acc.Active;
        }

        void setField(String _key, String _value)
        {
            // A key the design gives no input for is skipped.
            if (myInputs.ContainsKey(_key))
                myInputs[_key].Text = _value;
        }

        String getField(String _key, String _value)
        {
            // Falls back to _value, the account's current value, so a setting without a field
            // keeps what it had.
            return myInputs.ContainsKey(_key) ? myInputs[_key].Text : _value;
        }

        public void show()
        {
            Visibility = Visibility.Visible;
        }

        public void hide()
        {
            // hide only collapses the popup; it stays on the main canvas with its bound account
            // until clear.
            Visibility = Visibility.Collapsed;
        }

        public void clear()
        {
            CQuadEnvironment._item.mainCanvas.Children.Remove(this);
        }

        void callOk()
        {
            try
            {
                // The port is read first, so that a port that is no number changes nothing.
                int port = int.Parse(getField("port", myAccount.Port.ToString()));

                myAccount.AccountName   = getField("accountname", myAccount.AccountName);
                myAccount.Server        = getField("server", myAccount.Server);
                myAccount.Port          = port;
                myAccount.Protocol.type = ServerProtocol.Parse(getField("protocol", myAccount.Protocol.ToString()));
                myAccount.User          = getField("user", myAccount.User);
                myAccount.Password      = getField("password", myAccount.Password);
                myAccount.PIN           = getField("pin", myAccount.PIN);
                if (myActive != null)
                    myAccount.Active = (myActive.IsChecked == true);

                // Reached only when nothing above threw; otherwise the exception is logged and
                // _onOk isn't called.
                if (_onOk != null)
                    _onOk();
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        void callAbort()
        {
            if (_onAbort != null)
                _onAbort();
        }

        void callDelete()
        {
            // The account isn't removed here: CEmailAccountList.Show drops flagged accounts that
            // no receive holds, and scanAccounts skips them meanwhile.
            myAccount.DeleteFlag = true;
            // Delete ends through the same _onOk callback as OK.
            if (_onOk != null)
                _onOk();
        }
    }
}
