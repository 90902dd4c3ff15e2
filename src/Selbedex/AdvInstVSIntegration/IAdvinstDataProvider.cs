using Selbedex.AdvInstVSIntegration.ExtUtils;
using Selbedex.AdvInstVSIntegration.VsIntegration;
using Selbedex.AdvInstVSIntegration.VsPackage.Utils;

namespace Selbedex.AdvInstVSIntegration
{
    /// <summary>
    /// Data and state source of the project designer: the installer project opened from an .aip
    /// node, the engine state of its project and the configuration properties.
    /// </summary>
    public interface IAdvinstDataProvider
    {
        event AdvinstStateEventHandler AdvinstStateChanging;

        event AdvinstStateEventHandler AdvinstStateChanged;

        AIPathFromRegistry.AdvinstState AdvinstState { get; }

        string GetConfigProperty(string aConfigName, string aPropName);

        void SetConfigProperty(string aConfigName, string aPropName, string aPropValue);

        void ReleaseLicense();

        void AcquireLicense();

        bool HasFloatingLicenseAcquired { get; }

        AdvinstProjectExtender AdvinstProject { get; }

        bool IsModified { get; set; }

        void ReloadData();
    }
}
