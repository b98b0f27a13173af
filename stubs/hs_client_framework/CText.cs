// Stand-in for the host client's framework: a text field of the design.
namespace hs_client_framework
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class CText
    {
        public delegate void DelegateOnSlice(String _text);

        TextBlock myBlock;

        public CText(CTextData _data)
        {
            myBlock = new TextBlock();
            myBlock.Width = _data.width;
            myBlock.Height = _data.height;
            myBlock.FontSize = _data.size;
            myBlock.TextWrapping = TextWrapping.Wrap;
            myBlock.Text = _data.text;
            Canvas.SetLeft(myBlock, _data.x);
            Canvas.SetTop(myBlock, _data.y);
        }

        /// <summary>
        /// Creates and draws the text, or gives null when there is no data.
        /// </summary>
        public static CText create(CTextData _data, Canvas _canvas)
        {
            if (_data == null)
                return null;

            CText text = new CText(_data);
            text.run(_canvas);
            return text;
        }

        public String _text
        {
            get { return myBlock.Text; }
            set { myBlock.Text = value; }
        }

        public bool _visible
        {
            get { return myBlock.Visibility == Visibility.Visible; }
            set { myBlock.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        public void run(Canvas _canvas)
        {
            _canvas.Children.Add(myBlock);
        }

        public void clear()
        {
            Panel parent = myBlock.Parent as Panel;
            if (parent != null)
                parent.Children.Remove(myBlock);
        }

        /// <summary>
        /// Shows _text. Given _onSlice, reports the leading part of _text that fits in the field.
        /// </summary>
        public void setMultilineText(String _text, DelegateOnSlice _onSlice)
        {
            myBlock.Text = _text;
            if (_onSlice != null)
                _onSlice(fitText(_text));
        }

        /// <summary>
        /// Wraps at word boundaries within the width, as many lines as the height holds. A word
        /// longer than a line is cut; a line break belongs to the part that it ends.
        /// </summary>
        String fitText(String _text)
        {
            int lines = Math.Max(1, (int)(myBlock.Height / (myBlock.FontFamily.LineSpacing * myBlock.FontSize)));
            int pos = 0;

            for (int line = 0; (line < lines) && (pos < _text.Length); line++)
            {
                int end = _text.IndexOf("\r\n", pos);
                if (end < 0)
                    end = _text.Length;

                // the longest piece of the line that fits, at least one character
                int cut = Math.Min(pos + 1, end);
                int hi  = end;
                while (cut < hi)
                {
                    int mid = (cut + hi + 1) / 2;
                    if (textWidth(_text.Substring(pos, mid - pos)) <= myBlock.Width)
                        cut = mid;
                    else
                        hi = mid - 1;
                }

                if (cut == end)
                {
                    pos = (end < _text.Length) ? end + 2 : end;
                }
                else
                {
                    int space = _text.LastIndexOf(' ', cut, cut - pos);
                    if (space > pos)
                        cut = space;
                    while ((cut < end) && (_text[cut] == ' '))
                        cut++;
                    pos = cut;
                }
            }

            return _text.Substring(0, pos);
        }

        double textWidth(String _text)
        {
            return new FormattedText(_text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(myBlock.FontFamily, myBlock.FontStyle, myBlock.FontWeight, myBlock.FontStretch),
                myBlock.FontSize, Brushes.Black, 1.0).Width;
        }
    }
}
