using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Selbedex.AdvInstVSIntegration.ExtUtils.Uwp
{
    /// <summary>
    /// Options of IApplicationActivationManager.ActivateApplication.
    /// </summary>
    public enum ActivateOptions
    {
        /// <summary>
        /// Each value is one bit, so options combine with |: NoErrorUI | NoSplashScreen gives 6.
        /// </summary>
        None = 0x00000000,
        DesignMode = 0x00000001,
        NoErrorUI = 0x00000002,
        NoSplashScreen = 0x00000004
    }

    /// <summary>
    /// Windows' activation manager, which starts an installed UWP application by its user model id.
    /// </summary>
    [ComImport, Guid("2e941141-7f97-4756-ba1d-9decde894a3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IApplicationActivationManager
    {
        IntPtr ActivateApplication([In] string appUserModelId, [In] string arguments, [In] ActivateOptions options, [Out] out uint processId);
    }

    /// <summary>
    /// Constructing this class creates the COM object registered under this CLSID.
    /// </summary>
    [ComImport, Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")]
    public class ApplicationActivationManager : IApplicationActivationManager
    {
        /// <summary>
        /// The runtime routes the call to the COM object; there is no managed body.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern IntPtr ActivateApplication([In] string appUserModelId, [In] string arguments, [In] ActivateOptions options, [Out] out uint processId);
    }
}
