using System.Drawing;

namespace PrinoRia.Properties
{
    internal class Resources
    {
        private static Icon _mailItemIcon;

        // Blank 16x16 placeholder: the product's icon art is not part of the sources.
        internal static Icon mailItemIcon
        {
            get
            {
                // Built on first use and cached, so later reads return the same Icon and create no
                // further handles.
                if (_mailItemIcon == null)
                {
                    using (Bitmap bitmap = new Bitmap(16, 16))
                    {
                        _mailItemIcon = Icon.FromHandle(bitmap.GetHicon());
                    }
                }
                return _mailItemIcon;
            }
        }
    }
}
