using EnvDTE80;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Globalization;
using System;
using System.Diagnostics;
using Selbedex.ProjectEditor;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using System.ComponentModel.Design;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using System.Threading;
using System.Threading.Tasks;

namespace Selbedex.AdvInstVSIntegration
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell.
    /// </summary>
    [ProvideAutoLoad(VSConstants.UICONTEXT.SolutionExists_string, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideAutoLoad(VSConstants.UICONTEXT.NoSolution_string, PackageAutoLoadFlags.BackgroundLoad)]
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    // Command menu resource. Package provides its menu definitions in a .ctmenu file.
    // The resource id must be 1000 to match the ids in the ctc file.
    [ProvideMenuResource(1000, 1)]
    [ProvideProjectFactory(typeof(AdvInstProjectFactory), "Advanced Installer", "Advanced Installer Project (*.aiproj);*.aiproj", "aiproj", "aiproj", @"Templates\Projects\AIBaseProject",
        LanguageVsTemplate = "AIProject",
        NewProjectRequireNewFolderVsTemplate = false),
        ]
    // aiproj property pages
    [ProvideObjectAttribute(typeof(AdvInstGeneralPropertyPage))]
    [ProvideObjectAttribute(typeof(AdvInstDebugPropertyPage))]
    [ProvideBindingPath(SubPath = "")]
    [ProvideEditorExtension(typeof(EditorFactory), ".aip", 100)]
    [ProvideEditorLogicalView(typeof(EditorFactory), VSConstants.LOGVIEWID.Designer_string)]
    [ProvideEditorLogicalView(typeof(EditorFactory), VSConstants.LOGVIEWID.Code_string)]
    [ProvideEditorLogicalView(typeof(EditorFactory), VSConstants.LOGVIEWID.TextView_string)]
    [ProvideProjectItemAttribute(typeof(AdvInstProjectFactory), "Advanced Installer Project Items", @"Templates\ProjectItems\AIBaseProject", 500)]
    [ProvideOptionPage(typeof(AdvInstOptionsPage), "Advanced Installer Extension", "General", 0, 0, true)]
    
    [InstalledProductRegistration("#110", "#112", "23.3", IconResourceID = 400)]
    [Guid("634d2762-4905-4843-b74c-649d410524f9")]
    public sealed class AdvInstVSIntegrationPackage : ProjectPackage
    {
        #region static methods

        public static AIPathFromRegistry.AdvinstState AdvinstSolutionState = AIPathFromRegistry.AdvinstState.NotInstalled;

        #endregion

        #region fileds

        private AdvInstConvertCmd mConvertCmd;

        // Created on first use and kept for the package's lifetime.
        private IVsOutputWindowPane mAiOutputWindowPane;
        #endregion

        #region AI project construction and initialization

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public AdvInstVSIntegrationPackage()
        {
            // The service is added in the constructor so it can be offered before initialization;
            // its object is built only on the first request.
            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));

            // register SAdvInstImporter service
            ((IServiceContainer)(this)).AddService(
                typeof(SAdvInstImporter), CreateAdvInstServices);
        }

        protected override async System.Threading.Tasks.Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            // The logger and the DTE service need the UI thread, so the switch comes before any of
            // them.
            await this.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
            AdvInstLogger.Initialize((DTE2)GetService(typeof(EnvDTE.DTE)), this.ToString());
            AdvInstLogger.Info(string.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this.ToString()));

            // The solution listener is added before base initialization, so the base class sees it
            // when it sets up its listeners.
            SolutionListeners.Add(new AdvInstSolutionLoadListener(this));

            await base.InitializeAsync(cancellationToken, progress);

            // AI project
            RegisterProjectFactory(new AdvInstProjectFactory(this));

            // editor
            RegisterEditorFactory(new EditorFactory(this));

            mConvertCmd = new AdvInstConvertCmd(this);

            AdvInstLogger.Info(string.Format(CultureInfo.CurrentCulture, "Exit Initialize() of: {0}", this.ToString()));

        }

        #endregion

        #region Services creation

        // Service callback; answers only SAdvInstImporter and returns null for any other type.
        private object CreateAdvInstServices(IServiceContainer container, Type serviceType)
        {
            if (typeof(SAdvInstImporter) == serviceType)
            {
                return new AdvInstImporter(this);
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region properties and methods

        public override string ProductUserContext
        {
            get
            {
                return "AIBaseProj";
            }
        }

        public string OptionsProjectLanguage
        {
            get
            {
                // Throws if the dialog page cannot be cast to the options page type.
                return (GetDialogPage(typeof(AdvInstOptionsPage)) as AdvInstOptionsPage).AiProjectLanguage;
            }
        }

        private IVsOutputWindowPane AiOutputWindowPane
        {
            get
            {
                // The pane is created once; when the output window service is missing, null is
                // returned and the next call tries again.
                if (mAiOutputWindowPane == null)
                {
                    IVsOutputWindow outWindow = GetService(typeof(SVsOutputWindow)) as IVsOutputWindow;
                    if (outWindow != null)
                    {
                        Guid guidAiPane = new Guid("daa45c04-efb6-4e5a-a705-23a33d40537d");
                        // The fixed GUID lets this call and GetPane find the same pane; the flags
                        // make it visible and keep it from being cleared after a solution build.
                        outWindow.CreatePane(
                            ref guidAiPane,
                            "Advanced Installer",
                            1,
                            0);

                        outWindow.GetPane(ref guidAiPane, out mAiOutputWindowPane);
                    }
                }
                return mAiOutputWindowPane;
            }
        }

        // Shows the pane and writes the text as given, with no newline added; it does nothing when
        // there is no pane.
        public void WriteToOutput(string message)
        {
            var pane = AiOutputWindowPane;
            pane?.Activate();
            pane?.OutputStringThreadSafe(message);
        }
        #endregion
    }
}
