namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    /// <summary>
    /// Build types the project supports; the values are those of AdvInstConsts.SupportedBuildTypes.
    /// </summary>
    public enum BuildTypes
    {
        MSI_TYPE = AdvInstConsts.MSIBUILDTYPE,
        EXE_TYPE = 1,
        UWPAPPX_TYPE = AdvInstConsts.UWPBUILDTYPE
    }

    /// <summary>
    /// Answers of UiNotificationHelper.AskYesOrNo (the message box result codes).
    /// </summary>
    public static class ViewDialogResult
    {
        public const int Yes = 6;
        public const int No = 7;
    }
}
