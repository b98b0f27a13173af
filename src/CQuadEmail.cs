/*
 * Shows a quad with e-mail accounts, each account's mail list, a PIN check and an account setup
 * dialog. onDesignData fills static layout data shared by all instances, onProjectData reads the
 * settings and the project's accounts, and onUserDefData merges the user's accounts. run starts a
 * first scan and the timers, and show, clear and the event handlers only change a few flags. Each
 * handler then calls RefreshDisplay, which runs onRefreshDisplay on the main canvas's dispatcher;
 * that method works out a DisplayMode from the flags, clears every element and draws the ones for
 * the new mode. Receive events from the account list go through RefreshAccountState, which enables
 * the account's refresh button again and writes the new-mail tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Controls;
using System.Windows.Media.Effects;

using System.Windows.Threading;

using System.IO;
using System.Xml;

using hs_client_framework;
using System.Windows;

namespace hs_client_quad_email
{
    class CQuadEmail : IQuadContent
    {
        //--------- Design Data ----------
        // Account List Frame

        private delegate void dlgOnRefreshAccountState();
        /// <summary>
        /// Both delegate types take no parameters so that RefreshAccountState and RefreshDisplay
        /// can hand their handlers to Dispatcher.Invoke.
        /// </summary>
        private delegate void dlgOnRefreshDisplay();

        /// <summary>
        /// Canvas handed in by run; every element this class creates is drawn onto it and cleared
        /// from it again.
        /// </summary>
        private Canvas myDisplay = null;
        private string myTitel = null;
        private int myId = 0;

        /// <summary>
        /// Set from the project's userdefine attribute and copied to the account list. It decides
        /// whether accounts come from project data or from user data, and whether SendDPT takes tag
        /// numbers from myUserDPT.
        /// </summary>
        private bool myUserDefine = false;

        /// <summary>
        /// These flags are the only input of onRefreshDisplay. Handlers set a flag and then call
        /// RefreshDisplay instead of drawing directly.
        /// </summary>
        private bool myConfigState = false;
        private bool myQuadVisible = false;
        private bool mySetupMode = false;
        private bool myAccountVisible = false;
        /// <summary>
        /// While true, onRefreshDisplay returns without redrawing, so the PIN popup is neither
        /// covered nor cleared.
        /// </summary>
        private bool myPinVisible = false;

        /// <summary>
        /// None is chosen while the quad is hidden; Config and Setup are chosen only while config
        /// state is on.
        /// </summary>
        enum DisplayMode
        {
            None,
            AccountList,
            Account,
            Config,
            Setup
        }

        /// <summary>
        /// Rewritten on each onRefreshDisplay; onAccountMailChanged reads it so that it redraws
        /// only while the list is shown.
        /// </summary>
        private DisplayMode myDisplayMode = DisplayMode.AccountList;

        /// <summary>
        /// The static layout data are filled by onDesignData and shared by every instance. A null
        /// entry means the element was absent from the design XML, and the step that would draw it
        /// is skipped.
        /// </summary>
        private static CAccountFrameData myAccountFrameData = null;

        private static CButtonData btnRefreshData = null;

        private static CIconVectorData bgListHeaderData = null;
        private static CIconVectorData bgAccountListData = null;
        private static CButtonData btnListBackData = null;
        private  CButton btnListBack = null ;
        private static CTextData txtListHeaderData = null;
        private CText txtListHeader = null;
        private static CButtonData btnConfigData = null;
        private CButton btnConfig = null;
        private CIconVector bgListHeader = null;
        private CIconVector bgAccountList = null;

        /// <summary>
        /// Minutes between automatic scans, read from the project's interval attribute. With 0 the
        /// scan timer is never created, and every use of it checks scanInterval &gt; 0 first.
        /// </summary>
        private int scanInterval = 0;

        /// <summary>
        /// Holds the accounts and runs their scans; its three event callbacks are wired in the
        /// constructor.
        /// </summary>
        CEmailAccountList myAccountList = null;
        private CQuadListe lstEmail = null;
        /// <summary>
        /// Account opened by onShowAccount or chosen in setup; ShowAccount, ShowEmailList,
        /// onDisplayEmail and onSetupOk all work on it.
        /// </summary>
        CEmailAccount selectedAccount = null;

        /// <summary>
        /// Carries the account from RefreshAccountState into onRefreshAccountState, because the
        /// dispatcher delegate takes no arguments.
        /// </summary>
        CEmailAccount myRefreshAccount = null;

        /// <summary>
        /// closeAccountTimer returns from an open account to the list; scanAccountTimer starts
        /// periodic rescans. Both are one-shot (AutoReset false) and are started again by hand.
        /// </summary>
        private System.Timers.Timer closeAccountTimer = null;
        private System.Timers.Timer scanAccountTimer = null;

        /// <summary>
        /// Set to the list's top line each time an email is opened from the list.
        /// </summary>
        int lastTopLine = 0;

        /// <summary>
        /// popupEmail and popupPIN exist only if the design data has popup_email or popup_pin.
        /// popupConfig is created anew on each show and dropped by clear.
        /// </summary>
        CPopupEmail popupEmail = null;
        CPopupPIN popupPIN = null;
        CConfigEmailAccountDialog popupConfig = null;

        public static CQuadSubControlData controlData;

        /// <summary>
        /// The three handlers only set state and then call RefreshDisplay or RefreshAccountState,
        /// which hand the drawing to the main canvas's dispatcher.
        /// </summary>
        public CQuadEmail()
        {
            myAccountList = new CEmailAccountList();
            myAccountList.myOnMailChanged = new DelegateOnAccountEvent(onAccountMailChanged);
            myAccountList.myOnBeforeReceive = new DelegateOnAccountEvent(onBeforeReceive);
            myAccountList.myOnAfterReceive = new DelegateOnAccountEvent(onAfterReceive);
        }
        //------------------------------------
        //------ Framework interface ----------
        //------------------------------------
        public void init(int _id, string _titel)
        {
            // The id is later used by writeUserDefData to upload user data under this plugin.
            myId = _id;
            myTitel = _titel;
        }
        /// <summary>
        /// _id and _title read and write the same fields that init sets.
        /// </summary>
        public int _id { get { return myId; } set { myId = value; } }
        public string _title { get { return myTitel; } set { myTitel = value; } }

        /// <summary>
        /// This plugin ignores broadcast messages.
        /// </summary>
        public void onBroadcast(string _msg, string _value)
        {
        }
        public void onHaltPlugin()
        {
            // Thread.Abort stops any scan in progress when the plugin halts, and the timers stop
            // until a view starts them again.
            if (myAccountList.ScanThread != null)
            {
                myAccountList.ScanThread.Abort();
            }
            if (scanAccountTimer != null)
            {
                scanAccountTimer.Stop();
            }
            if (closeAccountTimer != null)
            {
                closeAccountTimer.Stop();
            }
        }

        /// <summary>
        /// Reads the design XML. After moving to the root element, it dispatches every element
        /// inside it by name until the root's end tag, and skips unknown names. Most cases fill
        /// static data or static icon names shared by all instances; popup_email and popup_pin also
        /// set up popup instances.
        /// </summary>
        public void onDesignData(byte[] _data)
        {
            XmlReader reader = XmlReader.Create(new MemoryStream(_data));
            reader.MoveToContent();

            string cs = null;

            if (!reader.IsEmptyElement)
            {
                string name = reader.Name;

                while (reader.Read())
                {
                    // The root's end tag ends parsing.
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    {
                        return;
                    }
                    else if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            // Each logging attribute is optional, and a missing one leaves that
                            // CMailClient setting as it was. A value other than true or false
                            // makes Boolean.Parse throw, and this method does not catch it.
                            case "logging":
                                {
                                    cs = reader.GetAttribute("enable");
                                    if (cs != null)
                                    {
                                        CMailClient.logEnable = Boolean.Parse(cs);
                                    }
                                    cs = reader.GetAttribute("path");
                                    if (cs != null)
                                    {
                                        CMailClient.logPath = cs;
                                    }
                                    cs = reader.GetAttribute("email");
                                    if (cs != null)
                                    {
                                        CMailClient.logEmail = Boolean.Parse(cs);
                                    }
                                }
                                break;
                            case "list_btn_back":
                                btnListBackData = new CButtonData(reader);
                                break;
                            case "list_bg_header":
                                bgListHeaderData = new CIconVectorData(reader);
                                break;
                            case "list_txt_header":
                                txtListHeaderData = new CTextData(reader);
                                break;
                            case "btn_config":
                                btnConfigData = new CButtonData(reader);
                                break;

                            case "accountlist_bg":
                                bgAccountListData = new CIconVectorData(reader);
                                break;
                            case "account_frame":
                                myAccountFrameData = new CAccountFrameData(reader);
                                break;
                            // GetAttribute returns null for a missing attribute, so an absent icon
                            // name is stored as null.
                            case "email":
                                CEmailAccount.iconNewMail = reader.GetAttribute("icon_new");
                                CEmailAccount.iconDeletedMail = reader.GetAttribute("icon_deleted");
                                CEmailAccount.iconNewMailAttachment = reader.GetAttribute("icon_new_attachment");
                                CEmailAccount.iconAttachment = reader.GetAttribute("icon_attachment");
                                break;
                            case "account":
                                CEmailAccountList.iconHasNewMail = reader.GetAttribute("icon_new");
                                CEmailAccountList.iconDefault = reader.GetAttribute("icon_default");
                                CEmailAccountList.iconPassive = reader.GetAttribute("icon_passive");
                                CEmailAccountList.iconSetup = reader.GetAttribute("icon_setup");
                                CEmailAccountList.iconSetupNew = reader.GetAttribute("icon_setupnew");
                                break;
                            case "refresh_btn":
                                btnRefreshData = new CButtonData(reader);
                                break;
                            case "popup_email":
                                popupEmail = new CPopupEmail();
                                popupEmail.onDesignData(reader);
                                break;
                            case "popup_pin":
                                // Takes the shared CPopupPIN instance instead of creating one, so
                                // popupPIN and CPopupPIN._item, which onAbortAction hides, are the
                                // same popup.
                                popupPIN = CPopupPIN._item;
                                popupPIN.onDesignData(reader);
                                break;
                            case "popup_server":
                                // The server dialog's layout is loaded through a static method,
                                // before show creates any dialog.
                                CConfigEmailAccountDialog.loadXmlData(reader);
                                break;
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Reads settings from the root element's attributes. Only when accounts are not
        /// user-defined, it builds one account per account element. Null or empty data leaves every
        /// setting unchanged. Example: interval="5" sets scanInterval to 5, which run turns into a
        /// 300000 ms scan timer.
        /// </summary>
        public void onProjectData(byte[] _data)
        {
            if (_data != null && _data.Length > 0)
            {
                XmlReader reader = XmlReader.Create(new MemoryStream(_data));
                reader.MoveToContent();

                String cs = reader.GetAttribute("userdefine");
                if (cs != null)
                {
                    // UserDefine is copied to the list as well, because SendDPT reads it there to
                    // choose where the tag number comes from.
                    myUserDefine = Boolean.Parse(cs);
                    myAccountList.UserDefine = myUserDefine;
                }
                cs = reader.GetAttribute("interval");
                if (cs != null)
                {
                    scanInterval = int.Parse(cs);
                }
                // dpt1 to dpt5 fill myUserDPT slots 0 to 4. In user-defined mode SendDPT picks a
                // slot by account index.
                cs = reader.GetAttribute("dpt1");
                if (cs != null)
                {
                    myAccountList.myUserDPT[0] = int.Parse(cs);
                }
                cs = reader.GetAttribute("dpt2");
                if (cs != null)
                {
                    myAccountList.myUserDPT[1] = int.Parse(cs);
                }
                cs = reader.GetAttribute("dpt3");
                if (cs != null)
                {
                    myAccountList.myUserDPT[2] = int.Parse(cs);
                }
                cs = reader.GetAttribute("dpt4");
                if (cs != null)
                {
                    myAccountList.myUserDPT[3] = int.Parse(cs);
                }
                cs = reader.GetAttribute("dpt5");
                if (cs != null)
                {
                    myAccountList.myUserDPT[4] = int.Parse(cs);
                }

                if (!reader.IsEmptyElement)
                {
                    string name = reader.Name;

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                        {
                            return;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case "account":
                                    {
                                        // In user-defined mode the project's accounts are skipped,
                                        // and accounts then come only from onUserDefData.
                                        if (myUserDefine == false)
                                        {
                                            try
                                            {
                                                // An account that fails to load is logged and
                                                // skipped, so the remaining accounts still load.
                                                CEmailAccount acc = new CEmailAccount();
                                                acc.onProjectData(reader);
                                                myAccountList.myItemList.Add(acc);
                                            }
                                            catch
                                            {
                                                CLog.logError("QuadEmail/LoadProject: Can't create account!");
                                            }
                                        }
                                    } break;
                            }
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Merges user data into the account list. In user-defined mode it marks and then sweeps:
        /// every account gets KillFlag, each account element either updates the account of the same
        /// name (clearing its mark) or is added, and the remaining marks become DeleteFlag.
        /// Otherwise each element only updates the existing account with that accountname, and
        /// unknown names are ignored. An exception outside the per-account try is logged and ends
        /// the method without the DeleteFlag pass.
        /// </summary>
        public void onUserDefData(byte[] _data)
        {
            try
            {
                if (myUserDefine)
                {
                    foreach (CEmailAccount acc in myAccountList.myItemList)
                    {
                        acc.KillFlag = true;
                    }
                }

                if (_data != null && _data.Length > 0)
                {
                    XmlReader reader = XmlReader.Create(new MemoryStream(_data));
                    reader.MoveToContent();
                    if (!reader.IsEmptyElement)
                    {
                        string name = reader.Name;

                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                            {
                                // break, not return, so the DeleteFlag pass below still runs after
                                // the root's end tag.
                                break;
                            }
                            else if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.Name)
                                {
                                    case "account":
                                        {
                                            if (myUserDefine)
                                            {
                                                try
                                                {
                                                    CEmailAccount acc = new CEmailAccount();
                                                    acc.onUserDefData(reader, true);

                                                    bool isNew = true;
                                                    // Accounts are matched by AccountName. The loop does
                                                    // not stop at the first match, so every entry with
                                                    // that name is updated and kept.
                                                    foreach (CEmailAccount lacc in myAccountList.myItemList)
                                                    {                                                        
                                                        if (lacc.AccountName == acc.AccountName)
                                                        {
                                                            lacc.UpdateSettings(acc);
                                                            isNew = false;
                                                            lacc.KillFlag = false;
                                                        }
                                                    }
                                                    if (isNew)
                                                    {
                                                        // A name not found in the list is added as a new
                                                        // account.
                                                        myAccountList.myItemList.Add(acc);
                                                    }
                                                }
                                                catch
                                                {
                                                    CLog.logError("Email-Client/Userdef: Can't create account!");
                                                }
                                            }
                                            else
                                            {
                                                // Outside user-defined mode only accounts already
                                                // created from project data are touched; each reads
                                                // this element with the flag set to false.
                                                CEmailAccount acc = myAccountList.GetAccount(reader.GetAttribute("accountname"));
                                                if (acc != null)
                                                {
                                                    acc.onUserDefData(reader, false);
                                                }
                                            }
                                        } break;
                                }
                            }
                        }
                    }

                }

                if (myUserDefine)
                {
                    foreach (CEmailAccount acc in myAccountList.myItemList)
                    {
                        // Accounts missing from the data end with DeleteFlag set. Example: list A,
                        // B, C and data naming A and C leaves DeleteFlag on B only.
                        acc.DeleteFlag = acc.KillFlag;
                    }
                }

            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }
        /// <summary>
        /// Writes every account under a userdef root into memory and uploads the bytes under this
        /// plugin's id. Errors are logged, not thrown.
        /// </summary>
        void writeUserDefData()
        {
            try
            {
                MemoryStream mem = new MemoryStream();
                XmlWriter w = XmlWriter.Create(mem);
                w.WriteStartDocument();
                w.WriteStartElement("userdef");

                foreach (CEmailAccount acc in myAccountList.myItemList)
                {
                    acc.WriteUserDefData(w,myUserDefine);
                }

                w.WriteEndElement();
                w.WriteEndDocument();
                // The writer is closed before mem.ToArray so that all buffered output has reached
                // the stream.
                w.Close();

                CQuadEnvironment._item.uploadUserDef(myId, mem.ToArray());
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }
        /// <summary>
        /// Prepares the popups, scans all accounts once and creates the timers. The scan timer
        /// starts here; the close timer is only created and starts later, when an account is
        /// opened.
        /// </summary>
        public void run(Canvas _display)
        {
            // anzeige-designdaten zusammenbauen
            myDisplay = _display;

            // Stays None until show selects list mode, so mail-change events that arrive before
            // show cause no redraw.
            myDisplayMode = DisplayMode.None;

            // PopupEmail laden
            if (popupEmail != null)
            {
                popupEmail.run();
            }
            // Popup PIN laden
            if (popupPIN != null)
            {
                popupPIN.run(myDisplay);
            }

            // Gewünschte Emails Holen
            myAccountList.ScanAll(200);

            if (scanInterval > 0)
            {
                // The timer interval is in milliseconds, so scanInterval 5 gives 300000 ms.
                // Because AutoReset is false, onScanAccountTimer starts the timer again after each
                // scan, and the next wait counts from the end of that scan.
                scanAccountTimer = new System.Timers.Timer(60000 * scanInterval);
                scanAccountTimer.AutoReset = false;
                scanAccountTimer.Elapsed += new System.Timers.ElapsedEventHandler(onScanAccountTimer);
                scanAccountTimer.Start();
            }

            // Two minutes after an account is opened without further action, onCloseAccountTimer
            // returns to the list.
            closeAccountTimer = new System.Timers.Timer(120000);
            closeAccountTimer.AutoReset = false;
            closeAccountTimer.Elapsed += new System.Timers.ElapsedEventHandler(onCloseAccountTimer);

        }

        #region Displays anzeigen

        /// <summary>
        /// Entering or leaving config state closes the PIN popup, any open account and setup mode,
        /// so the redraw shows either the plain list or the config list.
        /// </summary>
        public void onSetConfigState(bool _state)
        {
            popupPIN.hide();
            this.myPinVisible = false;

            myConfigState = _state;
            myAccountVisible = false;
            mySetupMode = false;

            RefreshDisplay();
        }

        /// <summary>
        /// Called by the config button; it switches the config list into setup mode, where a row
        /// click opens the account dialog.
        /// </summary>
        void onConfigureAccount()
        {
            mySetupMode = true;
            RefreshDisplay();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this handler only changes
        /// the flag and leaves the redraw to the dispatcher.
        /// </summary>
        void onCloseAccountTimer(object source, System.Timers.ElapsedEventArgs e)
        {
            myAccountVisible = false;
            RefreshDisplay();
        }


        /// <summary>
        /// Dispatcher.Invoke is synchronous: the caller waits until onRefreshAccountState has run
        /// on the main canvas's thread.
        /// </summary>
        void RefreshAccountState(CEmailAccount _acc)
        {
            myRefreshAccount = _acc;

            CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, new dlgOnRefreshAccountState(onRefreshAccountState));
        }
        /// <summary>
        /// Every display change goes through here, so drawing happens on the main canvas's thread
        /// whatever thread changed the flags.
        /// </summary>
        void RefreshDisplay()
        {
            CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, new dlgOnRefreshDisplay(onRefreshDisplay));
        }

        /// <summary>
        /// While the account is locked its refresh button is disabled. Once it is unlocked, the
        /// button is enabled again and the new-mail tag is updated. The inner catches swallow any
        /// failure to reach the frame's button, so the tag update still runs.
        /// </summary>
        void onRefreshAccountState()
        {
            try
            {
                if (myRefreshAccount.Lock == true)
                {
                    try
                    {
                        myRefreshAccount.Frame.RefreshButton._active = false;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    try
                    {
                        myRefreshAccount.Frame.RefreshButton._active = true;
                    }
                    catch
                    {
                    }
                }

                if (myRefreshAccount.Lock == false)
                {
                    SendDPT(myRefreshAccount);
                }
            }
            catch (Exception e)
            {
                CLog.logError(e.Message);
            }
        }
        /// <summary>
        /// In user-defined mode the tag number is the myUserDPT slot at the account's index;
        /// otherwise it is the account's own DPT. The write happens only on a change of state: two
        /// calls in a row with new mail write 1 only once, because LastDPTState already holds 1. A
        /// negative tag number skips the write but still records the state.
        /// </summary>
        public void SendDPT(CEmailAccount _acc)
        {
            int send_dpt = -1;

            if (myAccountList.UserDefine)
            {
                send_dpt = myAccountList.myUserDPT[_acc.Index];
            }
            else
            {
                send_dpt = _acc.DPT;
            }

            // Mail DPT versenden
            if (_acc.HasNewMail())
            {
                if (_acc.LastDPTState != 1)
                {
                    CLog.logInfo("EMAIL: write TAG: " + send_dpt.ToString() + " = 1");
                    if (send_dpt >= 0)
                    {
                        CQuadEnvironment._item.writeTagNum(send_dpt,(double) 1);
                    }
                    _acc.LastDPTState = 1;
                }
            }
            else
            {
                if (_acc.LastDPTState != 0)
                {
                    CLog.logInfo("EMAIL: write TAG: " + send_dpt.ToString() + " = 0");
                    if (send_dpt >= 0)
                    {
                        CQuadEnvironment._item.writeTagNum(send_dpt, (double)0);
                    }
                    _acc.LastDPTState = 0;
                }
            }

        }


        /// <summary>
        /// Closes the dialog, the keyboard and the PIN popup, but neither redraws nor leaves setup
        /// mode.
        /// </summary>
        public void onAbortAction()
        {
            if (popupConfig != null)
            {
                popupConfig.hide();
            }
            CTastatur._item.hide();
            CPopupPIN._item.hide();
            myPinVisible = false;
        }
        /// <summary>
        /// Shows the quad in list mode with a new config dialog for this showing. If creating the
        /// dialog fails, the error is logged and clear hides the quad again.
        /// </summary>
        public void show(int _pos)
        {
            myQuadVisible = true;
            myDisplayMode = DisplayMode.AccountList;
            mySetupMode = false;
            try
            {
                popupConfig = new CConfigEmailAccountDialog();
                popupConfig.run(myUserDefine);
                RefreshDisplay();
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
                clear();
            }
        }
        /// <summary>
        /// Resets the flags, drops the config dialog and redraws. With myQuadVisible false the
        /// redraw selects None and only clears elements.
        /// </summary>
        public void clear()
        {
            closeAccountTimer.Stop();
            myQuadVisible = false;
            mySetupMode = false;
            myAccountVisible = false;

            if (popupConfig != null)
            {
                popupConfig.clear();
                popupConfig = null;
            }

            myPinVisible = false;

            RefreshDisplay();
        }

        #endregion

        #region Show Account-List New (für verschieden große Lists)

        /// <summary>
        /// The parameters are ignored; every call returns to the account list.
        /// </summary>
        public void onShowAccountList(int _topLine, int _dir)
        {
            myAccountVisible = false;
            RefreshDisplay();
        }
        void onEmailListBack()
        {
            myAccountVisible = false;
            RefreshDisplay();
        }

        /// <summary>
        /// finally starts the one-shot timer again even when a scan throws, so periodic scanning
        /// continues.
        /// </summary>
        void onScanAccountTimer(object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                myAccountList.ScanAll(200);
            }
            catch (Exception expt)
            {
                CLog.logError(expt.ToString());
            }
            finally
            {
                scanAccountTimer.Start();
            }
        }
        /// <summary>
        /// This overload ignores its arguments and rescans every account.
        /// </summary>
        void onScanAccount(int _topLine, int _dir)
        {
            myAccountList.ScanAll(200);
        }

        /// <summary>
        /// This overload rescans only the account at the given list position.
        /// </summary>
        void onScanAccount(int _pos)
        {
            myAccountList.Scan(myAccountList.GetAccount(_pos),200);
        }

        /// <summary>
        /// Redraws only while the account list is shown, so new mail does not interrupt an open
        /// account or setup.
        /// </summary>
        void onAccountMailChanged(CEmailAccount acc)
        {
            if (myDisplayMode == DisplayMode.AccountList)
            {
                RefreshDisplay();
            }
        }
        /// <summary>
        /// Called before and after each receive, so the refresh button and the tag follow the
        /// account's Lock state at both points.
        /// </summary>
        void onBeforeReceive(CEmailAccount acc)
        {
            RefreshAccountState(acc);
        }
        void onAfterReceive(CEmailAccount acc)
        {
            RefreshAccountState(acc);
        }

        #endregion

        #region Design - Show Account-List New (für verschieden große Lists)

        /// <summary>
        /// In normal mode a row click opens the account and the row's key rescans it. In setup mode
        /// a click opens the setup dialog and no rescan handler is given.
        /// </summary>
        void ShowAccountListNew(bool _isSetup)
        {
            if (bgAccountListData != null)
            {
                bgAccountList = new CIconVector(bgAccountListData);
                bgAccountList.run(myDisplay);
            }
            if (myAccountFrameData != null)
            {
                if (!_isSetup)
                {
                    myAccountList.Show(myDisplay, myAccountFrameData,false, new CButton.DelegateOnClickKey(onShowAccount), new CButton.DelegateOnClickKey(onScanAccount));
                }
                else
                {
                    myAccountList.Show(myDisplay, myAccountFrameData, true, new CButton.DelegateOnClickKey(onSetupAccount), null);
                }
            }
        }
        /// <summary>
        /// Runs on every redraw whether or not the list is shown; the null check makes a second
        /// call leave the background alone.
        /// </summary>
        void ClearAccountListNew()
        {
            if (bgAccountList != null)
            {
                bgAccountList.clear();
                bgAccountList = null;
            }
            myAccountList.Clear(myDisplay);
        }

        /// <summary>
        /// An empty PIN opens the account at once. Otherwise the PIN popup opens, and myPinVisible
        /// blocks redraws until onCloseCheckPIN runs.
        /// </summary>
        void CheckPIN_ShowAccount(CEmailAccount _acc)
        {
            if (_acc.PIN == "")
            {
                ShowAccount();
            }
            else
            {
                myPinVisible = true;
                popupPIN.show(_acc.PIN, new CPopupPIN.DelegateOnClose(onCloseCheckPIN));
            }
        }
        /// <summary>
        /// An invalid result only lifts the redraw block and leaves the account closed.
        /// </summary>
        void onCloseCheckPIN(bool _valid)
        {
            myPinVisible = false;
            if (_valid)
            {
                ShowAccount();
            }
        }


        /// <summary>
        /// Positions past the end of the list and inactive accounts are ignored.
        /// </summary>
        public void onShowAccount(int _pos)
        {
            if (_pos < myAccountList.myItemList.Count)
            {
                CEmailAccount acc = myAccountList.GetAccount(_pos);
                if (acc.Active == true)
                {
                    selectedAccount = acc;
                    CheckPIN_ShowAccount(selectedAccount);
                }
            }
        }
        /// <summary>
        /// Setting LastVisit can change what HasNewMail returns, and only then is the tag sent
        /// again. After that the status icons are updated and the account view is drawn.
        /// </summary>
        void ShowAccount()
        {
            bool hasNewMail = selectedAccount.HasNewMail();

            selectedAccount.LastVisit = System.DateTime.Now;
            if (hasNewMail != selectedAccount.HasNewMail())
            {
                SendDPT(selectedAccount);
            }
            myAccountList.UpdateStatusIcon();
            myAccountVisible = true;
            RefreshDisplay();
        }

        /// <summary>
        /// Draws a header with the account name and a list of the account's emails; clicking a row
        /// calls onDisplayEmail.
        /// </summary>
        void ShowEmailList(CEmailAccount acc)
        {
            if (bgListHeaderData != null)
            {
                bgListHeader = new CIconVector(bgListHeaderData);
                bgListHeader.run(myDisplay);
            }
            if (txtListHeaderData != null)
            {
                txtListHeader = new CText(txtListHeaderData);
                txtListHeader.run(myDisplay);
                txtListHeader._text = acc.AccountName;
            }
        
            lstEmail = new CQuadListe();
            lstEmail.show(myDisplay, false, null, false, true);

            lstEmail.setDataList(acc.getDisplayList(), 0,
                new CQuadListe.DelegateOnClickCallback(onDisplayEmail),
                null,true);
        }
        /// <summary>
        /// Removes each element that exists and sets it to null, so the next redraw starts from an
        /// empty canvas.
        /// </summary>
        void ClearEmailList()
        {
            if (bgListHeader != null)
            {
                bgListHeader.clear();
                bgListHeader = null;
            }
            if (txtListHeader != null)
            {
                txtListHeader.clear();
                txtListHeader = null;
            }
            if (btnListBack != null)
            {
                btnListBack.clear();
                btnListBack = null;
            }

            if (lstEmail != null)
            {
                lstEmail.clear(myDisplay);
                lstEmail = null;
            }
        }
        /// <summary>
        /// The config button is drawn only when the design data defines it and config state is on.
        /// </summary>
        void ShowConfigTouch()
        {
            if (btnConfigData != null && myConfigState == true)
            {
                btnConfig = new CButton(btnConfigData);

                btnConfig.run(myDisplay, new CButton.DelegateOnClick(onConfigureAccount));
            }
        }
        void ClearConfigTouch()
        {
            if (btnConfig != null)
            {
                btnConfig.clear();
                btnConfig = null;
            }

        }
        /// <summary>
        /// Works out the mode from the flags: hidden gives None; config state gives Config, or
        /// Setup while mySetupMode is set; otherwise an open account gives Account and anything
        /// else gives AccountList. Example: visible, not in config state, myAccountVisible true
        /// gives Account. Everything is then cleared, and only the elements of the new mode are
        /// drawn.
        /// </summary>
        void onRefreshDisplay()
        {
            if (myPinVisible)
            {
                return;
            }
            // Neudefinition des Darstellungs Modus
            myDisplayMode = DisplayMode.AccountList;
            if (myQuadVisible == true)
            {
                if (myConfigState == true)
                {
                    if (mySetupMode == false)
                    {
                        myDisplayMode = DisplayMode.Config;
                    }
                    else
                    {
                        myDisplayMode = DisplayMode.Setup;
                    }
                }
                else
                {
                    if (myAccountVisible == true)
                    {
                        myDisplayMode = DisplayMode.Account;
                    }
                    else
                    {
                        myDisplayMode = DisplayMode.AccountList;
                    }
                }
            }
            else
            {
                myDisplayMode = DisplayMode.None;
            }

            // löschen von allen
            ClearAccountListNew();
            ClearEmailList();
            ClearConfigTouch();

            // None matches no case, so a hidden quad ends up with everything cleared and nothing
            // drawn.
            switch (myDisplayMode)
            {
                case DisplayMode.AccountList:
                {
                    // Back on the list, the auto-close timer stops and periodic scanning resumes,
                    // which Config mode pauses.
                    closeAccountTimer.Stop();
                    if (scanInterval > 0)
                    {
                        scanAccountTimer.Start();
                    }
                    ShowAccountListNew(false);
                } break;
                case DisplayMode.Account:
                {
                    // Opening an account starts the two-minute auto-close.
                    closeAccountTimer.Start();
                    ShowEmailList(selectedAccount);
                } break;
                case DisplayMode.Config:
                {
                    // Periodic scanning pauses while the config list is shown.
                    if (scanInterval > 0)
                    {
                        scanAccountTimer.Stop();
                    }
                    ShowAccountListNew(false);
                    ShowConfigTouch();
                } break;
                case DisplayMode.Setup:
                {
                    // Setup mode draws the list with setup click handlers and leaves the scan
                    // timer as it was.
                    ShowAccountListNew(true);
                } break;
            }
        }

        #endregion

        #region Events Setup
        /// <summary>
        /// Setup rows report the top line and the clicked line; only the clicked line is used.
        /// </summary>
        void onSetupAccount(int _topLine, int _clickLine)
        {
            onSetupAccount(_clickLine);
        }
        void onSetupAccount(int _clickLine)
        {
            // A click one past the last account (_clickLine == Count) stands for the "new account"
            // row, which is offered only while the list can add an account.
            if ((_clickLine < myAccountList.myItemList.Count) || ((_clickLine == myAccountList.myItemList.Count) && myAccountList.CanAddAccount()))
            {
                // AccountState 1 marks a new account, which onSetupOk adds to the list; 0 means an
                // existing account is being edited.
                if (_clickLine == myAccountList.myItemList.Count)
                {
                    selectedAccount = new CEmailAccount();
                    popupConfig.AccountState = 1;
                }
                else
                {
                    selectedAccount = myAccountList.GetAccount(_clickLine);
                    popupConfig.AccountState = 0;
                }
                // A locked account does not open for editing; the display is only redrawn.
                if (selectedAccount.Lock == false)
                {
                    popupConfig._onOk = new CConfigEmailAccountDialog.dlgOnAction(onSetupOk);
                    popupConfig._onAbort = new CConfigEmailAccountDialog.dlgOnAction(onSetupAbort);
                    popupConfig.storeData(selectedAccount);
                    CTastatur._item.show();
                    popupConfig.show();
                }
                else
                {
                    RefreshDisplay();
                }
            }
        }
        /// <summary>
        /// Adds a new account and removes the selected account if its DeleteFlag is set and it is
        /// not locked. It then saves all accounts through writeUserDefData before leaving setup
        /// mode.
        /// </summary>
        public void onSetupOk()
        {
            popupConfig.hide();
            CTastatur._item.hide();
            if (popupConfig.AccountState == 1)
            {
                myAccountList.myItemList.Add(selectedAccount);
            }
            if (selectedAccount.DeleteFlag && selectedAccount.Lock == false)
            {
                myAccountList.myItemList.Remove(selectedAccount);
            }

            writeUserDefData();
            mySetupMode = false;
            RefreshDisplay();
        }
        /// <summary>
        /// Leaves setup mode without calling writeUserDefData, after closing the dialog, the
        /// keyboard and the PIN popup.
        /// </summary>
        public void onSetupAbort()
        {
            popupConfig.hide();
            CTastatur._item.hide();
            popupPIN.hide();
            myPinVisible = false;

            mySetupMode = false;
            RefreshDisplay();
        }
        #endregion
        /// <summary>
        /// A click line of -1 leads back to the account list. Any other line opens that email in
        /// the popup, clears its new flag and rebuilds the list at the same top line so the row
        /// shows the change. The close timer is stopped while the popup is open, and
        /// onClosePopupEmail starts it again.
        /// </summary>
        void onDisplayEmail(int _topLine, int _clickLine)
        {
            CEmailItem curr = null;

            if (_clickLine == -1)
            {
                myAccountVisible = false;
                RefreshDisplay();
            }
            else if (popupEmail != null)
            {
                lastTopLine = _topLine;
                closeAccountTimer.Stop();
                curr = selectedAccount.GetEmailAt(_clickLine);
                if (curr != null)
                {
                    popupEmail.onStart(myDisplay, curr, new CPopupEmail.DelegateOnClose(onClosePopupEmail));
                    curr.IsNewEmail = false;
                    lstEmail.setDataList(selectedAccount.getDisplayList(), _topLine,
                        new CQuadListe.DelegateOnClickCallback(onDisplayEmail),
                        null,true);
                }
            }
        }
        /// <summary>
        /// Redraws and restarts the auto-close countdown for the account that is still open.
        /// </summary>
        void onClosePopupEmail(CEmailItem email)
        {
            RefreshDisplay();
            closeAccountTimer.Start();
        }
    }
}
