// Stand-in for the host client's framework: a scrolling list of rows (icon and text) over a quad.
namespace hs_client_framework
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class CQuadListeItem
    {
        public String _icon;
        public String _text;
    }

    public class CQuadListe
    {
        /// <summary>
        /// _topLine is the first row in view, _clickLine the clicked row's index in the data list,
        /// -1 for the back row.
        /// </summary>
        public delegate void DelegateOnClickCallback(int _topLine, int _clickLine);

        ScrollViewer myScroll;
        StackPanel myRows;
        double myRowHeight;
        bool myWithBack;

        /// <summary>
        /// Without _fullHeight the top row of the quad stays free for its header. _bgIcon, when
        /// given, is drawn behind the list. The back row leads the list when _withBack is set.
        /// </summary>
        public void show(Canvas _display, bool _fullHeight, String _bgIcon, bool _largeRows, bool _withBack)
        {
            myRowHeight = _largeRows ? 64 : 44;
            myWithBack  = _withBack;
            double top  = _fullHeight ? 0 : myRowHeight;

            myRows = new StackPanel();
            myScroll = new ScrollViewer();
            myScroll.Width = _display.Width;
            myScroll.Height = _display.Height - top;
            myScroll.PanningMode = PanningMode.VerticalOnly;
            myScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            myScroll.Content = myRows;
            Canvas.SetTop(myScroll, top);

            if (_bgIcon != null)
                myScroll.Background = new VisualBrush(new CIconVector(_bgIcon, 0, 0, myScroll.Width, myScroll.Height)._element);

            _display.Children.Add(myScroll);
        }

        /// <summary>
        /// Fills the list and scrolls _topLine into view. A click reports to _onClick; the back row
        /// reports -1 to _onBack, or to _onClick when _onBack is null. Without _withIcons the rows
        /// show their text alone.
        /// </summary>
        public void setDataList(List<CQuadListeItem> _rows, int _topLine, DelegateOnClickCallback _onClick,
                                DelegateOnClickCallback _onBack, bool _withIcons)
        {
            myRows.Children.Clear();

            if (myWithBack)
                addRow(null, "<", -1, _onBack ?? _onClick);

            for (int i = 0; i < _rows.Count; i++)
                addRow(_withIcons ? _rows[i]._icon : null, _rows[i]._text, i, _onClick);

            myScroll.ScrollToVerticalOffset(_topLine * myRowHeight);
        }

        void addRow(String _icon, String _text, int _index, DelegateOnClickCallback _onClick)
        {
            Canvas row = new Canvas();
            row.Height = myRowHeight;
            row.Background = Brushes.White;

            double left = 4;
            if (_icon != null)
            {
                CIconVector.create(_icon, myRowHeight, myRowHeight, row);
                left += myRowHeight;
            }

            TextBlock text = new TextBlock();
            text.Text = _text;
            text.FontSize = 16;
            Canvas.SetLeft(text, left);
            Canvas.SetTop(text, (myRowHeight - 20) / 2);
            row.Children.Add(text);

            row.MouseLeftButtonUp += (s, e) =>
            {
                if (_onClick != null)
                    _onClick((int)(myScroll.VerticalOffset / myRowHeight), _index);
            };
            myRows.Children.Add(row);
        }

        public void clear(Canvas _display)
        {
            if (myScroll != null)
                _display.Children.Remove(myScroll);
        }
    }
}
