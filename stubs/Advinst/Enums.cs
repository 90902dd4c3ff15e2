// A plain stand-in for the installer tool's automation API (Advinst.Interop), written from the
// callers: the enums and constants the extension compares against.
namespace Advinst.Interop
{
    /// <summary>
    /// The project's edition. The callers need the order: (int)Type &lt; 2 asks for an upgrade
    /// before signing (DigiSignViewModel), Type &lt; FREEWARE asks for one before a UWP build
    /// (UwpViewModel), and an express project may keep one UWP build.
    /// </summary>
    public enum AdvinstProjectLicenseType
    {
        ADVINST_LICENSE_TYPE_SIMPLE = 0,
        ADVINST_LICENSE_TYPE_FREEWARE = 1,
        ADVINST_LICENSE_TYPE_EXPRESS = 2,
        ADVINST_LICENSE_TYPE_PROFESSIONAL = 3,
        ADVINST_LICENSE_TYPE_UWP_APPX_PACKAGE = 4
    }

    /// <summary>
    /// Where the signing certificate comes from (the callers' spelling, certsrousrNone included).
    /// </summary>
    public enum CertificateSource
    {
        certsrousrNone = 0,
        certsrcUsrSelStore = 1,
        certsrcUsrSelFile = 2,
        certsrcAzure = 3,
        certsrcDeviceGuard = 4,
        certsrcTrustedSigning = 5
    }

    /// <summary>
    /// Setup types passed to IAdvinstProject.AddBuild as int.
    /// </summary>
    public enum ESetupType
    {
        ST_MSI = 0,
        ST_UWP_APPX = 7
    }

    /// <summary>
    /// IAdvinstBuild.Type is an int, so the build type is an int constant (a type-library module
    /// constant), not an enum.
    /// </summary>
    public static class AdvinstBuildType
    {
        public const int AdvinstBuildTypeUwp = (int)ESetupType.ST_UWP_APPX;
    }
}
