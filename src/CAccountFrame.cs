/*
 * Reads the account_frame design element into a row template and draws the account list from it,
 * one CAccountFrame per row. CAccountFrameData is built once from XML. Each CAccountFrame takes
 * that template, its row number and callbacks, and adds a transparent row canvas to the display.
 * That canvas holds a status icon, the account name and, where a refresh handler is given, a
 * refresh button. The row number is also the key that the row click and the refresh button report.
 * clear removes the row canvas from the display it was added to.
 */
namespace hs_client_quad_email
{
    using System;
    using System.Globalization;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Xml;
    using hs_client_framework;

    /// <summary>
    /// The design element account_frame: the first row's position and a row's size (x, y, width,
    /// height), with the elements status, name and refresh, placed within the row.
    /// </summary>
    class CAccountFrameData
    {
        public double x;
        public double y;
        public double width;
        public double height;

        public CIconVectorData statusData;
        public CTextData nameData;
        public CButtonData refreshData;

        public CAccountFrameData(XmlReader _xml)
        {
            // Invariant culture makes "12.5" parse the same on every system locale; a missing
            // attribute makes double.Parse throw.
            x      = double.Parse(_xml.GetAttribute("x"), CultureInfo.InvariantCulture);
            y      = double.Parse(_xml.GetAttribute("y"), CultureInfo.InvariantCulture);
            width  = double.Parse(_xml.GetAttribute("width"), CultureInfo.InvariantCulture);
            height = double.Parse(_xml.GetAttribute("height"), CultureInfo.InvariantCulture);

            // Children are read up to the end tag of this element; unknown child elements are
            // skipped, and a later duplicate replaces an earlier one.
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
                                case "status":
                                    statusData = new CIconVectorData(_xml);
                                    break;
                                case "name":
                                    nameData = new CTextData(_xml);
                                    break;
                                case "refresh":
                                    refreshData = new CButtonData(_xml);
                                    break;
                            }
                        }
                }
            }
        }
    }

    /// <summary>
    /// One drawn row of the account list; row i lies one row height below row i-1. A click on the
    /// row, but for its refresh button, reports the row.
    /// </summary>
    class CAccountFrame
    {
        public CIconVector StatusIcon = null;
        public CButton RefreshButton = null;

        Canvas myRow;

        public CAccountFrame(CAccountFrameData _data, Canvas _display, int _row, String _icon, String _name,
                             CButton.DelegateOnClickKey _onClick, CButton.DelegateOnClickKey _onRefresh)
        {
            myRow = new Canvas();
            myRow.Width      = _data.width;
            myRow.Height     = _data.height;
            // A transparent brush, unlike no background, makes the empty parts of the row take
            // mouse clicks.
            myRow.Background = Brushes.Transparent;
            myRow.SetValue(Canvas.LeftProperty, _data.x);
            // Rows stack downward: with y 40 and height 30, row 2 starts at 40 + 2 * 30 = 100.
            myRow.SetValue(Canvas.TopProperty, _data.y + _row * _data.height);
            myRow.MouseLeftButtonUp += (s, e) => _onClick(_row);

            if (_data.statusData != null)
            {
                StatusIcon = new CIconVector(_data.statusData);
                StatusIcon._ico = _icon;
                StatusIcon.run(myRow);
            }

            CText name = CText.create(_data.nameData, myRow);
            if (name != null)
                name._text = _name;

            // Without a handler no button is drawn, as in setup, where the account list passes
            // null.
            if ((_data.refreshData != null) && (_onRefresh != null))
            {
                RefreshButton = new CButton(_data.refreshData);
                RefreshButton.run(myRow, _onRefresh, _row);
            }

            _display.Children.Add(myRow);
        }

        public void clear(Canvas _display)
        {
            _display.Children.Remove(myRow);
        }
    }
}
