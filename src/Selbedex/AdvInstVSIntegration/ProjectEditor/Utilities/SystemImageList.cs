using System.Drawing;
using System.Runtime.InteropServices;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.Utilities
{
    /// <summary>
    /// The shell's small icons for a folder and for the computer. Each icon is asked for once and
    /// kept, so the icon handles are not leaked by repeated calls.
    /// </summary>
    public static class SystemImageList
    {
        /// <summary>
        /// The shell parsing name of the "This PC" (My Computer) folder.
        /// </summary>
        private const string kMyComputer = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";

        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_OPENICON = 0x2;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint SHGFI_ICON = 0x100;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;

        private static Icon mOpenFolderIcon;
        private static Icon mClosedFolderIcon;
        private static Icon mMyComputerIcon;

        public static Icon GetOpenFolderIcon()
        {
            return mOpenFolderIcon ?? (mOpenFolderIcon = GetFolderIcon(SHGFI_OPENICON));
        }

        public static Icon GetClosedFolderIcon()
        {
            return mClosedFolderIcon ?? (mClosedFolderIcon = GetFolderIcon(0));
        }

        public static Icon GetMyComputerIcon()
        {
            return mMyComputerIcon ?? (mMyComputerIcon = GetIcon(kMyComputer, 0, 0));
        }

        /// <summary>
        /// With SHGFI_USEFILEATTRIBUTES the shell does not look at the disk: any name with the
        /// directory attribute gives the generic folder icon.
        /// </summary>
        private static Icon GetFolderIcon(uint aFlags)
        {
            return GetIcon("folder", FILE_ATTRIBUTE_DIRECTORY, SHGFI_USEFILEATTRIBUTES | aFlags);
        }

        private static Icon GetIcon(string aPath, uint aAttributes, uint aFlags)
        {
            var info = new Shell32.SHFILEINFO();
            Shell32.SHGetFileInfo(aPath, aAttributes, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_SMALLICON | aFlags);
            return Icon.FromHandle(info.HIcon);
        }
    }
}
