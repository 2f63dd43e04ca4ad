/*
 * Exposes AxHost's protected GetIPictureDispFromPicture through a subclass whose private
 * constructor blocks instantiation, turning a System.Drawing.Image into an OLE picture.
 */
using System;
using System.Windows.Forms;

namespace PrinoRia
{
    public sealed class ConvertImage : AxHost
    {
        ConvertImage() : base(null)
        {
        }

        // Convert Image to IPicture
        public static stdole.IPictureDisp Convert(System.Drawing.Image image)
        {
            return (stdole.IPictureDisp)AxHost.GetIPictureDispFromPicture(image);
        }
    }
}
