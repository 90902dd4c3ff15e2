// Stands in for MPFProj (Microsoft.VisualStudio.Project), the project framework this extension is
// built on and which no package registry serves: a plain stand-in written from this project's
// callers, with only the members they call or override. The MSBuild work is handed on to the
// framework's Microsoft.Build.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using Microsoft.Build.Framework;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using MSBuild = Microsoft.Build.Evaluation;
using IServiceProvider = System.IServiceProvider;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using TaskProvider = Microsoft.VisualStudio.Shell.TaskProvider;
using Url = Microsoft.VisualStudio.Shell.Url;

namespace Microsoft.VisualStudio.Project
{
    internal enum MSBuildResult
    {
        Successful,
        Failed
    }

    /// <summary>
    /// The project: the root of the hierarchy, kept on an MSBuild project (BuildProject) that is
    /// evaluated again after each change made through this class.
    /// </summary>
    public abstract class ProjectNode : HierarchyNode, IVsProject3, IVsGetCfgProvider, IPersistFileFormat, IVsProjectUpgrade,
        IVsAggregatableProject, IVsHierarchyDeleteHandler, IVsPersistHierarchyItem, IVsBuildPropertyStorage
    {
        private static readonly string[] sFileItemTypes = { "Compile", "Content", "None" };

        #region fields
        internal readonly Dictionary<uint, HierarchyNode> mItems = new Dictionary<uint, HierarchyNode>();
        internal readonly EventSinks<IVsHierarchyEvents> mHierarchyEventSinks = new EventSinks<IVsHierarchyEvents>();
        private uint mLastItemId;
        private ConfigProvider mConfigProvider;
        private ReferenceContainerNode mReferenceContainer;
        private ImageHandler mImageHandler;
        private TokenProcessor mFileTemplateProcessor;
        private TaskProvider mTaskProvider;
        private bool mDirty;
        #endregion

        protected ProjectNode() : base()
        {
        }

        #region properties
        /// <summary>
        /// The site of the last project sited (set by SetSite).
        /// </summary>
        public static IServiceProvider ServiceProvider { get; set; }

        public abstract Guid ProjectGuid { get; }

        public abstract string ProjectType { get; }

        /// <summary>
        /// The services of the site given to SetSite; null while the project is not sited.
        /// </summary>
        public IServiceProvider Site { get; private set; }

        internal IOleServiceProvider OleSite { get; private set; }

        internal ProjectPackage Package { get; set; }

        protected internal MSBuild.Project BuildProject { get; set; }

        /// <summary>
        /// The full path of the project file.
        /// </summary>
        protected internal string FileName { get; private set; }

        internal string ProjectFolder
        {
            get { return Path.GetDirectoryName(FileName); }
        }

        public Url BaseURI { get; private set; }

        public bool IsNewProject { get; private set; }

        public bool IsClosed { get; private set; }

        protected internal bool CanProjectDeleteItems { get; set; }

        protected internal bool CanFileNodesHaveChilds { get; set; }

        protected virtual bool SupportsProjectDesigner { get; set; }

        protected internal ConfigProvider ConfigProvider
        {
            get { return mConfigProvider ?? (mConfigProvider = CreateConfigProvider()); }
        }

        public ImageHandler ImageHandler
        {
            get { return mImageHandler ?? (mImageHandler = new ImageHandler(new ImageList())); }
        }

        public TokenProcessor FileTemplateProcessor
        {
            get { return mFileTemplateProcessor ?? (mFileTemplateProcessor = new TokenProcessor()); }
        }

        protected ILogger BuildLogger { get; set; }

        public virtual string ErrorString
        {
            get { return "error"; }
        }

        public virtual string WarningString
        {
            get { return "warning"; }
        }

        public override string Url
        {
            get { return FileName; }
        }

        public override string Caption
        {
            get { return Path.GetFileNameWithoutExtension(FileName); }
        }

        internal Guid ProjectIDGuid
        {
            get
            {
                Guid guid;
                return Guid.TryParse(GetProjectProperty("ProjectGuid", false), out guid) ? guid : Guid.Empty;
            }
            set { SetProjectProperty("ProjectGuid", value.ToString("B").ToUpperInvariant()); }
        }
        #endregion

        #region load, properties and save
        /// <summary>
        /// Loads the project file into the node: evaluates it with MSBuild and builds the tree (the
        /// references folder, a file node per file item, a reference node per ProjectReference).
        /// With CPF_CLONEFILE in aFlags, aFileName is a template: it is copied as aName into
        /// aLocation with the files it names, and the copy is loaded (IsNewProject).
        /// </summary>
        public void Load(string aFileName, string aLocation, string aName, uint aFlags)
        {
            IsNewProject = (aFlags & (uint)__VSCREATEPROJFLAGS.CPF_CLONEFILE) != 0;
            string file = aFileName;
            if (IsNewProject)
            {
                file = Path.Combine(aLocation, Path.HasExtension(aName) ? aName : aName + Path.GetExtension(aFileName));
                Directory.CreateDirectory(aLocation);
                File.Copy(aFileName, file, true);
                FileTemplateProcessor.AddReplace("$projectname$", Path.GetFileNameWithoutExtension(file));
            }
            FileName = Path.GetFullPath(file);
            BaseURI = new Url(ProjectFolder + Path.DirectorySeparatorChar);
            BuildProject = new MSBuild.Project(ProjectRootElement.Open(FileName), null, null, ProjectCollection.GlobalProjectCollection);

            mReferenceContainer = CreateReferenceContainerNode();
            AddChild(mReferenceContainer);
            foreach (MSBuild.ProjectItem item in BuildProject.Items.Where(i => !i.IsImported).ToList())
            {
                var element = new ProjectElement(this, item);
                if (item.ItemType == "ProjectReference")
                {
                    mReferenceContainer.LoadReference(element);
                }
                else if (sFileItemTypes.Contains(item.ItemType))
                {
                    if (IsNewProject)
                        AddFileFromTemplate(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(aFileName)), element.Include), element.FullPath);
                    AddChild(CreateFileNode(element));
                }
            }
        }

        /// <summary>
        /// The evaluated value of the property, null when the project does not define it. The
        /// evaluation is kept current by every change, so there is no cache to reset.
        /// </summary>
        public virtual string GetProjectProperty(string aName, bool aResetCache)
        {
            MSBuild.ProjectProperty property = BuildProject.GetProperty(aName);
            return property == null ? null : property.EvaluatedValue;
        }

        public string GetProjectProperty(string aName)
        {
            return GetProjectProperty(aName, true);
        }

        /// <summary>
        /// Writes the property into the unconditioned PropertyGroup; a null value removes it.
        /// </summary>
        public virtual void SetProjectProperty(string aName, string aValue)
        {
            if (GetProjectProperty(aName, false) == aValue)
                return;
            List<ProjectPropertyElement> properties = BuildProject.Xml.PropertyGroups.Where(g => g.Condition.Length == 0)
                .SelectMany(g => g.Properties).Where(p => p.Name == aName && p.Condition.Length == 0).ToList();
            if (aValue == null)
                properties.ForEach(p => p.Parent.RemoveChild(p));
            else if (properties.Any())
                properties.Last().Value = aValue;
            else
                (BuildProject.Xml.PropertyGroups.FirstOrDefault(g => g.Condition.Length == 0) ?? BuildProject.Xml.AddPropertyGroup()).AddProperty(aName, aValue);
            OnProjectFileChanged();
        }

        public void SetProjectFileDirty(bool aDirty)
        {
            mDirty = aDirty;
        }

        /// <summary>
        /// Marks the project dirty and evaluates it again after a change to its XML.
        /// </summary>
        internal void OnProjectFileChanged()
        {
            mDirty = true;
            ProjectCollection collection = BuildProject.ProjectCollection;
            var globalProperties = new Dictionary<string, string>(BuildProject.GlobalProperties);
            collection.UnloadProject(BuildProject);
            BuildProject = new MSBuild.Project(BuildProject.Xml, globalProperties, null, collection);
        }

        /// <summary>
        /// The MSBuild item of an element just added to the project XML.
        /// </summary>
        internal ProjectElement AddProjectElement(string aItemType, string aInclude)
        {
            ProjectItemElement element = BuildProject.Xml.AddItem(aItemType, aInclude);
            OnProjectFileChanged();
            return new ProjectElement(this, BuildProject.Items.First(i => i.Xml == element));
        }

        internal string GetFullPath(string aInclude)
        {
            return Path.GetFullPath(Path.Combine(ProjectFolder, aInclude.Replace('\\', Path.DirectorySeparatorChar)));
        }

        /// <summary>
        /// The path relative to the project folder; the path itself on another drive.
        /// </summary>
        internal string GetRelativePath(string aPath)
        {
            Uri relative = new Uri(ProjectFolder + Path.DirectorySeparatorChar).MakeRelativeUri(new Uri(aPath));
            return relative.IsAbsoluteUri ? aPath : Uri.UnescapeDataString(relative.ToString()).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Asks source control whether the project file may be edited; true without a shell.
        /// </summary>
        internal bool QueryEditProjectFile()
        {
            var queryEdit = GetService(typeof(SVsQueryEditQuerySave)) as IVsQueryEditQuerySave2;
            uint result, info;
            return queryEdit == null || (queryEdit.QueryEditFiles(0, 1, new[] { FileName }, null, null, out result, out info) == VSConstants.S_OK
                && result == (uint)tagVSQueryEditResult.QER_EditOK);
        }

        public virtual int Save(string aFileName, int aRemember, uint aFormatIndex)
        {
            if (string.IsNullOrEmpty(aFileName) || aFileName == FileName)
            {
                BuildProject.Save();
            }
            else
            {
                BuildProject.Xml.Save(aFileName);
                if (aRemember != 0)
                    FileName = aFileName;
            }
            mDirty = false;
            return VSConstants.S_OK;
        }

        public override int SetSite(IOleServiceProvider aSite)
        {
            OleSite = aSite;
            Site = aSite == null ? null : new SiteServiceProvider(aSite);
            ServiceProvider = Site;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Disposes the nodes and unloads the MSBuild project.
        /// </summary>
        public override int Close()
        {
            Dispose();
            if (BuildProject != null)
                BuildProject.ProjectCollection.UnloadProject(BuildProject);
            BuildProject = null;
            mConfigProvider = null;
            IsClosed = true;
            return VSConstants.S_OK;
        }
        #endregion

        #region tree
        internal uint NewItemId()
        {
            return ++mLastItemId;
        }

        /// <summary>
        /// The node with this item id; null when there is none.
        /// </summary>
        public HierarchyNode NodeFromItemId(uint aItemId)
        {
            HierarchyNode node;
            if (aItemId == VSConstants.VSITEMID_ROOT)
                return this;
            return mItems.TryGetValue(aItemId, out node) ? node : null;
        }

        internal HierarchyNode NodeFromUrl(string aUrl)
        {
            if (NativeMethods.IsSamePath(aUrl, Url))
                return this;
            return mItems.Values.FirstOrDefault(n => NativeMethods.IsSamePath(n.Url, aUrl));
        }

        public IReferenceContainer GetReferenceContainer()
        {
            return mReferenceContainer;
        }

        public virtual FileNode CreateFileNode(ProjectElement item)
        {
            return new FileNode(this, item);
        }

        protected virtual ReferenceContainerNode CreateReferenceContainerNode()
        {
            return new ReferenceContainerNode(this);
        }

        protected virtual ConfigProvider CreateConfigProvider()
        {
            return new ConfigProvider(this);
        }

        protected override NodeProperties CreatePropertiesObject()
        {
            return new ProjectNodeProperties(this);
        }

        public override object GetAutomationObject()
        {
            return new Automation.OAProject(this);
        }

        /// <summary>
        /// Copies a file of a project template into the new project.
        /// </summary>
        public virtual void AddFileFromTemplate(string source, string target)
        {
            FileTemplateProcessor.UntokenFile(source, target);
        }

        public virtual int UpgradeProject(uint grfUpgradeFlags)
        {
            return VSConstants.S_OK;
        }

        internal DropEffect QueryDropEffect(DropDataType aDropDataType, uint aKeyState)
        {
            const uint kControl = 0x8, kShift = 0x4;
            if (aDropDataType != DropDataType.Shell && aDropDataType != DropDataType.VsRef && aDropDataType != DropDataType.VsStg)
                return DropEffect.None;
            if ((aKeyState & kControl) != 0)
                return DropEffect.Copy;
            if ((aKeyState & kShift) != 0)
                return DropEffect.Move;
            return aDropDataType == DropDataType.Shell ? DropEffect.Copy : DropEffect.Move;
        }
        #endregion

        #region hierarchy properties and commands
        protected virtual Guid[] GetConfigurationIndependentPropertyPages()
        {
            return new Guid[0];
        }

        protected virtual Guid[] GetConfigurationDependentPropertyPages()
        {
            return new Guid[0];
        }

        protected virtual Guid[] GetPriorityProjectDesignerPages()
        {
            return new Guid[0];
        }

        private static string JoinGuids(Guid[] aGuids)
        {
            return aGuids == null || aGuids.Length == 0 ? null : string.Join(";", aGuids.Select(g => g.ToString("B")));
        }

        public override object GetProperty(int aPropId)
        {
            switch (aPropId)
            {
                case (int)__VSHPROPID.VSHPROPID_TypeName:
                    return ProjectType;
                case (int)__VSHPROPID.VSHPROPID_IconImgList:
                    return unchecked((int)ImageHandler.ImageList.Handle);
                case (int)__VSHPROPID2.VSHPROPID_SupportsProjectDesigner:
                    return SupportsProjectDesigner;
                case (int)__VSHPROPID2.VSHPROPID_PropertyPagesCLSIDList:
                    return JoinGuids(GetConfigurationIndependentPropertyPages());
                case (int)__VSHPROPID2.VSHPROPID_CfgPropertyPagesCLSIDList:
                    return JoinGuids(GetConfigurationDependentPropertyPages());
                case (int)__VSHPROPID2.VSHPROPID_PriorityPropertyPagesCLSIDList:
                    return JoinGuids(GetPriorityProjectDesignerPages());
            }
            return base.GetProperty(aPropId);
        }

        protected override int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            if (cmdGroup == VsMenus.GuidStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID)cmd)
                {
                    case VSConstants.VSStd97CmdID.AddNewItem:
                    case VSConstants.VSStd97CmdID.AddExistingItem:
                    case VSConstants.VSStd97CmdID.BuildCtx:
                    case VSConstants.VSStd97CmdID.RebuildCtx:
                    case VSConstants.VSStd97CmdID.CleanCtx:
                    case VSConstants.VSStd97CmdID.ProjectProperties:
                        result |= QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
                        return VSConstants.S_OK;
                }
            }
            return base.QueryStatusOnNode(cmdGroup, cmd, pCmdText, ref result);
        }

        /// <summary>
        /// Build, Rebuild and Clean go to the solution build manager; Properties opens the project
        /// designer through GetDocumentManager.
        /// </summary>
        protected override int ExecCommandOnNode(Guid cmdGroup, uint cmd, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (cmdGroup == VsMenus.GuidStandardCommandSet97)
            {
                var buildManager = GetService(typeof(SVsSolutionBuildManager)) as IVsSolutionBuildManager;
                const uint kBuild = (uint)VSSOLNBUILDUPDATEFLAGS.SBF_OPERATION_BUILD, kClean = (uint)VSSOLNBUILDUPDATEFLAGS.SBF_OPERATION_CLEAN;
                uint operation = 0;
                switch ((VSConstants.VSStd97CmdID)cmd)
                {
                    case VSConstants.VSStd97CmdID.BuildCtx:
                        operation = kBuild;
                        break;
                    case VSConstants.VSStd97CmdID.RebuildCtx:
                        operation = kClean | kBuild;
                        break;
                    case VSConstants.VSStd97CmdID.CleanCtx:
                        operation = kClean;
                        break;
                    case VSConstants.VSStd97CmdID.ProjectProperties:
                        DocumentManager manager = GetDocumentManager();
                        if (!SupportsProjectDesigner || manager == null)
                            return kNotSupported;
                        Guid view = VSConstants.LOGVIEWID_Primary;
                        IVsWindowFrame frame;
                        return manager.Open(ref view, new IntPtr(-1), out frame, WindowFrameShowAction.Show);
                }
                if (operation != 0)
                    return buildManager == null ? VSConstants.E_FAIL : buildManager.StartSimpleUpdateProjectConfiguration(this, null, null, operation, 0, 0);
            }
            return base.ExecCommandOnNode(cmdGroup, cmd, nCmdexecopt, pvaIn, pvaOut);
        }
        #endregion

        #region build
        protected virtual void SetOutputLogger(IVsOutputWindowPane output)
        {
            if (mTaskProvider == null && GetService(typeof(SVsTaskList)) != null)
                mTaskProvider = new TaskProvider(Site);
            BuildLogger = new IDEBuildLogger(output, mTaskProvider, this) { ErrorString = ErrorString, WarningString = WarningString };
        }

        /// <summary>
        /// Nothing to prepare: BuildAsync evaluates the project for the configuration itself.
        /// </summary>
        public virtual void PrepareBuild(string config, bool cleanBuild)
        {
        }

        /// <summary>
        /// Builds the target (the default targets when null) of the configuration with MSBuild on a
        /// worker thread, then calls back on the caller's synchronization context (the UI thread).
        /// </summary>
        internal virtual void BuildAsync(uint vsopts, string config, IVsOutputWindowPane output, string target, Action<MSBuildResult, string> uiThreadCallback)
        {
            SetOutputLogger(output);
            var globalProperties = new Dictionary<string, string> { { "Configuration", config } };
            var collection = new ProjectCollection();
            var project = new MSBuild.Project(BuildProject.Xml, globalProperties, null, collection);
            ProjectInstance instance = project.CreateProjectInstance();
            collection.UnloadProject(project);
            var parameters = new BuildParameters(collection) { Loggers = new[] { BuildLogger } };
            var request = new BuildRequestData(instance, target == null ? instance.DefaultTargets.ToArray() : new[] { target });
            SynchronizationContext context = SynchronizationContext.Current;
            Task.Run(() =>
            {
                BuildResult buildResult = BuildManager.DefaultBuildManager.Build(parameters, request);
                MSBuildResult result = buildResult.OverallResult == BuildResultCode.Success ? MSBuildResult.Successful : MSBuildResult.Failed;
                if (context == null)
                    uiThreadCallback(result, target);
                else
                    context.Post(s => uiThreadCallback(result, target), null);
            });
        }
        #endregion

        #region IVsProject3
        public int IsDocumentInProject(string aMkDocument, out int aFound, VSDOCUMENTPRIORITY[] aPriority, out uint aItemId)
        {
            HierarchyNode node = NodeFromUrl(aMkDocument);
            aFound = node == null ? 0 : 1;
            aItemId = node == null ? VSConstants.VSITEMID_NIL : node.ID;
            if (aPriority != null && aPriority.Length > 0)
                aPriority[0] = node == null ? VSDOCUMENTPRIORITY.DP_Unsupported : VSDOCUMENTPRIORITY.DP_Standard;
            return VSConstants.S_OK;
        }

        public int GetMkDocument(uint aItemId, out string aMkDocument)
        {
            HierarchyNode node = NodeFromItemId(aItemId);
            aMkDocument = node == null ? null : node.Url;
            return node == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        public int OpenItem(uint itemid, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame)
        {
            // This stub always returns E_NOTIMPL and no frame, whereas MPFProj opens the item's
            // document through the node's document manager.
            ppWindowFrame = null;
            return VSConstants.E_NOTIMPL;
        }

        public int GetItemContext(uint aItemId, out IOleServiceProvider aServiceProvider)
        {
            HierarchyNode node = NodeFromItemId(aItemId);
            aServiceProvider = node == null ? null : node.OleServiceProvider;
            return node == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        public int GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName)
        {
            // This stub always returns E_NOTIMPL and a null name, whereas MPFProj builds a name
            // from the suggested root and extension that no item under the location already uses.
            pbstrItemName = null;
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Adds the files as items under the node aItemIdLoc: a template is instantiated as
        /// aItemName (VSADDITEMOP_CLONEFILE), a file outside the project folder is copied into it
        /// (VSADDITEMOP_OPENFILE) or referenced where it is (VSADDITEMOP_LINKTOFILE). Files already
        /// in the project are skipped.
        /// </summary>
        public virtual int AddItem(uint aItemIdLoc, VSADDITEMOPERATION aOperation, string aItemName, uint aFilesToOpen, string[] aFiles, IntPtr aDlgOwner, VSADDRESULT[] aResult)
        {
            HierarchyNode parent = NodeFromItemId(aItemIdLoc);
            if (parent == null)
                return VSConstants.E_INVALIDARG;
            foreach (string file in aFiles)
            {
                string target = file;
                if (aOperation == VSADDITEMOPERATION.VSADDITEMOP_CLONEFILE)
                {
                    target = Path.Combine(ProjectFolder, aItemName);
                    AddFileFromTemplate(file, target);
                }
                else if (aOperation == VSADDITEMOPERATION.VSADDITEMOP_OPENFILE && !file.StartsWith(ProjectFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    target = Path.Combine(ProjectFolder, Path.GetFileName(file));
                    File.Copy(file, target, true);
                }
                // Every added file becomes a Content item in this stub, whatever its extension.
                // MPFProj chooses Compile for code files and EmbeddedResource for resource files,
                // and Content only for the rest. aFilesToOpen is also ignored here, while MPFProj
                // opens the added files it is asked to open.
                if (NodeFromUrl(target) == null)
                    parent.AddChild(CreateFileNode(AddProjectElement("Content", GetRelativePath(target))));
            }
            if (aResult != null && aResult.Length > 0)
                aResult[0] = VSADDRESULT.ADDRESULT_Success;
            return VSConstants.S_OK;
        }

        public int RemoveItem(uint dwReserved, uint aItemId, out int aResult)
        {
            HierarchyNode node = NodeFromItemId(aItemId);
            aResult = node == null || node == this ? 0 : 1;
            if (aResult != 0)
                node.Remove();
            return aResult == 0 ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        public int ReopenItem(uint itemid, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame)
        {
            ppWindowFrame = null;
            return VSConstants.E_NOTIMPL;
        }

        public int AddItemWithSpecific(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen, string[] rgpszFilesToOpen,
            IntPtr hwndDlgOwner, uint grfEditorFlags, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView, VSADDRESULT[] pResult)
        {
            return AddItem(itemidLoc, dwAddItemOperation, pszItemName, cFilesToOpen, rgpszFilesToOpen, hwndDlgOwner, pResult);
        }

        public int OpenItemWithSpecific(uint itemid, uint grfEditorFlags, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView,
            IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame)
        {
            // This stub always returns E_NOTIMPL and no frame, whereas MPFProj opens the item with
            // the given editor and view through the node's document manager.
            ppWindowFrame = null;
            return VSConstants.E_NOTIMPL;
        }

        public int TransferItem(string pszMkDocumentOld, string pszMkDocumentNew, IVsWindowFrame punkWindowFrame)
        {
            return VSConstants.E_NOTIMPL;
        }
        #endregion

        #region IVsHierarchyDeleteHandler, IVsPersistHierarchyItem
        int IVsHierarchyDeleteHandler.QueryDeleteItem(uint dwDelItemOp, uint itemid, out int pfCanDelete)
        {
            HierarchyNode node = NodeFromItemId(itemid);
            pfCanDelete = node != null && node.QueryDeleteItem((__VSDELETEITEMOPERATION)dwDelItemOp) ? 1 : 0;
            return VSConstants.S_OK;
        }

        int IVsHierarchyDeleteHandler.DeleteItem(uint dwDelItemOp, uint itemid)
        {
            HierarchyNode node = NodeFromItemId(itemid);
            if (node == null || node == this)
                return VSConstants.E_INVALIDARG;
            string file = node.Url;
            node.Remove();
            if (dwDelItemOp == (uint)__VSDELETEITEMOPERATION.DELITEMOP_DeleteFromStorage && File.Exists(file))
                File.Delete(file);
            return VSConstants.S_OK;
        }

        int IVsPersistHierarchyItem.IsItemDirty(uint itemid, IntPtr punkDocData, out int pfDirty)
        {
            pfDirty = 0;
            var docData = Marshal.GetObjectForIUnknown(punkDocData) as IVsPersistDocData;
            return docData == null ? VSConstants.E_NOINTERFACE : docData.IsDocDataDirty(out pfDirty);
        }

        /// <summary>
        /// Saves the document of a node through the shell; after a Save As the item follows the file.
        /// </summary>
        int IVsPersistHierarchyItem.SaveItem(VSSAVEFLAGS dwSave, string pszSilentSaveAsName, uint itemid, IntPtr punkDocData, out int pfCanceled)
        {
            pfCanceled = 0;
            HierarchyNode node = NodeFromItemId(itemid);
            var shell = GetService(typeof(SVsUIShell)) as IVsUIShell;
            if (node == null || shell == null)
                return VSConstants.E_FAIL;
            string newFile;
            int hr = shell.SaveDocDataToFile(dwSave, Marshal.GetObjectForIUnknown(punkDocData), pszSilentSaveAsName, out newFile, out pfCanceled);
            if (hr == VSConstants.S_OK && pfCanceled == 0 && dwSave == VSSAVEFLAGS.VSSAVE_SaveAs && !NativeMethods.IsSamePath(newFile, node.Url))
                hr = node.OnAfterSaveItemAs(punkDocData, newFile);
            return hr;
        }
        #endregion

        #region IVsGetCfgProvider, IVsAggregatableProject, IPersistFileFormat
        public virtual int GetCfgProvider(out IVsCfgProvider aProvider)
        {
            aProvider = ConfigProvider;
            return VSConstants.S_OK;
        }

        int IVsAggregatableProject.SetInnerProject(object punkInner)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// The entry point of Visual Studio's aggregation, once the factory made the node.
        /// </summary>
        int IVsAggregatableProject.InitializeForOuter(string pszFilename, string pszLocation, string pszName, uint grfCreateFlags, ref Guid iidProject,
            out IntPtr ppvProject, out int pfCanceled)
        {
            pfCanceled = 0;
            Load(pszFilename, pszLocation, pszName, grfCreateFlags);
            IntPtr unknown = Marshal.GetIUnknownForObject(this);
            try
            {
                return Marshal.QueryInterface(unknown, ref iidProject, out ppvProject);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        int IVsAggregatableProject.OnAggregationComplete()
        {
            return VSConstants.S_OK;
        }

        int IVsAggregatableProject.GetAggregateProjectTypeGuids(out string pbstrProjTypeGuids)
        {
            pbstrProjTypeGuids = GetProjectProperty("ProjectTypeGuids", false);
            if (string.IsNullOrEmpty(pbstrProjTypeGuids))
                pbstrProjTypeGuids = ProjectGuid.ToString("B");
            return VSConstants.S_OK;
        }

        int IVsAggregatableProject.SetAggregateProjectTypeGuids(string lpstrProjTypeGuids)
        {
            SetProjectProperty("ProjectTypeGuids", lpstrProjTypeGuids);
            return VSConstants.S_OK;
        }

        int IPersist.GetClassID(out Guid pClassID)
        {
            pClassID = ProjectGuid;
            return VSConstants.S_OK;
        }

        int IPersistFileFormat.GetClassID(out Guid pClassID)
        {
            pClassID = ProjectGuid;
            return VSConstants.S_OK;
        }

        int IPersistFileFormat.IsDirty(out int pfIsDirty)
        {
            pfIsDirty = mDirty || BuildProject.Xml.HasUnsavedChanges ? 1 : 0;
            return VSConstants.S_OK;
        }

        int IPersistFileFormat.InitNew(uint nFormatIndex)
        {
            return VSConstants.S_OK;
        }

        int IPersistFileFormat.Load(string pszFilename, uint grfMode, int fReadOnly)
        {
            return VSConstants.E_NOTIMPL;
        }

        int IPersistFileFormat.SaveCompleted(string pszFilename)
        {
            return VSConstants.S_OK;
        }

        int IPersistFileFormat.GetCurFile(out string ppszFilename, out uint pnFormatIndex)
        {
            ppszFilename = FileName;
            pnFormatIndex = 0;
            return VSConstants.S_OK;
        }

        int IPersistFileFormat.GetFormatList(out string ppszFormatList)
        {
            ppszFormatList = null;
            return VSConstants.E_NOTIMPL;
        }
        #endregion

        #region IVsBuildPropertyStorage
        /// <summary>
        /// Project properties only (no configuration name): the importers record their source here.
        /// </summary>
        public int GetPropertyValue(string pszPropName, string pszConfigName, uint storage, out string pbstrPropValue)
        {
            // A property the project doesn't set reads as empty (the importers ask every project).
            pbstrPropValue = GetProjectProperty(pszPropName, false) ?? string.Empty;
            return VSConstants.S_OK;
        }

        public int SetPropertyValue(string pszPropName, string pszConfigName, uint storage, string pszPropValue)
        {
            // The configuration name and storage type are ignored here and in GetPropertyValue, so
            // every read and write goes to the unconditioned project property. MPFProj instead
            // reads or writes the named configuration's property when a configuration name is
            // given.
            SetProjectProperty(pszPropName, pszPropValue);
            return VSConstants.S_OK;
        }

        public int RemoveProperty(string pszPropName, string pszConfigName, uint storage)
        {
            SetProjectProperty(pszPropName, null);
            return VSConstants.S_OK;
        }

        public int GetItemAttribute(uint item, string pszAttributeName, out string pbstrAttributeValue)
        {
            // This stub always returns E_NOTIMPL and null, whereas MPFProj returns the metadata of
            // that name from the item's MSBuild element.
            pbstrAttributeValue = null;
            return VSConstants.E_NOTIMPL;
        }

        public int SetItemAttribute(uint item, string pszAttributeName, string pszAttributeValue)
        {
            // This stub always returns E_NOTIMPL and writes nothing, whereas MPFProj sets the
            // metadata of that name on the item's MSBuild element.
            return VSConstants.E_NOTIMPL;
        }
        #endregion
    }
}
