// Stand-in: the solution load manager interfaces of the Visual Studio SDK, which the 17.14
// interop packages no longer carry. Declared with their COM GUIDs and only the members used.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    [ComImport, Guid("DCF13D02-C7A2-427F-9F03-B3360257B301"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVsSolutionLoadManager
    {
        [PreserveSig]
        int OnDisconnect();

        [PreserveSig]
        int OnBeforeOpenProject(ref Guid guidProjectID, ref Guid guidProjectType, [MarshalAs(UnmanagedType.LPWStr)] string pszFileName, [MarshalAs(UnmanagedType.Interface)] IVsSolutionLoadManagerSupport pSLMgrSupport);
    }

    [ComImport, Guid("D48DB33C-0F89-47AD-AB42-D6683608BD60"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVsSolutionLoadManagerSupport
    {
    }
}
