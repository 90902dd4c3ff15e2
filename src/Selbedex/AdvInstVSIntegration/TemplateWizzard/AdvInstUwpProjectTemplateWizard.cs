/*
 * A Visual Studio project-template wizard. When the run starts it shows a modal dialog owned by
 * the IDE main window and acts on the dialog's three-way result. OK copies the chosen import path
 * into the template replacements. A false or null result throws, which stops project creation. The
 * other IWizard hooks do nothing, and every project item is added.
 */
using EnvDTE;
using Microsoft.Internal.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.TemplateWizard;
using System.Collections.Generic;

namespace Selbedex.AdvInstVSIntegration.TemplateWizzard
{
    public class AdvInstUwpProjectTemplateWizard : IWizard
    {
        public void BeforeOpeningFile(ProjectItem projectItem)
        {}

        public void ProjectFinishedGenerating(Project project)
        {}

        public void ProjectItemFinishedGenerating(ProjectItem projectItem)
        {}

        public void RunFinished()
        {}

        public void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams)
        {
            // The DTE main-window handle becomes the dialog owner, so the dialog stays modal over
            // the IDE.
            var mainHwnd = (System.IntPtr)((EnvDTE._DTE)automationObject as DTE).MainWindow.HWnd;
            var wizardDialog = new AdvInstUwpProjectTemplateWizardDlg();
            WindowHelper.ShowModal(wizardDialog, mainHwnd);

            // DialogResult is a nullable bool, so the checks below cover true, false and null.
            var dialogResult = wizardDialog.DialogResult;
            if(dialogResult == true)
            {
                // Receives an empty string when the user chose a new project rather than an
                // import.
                replacementsDictionary["$importpath$"] = wizardDialog.ImportPath;
            }
            else if (dialogResult == false)
            {
                throw new WizardCancelledException();
            }
            else
            {
                throw new WizardBackoutException();
            }
        }

        public bool ShouldAddProjectItem(string filePath)
        {
            return true;
        }
    }
}
