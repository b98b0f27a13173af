// Stand-in for the host client's framework: the design data of its controls, read from one XML element each.
namespace hs_client_framework
{
    using System;
    using System.Globalization;
    using System.Xml;

    /// <summary>
    /// Attributes x, y, width, height, ico (icon name) and text of a control's element.
    /// </summary>
    public class CControlData
    {
        public double x;
        public double y;
        public double width;
        public double height;
        public String ico;
        public String text;

        public CControlData(XmlReader _xml)
        {
            x      = number(_xml, "x");
            y      = number(_xml, "y");
            width  = number(_xml, "width");
            height = number(_xml, "height");
            ico    = _xml.GetAttribute("ico");
            text   = _xml.GetAttribute("text");
        }

        protected static double number(XmlReader _xml, String _name)
        {
            String cs = _xml.GetAttribute(_name);
            return (cs != null) ? double.Parse(cs, CultureInfo.InvariantCulture) : 0;
        }
    }

    public class CIconVectorData : CControlData
    {
        public CIconVectorData(XmlReader _xml) : base(_xml)
        {
        }
    }

    public class CButtonData : CControlData
    {
        public CButtonData(XmlReader _xml) : base(_xml)
        {
        }
    }

    /// <summary>
    /// Adds the font size, attribute size (default 16).
    /// </summary>
    public class CTextData : CControlData
    {
        public double size;

        public CTextData(XmlReader _xml) : base(_xml)
        {
            size = number(_xml, "size");
            if (size <= 0)
                size = 16;
        }
    }

    /// <summary>
    /// Adds the key code that the area reports, attribute key.
    /// </summary>
    public class CPopupClickAreaData : CControlData
    {
        public int key;

        public CPopupClickAreaData(XmlReader _xml) : base(_xml)
        {
            key = (int)number(_xml, "key");
        }
    }
}
