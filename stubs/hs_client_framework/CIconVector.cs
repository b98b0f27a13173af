// Stand-in for the host client's framework: the host's art is not here, so an icon is drawn as a
// framed box with the icon's name.
namespace hs_client_framework
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Builds a white, gray-framed Border, sets its Canvas position from x and y, and puts it on a
    /// canvas with run; clear removes it from whatever Panel holds it.
    /// </summary>
    public class CIconVector
    {
        Border myBox;
        TextBlock myName;

        public CIconVector(CIconVectorData _data)
            : this(_data.ico, _data.x, _data.y, _data.width, _data.height)
        {
        }

        public CIconVector(String _ico, double _x, double _y, double _width, double _height)
        {
            myName = new TextBlock();
            myName.Text = _ico;
            myName.TextWrapping = TextWrapping.Wrap;
            myName.HorizontalAlignment = HorizontalAlignment.Center;
            myName.VerticalAlignment = VerticalAlignment.Center;

            myBox = new Border();
            myBox.Width = _width;
            myBox.Height = _height;
            myBox.Background = Brushes.White;
            myBox.BorderBrush = Brushes.Gray;
            myBox.BorderThickness = new Thickness(1);
            myBox.Child = myName;
            Canvas.SetLeft(myBox, _x);
            Canvas.SetTop(myBox, _y);
        }

        public static CIconVector create(String _ico, double _width, double _height, Canvas _canvas)
        {
            CIconVector icon = new CIconVector(_ico, 0, 0, _width, _height);
            icon.run(_canvas);
            return icon;
        }

        public String _ico
        {
            get { return myName.Text; }
            set { myName.Text = value; }
        }

        /// <summary>
        /// The drawn box, for the controls that take clicks on it.
        /// </summary>
        public UIElement _element
        {
            get { return myBox; }
        }

        public void run(Canvas _canvas)
        {
            _canvas.Children.Add(myBox);
        }

        public void clear()
        {
            Panel parent = myBox.Parent as Panel;
            if (parent != null)
                parent.Children.Remove(myBox);
        }
    }
}
