// STAND-IN for the Windows API Code Pack (Microsoft.WindowsAPICodePack), which no package registry serves:
// the taskbar overlay icon of a window, kept per window handle.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Microsoft.WindowsAPICodePack.Shell
{
    // PrinoRia names this namespace and calls nothing in it.
    internal static class NamespaceHolder
    {
    }
}

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public class TaskbarManager
    {
        private static readonly TaskbarManager instance = new TaskbarManager();
        private readonly Dictionary<IntPtr, Icon> overlays = new Dictionary<IntPtr, Icon>();

        public static TaskbarManager Instance { get { return instance; } }

        public void SetOverlayIcon(IntPtr windowHandle, Icon icon, string accessibilityText)
        {
            if (icon == null)
            {
                overlays.Remove(windowHandle);
            }
            else
            {
                overlays[windowHandle] = icon;
            }
        }
    }
}
