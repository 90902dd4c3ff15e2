namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.Dialogs
{
    /// <summary>
    /// Base of the editor's dialogs: a dialog window in the Visual Studio theme.
    /// </summary>
    public class DialogWindow : Microsoft.VisualStudio.PlatformUI.DialogWindow
    {
    }
}
