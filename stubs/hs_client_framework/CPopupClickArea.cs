// Stand-in for the host client's framework: a key area of a popup, drawn as a framed box with its text.
namespace hs_client_framework
{
    using System.Windows.Controls;

    public interface IPopupBase
    {
        void onKeyDown(int _key, bool _isPrimary);
        void onKeyUp(int _key, bool _isPrimary);
    }

    public class CPopupClickArea
    {
        IPopupBase myPopup;
        CIconVector myFace;
        bool mySecState = false;

        public int _key;

        public CPopupClickArea(IPopupBase _popup, CPopupClickAreaData _data)
        {
            myPopup = _popup;
            _key    = _data.key;
            myFace  = new CIconVector(_data.text ?? _data.ico, _data.x, _data.y, _data.width, _data.height);
        }

        /// <summary>
        /// An area in its secondary state is drawn dimmed and reports its keys as not primary.
        /// </summary>
        public bool _secState
        {
            get { return mySecState; }
            set
            {
                mySecState = value;
                myFace._element.Opacity = value ? 0.4 : 1.0;
            }
        }

        public void run(Canvas _canvas)
        {
            myFace.run(_canvas);
            myFace._element.MouseLeftButtonDown += (s, e) => myPopup.onKeyDown(_key, !mySecState);
            myFace._element.MouseLeftButtonUp += (s, e) => myPopup.onKeyUp(_key, !mySecState);
        }
    }
}
