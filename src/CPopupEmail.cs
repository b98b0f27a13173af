/*
 * Shows one email in a centered popup built from design XML, pages its body line by line, and
 * reports close or delete back to the caller. onDesignData reads sizes and element descriptions,
 * run builds the controls once and adds the hidden overlay to the main canvas, and onStart then
 * fills the popup for each email, so the calls must come in that order. Line breaks are found
 * through a callback chain: the body text controls lay out a slice and pass back what they placed
 * to onSliceComplete, which records line start offsets until the body is used up. The up and down
 * buttons then page through these recorded lines.
 */
namespace hs_client_quad_email
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Xml;
    using hs_client_framework;
    using System.Windows.Media;

    class CPopupEmail : Canvas
    {
        CIconVector bgIcon;

        CButtonData myBtnOkData;
        CButtonData myBtnDownData;
        CButtonData myBtnUpData;
        CButtonData myBtnDelData;
        CButtonData myBtnHeaderData;


        CButton myBtnOk = null;
        CButton myBtnDown = null;
        CButton myBtnUp = null;
        CButton myBtnDel = null;
        CButton myBtnHeader = null;

        

        int myWidth;
        int myHeight;

        String myBgIcon = "";

        bool myEnableDelete = true;

        Canvas baseCanvas;

        CTextData myHeaderData;
        CText myHeader = null;

        List<CTextData> myBodyListData;
        List<CText> myBodyList;

        String bodyValue;
        /// <summary>
        /// Offset in bodyValue of the next character still to be laid out.
        /// </summary>
        int bodyPos = 0;
        int bodyLinePos = 0;

        /// <summary>
        /// Character offsets into bodyValue where each display line begins; line n spans
        /// sliceList[n] up to sliceList[n+1], so there is one line fewer than there are entries.
        /// </summary>
        List<int> sliceList;
        /// <summary>
        /// Index into sliceList of the line shown in the first body text, not a character offset.
        /// </summary>
        int topBodyPos = 0;
        /// <summary>
        /// Selects which of the first two body texts, 0 or 1, receives the next layout request;
        /// onSliceComplete flips it on each pass.
        /// </summary>
        int bodyCase = 0;


        CEmailItem myEmail;
        /// <summary>
        /// onStart never resets this, so the header cycle carries over from the previous email.
        /// </summary>
        private DisplayMode dispMode = DisplayMode.Subject;
        internal delegate void DelegateOnClose(CEmailItem email);
        DelegateOnClose myOnClose;
        enum DisplayMode
        {
            Subject,
            Receivedate,
            From
        }

        public void onDesignData(XmlReader _xml)
        {
            myBodyListData = new List<CTextData>();
            myBodyList     = new List<CText>();
            sliceList      = new List<int>();

            myWidth      = int.Parse(_xml.GetAttribute("width"));
            myHeight     = int.Parse(_xml.GetAttribute("height"));
            myBgIcon     = _xml.GetAttribute("ico");
            
            if (!_xml.IsEmptyElement)
            {
                String sStack = _xml.Name;
                while (_xml.Read())
                {
                    // Stops at the end tag of the element the reader started on, so nested
                    // elements are handled by the switch below.
                    if ((_xml.NodeType == XmlNodeType.EndElement) && (_xml.Name == sStack))
                        break;
                    else
                        if (_xml.NodeType == XmlNodeType.Element)
                        {
                            switch (_xml.Name)
                            {
                                case "settings":
                                    {
                                        bool delFlag = true;
                                        // Boolean.TryParse sets delFlag to false when the
                                        // attribute is missing or not a boolean, so a settings
                                        // element without a valid delete value disables deleting.
                                        Boolean.TryParse(_xml.GetAttribute("delete"), out delFlag);
                                        myEnableDelete = delFlag;
                                    }
                                    break;
                                case "btn_ok":
                                    {
                                        myBtnOkData = new CButtonData(_xml);
                                    }
                                    break;
                                case "btn_del":
                                    {
                                        myBtnDelData = new CButtonData(_xml);
                                    }
                                    break;
                                case "_btn_header":
                                    {
                                        myBtnHeaderData = new CButtonData(_xml);
                                    }
                                    break;
                                case "btn_up":
                                    {
                                        myBtnUpData = new CButtonData(_xml);
                                    }
                                    break;
                                case "btn_down":
                                    {
                                        myBtnDownData = new CButtonData(_xml);
                                    }
                                    break;
                                case "header":
                                    {
                                        myHeaderData = new CTextData(_xml);
                                    }
                                    break;
                                case "body":
                                    {
                                        myBodyListData.Add(new CTextData(_xml));
                                    }
                                    break;
                            }
                        }
                }
            }
        }

        public void onStart(Canvas _quad, CEmailItem email, DelegateOnClose onClosePopup)
        {
            try
            {
                myEmail     = email;
                myOnClose   = onClosePopup;

                // Centers the popup over _quad in its parent's coordinates: with parent left 100,
                // quad width 400 and popup width 300, left is 100 + 50 = 150.
                double left = Canvas.GetLeft(((Canvas)_quad.Parent)) + (_quad.Width - myWidth) / 2;
                double top = Canvas.GetTop(((Canvas)_quad.Parent)) + (_quad.Height - myHeight) / 2;

                baseCanvas.SetValue(Canvas.TopProperty, top);
                baseCanvas.SetValue(Canvas.LeftProperty, left);

                if (myHeader != null)
                    myHeader._text = CTranslate.translate("#waiting_email");

                sliceList.Clear();


                // Only the first 10000 characters of the body are paged.
                if (email.Body.Length <= 10000)
                    bodyValue = email.Body;
                else
                    bodyValue = email.Body.Substring(0, 10000);

                // A body with no text shows the translated #html_mail message instead of an empty
                // popup.
                if (bodyValue.Length == 0)
                    bodyValue = CTranslate.translate("#html_mail");

                // Zeilenumbruch
                bodyValue = bodyValue.Replace("\r\n", "\n");
                // Folding CRLF to LF first and then every LF to CRLF turns both kinds of ending
                // into exactly one CRLF, so "a\r\nb\nc" becomes "a\r\nb\r\nc"; a lone CR is left
                // unchanged.
                bodyValue = bodyValue.Replace("\n", "\r\n");


                // leere Zeilenkopf entfernen
                while (((bodyValue[0] == ' ') && (bodyValue.Length > 1)) ||
                       ((bodyValue.IndexOf("\r\n") == 0) && (bodyValue.Length > 2)))
                {
                    // Strips leading spaces and blank lines. A space is removed only while more
                    // than one character remains, and a line break only while more than two
                    // remain, so "  \r\n\r\nHi" becomes "Hi".
                    if (bodyValue[0] == ' ')
                    {
                        bodyValue = bodyValue.Substring(1);
                    }
                    else
                        while ((bodyValue.IndexOf("\r\n") == 0) && (bodyValue.Length > 2))
                        {
                            bodyValue = bodyValue.Substring(2);
                        }
                }

                bodyPos  = 0;
                bodyCase = 0;

                // Paging stays off while layout runs, and scrollTo enables it once the first page
                // is shown. onStart uses myBtnUp, myBtnDown and myBtnOk without null checks, so
                // those design elements are needed for it to complete.
                myBtnUp._active     = false;
                myBtnDown._active   = false;

                // The first line always starts at offset 0.
                sliceList.Add(0);
                topBodyPos          = bodyPos;
                bodyLinePos         = 0;

                // Body texts stay hidden while they are used for the layout passes; showFirstPage
                // makes them visible.
                for (int i = 0; i < myBodyList.Count; i++)
                    myBodyList[i]._visible = false;

                myBtnOk._active          = false;

                Visibility               = System.Windows.Visibility.Visible;

                // Starts the layout chain with a short first slice of 80 characters in body text
                // 0, while later slices take up to 160. With fewer than two body texts no chain
                // starts, OK stays inactive and the body stays hidden.
                if (myBodyList.Count > 1)
                    myBodyList[0].setMultilineText(bodyValue.Substring(0, Math.Min(80, bodyValue.Length)), onSliceComplete);
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        public void onSliceComplete(String _text)
        {
            try
            {
                // An empty result ends the chain and shows the first page.
                bool complete = true;

                if (_text.Length > 0)
                {
                    // Slicing
                    int pos  = bodyValue.Substring(bodyPos).IndexOf(_text);
                    // The returned text is treated as the part of the slice that was placed. If it
                    // holds a line break, the line ends right after the first CRLF, measured from
                    // bodyPos.
                    int slicePos = _text.IndexOf("\r\n");
                    if ((slicePos >= 0) && (slicePos < _text.Length))
                    {
                        // slicing at CR + LF
                        sliceList.Add(bodyPos + slicePos + 2);
                        // Example: _text "ab\r\n\r\ncd" from bodyPos 0 adds entry 4, then the
                        // blank-line loop adds 6. This gives lines "ab\r\n" and "\r\n", and the
                        // next pass starts at "cd".
                        bodyPos += slicePos + 2;

                        // remove blanks
                        while ((_text.Substring(slicePos + 2).IndexOf(' ') == 0) && (slicePos < _text.Length))
                        {
                            // Spaces after the break advance only bodyPos, so the next pass starts
                            // after them while the recorded line start stays before them.
                            slicePos++;
                            bodyPos++;
                        }

                        // remove double CR
                        while ((_text.Substring(slicePos + 2).IndexOf("\r\n") == 0) && (slicePos < _text.Length))
                        {
                            // Each further CRLF is an empty line and gets its own sliceList entry.
                            slicePos += 2;
                            bodyPos += 2;
                            sliceList.Add(bodyPos);

                            // remove blanks
                            while ((_text.Substring(slicePos + 2).IndexOf(' ') == 0) && (slicePos < _text.Length))
                            {
                                slicePos++;
                                bodyPos++;
                            }
                        }
                    }
                    else
                    {
                        // slicing at buffer end
                        bodyPos += pos + _text.Length;
                        // Without a line break, the whole returned text forms one line: from
                        // bodyPos 0, with 12 characters found at pos 0, bodyPos moves to 12.
                        sliceList.Add(bodyPos);
                    }

                    // new TextSlice
                    if (bodyPos < bodyValue.Length)
                    {
                        complete = false;
                        // Alternates 0, 1, 0 and so on, so consecutive passes use the first two
                        // body texts in turn; Math.Min keeps the slice inside bodyValue.
                        bodyCase = Math.Abs(bodyCase - 1);
                        myBodyList[bodyCase].setMultilineText(bodyValue.Substring(bodyPos, Math.Min(160, bodyValue.Length - bodyPos)),
                                                      onSliceComplete);
                    }
                }

                if (complete)
                    showFirstPage();


            }
            catch (Exception e)
            {
                CLog.logInfo(e.ToString());
            }
        }

        private void showFirstPage()
        {
            // Starts from the first recorded line; the body texts now show finished lines rather
            // than layout slices.
            topBodyPos = 0;

            scrollTo();
            for (int i = 0; (i < myBodyList.Count); i++)
                myBodyList[i]._visible = true;


            myBtnOk._active = true;
            if (myHeader != null)
                myHeader._text = myEmail.Subject;
        }

        private void scrollTo()
        {
            try
            {
                for (int i = 0; i < myBodyList.Count; i++)
                {
                    String text = "";

                    int pos = topBodyPos + i;
                    // Body texts beyond the last recorded line are cleared with an empty string.
                    if (pos < sliceList.Count - 1)
                        text = bodyValue.Substring(sliceList[pos], (sliceList[pos + 1] - sliceList[pos]));

                    // A null callback keeps this display call from re-entering onSliceComplete.
                    myBodyList[i].setMultilineText(text, null);
                }

                myBtnUp._active     = (topBodyPos > 0);
                // The last page starts at sliceList.Count - lines - 1: with 10 lines (11 entries)
                // and 4 body texts, down stays active until topBodyPos reaches 6.
                myBtnDown._active   = (topBodyPos < sliceList.Count - myBodyList.Count - 1);
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        private void callListUp()
        {
            try
            {
                // Pages back by one whole screen, clamped at the first line.
                topBodyPos -= myBodyList.Count;
                if (topBodyPos < 0)
                    topBodyPos = 0;
                scrollTo();
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        private void callListDown()
        {
            try
            {
                topBodyPos += myBodyList.Count;
                // Clamps to the start of the last full page, then to 0 when there are fewer lines
                // than body texts: with 11 entries and 4 body texts, 4 becomes 8 and is cut back
                // to 6.
                if (topBodyPos > sliceList.Count - myBodyList.Count - 1)
                    topBodyPos = sliceList.Count - myBodyList.Count - 1;
                
                if (topBodyPos < 0)
                    topBodyPos = 0;

                scrollTo();

            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        public void run()
        {
            try
            {                
                Width   = CQuadEnvironment._item.mainCanvas.Width;
                Height  = CQuadEnvironment._item.mainCanvas.Height;
                SetValue(Canvas.TopProperty, 0.0);
                SetValue(Canvas.LeftProperty, 0.0);
                // A transparent but non-null brush lets the full-size overlay take mouse input
                // across the whole main canvas, not just over the popup.
                Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

                baseCanvas = new Canvas();
                // baseCanvas holds the visible popup; onStart moves it to its centered position
                // for each email.
                baseCanvas.Width = myWidth;
                baseCanvas.Height = myHeight;
                baseCanvas.SetValue(Canvas.TopProperty, 0.0);
                baseCanvas.SetValue(Canvas.LeftProperty,0.0);

                // Hintergrundbild
                if (myBgIcon != null)
                {
                    // myBgIcon is null when the ico attribute is absent, because GetAttribute
                    // returns null in that case.
                    bgIcon = new CIconVector(myBgIcon, 0, 0, myWidth, myHeight);
                    bgIcon.run(baseCanvas);
                }

                //button
                if (myBtnOkData != null)
                {
                    myBtnOk = new CButton(myBtnOkData);
                    myBtnOk.run(baseCanvas, callClose);
                }

                // button delete
                if (myBtnDelData != null)
                {
                    myBtnDel = new CButton(myBtnDelData);
                    myBtnDel.run(baseCanvas, callDelete);
                    // The delete button stays inactive when the design settings disabled it.
                    myBtnDel._active = myEnableDelete;
                }

                //button
                if (myBtnUpData != null)
                {
                    myBtnUp = new CButton(myBtnUpData);
                    myBtnUp.run(baseCanvas, callListUp);
                }

                //button
                if (myBtnDownData != null)
                {
                    myBtnDown = new CButton(myBtnDownData);
                    myBtnDown.run(baseCanvas, callListDown);
                }

                //header
                if (myHeaderData != null)
                {
                    myHeader = new CText(myHeaderData);
                    myHeader.run(baseCanvas);
                }

                // change email info
                if (myBtnHeaderData != null)
                {
                    myBtnHeader = new CButton(myBtnHeaderData);
                    myBtnHeader.run(baseCanvas, callHeader);
                }

                // body
                {
                    // Each body element becomes one display line, in XML order, and their count
                    // sets the page size used for scrolling.
                    foreach (CTextData dataItem in myBodyListData)
                    {
                        CText myBody = new CText(dataItem);
                        myBody.run(baseCanvas);
                        myBodyList.Add(myBody);
                    }
                }

                // The overlay stays hidden until onStart shows it.
                Visibility = System.Windows.Visibility.Hidden;
                Children.Add(baseCanvas);
                CQuadEnvironment._item.mainCanvas.Children.Add(this);
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        private void callClose()
        {
            // Collapses the popup and passes the email back so the caller can act on its flags.
            Visibility = System.Windows.Visibility.Collapsed;
            if (myOnClose != null)
                myOnClose(myEmail);
        }


        private void callDelete()
        {
            // Only marks the email; the close callback receives it with DeleteFlag set.
            myEmail.DeleteFlag = true;
            CLog.logInfo(myEmail.UID + ": soll gelöscht werden");
            Visibility = System.Windows.Visibility.Collapsed;
            if (myOnClose != null)
                myOnClose(myEmail);
        }

        private void callHeader()
        {
            // Each press shows the field named by dispMode and then moves on, cycling subject,
            // receive date, sender. After layout the subject is already shown, so the first press
            // on a first email shows it again.
            if (myHeader != null)
                switch (dispMode)
                {
                    case DisplayMode.Subject:
                        myHeader._text = myEmail.Subject;
                        dispMode = DisplayMode.Receivedate;
                        break;
                    case DisplayMode.Receivedate:
                        myHeader._text = myEmail.ReceiveDate.ToString();
                        dispMode = DisplayMode.From;
                        break;
                    case DisplayMode.From:
                        myHeader._text = myEmail.Sender;
                        dispMode = DisplayMode.Subject;
                        break;
                }
        }

	}
}
