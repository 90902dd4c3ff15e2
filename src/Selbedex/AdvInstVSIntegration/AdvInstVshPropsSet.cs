namespace Selbedex.AdvInstVSIntegration
{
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
