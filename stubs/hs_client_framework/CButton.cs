// Stand-in for the host client's framework: a button drawn as a framed box with its text or icon name.
namespace hs_client_framework
{
    using System;
    using System.Windows.Controls;

    public class CButton
    {
        public delegate void DelegateOnClick();
        public delegate void DelegateOnClickKey(int _key);

        CIconVector myFace;
        bool myActive = true;

        public CButton(CButtonData _data)
        {
            myFace = new CIconVector(_data.text ?? _data.ico, _data.x, _data.y, _data.width, _data.height);
        }

        /// <summary>
        /// An inactive button ignores clicks and is drawn dimmed.
        /// </summary>
        public bool _active
        {
            get { return myActive; }
            set
            {
                myActive = value;
                myFace._element.Opacity = value ? 1.0 : 0.4;
            }
        }

        /// <summary>
        /// A click ends at the button and reaches no element beneath it.
        /// </summary>
        public void run(Canvas _canvas, DelegateOnClick _onClick)
        {
            myFace.run(_canvas);
            myFace._element.MouseLeftButtonUp += (s, e) =>
            {
                e.Handled = true;
                if (myActive && (_onClick != null))
                    _onClick();
            };
        }

        /// <summary>
        /// Reports _key to _onClick.
        /// </summary>
        public void run(Canvas _canvas, DelegateOnClickKey _onClick, int _key)
        {
            run(_canvas, () => _onClick(_key));
        }

        public void clear()
        {
            myFace.clear();
        }
    }
}
