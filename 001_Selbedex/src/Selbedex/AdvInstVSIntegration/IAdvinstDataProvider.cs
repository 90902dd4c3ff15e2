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

    /// <summary>
    /// Releases what a debug session left behind.
    /// </summary>
    public interface IAdvInstDebugResourceCleaner
    {
        bool Cleanup();
    }

    /// <summary>
    /// Custom hierarchy property ids answered by the .aip file node; they stay clear of the
    /// VSHPROPID range.
    /// </summary>
    public enum AdvInstVshPropsSet
    {
        OutputsManager = 1000,
        AdvInstProjectNode
    }

    /// <summary>
    /// Configuration property names of the Build property page.
    /// </summary>
    public enum AdvInstGeneralPropertyPageTag
    {
        OutputPath
    }

    /// <summary>
    /// Configuration property names of the Debug property page.
    /// </summary>
    public enum AdvInstDebugPropertyPageTag
    {
        DebugAppId,
        DebugArchitecture
    }
}
