namespace hs_client_quad_email
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows.Controls;
    using hs_client_framework;

    delegate void DelegateOnAccountEvent(CEmailAccount _acc);

    /// <summary>
    /// The mail accounts, their receive on a background thread and their rows in the account list.
    /// </summary>
    class CEmailAccountList
    {
        public static String iconHasNewMail;
        public static String iconDefault;
        public static String iconPassive;
        public static String iconSetup;
        public static String iconSetupNew;

        public List<CEmailAccount> myItemList = new List<CEmailAccount>();
        public bool UserDefine = false;

        /// <summary>
        /// Tag numbers of the user-defined accounts by index, -1 where the project names none.
        /// </summary>
        public int[] myUserDPT = new int[] { -1, -1, -1, -1, -1 };

        public DelegateOnAccountEvent myOnMailChanged = null;
        public DelegateOnAccountEvent myOnBeforeReceive = null;
        public DelegateOnAccountEvent myOnAfterReceive = null;

        public Thread ScanThread = null;

        CAccountFrame myNewFrame = null;

        public CEmailAccount GetAccount(int _pos)
        {
            return ((_pos >= 0) && (_pos < myItemList.Count)) ? myItemList[_pos] : null;
        }

        public CEmailAccount GetAccount(String _accountName)
        {
            return myItemList.FirstOrDefault(acc => acc.AccountName == _accountName);
        }

        /// <summary>
        /// Receives every active account, keeping at most _max e-mails each.
        /// </summary>
        public void ScanAll(int _max)
        {
            startScan(myItemList.ToArray(), _max);
        }

        public void Scan(CEmailAccount _acc, int _max)
        {
            startScan(new CEmailAccount[] { _acc }, _max);
        }

        void startScan(CEmailAccount[] _accounts, int _max)
        {
            ScanThread = new Thread(() => scanAccounts(_accounts, _max));
            ScanThread.IsBackground = true;
            ScanThread.Start();
        }

        void scanAccounts(CEmailAccount[] _accounts, int _max)
        {
            try
            {
                foreach (CEmailAccount acc in _accounts)
                {
                    if (!acc.Active || acc.DeleteFlag)
                        continue;

                    // An account that another receive holds is left to it.
                    lock (this)
                    {
                        if (acc.Lock)
                            continue;
                        acc.Lock = true;
                    }

                    bool changed = false;
                    try
                    {
                        acc.Index = myItemList.IndexOf(acc);
                        if (myOnBeforeReceive != null)
                            myOnBeforeReceive(acc);

                        changed = new CMailClient(acc).Receive(_max);
                    }
                    finally
                    {
                        acc.Lock = false;
                    }

                    if (myOnAfterReceive != null)
                        myOnAfterReceive(acc);
                    if (changed && (myOnMailChanged != null))
                        myOnMailChanged(acc);
                }
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        String statusIcon(CEmailAccount _acc)
        {
            if (_acc.HasNewMail())
                return iconHasNewMail;

            return _acc.Active ? iconDefault : iconPassive;
        }

        /// <summary>
        /// A user-defined list takes new accounts while it holds fewer than 5.
        /// </summary>
        public bool CanAddAccount()
        {
            return UserDefine && (myItemList.Count < 5);
        }

        /// <summary>
        /// Drops the accounts flagged for deletion that no receive holds, then draws a row for
        /// each account. In setup, a list that can add an account gets one more row
        /// for a new account, which reports the account count.
        /// </summary>
        public void Show(Canvas _display, CAccountFrameData _frameData, bool _isSetup,
                         CButton.DelegateOnClickKey _onClick, CButton.DelegateOnClickKey _onRefresh)
        {
            myItemList.RemoveAll(acc => acc.DeleteFlag && !acc.Lock);

            for (int i = 0; i < myItemList.Count; i++)
            {
                CEmailAccount acc = myItemList[i];
                acc.Frame = new CAccountFrame(_frameData, _display, i, _isSetup ? iconSetup : statusIcon(acc), acc.AccountName,
                                              _onClick, _isSetup ? null : _onRefresh);
                if (acc.Frame.RefreshButton != null)
                    acc.Frame.RefreshButton._active = !acc.Lock;
            }

            if (_isSetup && CanAddAccount())
            {
                myNewFrame = new CAccountFrame(_frameData, _display, myItemList.Count, iconSetupNew, "", _onClick, null);
            }
        }

        public void Clear(Canvas _display)
        {
            foreach (CEmailAccount acc in myItemList)
            {
                if (acc.Frame != null)
                {
                    acc.Frame.clear(_display);
                    acc.Frame = null;
                }
            }

            if (myNewFrame != null)
            {
                myNewFrame.clear(_display);
                myNewFrame = null;
            }
        }

        public void UpdateStatusIcon()
        {
            foreach (CEmailAccount acc in myItemList)
            {
                if ((acc.Frame != null) && (acc.Frame.StatusIcon != null))
                    acc.Frame.StatusIcon._ico = statusIcon(acc);
            }
        }
    }
}
