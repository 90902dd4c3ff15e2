// Stands in for MPFProj (Microsoft.VisualStudio.Project), the project framework this extension is
// built on and which no package registry serves: a plain stand-in written from this project's
// callers, with only the members they call or override.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using IDataObject = Microsoft.VisualStudio.OLE.Interop.IDataObject;

/// <summary>
/// The command groups the nodes handle. In the global namespace, so that it wins over the
/// Microsoft.VisualStudio.Shell.VsMenus that files importing both namespaces would otherwise see.
/// </summary>
internal static class VsMenus
{
    public static readonly Guid GuidStandardCommandSet97 = VSConstants.GUID_VSStandardCommandSet97;
    public static readonly Guid GuidStandardCommandSet2K = VSConstants.VSStd2K;
    public static readonly Guid GuidVsUIHierarchyWindowCmds = VSConstants.GUID_VsUIHierarchyWindowCmds;
}

namespace Microsoft.VisualStudio.Project
{
    internal enum Win32Const
    {
        WM_KEYFIRST = 0x0100,
        WM_KEYLAST = 0x0109,
        WM_MOUSEFIRST = 0x0200,
        WM_MOUSELAST = 0x020E
    }

    internal static class SR
    {
        internal const string InvalidParameter = "InvalidParameter";

        private static readonly Dictionary<string, string> sStrings = new Dictionary<string, string>
        {
            { InvalidParameter, "The parameter is not valid." }
        };

        internal static string GetString(string aName, CultureInfo aCulture)
        {
            string text;
            return sStrings.TryGetValue(aName, out text) ? text : aName;
        }
    }

    /// <summary>
    /// The images of the project's nodes.
    /// </summary>
    public class ImageHandler
    {
        private readonly Dictionary<Image, IntPtr> mIcons = new Dictionary<Image, IntPtr>();

        public ImageHandler(ImageList aImageList)
        {
            ImageList = aImageList;
        }

        public ImageList ImageList { get; set; }

        /// <summary>
        /// An icon of the image at the index, kept for later calls; IntPtr.Zero past the images.
        /// </summary>
        public IntPtr GetIconHandle(int aIconIndex)
        {
            if (aIconIndex < 0 || aIconIndex >= ImageList.Images.Count)
                return IntPtr.Zero;
            Image image = ImageList.Images[aIconIndex];
            IntPtr icon;
            if (!mIcons.TryGetValue(image, out icon))
                mIcons[image] = icon = new Bitmap(image).GetHicon();
            return icon;
        }
    }

    /// <summary>
    /// Replaces the tokens of a template file while copying it.
    /// </summary>
    public class TokenProcessor
    {
        private readonly Dictionary<string, string> mReplacements = new Dictionary<string, string>();

        internal void AddReplace(string aToken, string aValue)
        {
            mReplacements[aToken] = aValue;
        }

        public void Reset()
        {
            mReplacements.Clear();
        }

        /// <summary>
        /// Writes the source, with its tokens replaced, to the destination in the same encoding.
        /// </summary>
        public void UntokenFile(string aSource, string aDestination)
        {
            string text;
            Encoding encoding;
            using (var reader = new StreamReader(aSource, true))
            {
                text = reader.ReadToEnd();
                encoding = reader.CurrentEncoding;
            }
            foreach (KeyValuePair<string, string> replacement in mReplacements)
                text = text.Replace(replacement.Key, replacement.Value);
            File.WriteAllText(aDestination, text, encoding);
        }
    }

    public static class Utilities
    {
        /// <summary>
        /// The 16x16 images of a bitmap strip, magenta being transparent; no images without a stream
        /// (an image resource that is not embedded).
        /// </summary>
        public static ImageList GetImageList(Stream aImageStream)
        {
            var imageList = new ImageList { ColorDepth = ColorDepth.Depth24Bit, ImageSize = new Size(16, 16), TransparentColor = Color.Magenta };
            if (aImageStream != null)
                imageList.Images.AddStrip(new Bitmap(aImageStream));
            return imageList;
        }

        public static bool IsInAutomationFunction(System.IServiceProvider aServiceProvider)
        {
            var extensibility = aServiceProvider == null ? null : aServiceProvider.GetService(typeof(EnvDTE.IVsExtensibility)) as EnvDTE.IVsExtensibility;
            return extensibility != null && extensibility.IsInAutomationFunction() != 0;
        }

        public static Guid[] GuidsArrayFromSemicolonDelimitedStringOfGuids(string aGuids)
        {
            return aGuids == null ? null : aGuids.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToArray();
        }
    }

    internal static class DragDropHelper
    {
        public static FORMATETC CreateFormatEtc(ushort aFormat)
        {
            return new FORMATETC { cfFormat = aFormat, ptd = IntPtr.Zero, dwAspect = (uint)DVASPECT.DVASPECT_CONTENT, lindex = -1, tymed = (uint)TYMED.TYMED_HGLOBAL };
        }

        /// <summary>
        /// The files of a shell file list (CF_HDROP) in the data object; none when it has no such
        /// data.
        /// </summary>
        public static List<string> GetDroppedFiles(ushort aFormat, IDataObject aDataObject, out DropDataType aDropDataType)
        {
            aDropDataType = DropDataType.None;
            var files = new List<string>();
            FORMATETC[] format = { CreateFormatEtc(aFormat) };
            if (aDataObject.QueryGetData(format) != VSConstants.S_OK)
                return files;
            var medium = new STGMEDIUM[1];
            aDataObject.GetData(format, medium);
            try
            {
                uint count = UnsafeNativeMethods.DragQueryFile(medium[0].unionmember, uint.MaxValue, null, 0);
                for (uint i = 0; i < count; i++)
                {
                    var name = new StringBuilder((int)UnsafeNativeMethods.DragQueryFile(medium[0].unionmember, i, null, 0) + 1);
                    UnsafeNativeMethods.DragQueryFile(medium[0].unionmember, i, name, (uint)name.Capacity);
                    files.Add(name.ToString());
                }
                aDropDataType = DropDataType.Shell;
            }
            finally
            {
                UnsafeNativeMethods.ReleaseStgMedium(ref medium[0]);
            }
            return files;
        }
    }

    internal static class UnsafeNativeMethods
    {
        [DllImport("ole32.dll")]
        public static extern int OleGetClipboard(out IDataObject aDataObject);

        [DllImport("ole32.dll")]
        public static extern void ReleaseStgMedium(ref STGMEDIUM aMedium);

        [DllImport("comctl32.dll")]
        public static extern IntPtr ImageList_GetIcon(IntPtr aImageList, int aIndex, int aFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "DragQueryFileW")]
        public static extern uint DragQueryFile(IntPtr aDrop, uint aFile, StringBuilder aName, uint aSize);
    }

    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr aWnd, IntPtr aWndParent);

        [DllImport("user32.dll")]
        public static extern bool IsDialogMessageA(IntPtr aDlg, ref MSG aMsg);

        /// <summary>
        /// True when both name the same file or folder (full paths compared without case and
        /// trailing separators).
        /// </summary>
        public static bool IsSamePath(string aFirst, string aSecond)
        {
            if (aFirst == null || aSecond == null)
                return false;
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            return string.Equals(Path.GetFullPath(aFirst).TrimEnd(separators), Path.GetFullPath(aSecond).TrimEnd(separators), StringComparison.OrdinalIgnoreCase);
        }
    }
}
