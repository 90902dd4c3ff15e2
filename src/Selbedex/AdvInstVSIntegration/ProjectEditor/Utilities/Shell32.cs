using System;
using System.Runtime.InteropServices;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.Utilities
{
    /// <summary>
    /// The shell's file information call, used to get the icons the shell shows for files and folders.
    /// </summary>
    public static class Shell32
    {
        /// <summary>
        /// With SHGFI_ICON, HIcon receives an icon handle that the caller owns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr HIcon;
            public int IIcon;
            public uint DwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string SzDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string SzTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(string aPath, uint aFileAttributes, ref SHFILEINFO aFileInfo, uint aFileInfoSize, uint aFlags);
    }
}
