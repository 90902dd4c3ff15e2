/*
 * Links a project file in the solution tree to an engine-backed project object (AdvinstProject)
 * and keeps the two in step. When the owning project node reports the Ready state,
 * UpdateAdvinstState creates the project object, hooks build, save and modify events, and either
 * loads the file or builds it once from a template. Any other state, and disposal, tears that
 * object down again. Solution events for added, removed and renamed projects go to the outputs
 * manager, whose ProjectOutputChanged events come back here to add or trim references to other
 * projects' outputs. Node commands send opening to the external editor, solution configuration or
 * platform switches refresh project outputs, and configuration-property and license calls are
 * forwarded to the parent project node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Advinst.Interop;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Selbedex.AdvInstVSIntegration.ProjectEditor.View;
using Selbedex.AdvInstVSIntegration.Properties;
using Selbedex.AdvInstVSIntegration.VsIntegration;
using Selbedex.AdvInstVSIntegration.VsPackage.Utils;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using VSConstants = Microsoft.VisualStudio.VSConstants;
using OleConstants = Microsoft.VisualStudio.OLE.Interop.Constants;

namespace Selbedex.AdvInstVSIntegration
{
    /// <summary>
    /// Acts both as a hierarchy node and as the data provider used by the editor and the reference
    /// code. The constructor registers for project state changes, solution events and file changes,
    /// and Dispose removes each of those registrations.
    /// </summary>
    public sealed class AdvInstProjectFileNode : FileNode, IVsFileChangeEvents, IAiReferencedOutputsProvider,
        IVsSolutionEvents3, IVsSolutionEvents2, IVsSolutionEvents, IVsSolutionEvents4, IVsSolutionLoadEvents,
        IAdvinstDataProvider
    {
        /// <summary>
        /// Format for the message written after an import into the file; {0} receives the file's
        /// Url.
        /// </summary>
        private const string IMPORTAIPOUTPUTMSGFORMATED = "Visual Studio Solution Import process is completed into AIP file \"{0}\".\n";
        /// <summary>
        /// Format used by PostExecuteClear; {0} receives the file's Url.
        /// </summary>
        private const string REQUESTCREATEAIPFORMATED = "Request to make AIP file \"{0}\" empty is completed.\n";
        /// <summary>
        /// Passed to UpdateAdvinstState from Dispose; because it is not Ready, it selects the
        /// teardown branch.
        /// </summary>
        private const AIPathFromRegistry.AdvinstState kDisposedState = AIPathFromRegistry.AdvinstState.NotInstalled;
        /// <summary>
        /// Command id in the package's command set that both ExecCommandOnNode and
        /// QueryStatusOnNode compare against for the edit-in-external-tool command.
        /// </summary>
        private const uint kCmdIdEditInAi = 0x103;
        private OAAdvInstProjectFileItem mAutomationObject;
        /// <summary>
        /// The CommandEvents objects are kept in fields so that Unregister can detach handlers from
        /// the same objects that Register attached them to.
        /// </summary>
        private CommandEvents mSolutionCfgChanged;
        private CommandEvents mSolutionPlatformChanged;
        /// <summary>
        /// Set by OnEditorOpen and cleared by OnEditorClosing. While it is non-null, FilesChanged
        /// skips reloading, and IsModified and SetConfigProperty write to this pane.
        /// </summary>
        private EditorPane mEditor;
        private AdvinstReferenceContainerNode mAdvinstReferenceContainer;
        private AdvInstProjectOutputsManager mOutputsManager;
        /// <summary>
        /// True between OnBeforeBackgroundSolutionLoadBegins and
        /// OnAfterBackgroundSolutionLoadComplete; during that time OnAfterOpenProject ignores newly
        /// opened projects.
        /// </summary>
        private bool mBackgroundSolutionLoading;
        /// <summary>
        /// Last configuration name seen by OnSolutionCfgChanged. It starts as null, so the first
        /// non-null value always counts as a change.
        /// </summary>
        private string mCurrentConfiguration;
        /// <summary>
        /// Last platform name seen by OnSolutionPlatformChanged. Like the configuration field, it
        /// starts as null.
        /// </summary>
        private string mCurrentPlatform;
        /// <summary>
        /// Cookie from AdviseSolutionEvents, needed to unadvise in Dispose.
        /// </summary>
        private uint mSolutionEventsCookie;
        /// <summary>
        /// Cookie from AdviseFileChange, needed by Dispose to stop the file watch.
        /// </summary>
        private uint mFileChangeCookie;

        private bool IsAipFile
        {
            // Lower-casing the extension makes the test case-insensitive: "Setup.AIP" gives ".aip"
            // and counts as an .aip file.
            get { return Path.GetExtension(FileName).ToLower() == ".aip"; }
        }

        public DTE Dte { get; private set; }

        /// <summary>
        /// The node joins its project here: the outputs manager and the reference container, the
        /// DTE configuration and platform events, the file watch, the build action, the engine
        /// state of the project and the solution events.
        /// </summary>
        public AdvInstProjectFileNode(ProjectNode aRoot, ProjectElement aElement)
            : base(aRoot, aElement)
        {
            // The root must be an AdvInstProjectNode; any other type throws an
            // InvalidCastException here.
            var rootNode = (AdvInstProjectNode)aRoot;
            mAdvinstReferenceContainer = (AdvinstReferenceContainerNode)rootNode.GetReferenceContainer();
            Dte = GetService(typeof(DTE)) as DTE;
            Solution = GetService(typeof(SVsSolution)) as IVsSolution;
            // The outputs manager must exist before UpdateAdvinstState runs, because
            // InitAdvinstProjectObject hands it to the new AdvinstProjectExtender.
            mOutputsManager = new AdvInstProjectOutputsManager(Url, rootNode.Site, this);
            mOutputsManager.ProjectOutputChanged += ProjectOutputChangeEventHandler;

            // Only fetches the command event sources; handlers are attached later, when the state
            // becomes Ready.
            InitConfigPlatformEvents(Dte);
            InitChangeFileEventsListener();
            SetBuildAction();

            // Subscribing first and then checking the current state means a project that is
            // already Ready gets set up now, since no change event will arrive for a state it is
            // already in.
            rootNode.AdvinstStateChanging += OnStateChanging;
            if (rootNode.AdvinstCurrentState == AIPathFromRegistry.AdvinstState.Ready)
            {
                UpdateAdvinstState(rootNode.AdvinstCurrentState);
            }
            // The node advises itself as the solution-events sink; the cookie is kept for Dispose.
            Solution.AdviseSolutionEvents(this, out mSolutionEventsCookie);
        }

        /// <summary>
        /// Before the engine leaves Ready, the project is saved unless read-only, so edits are
        /// written before UpdateAdvinstState destroys the project object. Save errors are only
        /// logged, so the state update still runs.
        /// </summary>
        private void OnStateChanging(object sender, StateChangedEventArgs e)
        {
            if (e.NewValue != AIPathFromRegistry.AdvinstState.Ready)
            {
                try
                {
                    if (!AdvinstProject.IsReadOnly)
                    {
                        AdvinstProject.Save();
                    }
                }
                catch (Exception ex)
                {
                    AdvInstLogger.Error(String.Format("Unable to save file {0} advinst state changing {1}", Url, ProjectMgr.Url), ex);
                }
            }
            UpdateAdvinstState(e.NewValue);
        }

        /// <summary>
        /// Forces the item's BuildAction property to Compile. It writes only when the value differs
        /// and does nothing when the automation object is not a ProjectItem.
        /// </summary>
        private void SetBuildAction()
        {
            var projItem = GetAutomationObject() as ProjectItem;
            if (projItem == null) return;

            var buildAction = projItem.Properties.Item("BuildAction");
            if (BuildAction.Compile != (BuildAction)buildAction.Value)
            {
                buildAction.Value = BuildAction.Compile;
            }
        }

        /// <summary>
        /// Runs once, on the first Ready state of a project created from a template. Each branch
        /// may save and change the license type, import content or reset builds, and the final
        /// Save(Url) runs in every case.
        /// </summary>
        private void CreateFromTemplate(AdvInstProjectNode aRootNode)
        {
            // In express mode the file is saved first, then its type is set to Professional.
            // Because of this, the appx branch below does not switch the type to UWP.
            if (AdvinstLicenseUtil.RunsExpressMode)
            {
                AdvinstProject.Save(Url);
                AdvinstProject.Type = AdvinstProjectLicenseType.ADVINST_LICENSE_TYPE_PROFESSIONAL;
            }

            // The importer comes from the package's service provider. When it is null, or it does
            // not ask for a new project, the appx check runs instead.
            var importer = ((IServiceProvider)aRootNode.Package).GetService(typeof(SAdvInstImporter)) as IAdvInstImporter;
            if (importer != null && importer.IsCreateNewAdvInstProj())
            {
                AdvinstProject.Save(Url);
                aRootNode.ProjectAutoImported = true;
                if (importer.IsWix())
                {
                    // For WiX the current-file string can hold several paths separated by '#'. For
                    // example, "a.wxs#b.wxs" becomes two entries.
                    AdvinstProject.ImportWix(importer.GetCurrentFile().Split('#'));
                }
                else
                {
                    AdvinstProject.ImportFromFile(importer.GetCurrentFile());
                }
                PostExecuteImport(null);
            }
            else if (aRootNode.GetProjectProperty("OutputType", false) == "appx")
            {
                var lproj = new AdvinstCoreClass();
                var ltype = AdvinstLicenseUtil.GetProjectTypeFromString(lproj.LicenseInfo.Type);

                if (AdvinstProject.Type != AdvinstProjectLicenseType.ADVINST_LICENSE_TYPE_PROFESSIONAL)
                {
                    AdvinstProject.Save(Url);
                    AdvinstProject.Type = AdvinstProjectLicenseType.ADVINST_LICENSE_TYPE_UWP_APPX_PACKAGE;
                }

                // If ImportPath is set, the UWP project is imported relative to the folder holding
                // this file. Otherwise every existing build is deleted and a single UWP appx build
                // named "BuildUwpAppX" is added.
                var projectPath = aRootNode.GetProjectProperty("ImportPath", false);
                if (!String.IsNullOrEmpty(projectPath))
                {
                    AdvinstProject.ImportUwpAppx(projectPath, Path.GetDirectoryName(Url));
                }
                else
                {
                    foreach (IAdvinstBuild build in AdvinstProject.ProjectObject.Builds)
                    {
                        AdvinstProject.DeleteBuild(build.Name);
                    }
                    AdvinstProject.AddBuild("BuildUwpAppX", (int)ESetupType.ST_UWP_APPX);
                }
            }

            AdvinstProject.Save(Url);
        }

        /// <summary>
        /// Both command-group GUIDs are formatted with "B", which gives the braced form, for
        /// example "{xxxxxxxx-...}", because DTE's get_CommandEvents takes the GUID as a string.
        /// </summary>
        private void InitConfigPlatformEvents(DTE aDte)
        {
            var cmdGroupGuidStr = typeof(VSConstants.VSStd97CmdID).GUID.ToString("B");
            var cmdGroupGuidStr2K = typeof(VSConstants.VSStd2KCmdID).GUID.ToString("B");
            mSolutionCfgChanged = aDte.Events.get_CommandEvents(cmdGroupGuidStr, (int)VSConstants.VSStd97CmdID.SolutionCfg);
            mSolutionPlatformChanged = aDte.Events.get_CommandEvents(cmdGroupGuidStr2K, (int)VSConstants.VSStd2KCmdID.SolutionPlatform);
        }

        private void RegisterAdvinstConfigPlatformEvents()
        {
            mSolutionPlatformChanged.AfterExecute += OnSolutionPlatformChanged;
            mSolutionCfgChanged.AfterExecute += OnSolutionCfgChanged;
        }

        private void UnregisterAdvinstConfigPlatformEvents()
        {
            mSolutionPlatformChanged.AfterExecute -= OnSolutionPlatformChanged;
            mSolutionCfgChanged.AfterExecute -= OnSolutionCfgChanged;
        }

        private void InitChangeFileEventsListener()
        {
            var fileChangeService = GetService(typeof(IVsFileChangeEx)) as IVsFileChangeEx;
            if (fileChangeService != null)
            {
                // Only timestamp changes are watched, so a rewrite of the file on disk triggers
                // FilesChanged. The cookie is kept, so Dispose removes this advise.
                fileChangeService.AdviseFileChange(Url, (uint)_VSFILECHANGEFLAGS.VSFILECHG_Time, this, out mFileChangeCookie);
            }
        }

        /// <summary>
        /// Callback for an OleServiceProvider. It answers requests for ProjectItem with this node's
        /// automation object and returns null for every other service type.
        /// </summary>
        internal OleServiceProvider.ServiceCreatorCallback ServiceCreator
        {
            get { return new OleServiceProvider.ServiceCreatorCallback(CreateServices); }
        }

        private object CreateServices(Type serviceType)
        {
            object service = null;
            if (typeof(ProjectItem) == serviceType)
            {
                service = GetAutomationObject();
            }
            return service;
        }

        /// <summary>
        /// Writes the import-completed message, with this file's Url, to the project node's output.
        /// </summary>
        private void PostExecuteImport(List<string> aOutputList)
        {
            WriteToOutput(String.Format(IMPORTAIPOUTPUTMSGFORMATED, Url));
        }

        /// <summary>
        /// Writes the empty-request-completed message for this file to the output.
        /// </summary>
        private void PostExecuteClear()
        {
            WriteToOutput(String.Format(REQUESTCREATEAIPFORMATED, Url));
        }

        private void WriteToOutput(String message)
        {
            ((AdvInstProjectNode)ProjectMgr).WriteToOutput(message);
        }

        /// <summary>
        /// Saves unless the project is read-only. Any exception is logged and shown to the user as
        /// a warning, not rethrown, so callers such as ExecCommandOnNode still go on to open the
        /// external editor.
        /// </summary>
        private void SaveSafe()
        {
            try
            {
                if (!AdvinstProject.IsReadOnly)
                {
                    AdvinstProject.Save();
                }
            }
            catch (Exception ex)
            {
                AdvInstLogger.Error(ex);
                UiNotificationHelper.ShowWarning(ProjectMgr.Site, AppResources.ErrSaveChanges);
            }
        }

        /// <summary>
        /// Called when an editor pane opens this file; from then on, modified-state changes are
        /// sent to that pane.
        /// </summary>
        public void OnEditorOpen(EditorPane aEditor)
        {
            mEditor = aEditor;
        }

        /// <summary>
        /// Once the pane is gone, FilesChanged can reload the project from disk again.
        /// </summary>
        public void OnEditorClosing()
        {
            mEditor = null;
        }

        /// <summary>
        /// Every state of the node, open or closed, uses the same package icon handle.
        /// </summary>
        public override object GetIconHandle(bool open)
        {
            return AppResources.Package.Handle;
        }

        /// <summary>
        /// Reports success after Save As without calling the base class.
        /// </summary>
        protected override int AfterSaveItemAs(IntPtr docData, string newFilePath)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Created on first request and then reused. SetBuildAction and CreateServices both go
        /// through this method.
        /// </summary>
        public override object GetAutomationObject()
        {
            if (mAutomationObject == null)
            {
                mAutomationObject = new OAAdvInstProjectFileItem(ProjectMgr.GetAutomationObject() as Microsoft.VisualStudio.Project.Automation.OAProject, this);
            }

            return mAutomationObject;
        }

        /// <summary>
        /// The three branches below all save first, but only when the engine is Ready, and then
        /// open the file in the external editor. The Open and double-click branches apply only to
        /// .aip files that are not MSI packages, while the project object is loaded. Everything
        /// else goes to the base class.
        /// </summary>
        protected override int ExecCommandOnNode(Guid cmdGroup, uint cmd, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            // A missing or closed project manager makes every command unsupported, before any
            // state is read.
            if (ProjectMgr == null || ProjectMgr.IsClosed)
            {
                return (int)OleConstants.OLECMDERR_E_NOTSUPPORTED;
            }
            // The parent is cast with as, so a parent of another type only skips the pre-save; the
            // external editor still opens.
            var advinstNode = (Parent as AdvInstProjectNode);
            if (cmdGroup == GuidList.GuidAdvInstVSCmdSet && cmd == kCmdIdEditInAi)
            {
                if (advinstNode != null && advinstNode.AdvinstCurrentState == AIPathFromRegistry.AdvinstState.Ready)
                {
                    SaveSafe();
                }
                AiUtils.EditInAI(Url);
                return VSConstants.S_OK;
            }

            // The null check on AdvinstProject comes before ProjectObject is read. This branch
            // therefore applies only while the project object exists, which is while the state is
            // Ready.
            if (cmdGroup == VsMenus.GuidStandardCommandSet97 && cmd == (uint)VSConstants.VSStd97CmdID.Open && IsAipFile && AdvinstProject != null && !AdvinstProject.ProjectObject.IsMsiPackage)
            {
                if (advinstNode != null && advinstNode.AdvinstCurrentState == AIPathFromRegistry.AdvinstState.Ready)
                {
                    SaveSafe();
                }
                AiUtils.EditInAI(Url);
                return VSConstants.S_OK;
            }

            // For an MSI package the double-click falls through to the base handler, not to the
            // external editor.
            if (cmdGroup == VsMenus.GuidVsUIHierarchyWindowCmds && cmd == (uint)VSConstants.VsUIHierarchyWindowCmdIds.UIHWCMDID_DoubleClick && IsAipFile && AdvinstProject != null)
            {
                if (!AdvinstProject.ProjectObject.IsMsiPackage)
                {
                    if (advinstNode != null && advinstNode.AdvinstCurrentState == AIPathFromRegistry.AdvinstState.Ready)
                    {
                        SaveSafe();
                    }
                    AiUtils.EditInAI(Url);
                    return VSConstants.S_OK;
                }
            }

            return base.ExecCommandOnNode(cmdGroup, cmd, nCmdexecopt, pvaIn, pvaOut);
        }

        /// <summary>
        /// Edit-in-external-tool is always enabled. Cut, Delete and View Code are hidden, and Open
        /// is enabled. Open With is hidden for .aip files and enabled for other files. Anything
        /// else goes to the base class.
        /// </summary>
        protected override int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            if (cmdGroup == GuidList.GuidAdvInstVSCmdSet && cmd == kCmdIdEditInAi)
            {
                result |= QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
                return VSConstants.S_OK;
            }

            if (cmdGroup == VsMenus.GuidStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID)cmd)
                {
                    case VSConstants.VSStd97CmdID.Cut:
                    case VSConstants.VSStd97CmdID.Delete:
                        result |= QueryStatusResult.SUPPORTED | QueryStatusResult.INVISIBLE;
                        return VSConstants.S_OK;
                    case VSConstants.VSStd97CmdID.Open:
                        result |= QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
                        return VSConstants.S_OK;
                    case VSConstants.VSStd97CmdID.OpenWith:
                        if (IsAipFile)
                        {
                            result |= QueryStatusResult.SUPPORTED | QueryStatusResult.INVISIBLE;
                        }
                        else
                        {
                            result |= QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
                        }

                        return VSConstants.S_OK;
                    case VSConstants.VSStd97CmdID.ViewCode:
                        result |= QueryStatusResult.SUPPORTED | QueryStatusResult.INVISIBLE;
                        return VSConstants.S_OK;
                }
            }

            return base.QueryStatusOnNode(cmdGroup, cmd, pCmdText, ref result);
        }

        #region IVsFileChangeEvents

        /// <summary>
        /// Only a single file is advised, so directory notifications are not handled.
        /// </summary>
        int IVsFileChangeEvents.DirectoryChanged(string pszDirectory)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Reloads the project when the changed-files batch contains this Url, the project object
        /// exists and no editor pane is open. The LINQ Contains uses the default string comparer,
        /// so the path must match Url exactly, including case.
        /// </summary>
        int IVsFileChangeEvents.FilesChanged(uint cChanges, string[] rgpszFile, uint[] rggrfChange)
        {
            if (AdvinstProject != null && rgpszFile.Contains(Url) && mEditor == null)
            {
                AdvinstProject.LoadFromFile(Url);
            }
            return VSConstants.S_OK;
        }

        #endregion IVsFileChangeEvents

        #region IVsHierarchy

        /// <summary>
        /// The base value takes priority. If the base returns a value for an id that is also
        /// defined in AdvInstVshPropsSet, the ids collide and an exception is thrown. Otherwise the
        /// two custom ids map to the outputs manager or to this node. For example, asking for
        /// OutputsManager when the base returns null yields mOutputsManager. Any other id returns
        /// null.
        /// </summary>
        public override object GetProperty(int propId)
        {
            var val = base.GetProperty(propId);
            var propIdMeta = (AdvInstVshPropsSet)propId;
            if (val != null)
            {
                if (Enum.IsDefined(typeof(AdvInstVshPropsSet), propIdMeta))
                    throw new ApplicationException("PropertyId collision: " + propId.ToString());
                return val;
            }

            //custom composite properties
            switch (propIdMeta)
            {
                case AdvInstVshPropsSet.OutputsManager:
                    return mOutputsManager;
                case AdvInstVshPropsSet.AdvInstProjectNode:
                    return this;
                default:
                    break;
            }

            return val;
        }

        #endregion IVsHierarchy

        /// <summary>
        /// Reverses the constructor's registrations: state event, solution events, then the file
        /// watch. It then passes the not-Ready state to UpdateAdvinstState to detach handlers and
        /// release the project object, and finally calls the base Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ((AdvInstProjectNode)ProjectMgr).AdvinstStateChanging -= OnStateChanging;
            Solution.UnadviseSolutionEvents(mSolutionEventsCookie);
            (GetService(typeof(IVsFileChangeEx)) as IVsFileChangeEx)?.UnadviseFileChange(mFileChangeCookie);
            UpdateAdvinstState(kDisposedState);
            base.Dispose(disposing);
        }

        public AdvInstProjectOutputsManager OutputsManager
        {
            get { return mOutputsManager; }
        }

        #region IReferencedOutputsProvider

        /// <summary>
        /// The query is deferred. It filters the container's references down to project references
        /// when it is enumerated, so it reflects the container at that time, not at the time of the
        /// call.
        /// </summary>
        public IEnumerable<AdvinstProjectReferenceNode> GetReferencedProjects()
        {
            return mAdvinstReferenceContainer.EnumReferences()
                                              .Where(r => r is AdvinstProjectReferenceNode)
                                              .Select(r => (AdvinstProjectReferenceNode)r);
        }
        #endregion IReferencedOutputsProvider

        #region IReferenceOutputsManipulator

        public AdvinstReferenceContainerNode ReferenceContainer
        {
            get { return mAdvinstReferenceContainer; }
        }

        public IVsHierarchy Hierarchy { get { return Parent; } }

        /// <summary>
        /// Events already marked ReferenceHandled are ignored. An added output creates or gets the
        /// project reference and records the output. A removed output trims it, and the reference
        /// itself is removed once no outputs remain. Other reasons take no action here.
        /// </summary>
        private void ProjectOutputChangeEventHandler(object sender, ProjectOutputChangeEventArgs e)
        {
            if (e.ReferenceHandled)
                return;
            switch (e.Reason)
            {
                case ProjectOutputChangeEventArgs.ChangeReason.ProjectOutputAdded:
                    AdvinstProjectReferenceNode reference = mAdvinstReferenceContainer.AddAdvinstReference(e.Project);
                    // Only the primary output carries the CreateShortcut setting onto the
                    // reference.
                    if (e.OutputName == "PrimaryOutput")
                    {
                        reference.CreateShortcut = e.CreateShortcut;
                    }

                    var outputToImport = e.OutputName;

                    // When a Publish Profile is specified it should replace the "PublishOutput" from the project outputs
                    if (!String.IsNullOrEmpty(e.PublishProfile))
                    {
                        reference.RemoveOutputToImport("PublishOutput");
                        // For example, output "PublishOutput" with profile "P1" removes the plain
                        // "PublishOutput" entry and adds "PublishOutput#P1" instead.
                        outputToImport += "#" + e.PublishProfile;
                    }
                    
                    reference.AddOutputToImport(outputToImport);
                    break;
                case ProjectOutputChangeEventArgs.ChangeReason.ProjectOutputRemoved:
                    // If no reference exists for the project, nothing is changed.
                    AdvinstProjectReferenceNode reference2Remove = mAdvinstReferenceContainer.FindAdvinstReference(e.Project);
                    if (reference2Remove != null)
                    {
                        reference2Remove.RemoveOutputToImport(e.OutputName);
                        if (!reference2Remove.HasOutputsToImport())
                        {
                            // The reference is removed through its VSLangProj automation object,
                            // which removes it from the project.
                            VSLangProj.Reference vsReference = reference2Remove.Object as VSLangProj.Reference;
                            System.Diagnostics.Trace.TraceInformation(string.Format("{0}: ProjectOutputChangeEventHandler. Removing reference: {1}", ToString(), vsReference.Name));
                            vsReference.Remove();
                        }
                    }
                    break;
                case ProjectOutputChangeEventArgs.ChangeReason.ProjectRemoved:
                case ProjectOutputChangeEventArgs.ChangeReason.ProjectAdded:
                case ProjectOutputChangeEventArgs.ChangeReason.ProjectRenamed:
                case ProjectOutputChangeEventArgs.ChangeReason.ProjectsBuild:
                default:
                    break;
            }
        }

        #endregion IReferenceOutputsManipulator

        #region IVsSolutionEvents3 IVsSolutionEvents2 IVsSolutionEvents

        /// <summary>
        /// Obtained in the constructor. It is used to advise solution events there and to unadvise
        /// them in Dispose.
        /// </summary>
        public IVsSolution Solution { get; private set; }

        #region IVsSolutionEvents3

        public int OnAfterClosingChildren(IVsHierarchy pHierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        #endregion IVsSolutionEvents3

        #region IVsSolutionEvents2

        /// <summary>
        /// Returns S_FALSE for projects opened with the solution rather than added (fAdded is 0)
        /// and for projects opened during background loading. Otherwise it resolves the DTE
        /// project, where a failing HRESULT throws, skips the miscellaneous-files project, and
        /// reports ProjectAdded to the outputs manager with an empty output name.
        /// </summary>
        public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
        {
            if (fAdded == 0)
            {
                return VSConstants.S_FALSE;
            }

            if (mBackgroundSolutionLoading)
                return VSConstants.S_FALSE;

            Project project;
            ErrorHandler.ThrowOnFailure(AdvInstAutomationUtil.GetProjectFromIVsHierarchy(pHierarchy, out project));

            if (project != null && project.Kind != EnvDTE.Constants.vsProjectKindMisc)
            {
                mOutputsManager.NotifyProjectChanged(this, new ProjectOutputChangeEventArgs()
                {
                    Project = project,
                    Reason = ProjectOutputChangeEventArgs.ChangeReason.ProjectAdded,
                    OutputName = string.Empty
                });
            }

            return VSConstants.S_OK;
        }

        public int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
        {
            return VSConstants.E_NOTIMPL;
        }

        #region Future Overrides

        public int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
        {
            Project project;
            ErrorHandler.ThrowOnFailure(AdvInstAutomationUtil.GetProjectFromIVsHierarchy(pRealHierarchy, out project));
            return VSConstants.S_OK;
        }

        #endregion Future Overrides

        #endregion IVsSolutionEvents2

        #region IVsSolutionEvents

        public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int OnAfterCloseSolution(object pUnkReserved)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int OnBeforeOpeningChildren(IVsHierarchy pHierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int OnAfterMergeSolution(object pUnkReserved)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int OnBeforeClosingChildren(IVsHierarchy pHierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int OnBeforeCloseSolution(object pUnkReserved)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Reacts only when a project is being removed from the solution (fRemoved non-zero). A
        /// project that merely closes with the solution returns S_FALSE. Removal is reported to the
        /// outputs manager as ProjectRemoved.
        /// </summary>
        public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
        {
            if (fRemoved == 0)
            {
                return VSConstants.S_FALSE;
            }

            Project project;
            ErrorHandler.ThrowOnFailure(AdvInstAutomationUtil.GetProjectFromIVsHierarchy(pHierarchy, out project));

            if (project != null)
            {
                mOutputsManager.NotifyProjectChanged(this, new ProjectOutputChangeEventArgs()
                {
                    Project = project,
                    Reason = ProjectOutputChangeEventArgs.ChangeReason.ProjectRemoved,
                    OutputName = string.Empty
                });
            }

            return VSConstants.S_OK;
        }

        public int OnAfterOpeningChildren(IVsHierarchy pHierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        #endregion IVsSolutionEvents

        #region IVsSolutionEvents4

        public int OnAfterAsynchOpenProject(IVsHierarchy pHierarchy, int fAdded)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int OnAfterChangeProjectParent(IVsHierarchy pHierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// A renamed project is reported to the outputs manager as ProjectRenamed. A failure to
        /// resolve the project throws.
        /// </summary>
        public int OnAfterRenameProject(IVsHierarchy pHierarchy)
        {
            Project project;
            ErrorHandler.ThrowOnFailure(AdvInstAutomationUtil.GetProjectFromIVsHierarchy(pHierarchy, out project));

            if (project != null)
            {
                mOutputsManager.NotifyProjectChanged(this, new ProjectOutputChangeEventArgs()
                {
                    Project = project,
                    Reason = ProjectOutputChangeEventArgs.ChangeReason.ProjectRenamed,
                    OutputName = string.Empty
                });
            }

            return VSConstants.S_OK;
        }

        public int OnQueryChangeProjectParent(IVsHierarchy pHierarchy, IVsHierarchy pNewParentHier, ref int pfCancel)
        {
            return VSConstants.E_NOTIMPL;
        }

        #endregion IVsSolutionEvents4

        #endregion IVsSolutionEvents3 IVsSolutionEvents2 IVsSolutionEvents

        #region IVsSolutionLoadEvents

        /// <summary>
        /// Ends the background-loading window, so projects added after this point reach the outputs
        /// manager again.
        /// </summary>
        int IVsSolutionLoadEvents.OnAfterBackgroundSolutionLoadComplete()
        {
            mBackgroundSolutionLoading = false;
            return VSConstants.S_OK;
        }

        int IVsSolutionLoadEvents.OnAfterLoadProjectBatch(bool fIsBackgroundIdleBatch)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Starts the background-loading window, during which OnAfterOpenProject skips projects.
        /// </summary>
        int IVsSolutionLoadEvents.OnBeforeBackgroundSolutionLoadBegins()
        {
            mBackgroundSolutionLoading = true;
            return VSConstants.S_OK;
        }

        int IVsSolutionLoadEvents.OnBeforeLoadProjectBatch(bool fIsBackgroundIdleBatch)
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsSolutionLoadEvents.OnBeforeOpenSolution(string pszSolutionFilename)
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsSolutionLoadEvents.OnQueryBackgroundLoadProjectBatch(out bool pfShouldDelayLoadToNextIdle)
        {
            // The out value must be assigned before returning; false asks for no delay.
            pfShouldDelayLoadToNextIdle = false;
            return VSConstants.E_NOTIMPL;
        }

        #endregion IVsSolutionLoadEvents

        #region IAdvinstDataProvider

        /// <summary>
        /// Handlers are attached directly to the parent project node's event, so subscribers
        /// receive its state changes. The parent must be an AdvInstProjectNode, or the as-cast
        /// gives null.
        /// </summary>
        public event AdvinstStateEventHandler AdvinstStateChanging
        {
            add { (Parent as AdvInstProjectNode).AdvinstStateChanging += value; }
            remove { (Parent as AdvInstProjectNode).AdvinstStateChanging -= value; }
        }

        public event AdvinstStateEventHandler AdvinstStateChanged
        {
            add { (Parent as AdvInstProjectNode).AdvinstStateChanged += value; }
            remove { (Parent as AdvInstProjectNode).AdvinstStateChanged -= value; }
        }

        /// <summary>
        /// Reads the parent node's current state. This is the value OnStateChanging reacts to and
        /// HasFloatingLicenseAcquired checks.
        /// </summary>
        public AIPathFromRegistry.AdvinstState AdvinstState
        {
            get { return (Parent as AdvInstProjectNode).AdvinstCurrentState; }
        }

        /// <summary>
        /// Uses the two-call GetCfgs pattern: the first call with a null array returns the count,
        /// and the second fills an array of that size. Configuration names are compared
        /// case-insensitively, so "release" matches "Release". A null or empty name matches every
        /// configuration. The first matching configuration with a non-empty value wins, and an
        /// empty string is returned if none has one.
        /// </summary>
        public string GetConfigProperty(string aConfigName, string aPropName)
        {
            IVsCfgProvider cfgProvider = null;
            if ((Parent as AdvInstProjectNode).GetCfgProvider(out cfgProvider) != VSConstants.S_OK)
            {
                throw new Exception("The project does not have a configuration provider");
            }

            uint[] cfgCount = new uint[1];
            cfgProvider.GetCfgs(0, null, cfgCount, null);

            IVsCfg[] cfgArray = new IVsCfg[cfgCount[0]];
            cfgProvider.GetCfgs(0, cfgArray, null, null);

            foreach (IVsCfg vsCfg in cfgArray)
            {
                var cfg = vsCfg as ProjectConfig;
                if (cfg != null)
                {
                    if (String.IsNullOrEmpty(aConfigName) || String.Compare(cfg.ConfigName, aConfigName, true) == 0)
                    {
                        var val = cfg.GetConfigurationProperty(aPropName, false);
                        if (!String.IsNullOrEmpty(val))
                        {
                            return val;
                        }
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Same enumeration as GetConfigProperty, but the value is written to every matching
        /// configuration, or to all of them when the name is null or empty. The editor is marked
        /// modified after each write.
        /// </summary>
        public void SetConfigProperty(string aConfigName, string aPropName, string aPropValue)
        {
            IVsCfgProvider cfgProvider = null;
            if ((Parent as AdvInstProjectNode).GetCfgProvider(out cfgProvider) != VSConstants.S_OK)
            {
                throw new Exception("The project does not have a configuration provider");
            }

            uint[] cfgCount = new uint[1];
            cfgProvider.GetCfgs(0, null, cfgCount, null);

            IVsCfg[] cfgArray = new IVsCfg[cfgCount[0]];
            cfgProvider.GetCfgs(0, cfgArray, null, null);

            foreach (IVsCfg vsCfg in cfgArray)
            {
                var cfg = vsCfg as ProjectConfig;
                if (cfg != null)
                {
                    if (String.IsNullOrEmpty(aConfigName) || String.Compare(cfg.ConfigName, aConfigName, true) == 0)
                    {
                       cfg.SetConfigurationProperty(aPropName, aPropValue);
                       mEditor.Modified = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs a full garbage collection and then delegates the release to the parent project
        /// node.
        /// </summary>
        public void ReleaseLicense()
        {
            GC.Collect();
            (Parent as AdvInstProjectNode).ReleaseLicense();
        }

        public void AcquireLicense()
        {
            (Parent as AdvInstProjectNode).AcquireLicense();
        }

        /// <summary>
        /// True only when the global state from AIPathFromRegistry.GetAdvinstState is
        /// FloatingLicense and, at the same time, this project's state is Ready.
        /// </summary>
        public bool HasFloatingLicenseAcquired
        {
            get
            {
                return (AIPathFromRegistry.GetAdvinstState() == AIPathFromRegistry.AdvinstState.FloatingLicense) &&
                       (AdvinstState == AIPathFromRegistry.AdvinstState.Ready);
            }
        }

        /// <summary>
        /// Null except while the state is Ready. It is set in InitAdvinstProjectObject and cleared
        /// in DestroyAdvinstProjectObject, which is why FilesChanged, ReloadData and
        /// ExecCommandOnNode test it for null.
        /// </summary>
        public AdvinstProjectExtender AdvinstProject
        {
            get; private set;
        }

        /// <summary>
        /// The setter does nothing when no editor pane is open; the getter reads the pane's own
        /// flag.
        /// </summary>
        public bool IsModified
        {
            get { return mEditor.Modified; }
            set
            {
                if (mEditor != null)
                {
                    mEditor.Modified = value;
                }
            }
        }

        /// <summary>
        /// Reloads from this node's Url; it has no effect while the project object does not exist.
        /// </summary>
        public void ReloadData()
        {
            if (AdvinstProject != null)
            {
                AdvinstProject.LoadFromFile(Url);
            }
        }
        #endregion IAdvinstDataProvider

        /// <summary>
        /// On Ready, it attaches the configuration and platform handlers and creates the project
        /// object, then either builds from the template once or loads the file. On any other state,
        /// it detaches the handlers and destroys the object.
        /// </summary>
        private void UpdateAdvinstState(AIPathFromRegistry.AdvinstState aState)
        {
            var connected = aState == AIPathFromRegistry.AdvinstState.Ready;
            var rootNode = (AdvInstProjectNode)ProjectMgr;
            if (connected)
            {
                var projectFile = Url;
                RegisterAdvinstConfigPlatformEvents();
                InitAdvinstProjectObject(rootNode);
                // true.ToString() is "True" and the comparison is exact, so only that spelling of
                // the property selects the template path.
                if (rootNode.GetProjectProperty("LoadFromTemplate") == true.ToString())
                {
                    CreateFromTemplate(rootNode);
                    // Clearing the flag and then saving the project file makes the template path
                    // run only on the first load.
                    rootNode.SetProjectProperty("LoadFromTemplate", null);
                    // The root node is told about the new build list, because CreateFromTemplate
                    // may have added or removed builds.
                    rootNode.OnUpdatedBuilds(AdvinstProject, new BuildsEventArgs(AdvinstProject.ProjectObject.Builds, AdvinstProject.ProjectObject));
                    rootNode.Save(rootNode.ProjectFilePath, 1, 0);
                    return;
                }
                // first time, try load from project file
                AdvinstProject.LoadFromFile(projectFile);
            }
            else
            {
                UnregisterAdvinstConfigPlatformEvents();
                DestroyAdvinstProjectObject(rootNode);
            }
        }

        /// <summary>
        /// Launches the COM server for this file before creating the extender, which receives the
        /// site and the outputs manager. It then connects the extender's build-list events to the
        /// root node and its save and modify events to IsModified.
        /// </summary>
        private void InitAdvinstProjectObject(AdvInstProjectNode aRootNode)
        {
            ComServerLauncher.Instance.LaunchServer(Url);
            AdvinstProject = new AdvinstProjectExtender(ProjectMgr.Site, mOutputsManager);

            // now release the AdvinstCore object
            ComServerLauncher.Instance.ReleaseTestObject();

            AdvinstProject.AipBuildListUpdated += aRootNode.OnUpdatedBuilds;
            AdvinstProject.AipBuildCreated += aRootNode.OnBuildCreated;
            AdvinstProject.AipBuildDeleted += aRootNode.OnBuildDeleted;
            AdvinstProject.ProjectSynchronized += aRootNode.OnProjectSynchronized;
            AdvinstProject.ProjectSaved += ((project, file) => IsModified = false);
            AdvinstProject.ProjectModified += ((sender, modified) =>  IsModified = modified);

            // hook advinst project before build event
            aRootNode.AdvinstBeforeBuild += BeforeBuildAiProj;

        }

        /// <summary>
        /// BeforeBuild is detached first, even when the project object is already null. The
        /// build-list handlers are then removed, the project object's runtime-callable wrapper is
        /// released if it is a COM object, and the property is cleared.
        /// </summary>
        private void DestroyAdvinstProjectObject(AdvInstProjectNode aRootNode)
        {
            aRootNode.AdvinstBeforeBuild -= BeforeBuildAiProj;

            if (AdvinstProject == null)
            {
                return;
            }

            AdvinstProject.AipBuildListUpdated -= aRootNode.OnUpdatedBuilds;
            AdvinstProject.AipBuildCreated -= aRootNode.OnBuildCreated;
            AdvinstProject.AipBuildDeleted -= aRootNode.OnBuildDeleted;
            AdvinstProject.ProjectSynchronized -= aRootNode.OnProjectSynchronized;

            if (System.Runtime.InteropServices.Marshal.IsComObject(AdvinstProject.ProjectObject))
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(AdvinstProject.ProjectObject);
            }

            AdvinstProject = null;
        }

        /// when the AIP Package project is build within visual studio
        /// save the opened project state into the aip project before building take place
        private void BeforeBuildAiProj(object sender, EventArgs e)
        {
            if (!AdvinstProject.IsReadOnly)
            {
                AdvinstProject.Save(Url);
            }

        }

        /// <summary>
        /// Refreshes the project outputs only when the command's input, read as a string, differs
        /// from the last value seen. For example, two notifications carrying "Release" in a row
        /// refresh the outputs only once.
        /// </summary>
        private void OnSolutionCfgChanged(string aGuid, Int32 aID, object aCustomIn, object aCustomOut)
        {
            if (aID == (int)VSConstants.VSStd97CmdID.SolutionCfg && aCustomIn != null && (aCustomIn.ToString() != mCurrentConfiguration))
            {
                mCurrentConfiguration = aCustomIn.ToString();
                AdvinstProject.UpdateProjectOutputs();
            }
        }

        /// <summary>
        /// Same check as for configurations, applied to the platform command and the last platform
        /// seen.
        /// </summary>
        private void OnSolutionPlatformChanged(string aGuid, Int32 aID, object aCustomIn, object aCustomOut)
        {
            if(aID == (int)VSConstants.VSStd2KCmdID.SolutionPlatform && aCustomIn != null && (aCustomIn.ToString() != mCurrentPlatform))
            {
                mCurrentPlatform = aCustomIn.ToString();
                AdvinstProject.UpdateProjectOutputs();
            }
        }
    }
}
