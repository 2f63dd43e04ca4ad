/*
 * P/Invoke declarations for shell32 and user32: flag constants and the SHFILEINFO structure for
 * SHGetFileInfo, ShellExecute with a show-window command, and FindWindow and DestroyIcon.
 */
using System;
using System.Runtime.InteropServices;

namespace PrinoRia
{
    public class Shell32
    {
        public const uint SHGFI_ICON = 0x100;
        public const uint SHGFI_SMALLICON = 0x1;
        /// <summary>
        /// With this flag SHGetFileInfo does not touch the file. It works from pszPath's extension
        /// and from dwFileAttributes, for example FILE_ATTRIBUTE_NORMAL.
        /// </summary>
        public const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        public const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        public enum ShowWindowCommands
        {
            Hide = 0,
            Normal = 1,
            Show = 5
        }

        /// <summary>
        /// Auto charset marshals as Unicode on current Windows, so the 260- and 80-character
        /// strings match SHFILEINFOW. cbFileInfo must be Marshal.SizeOf of this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr ShellExecute(int hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, ShowWindowCommands nShowCmd);
    }

    public class User32
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// An hIcon returned by SHGetFileInfo with SHGFI_ICON must be released with this call, or
        /// the icon handle leaks.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);
    }
}
