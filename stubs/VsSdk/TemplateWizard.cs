// Stand-in: the template wizard contract of Visual Studio (Microsoft.VisualStudio.TemplateWizard),
// whose package no registry serves here. Only the members the UWP template wizard uses.
using System;
using System.Collections.Generic;
using EnvDTE;

namespace Microsoft.VisualStudio.TemplateWizard
{
    public enum WizardRunKind
    {
        AsNewItem = 1,
        AsNewProject = 2,
        AsMultiProject = 3
    }

    public interface IWizard
    {
        void BeforeOpeningFile(ProjectItem projectItem);

        void ProjectFinishedGenerating(EnvDTE.Project project);

        void ProjectItemFinishedGenerating(ProjectItem projectItem);

        void RunFinished();

        void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams);

        bool ShouldAddProjectItem(string filePath);
    }

    /// <summary>
    /// Thrown by a wizard when the user cancels: the template is not created.
    /// </summary>
    public class WizardCancelledException : Exception
    {
    }

    /// <summary>
    /// Thrown by a wizard to go back to the New Project dialog.
    /// </summary>
    public class WizardBackoutException : Exception
    {
    }
}
