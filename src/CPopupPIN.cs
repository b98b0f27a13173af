/*
 * Asks the user for a four-digit PIN in a popup and reports through a callback whether it matches
 * a given master PIN. CPIN stores the digits and fires its callback when the fourth arrives.
 * CPopupPIN is one shared instance that reads its layout from design XML, builds click areas and
 * text fields in run, and maps key codes from onKeyDown onto CPIN. show must follow run, because
 * run creates the CPIN and display text that show uses. A result closes the popup only when a
 * close callback was set.
 */
namespace hs_client_quad_email
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Xml;
    using hs_client_framework;
    using System.Windows.Media;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Collects up to four digit strings and masks them for display.
    /// </summary>
    class CPIN
    {
        public delegate void DelegateOnPIN(String _pin);

        private DelegateOnPIN myOnPIN;

        public string pin
        {
            get
            {
                return myPin;
            }
        }

        public CPIN(DelegateOnPIN _onPIN)
        {
            myOnPIN = _onPIN;
        }

        public void AddDigit(String _digit)
        {
            // Digits past the fourth are dropped.
            if (pin.Length < 4)
                myPin += _digit;

            // This check runs on every call, so once "1234" is entered, another digit is ignored
            // but the callback fires again with "1234".
            if (pin.Length == 4)
                if (myOnPIN != null)
                    myOnPIN(pin);
        }

        public void Delete()
        {
            // Deleting from an empty PIN does nothing.
            if (myPin.Length > 0)
                myPin = myPin.Substring(0, (myPin.Length - 1));
        }

        public void Clear()
        {
            myPin = "";
        }

        /// <summary>
        /// Returns one asterisk per entered digit, so "12" shows as "**".
        /// </summary>
        public override String ToString()
        {
            String value = "";

            for (int i = 0; i < pin.Length; i++)
                value += "*";

            return value;
        }

        public bool IsComplete()
        {
            return (pin.Length == 4);
        }

        private String myPin = "";
    }

    class CPopupPIN : Canvas, IPopupBase
    {
        static CPopupPIN myItem;

        /// <summary>
        /// Created on first access and reused afterwards; the constructor leaves it collapsed until
        /// show is called.
        /// </summary>
        public static CPopupPIN _item
        {
            get
            {
                if (myItem == null)
                    myItem = new CPopupPIN();
                return myItem;
            }
        }

        public delegate void DelegateOnClose(bool _valid);

        String myMasterPIN = "";

        CPIN myPIN;

        public int myWidth;
        public int myHeight;
        public String myBgIcon = "";

        public List<CPopupClickArea> listClick;
        public List<CPopupClickAreaData> listClickData;

        public List<CTextData> myTextListData;

        Canvas baseCanvas;
        CIconVector bgIcon;
        DelegateOnClose myOnClosePopup = null;

        Canvas displayCanvas;

        CTextData myTitleData;
        CText myTitle = null;

        CTextData myDisplayData;
        CText myDisplay = null;

        CPopupClickArea myOkClick = null;

        public CPopupPIN()
        {
            listClick     = new List<CPopupClickArea>();
            listClickData = new List<CPopupClickAreaData>();
            myTextListData = new List<CTextData>();

            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        public void show(String _pin, DelegateOnClose onClosePopup)
        {
            try
            {
                // myPIN is created in run, so calling show before run throws here and the
                // exception is only logged.
                myPIN.Clear();

                myMasterPIN    = _pin;
                myOnClosePopup = onClosePopup;

                // The popup is shown only once run has stored a display canvas.
                if (displayCanvas != null)
                {
                    if (myTitle != null)
                        myTitle._text = CTranslate.translate("#pin_request");

                    displayValue();

                    this.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        public void hide()
        {
            try
            {
                this.Visibility = System.Windows.Visibility.Collapsed;

                // Removes itself only when it is a child of displayCanvas; run adds it to the main
                // canvas, where it otherwise just stays collapsed.
                if ((displayCanvas != null) &&
                    displayCanvas.Children.Contains(this))
                    displayCanvas.Children.Remove(this);
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }


        public void onDesignData(XmlReader _xml)
        {
            myWidth  = int.Parse(_xml.GetAttribute("width"));
            myHeight = int.Parse(_xml.GetAttribute("height"));
            myBgIcon = _xml.GetAttribute("ico");

            if (!_xml.IsEmptyElement)
            {
                String sStack = _xml.Name;
                while (_xml.Read())
                {
                    // Reads child elements until the end tag of the element it started on; unknown
                    // element names are ignored.
                    if ((_xml.NodeType == XmlNodeType.EndElement) && (_xml.Name == sStack))
                        break;
                    else
                        if (_xml.NodeType == XmlNodeType.Element)
                        {
                            switch (_xml.Name)
                            {
                                case "click":
                                    listClickData.Add(new CPopupClickAreaData(_xml));
                                    break;
                                case "text":
                                    myTextListData.Add(new CTextData(_xml));
                                    break;
                                case "display":
                                    myDisplayData = new CTextData(_xml);
                                    break;
                                case "title":
                                    myTitleData = new CTextData(_xml);
                                    break;
                            }
                        }
                }
            }
        }

        void clearDigit()
        {
            myPIN.Delete();
            displayValue();
        }

        void clearAll()
        {
            myPIN.Clear();
            displayValue();
        }

        void onHasAllDigits()
        {
            endOk();
        }

        void addDigit(String _digit)
        {
            myPIN.AddDigit(_digit);
            displayValue();
        }

        void displayValue()
        {
            // Shows the masked PIN and sets the OK area's _secState while fewer than four digits
            // are entered.
            myDisplay._text = myPIN.ToString();

            if (myOkClick != null)
                myOkClick._secState = !myPIN.IsComplete();
        }

        public void onKeyDown(int _key, bool _isPrimary)
        {
            // Only primary key events count. Codes 1 to 9 add their digit, 11 adds 0, 13 clears,
            // 14 removes one digit, 15 cancels and 16 confirms; any other code, including 10 and
            // 12, does nothing.
            if (_isPrimary)
                switch (_key)
                {
                    case 1: addDigit("1"); break;
                    case 2: addDigit("2"); break;
                    case 3: addDigit("3"); break;
                    case 4: addDigit("4"); break;
                    case 5: addDigit("5"); break;
                    case 6: addDigit("6"); break;
                    case 7: addDigit("7"); break;
                    case 8: addDigit("8"); break;
                    case 9: addDigit("9"); break;
                    case 11: addDigit("0"); break;

                    case 13: clearAll(); break;
                    case 14: clearDigit(); break;

                    case 15: endAbort(); break;
                    case 16: endOk(); break;
                }
        }

        void endAbort()
        {
            // Without a close callback the popup neither reports nor hides.
            if (myOnClosePopup != null)
            {
                myOnClosePopup(false);
                hide();
            }
        }

        void endOk()
        {
            if (myOnClosePopup != null)
            {
                // Compares the whole strings, so pressing OK with an entry shorter than a
                // four-digit master reports false and still closes the popup.
                myOnClosePopup(myPIN.pin == myMasterPIN);
                hide();
            }
        }

        void onCheckPIN(String _pin)
        {
            // CPIN calls this when the fourth digit arrives. A match closes the popup at once; a
            // mismatch leaves it open so the entry can be corrected.
            if (myPIN.pin == myMasterPIN)
                endOk();
        }

        public void onKeyUp(int _key, bool _isPrimary)
        {
        }

        public void run(Canvas _displayCanvas)
        {
            try
            {
                displayCanvas   = _displayCanvas;
                
                Width           = CQuadEnvironment._item.mainCanvas.Width;
                Height          = CQuadEnvironment._item.mainCanvas.Height;
                SetValue(Canvas.TopProperty, 0.0);
                SetValue(Canvas.LeftProperty, 0.0);
                // A transparent, non-null brush lets the full-size overlay receive mouse input
                // everywhere on the main canvas.
                Background      = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

                // Centers the popup over displayCanvas in its parent's coordinates: with parent
                // top 50, height 300 and popup height 200, top is 50 + 50 = 100.
                double left = Canvas.GetLeft(((Canvas)displayCanvas.Parent)) + (displayCanvas.Width - myWidth) / 2;
                double top = Canvas.GetTop(((Canvas)displayCanvas.Parent)) + (displayCanvas.Height - myHeight) / 2;

                baseCanvas = new Canvas();
                baseCanvas.Width = myWidth;
                baseCanvas.Height = myHeight;
                baseCanvas.SetValue(Canvas.TopProperty, top);
                baseCanvas.SetValue(Canvas.LeftProperty, left);

                // Hintergrundbild
                bgIcon = CIconVector.create(myBgIcon, myWidth, myHeight, baseCanvas);

                MouseLeftButtonDown += new MouseButtonEventHandler(this_MouseLeftButtonDown);
                MouseLeftButtonUp += new MouseButtonEventHandler(this_MouseLeftButtonUp);
                MouseLeave += new MouseEventHandler(this_MouseLeave);

                foreach (CTextData listItem in myTextListData)
                   CText.create(listItem, baseCanvas);

                myDisplay   = CText.create(myDisplayData, baseCanvas);
                myTitle     = CText.create(myTitleData, baseCanvas);

                foreach (CPopupClickAreaData listItem in listClickData)
                {
                    CPopupClickArea item = new CPopupClickArea(this, listItem);
                    listClick.Add(item);
                    item.run(baseCanvas);

                    // Areas for keys 10 and 12, which onKeyDown ignores, start with _secState set.
                    // The area for key 16 is kept so displayValue can update its state.
                    if (item._key == 10)
                        item._secState = true;

                    if (item._key == 12)
                        item._secState = true;

                    if (item._key == 16)
                        myOkClick = item;
                }

                // CPIN reports a full four-digit entry to onCheckPIN.
                myPIN = new CPIN(onCheckPIN);

                Children.Add(baseCanvas);
                CQuadEnvironment._item.mainCanvas.Children.Add(this);
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        public void this_MouseLeftButtonDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        public void this_MouseLeftButtonUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        public void this_MouseLeave(object sender, System.EventArgs e)
        {
        }
    }

    
}
