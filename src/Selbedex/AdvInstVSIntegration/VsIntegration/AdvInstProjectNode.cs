/*
 * Implements the Visual Studio project node for projects built around a single .aip file, from the
 * file itself down to its configurations, icons, commands, clipboard and drag-drop handling. The
 * constructor only stores the package and DTE, and Initialize must run next once the node is
 * sited. Initialize sets AdvinstCurrentState, and the setter for that property is the hub of the
 * class: it reloads the MSBuild project, starts or stops the install monitor, and hooks or unhooks
 * the child add/remove handlers through InitAdvinst. The public OnBuildCreated, OnBuildDeleted and
 * OnUpdatedBuilds handlers keep the configuration provider's configuration names matched to the
 * .aip project's builds. Add, paste and drop paths all refuse a second .aip file.
 */
using Advinst.Interop;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using static Selbedex.AdvInstVSIntegration.ExtUtils.AIPathFromRegistry;
using Selbedex.AdvInstVSIntegration.Properties;
using EnvDTE;
using EnvDTE80;
using Microsoft.Build.Framework;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Project.Automation;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using VSLangProj;
using IServiceProvider = System.IServiceProvider;
using IDataObject = Microsoft.VisualStudio.OLE.Interop.IDataObject;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Selbedex.AdvInstVSIntegration.VsIntegration
{
	[Guid("bbc753e0-2de8-11e0-91fa-0800200c9a66")]
	public sealed class AdvInstProjectNode : ProjectNode
	{
		/// <summary>
		/// Raises AdvinstInstalled and AdvinstUninstalled. The AdvinstCurrentState setter starts it
		/// only while the state is NotInstalled and stops it when leaving that state. Close
		/// disposes it.
		/// </summary>
		private AdvinstInstallMonitor mAdvinstMonitor = new AdvinstInstallMonitor();
		/// <summary>
		/// Visual Studio custom command identifiers.
		/// </summary>
		
		private const uint kCmdChangeStateNotInstalled = 0x1b47;
		private const uint kCmdChangeStateFloating = 0x1b48;
		private const uint kCmdChangeStateReady = 0x1b49;

		/// <summary>
		/// Clipboard format id used to read file lists in AllowPasteCommand and
		/// AdvInstProcessSelectionDataObject.
		/// </summary>
		private const ushort kCfHDrop = 15;

		/// <summary>
		/// Passed to the add-item dialog by AddItemToHierarchy. Any add type other than AddNewItem
		/// uses the existing-item flags below.
		/// </summary>
		private const uint kAddNewItemDialogFlags = 0x20108;
		private const uint kAddExistingItemDialogFlags = 0x280;

		#region Static Constants
		/// <summary>
		/// Maps each state to a command id. SetSolutionAdvinstState sends the id to every project
		/// of this kind, and ExecCommand maps it back to a state. The three ids are distinct, so
		/// that reverse lookup finds exactly one key.
		/// </summary>
		private static readonly Dictionary<AdvinstState, uint> ChangeStateCommands = new Dictionary<AdvinstState, uint>
		{
			{ AdvinstState.NotInstalled, kCmdChangeStateNotInstalled },
			{ AdvinstState.FloatingLicense, kCmdChangeStateFloating },
			{ AdvinstState.Ready, kCmdChangeStateReady },
		};



		private const string PROJECTTYPENAME = "Advanced Installer";
		public const string LOADFROMTEMPLATEPROPNAME = "LoadFromTemplate";

		#region Static Data

		/// <summary>
		/// Loaded once for the type from an embedded bitmap. InitializeImageList appends these
		/// images after the base images.
		/// </summary>
		private static ImageList mProjectNodeImageList = Microsoft.VisualStudio.Project.Utilities.GetImageList(
			typeof(AdvInstProjectNode).Assembly.GetManifestResourceStream("Selbedex.AdvInstVSIntegration.Resources.Images.AdvInstProjectImageList.bmp"));

		// set up the image indexes for the icons from the enum'd list
		internal enum MyCustomProjectImageName
		{
			Project = 0,
		}
		#endregion

		#region Ctors

		/// <summary>
		/// Stores only the package and DTE. Initialize has to be called afterwards because
		/// InitializeImageList needs Site.
		/// </summary>
		public AdvInstProjectNode(AdvInstVSIntegrationPackage package) : base()
		{
			mPackage = package;
			mDte = ((IServiceProvider)package).GetService(typeof(DTE)) as DTE;
		}

		/// <summary>
		/// The solution-wide static state is used as it is unless it is NotInstalled; in that case
		/// the registry is read again, so an install made since then is picked up. Both monitor
		/// handlers marshal onto the WPF dispatcher because the setter touches UI and project
		/// state.
		/// </summary>
		public void Initialize()
		{
			AdvinstState currentState = AdvInstVSIntegrationPackage.AdvinstSolutionState;
			AdvinstCurrentState = currentState == AdvinstState.NotInstalled ? AIPathFromRegistry.GetAdvinstState() : currentState;
			
			// The install handler only moves the project out of NotInstalled. A project already
			// Ready or on a floating license keeps its state.
			mAdvinstMonitor.AdvinstInstalled += (o, e) => 
				System.Windows.Application.Current.Dispatcher.Invoke(new Action(() 
					=> 
				{
					if (AdvinstCurrentState == AdvinstState.NotInstalled)
					{
						AdvinstCurrentState = AIPathFromRegistry.GetAdvinstState();
					}
				}));
			// Reacts only when the removed version equals ComServerLauncher's current version. If
			// the first .aip node still holds a floating license the state becomes
			// FloatingLicense, otherwise NotInstalled.
			mAdvinstMonitor.AdvinstUninstalled += (o, e) => System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { if (e.AdvinstVersion == ComServerLauncher.Instance.CurrentVersion) { var state = AdvinstState.NotInstalled; if (AdvInstFileNodes.Any() && AdvInstFileNodes.First().HasFloatingLicenseAcquired) { state = AdvinstState.FloatingLicense;} AdvinstCurrentState = state; } }));

			InitializeImageList();
			this.CanProjectDeleteItems = true;
			this.CanFileNodesHaveChilds = false;
			SupportsProjectDesigner = true;
			// ActiveConfig reads through this automation object, so it is unavailable until
			// Initialize has run.
			mDteProject = new OAProject(this);
		}

		/// <summary>
		/// The state setter passes true only when the new state is Ready. The false branch also
		/// releases per-configuration data, which ties that data's lifetime to the Ready state.
		/// </summary>
		public void InitAdvinst(bool aInitialize)
		{
			if (aInitialize)
			{
				this.OnChildRemoved += OnChildRemovedHandler;
				this.OnChildAdded   += OnChildAddedHandler;
			}
			else
			{
					this.OnChildRemoved -= OnChildRemovedHandler;
					this.OnChildAdded   -= OnChildAddedHandler;
				
				ReleaseAdvinstUwpData();
			}
		}
		#endregion

		#endregion

		#region Members

		private AdvInstVSIntegrationPackage mPackage;
		private DTE mDte;
		private EnvDTE.Project mDteProject;
		private VSProject vsProject;
		private bool mProjectAutoImported;
		private AdvinstState mAdvinstCurrentState;

		#endregion
		
		#region Properties

		/// <summary>
		/// Only the first .aip child is consulted, and with no .aip child the answer is false.
		/// </summary>
		public bool IsBuild(string aName)
		{
			var fileNodes = AdvInstFileNodes;
			if (!fileNodes.Any())
				return false;

			return fileNodes.ElementAt(0).AdvinstProject.ProjectObject.Builds.Any(b => b.Name == aName);
		}

		public string ProjectFilePath
		{
			get { return this.FileName; }
		}

		#endregion

        #region Advinst State

        public void WriteToOutput(string message)
		{
			mPackage.WriteToOutput(message);
		}


		/// <summary>
		/// Adds a configuration named after the new build, attaches the build's UWP package to it,
		/// and makes sure "All" exists. For example, creating build X when only Y exists leaves the
		/// configurations Y, X and All.
		/// </summary>
		public void OnBuildCreated(object sender, AipBuildEventArgs e)
		{
			ConfigProvider.AddCfgsOfCfgName(e.Build.Name, null, 0);

			IVsCfg cfg = null;
			ConfigProvider.GetCfgOfName(e.Build.Name, string.Empty, out cfg);
			if (cfg is AdvInstProjectConfig)
			{
				((AdvInstProjectConfig)cfg).UwpPackage = e.Project.GetBuildUwpPackage(e.Build);
			}

			if (!ConfigProvider.IsCfg("All"))
				ConfigProvider.AddCfgsOfCfgName("All", null, 0);
		}

		public void OnBuildDeleted(object sender, AipBuildDeletedEventArgs e)
		{
			ConfigProvider.DeleteCfgsOfCfgName(e.BuildName);
		}

		/// <summary>
		/// Reconciles configuration names with the supported builds: missing names are added, names
		/// without a build are deleted (except "All"), and "All" is removed only when exactly one
		/// build remains. For example, builds A,B against configurations A,C,All adds B, deletes C
		/// and keeps All. With an empty build list, every configuration except "All" goes and "All"
		/// is created if missing.
		/// </summary>
		public void OnUpdatedBuilds(object sender, BuildsEventArgs e)
		{
			// Read before the configurations change so the project's build flag can be put back at
			// the end.
			var restoreBuild = AdvInstAutomationUtil.ShouldProjectBuild(Site, this);
			var buildableBuilds = e.Builds.Where(b => AdvInstConsts.SupportedBuildTypes.Contains(b.Type));

			uint[] cfgCount = new uint[1];
			// The first call passes no array and only fills the count; the second fills a name
			// array of that size. Either failure leaves the configurations untouched.
			if (ConfigProvider.GetCfgNames(0, null, cfgCount) != VSConstants.S_OK)
				return;
			string[] names = new string[cfgCount[0]];
			if (ConfigProvider.GetCfgNames(0, names, null) != VSConstants.S_OK)
				return;

			foreach (var build in buildableBuilds)
			{
				if (!names.Contains(build.Name))
					ConfigProvider.AddCfgsOfCfgName(build.Name, null, 0);
			}

			foreach (var cfg in names)
			{
				if (!buildableBuilds.Any(b => b.Name == cfg) && cfg != "All")
					ConfigProvider.DeleteCfgsOfCfgName(cfg);
			}
			
			if (buildableBuilds.Count() == 1)
				ConfigProvider.DeleteCfgsOfCfgName("All");
			else if (!ConfigProvider.IsCfg("All"))
				ConfigProvider.AddCfgsOfCfgName("All", null, 0);
			
			foreach (var build in buildableBuilds)
			{
				IVsCfg cfg = null;
				ConfigProvider.GetCfgOfName(build.Name, string.Empty, out cfg);
				if (cfg is AdvInstProjectConfig)
				{
					((AdvInstProjectConfig)cfg).UwpPackage = e.Project.GetBuildUwpPackage(build);
				}
			}

			if (restoreBuild == true)
			{
				AdvInstAutomationUtil.EnsureProjectBuild(Site, this);
			}

		}

		/// <summary>
		/// Losing the .aip node drops every project reference and reconciles against an empty build
		/// list, which leaves only the "All" configuration.
		/// </summary>
		private void OnChildRemovedHandler(object sender, HierarchyNodeEventArgs e)
		{
			var fileNode = e.Child as AdvInstProjectFileNode;
			if (fileNode == null)
					return;

			RemoveAllProjectReferences();
			OnUpdatedBuilds(fileNode, new BuildsEventArgs(Enumerable.Empty<IAdvinstBuild>(), null));
		}

		private void OnChildAddedHandler(object sender, HierarchyNodeEventArgs e)
		{
			var fileNode = e.Child as AdvInstProjectFileNode;
			if (fileNode == null)
					return;

			// The ImportPath property is cleared after one synchronization, so a later add of an
			// .aip file does not import again.
			if (!string.IsNullOrEmpty(GetProjectProperty("ImportPath", false)))
			{
				var projects = AdvInstAutomationUtil.GetAllProjects(mPackage);
				fileNode.AdvinstProject.SynchronizeProjects(projects);
				SetProjectProperty("ImportPath", null);
			}
		}

		/// <summary>
		/// Service callback registered on each .aip file node in CreateFileNode. Each
		/// EnvDTE.Project request builds a fresh automation object, and any other type gets null.
		/// </summary>
		private object CreateServices(Type serviceType)
		{
			object service = null;
			if (typeof(VSProject) == serviceType)
			{
				service = VSProject;
			}
			else if (typeof(EnvDTE.Project) == serviceType)
			{
				service = GetAutomationObject();
			}

			return service;
		}

		/// <summary>
		/// Finds this project's designer window by its Url and asks its view to commit an edit in
		/// progress. ExecCommandOnNode calls this before build and rebuild so the build sees the
		/// edit. The commit result is ignored.
		/// </summary>
		private void CommitPendingChanges()
		{
			IVsUIHierarchy designerHierarchy;
			uint designerItemId;
			IVsWindowFrame designerFrame;
			bool isOpen = VsShellUtilities.IsDocumentOpen(ProjectNode.ServiceProvider, Url,
				VSConstants.GUID_ProjectDesignerEditor, out designerHierarchy, out designerItemId, out designerFrame);
			if (isOpen)
			{
				object projDesigner;
				ErrorHandler.ThrowOnFailure(designerFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out projDesigner));
				var commitable = projDesigner as IVsWindowPaneCommit;
				if (commitable != null)
				{
					int ret;
					commitable.CommitPendingEdit(out ret);
				}
			}
		}

		/// <summary>
		/// Relies on CreateReferenceContainerNode having made the container an
		/// AdvinstReferenceContainerNode. Each output group name of the synchronized project is
		/// recorded on the new reference for import.
		/// </summary>
		public void OnProjectSynchronized(object sender, VsProjectEventArgs e)
		{
			var container = GetReferenceContainer() as AdvinstReferenceContainerNode;
			var dteProject = AdvInstAutomationUtil.FindProjectById(ProjectNode.ServiceProvider, e.VsProject.Id);
			var node = container.AddAdvinstReference(dteProject);
			foreach (Advinst.Interop.IVsOutputGroup outputGrp in e.VsProject.OutputGroups)
			{
				node.AddOutputToImport(outputGrp.Name);
			}
		}

		private void RemoveAllProjectReferences()
		{
			// Only references whose automation object is a VSLangProj Reference are removed.
			foreach (var reference in GetReferenceContainer().EnumReferences())
			{
				var dtRef = reference.Object as Reference;
				if (dtRef != null)
				{
					Trace.TraceInformation(string.Format("{0}: ProjectOutputChangeEventHandler. Removing reference: {1}", ToString(), dtRef.Name));
					dtRef.Remove();
				}
			}
		}

		public override int Close()
		{
			// Per-configuration data is released before base.Close tears down the configuration
			// provider. The install monitor stops with the project.
			mAdvinstMonitor.Dispose();
			this.ReleaseAdvinstUwpData();
			System.GC.Collect();
			return base.Close();
		}

		/// <summary>
		/// Returns early while there is no MSBuild project. The count-then-fill call pair mirrors
		/// OnUpdatedBuilds, and only AdvInstProjectConfig entries hold data to release.
		/// </summary>
		private void ReleaseAdvinstUwpData()
		{
			if (this.BuildProject == null)
				return;

			uint[] cfgCount;
			cfgCount = new uint[1];
			this.ConfigProvider.GetCfgs(0, null, cfgCount, null);
			IVsCfg[] cfgs = new IVsCfg[cfgCount[0]];

			this.ConfigProvider.GetCfgs(0, cfgs, null, null);
			foreach (IVsCfg cfgValue in cfgs)
			{
				if (cfgValue is AdvInstProjectConfig)
				{
					((AdvInstProjectConfig)cfgValue).ReleaseAdvinstData();
				}
			}
		}

		/// <summary>
		/// Both license calls act on every project of this kind in the solution, not only this one.
		/// </summary>
		public void ReleaseLicense()
		{
			SetSolutionAdvinstState(AdvinstState.FloatingLicense);
		}

		public void AcquireLicense()
		{
			SetSolutionAdvinstState(AdvinstState.Ready);
		}

		/// <summary>
		/// Projects whose Kind is not a GUID, or is a different factory GUID, are skipped. The
		/// state's command id is sent as the itemId argument, which is why ExecCommand checks
		/// itemId. The static state is stored last, so projects initialized later start from it.
		/// </summary>
		private void SetSolutionAdvinstState(AdvinstState aState)
		{
			var projects = AdvInstAutomationUtil.GetAllProjects(this.Site);
			foreach (var project in projects)
			{
				Guid projectKind;
				bool b = Guid.TryParse(project.Kind, out projectKind);
				if (!b || projectKind != GuidList.GuidAdvInstProjectFactory)
					continue;

				var projectHierarchy = AdvInstAutomationUtil.GetProjectHierarchy(Site, project) as IVsUIHierarchy;
				if (projectHierarchy != null)
				{
					var param = Guid.Empty;
					projectHierarchy.ExecCommand(ChangeStateCommands[aState], ref param, 0, 0, IntPtr.Zero, IntPtr.Zero);
				}
			}
			
			AdvInstVSIntegrationPackage.AdvinstSolutionState = aState;
		}

		/// <summary>
		/// Walks direct children only and builds a new list on each call, so an .aip file under a
		/// folder node is not counted.
		/// </summary>
		public IEnumerable<AdvInstProjectFileNode> AdvInstFileNodes
		{
			get
			{
				var list = new List<AdvInstProjectFileNode>();
				for (var child = this.FirstChild; child != null; child = child.NextSibling)
				{
					var castedChild = child as AdvInstProjectFileNode;
					if (castedChild != null)
						list.Add(castedChild);
				}
				return list;
			}
		}

		public VSLangProj.VSProject VSProject
		{
			get { return vsProject ?? (vsProject = new OAVSProject(this)); }
		}

		public string ActiveConfig
		{
			get
			{
				// Null when the configuration manager reports no active configuration.
				if (mDteProject.ConfigurationManager.ActiveConfiguration == null)
					return null;
				return mDteProject.ConfigurationManager.ActiveConfiguration.ConfigurationName;
			}
		}

		public bool ProjectAutoImported
		{
			get
			{
				// Projects not created new always count as imported; a new project counts only
				// once the flag is set.
				return !IsNewProject || mProjectAutoImported;
			}
			set
			{
				mProjectAutoImported = value;
			}
		}

		#endregion

		#region CapyActions

		private void OnAdvinstBeforeBuild()
		{
			if (AdvinstBeforeBuild != null)
			{
				AdvinstBeforeBuild(this, new EventArgs());
			}
		}

		private void OnPostBuild()
		{
			if (AdvinstPostBuild != null)
			{
				AdvinstPostBuild(this, new EventArgs());
			}
		}
		#endregion

		#region ProjectNode overrides
		public override Guid ProjectGuid
		{
			get { return typeof(AdvInstProjectFactory).GUID; }
		}

		public override string ProjectType
		{
			get { return PROJECTTYPENAME; }
		}
		public override object GetAutomationObject()
		{
			return new OAAdvInstProject(this);
		}
		/// <summary>
		/// The extension test ignores case, so "Setup.AIP" also gets an AdvInstProjectFileNode. All
		/// other files become plain FileNodes without the extra services.
		/// </summary>
		public override FileNode CreateFileNode(ProjectElement item)
		{
			if (!System.IO.Path.GetExtension(item.Item.EvaluatedInclude).Equals(".aip", StringComparison.CurrentCultureIgnoreCase))
				return new FileNode(this, item);

			var node = new AdvInstProjectFileNode(this, item);
			node.OleServiceProvider.AddService(typeof(EnvDTE.Project), new OleServiceProvider.ServiceCreatorCallback(CreateServices), false);
			node.OleServiceProvider.AddService(typeof(ProjectItem), node.ServiceCreator, false);
			node.OleServiceProvider.AddService(typeof(VSProject), new OleServiceProvider.ServiceCreatorCallback(CreateServices), false);
			return node;
		}

		/// <summary>
		/// For an .aip source the target is overwritten. A valid .aip is then de-tokenized and the
		/// method returns without saving the project. Any other source, including an invalid .aip,
		/// only sets LoadFromTemplate and saves the project file with file-change notifications for
		/// it suspended. The extension test here is case-sensitive. Every failure, including a
		/// missing source, reaches the caller as a FileLoadException naming the target.
		/// </summary>
		public override void AddFileFromTemplate(string source, string target)
		{
			try
			{
				if (!File.Exists(source))
					throw new FileNotFoundException(string.Format("Template file not found: {0}", source));

				if (Path.GetExtension(source) == ".aip")
				{
					File.Copy(source, target, true);

					if (AiUtils.IsValidAip(source))
					{
						FileTemplateProcessor.UntokenFile(source, target);
						FileTemplateProcessor.Reset();
						return;
					}
				}
				SetProjectProperty(LOADFROMTEMPLATEPROPNAME, true.ToString());
				using (new SuspendFileChangesGuard(Site, FileName))
				{
					BuildProject.Save();
				}
			}
			catch (Exception e)
			{
				throw new FileLoadException("Failed to add template file to project", target, e);
			}
		}

		protected internal override DocumentManager GetDocumentManager()
		{
			// Initialize sets SupportsProjectDesigner to true, so the designer manager is the
			// normal result.
			if (SupportsProjectDesigner)
				return new AdvInstProjectDesignerDocumentManager(this);

			return null;
		}

		protected override ReferenceContainerNode CreateReferenceContainerNode()
		{
			return new AdvinstReferenceContainerNode(this);
		}

		protected override NodeProperties CreatePropertiesObject()
		{
			return new AdvInstProjectNodeProperties(this);
		}

		/// <summary>
		/// Opens the add-item dialog rooted at the project's directory with an empty filter. A
		/// failing HRESULT throws, and otherwise S_OK is returned whatever the user chose.
		/// </summary>
		protected override int AddItemToHierarchy(HierarchyAddType addType)
		{
			string filter = string.Empty;
			int dontShowAgain;
			uint uiFlags;
			IVsProject3 project = ProjectMgr;
			string baseDirectory = Path.GetDirectoryName(BaseURI.Uri.LocalPath);
			Guid projectGuid = ProjectGuid;
			var addItemDialog = GetService(typeof(IVsAddProjectItemDlg)) as IVsAddProjectItemDlg;

			if (addType == HierarchyAddType.AddNewItem)
				uiFlags = kAddNewItemDialogFlags;
			else
				uiFlags = kAddExistingItemDialogFlags;

			ErrorHandler.ThrowOnFailure(addItemDialog.AddProjectItemDlg(ID, ref projectGuid, project, uiFlags, null, null, ref baseDirectory, ref filter, out dontShowAgain));
			return VSConstants.S_OK;
		}

		protected override Guid[] GetConfigurationIndependentPropertyPages()
		{
			return null;
		}

		protected override Guid[] GetConfigurationDependentPropertyPages()
		{
                    return new Guid[] {
				typeof(AdvInstGeneralPropertyPage).GUID, 
				typeof(AdvInstDebugPropertyPage).GUID
			};

		}

		protected override Guid[] GetPriorityProjectDesignerPages()
		{
			return new Guid[] {
				typeof(AdvInstGeneralPropertyPage).GUID, 
				typeof(AdvInstDebugPropertyPage).GUID,
			};
		}

		#region overriden Command handling
		/// <summary>
		/// Stepping and start-without-debugging are hidden while Start stays enabled. In the 2K
		/// command set, project debug, project step-into and Add Reference are hidden. Every other
		/// command falls through to the base class.
		/// </summary>
		protected override QueryStatusResult QueryStatusCommandFromOleCommandTarget(Guid cmdGroup, uint cmd, out bool handled)
		{
			if (cmdGroup == VsMenus.GuidStandardCommandSet97)
			{
				switch ((VSConstants.VSStd97CmdID)cmd)
				{
					case VSConstants.VSStd97CmdID.StepInto:
					case VSConstants.VSStd97CmdID.StepOut:
					case VSConstants.VSStd97CmdID.StepOver:
					case VSConstants.VSStd97CmdID.StartNoDebug:
						handled = true;
						return QueryStatusResult.INVISIBLE;

					case VSConstants.VSStd97CmdID.Start:
						handled = true;
						return QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
				}
			}
			if (cmdGroup == VsMenus.GuidStandardCommandSet2K)
			{
				switch ((VSConstants.VSStd2KCmdID)cmd)
				{
					case VSConstants.VSStd2KCmdID.PROJSTARTDEBUG:
					case VSConstants.VSStd2KCmdID.PROJSTEPINTO:
					case VSConstants.VSStd2KCmdID.ADDREFERENCE:
						handled = true;
						return QueryStatusResult.INVISIBLE;

				}
			}
			return base.QueryStatusCommandFromOleCommandTarget(cmdGroup, cmd, out handled);
		}

		/// <summary>
		/// Folder creation and stepping are hidden on the node itself. Flags are OR-ed into the
		/// caller's result instead of replacing it.
		/// </summary>
		protected override int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
		{
			if (cmdGroup == VsMenus.GuidStandardCommandSet97)
			{
				switch ((VSConstants.VSStd97CmdID)cmd)
				{
					case VSConstants.VSStd97CmdID.NewFolder:
					case VSConstants.VSStd97CmdID.StepInto:
					case VSConstants.VSStd97CmdID.StepOut:
					case VSConstants.VSStd97CmdID.StepOver:
						result |= QueryStatusResult.INVISIBLE;
						return VSConstants.S_OK;
					case VSConstants.VSStd97CmdID.Start:
						result |= QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
						return VSConstants.S_OK;
				}
			}

			return base.QueryStatusOnNode(cmdGroup, cmd, pCmdText, ref result);
		}

        /// <summary>
        /// The state commands arrive with their id in itemId, as sent by SetSolutionAdvinstState.
        /// For example, itemId kCmdChangeStateReady sets Ready. The call still goes on to the base
        /// class.
        /// </summary>
        public override int ExecCommand(uint itemId, ref Guid guidCmdGroup, uint nCmdId, uint nCmdExecOpt, IntPtr pvain, IntPtr p)
        {
            if (ChangeStateCommands.Values.Contains(itemId))
            {
                this.AdvinstCurrentState =
                    ChangeStateCommands.Keys.First(k => ChangeStateCommands[k] == itemId);
            }

            return base.ExecCommand(itemId, ref guidCmdGroup, nCmdId, nCmdExecOpt, pvain, p);
        }

        protected override int ExecCommandOnNode(Guid cmdGroup, uint cmd, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
		{
			if (cmdGroup == VsMenus.GuidStandardCommandSet97)
			{
				switch ((VSConstants.VSStd97CmdID)cmd)
				{
					// Adding items is refused with an info message once an .aip child exists.
					// Without one, the break lets the base class open the dialog.
					case VSConstants.VSStd97CmdID.AddNewItem:
					case VSConstants.VSStd97CmdID.AddExistingItem:
						if (this.AdvInstFileNodes.Any())
						{
							UiNotificationHelper.ShowInfo(ProjectNode.ServiceProvider, AppResources.MsgAdvinstAipExists);
							return VSConstants.S_OK;
						}
						break;
					case VSConstants.VSStd97CmdID.BuildCtx:
					case VSConstants.VSStd97CmdID.RebuildCtx:
						CommitPendingChanges();
						break;
				}
			}

			return base.ExecCommandOnNode(cmdGroup, cmd, nCmdexecopt, pvaIn, pvaOut);
		}

		#endregion

		protected override ConfigProvider CreateConfigProvider()
		{
			return new AdvInstConfigProvider(this);
		}

		protected override void SetOutputLogger(Microsoft.VisualStudio.Shell.Interop.IVsOutputWindowPane output)
		{
			base.SetOutputLogger(output);
			// Set after the base call so it overrides whatever verbosity the base logger starts
			// with.
			this.BuildLogger.Verbosity = LoggerVerbosity.Normal;
		}

		public override void PrepareBuild(string config, bool cleanBuild)
		{
			if (AdvinstPrepareBuild != null)
			{
				AdvinstPrepareBuild(this, new EventArgs());
			}
			base.PrepareBuild(config, cleanBuild);
		}

		/// <summary>
		/// If a before-build handler throws, the post-build event is still raised before
		/// rethrowing, so listeners always see a matching end. On the normal path it is raised
		/// inside the completion callback, ahead of the caller's callback.
		/// </summary>
		internal override void BuildAsync(uint vsopts, string config, IVsOutputWindowPane output, string target, Action<MSBuildResult, string> uiThreadCallback)
		{
			try
			{
				OnAdvinstBeforeBuild();
			}
			catch
			{
				OnPostBuild();
				throw;
			}

			base.BuildAsync(vsopts, config, output, target, (res, str) =>
			{
				OnPostBuild();
				uiThreadCallback(res, str);
			});
		}

	/// <summary>
	/// Reports success without changing the project.
	/// </summary>
	public override int UpgradeProject(uint grfUpgradeFlags) {
		return VSConstants.S_OK;
	}



		public override object GetIconHandle(bool open)
		{
			return AppResources.solution_project.Handle;
		}
		/// <summary>
		/// Returns -1, an index outside the image list; the node's icon is supplied by
		/// GetIconHandle.
		/// </summary>
		public override int ImageIndex
		{
			get { return -1; }
		}
		#endregion

		public event AdvinstStateEventHandler AdvinstStateChanging;
		public event AdvinstStateEventHandler AdvinstStateChanged;

		/// <summary>
		/// Number of base images before the project images are appended, so a project image's index
		/// is this offset plus its MyCustomProjectImageName value. For example, 30 base images puts
		/// Project at 30.
		/// </summary>
		internal static int ProjectNodeImageOffset;
		/// <summary>
		/// Each image is recolored against the themed tool-window background, with magenta as the
		/// key color. Base images go first and project images second, so existing indices stay
		/// valid once the list replaces ImageHandler.ImageList.
		/// </summary>
		private void InitializeImageList()
		{
			ProjectNodeImageOffset = ImageHandler.ImageList.Images.Count;
            var uiShell = Site.GetService(typeof(SVsUIShell)) as IVsUIShell5;
            var colorCategory = new Guid("624ed9c3-bdfd-41fa-96c3-7c824ea32e3d");
            var backgroundColor = uiShell.GetThemedColor(ref colorCategory, "ToolWindowBackground", (uint)__THEMEDCOLORTYPE.TCT_Background);
            var imageList = new ImageList();
            

            foreach (var img in ImageHandler.ImageList.Images)
            {
                Bitmap bitmapImage = new Bitmap((Image) img);
                Bitmap bitmapImageInverted = VsThemeUtil.GetInvertedBitmap(uiShell, bitmapImage, Color.Magenta, backgroundColor);
                imageList.Images.Add(bitmapImageInverted);
                // The themed copy is what the list keeps; the plain copy is released.
                bitmapImage.Dispose();
            }

            foreach (var img in mProjectNodeImageList.Images)
            {
                Bitmap bitmapImage = new Bitmap((Image) img);
                Bitmap bitmapImageInverted = VsThemeUtil.GetInvertedBitmap(uiShell, bitmapImage, Color.Magenta, backgroundColor);
                imageList.Images.Add(bitmapImageInverted);
                bitmapImage.Dispose();
            }

            ImageHandler.ImageList = imageList;
        }


        /// <summary>
        /// The setter ignores an unchanged value. When leaving NotInstalled, it stops the monitor
        /// and reloads the MSBuild project from disk so it is evaluated again. It then stores the
        /// value, raises Changing (the field is already updated), restarts the monitor if the new
        /// state is NotInstalled, hooks or unhooks handlers, and raises Changed. On failure it logs
        /// the error, shows it, and sets oldState back through the setter. If the field had already
        /// changed, that runs a full transition back.
        /// </summary>
        public AdvinstState AdvinstCurrentState
		{
			get { return mAdvinstCurrentState; }
			private set
			{
				if (value == mAdvinstCurrentState) return;
				var oldState = mAdvinstCurrentState;
				try
				{
					if (mAdvinstCurrentState == AdvinstState.NotInstalled)
					{
						mAdvinstMonitor.Stop();
						var collection = Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection;
						collection.UnloadProject(BuildProject);
						BuildProject = collection.LoadProject(FileName);
					}
					mAdvinstCurrentState = value;
					if (AdvinstStateChanging != null)
						AdvinstStateChanging(this, new StateChangedEventArgs(oldState, value));
					if (mAdvinstCurrentState == AdvinstState.NotInstalled)
						mAdvinstMonitor.Start();
					bool initialize = value == AdvinstState.Ready;
					InitAdvinst(initialize);
					if (AdvinstStateChanged != null)
						AdvinstStateChanged(this, new StateChangedEventArgs(oldState, value));
				}
				catch (Exception ex)
				{
					AdvInstLogger.Error(ex);
					UiNotificationHelper.ShowError(Site, ex.Message);
					// A failure while leaving NotInstalled, before the field changed, makes the
					// assignment below do nothing: the monitor stopped for the change starts again.
					if (oldState == AdvinstState.NotInstalled && mAdvinstCurrentState == oldState)
						mAdvinstMonitor.Start();
					this.AdvinstCurrentState = oldState;
				}
			}
		}

        public delegate void AdvinstProjectBuildEventHandler(object sender, EventArgs e);
        public event AdvinstProjectBuildEventHandler AdvinstPrepareBuild;
        public event AdvinstProjectBuildEventHandler AdvinstBeforeBuild;
        public event AdvinstProjectBuildEventHandler AdvinstPostBuild;
		/// <summary>
		/// True only when the clipboard offers the file-list format. COM errors are logged and
		/// treated as nothing to paste.
		/// </summary>
		protected internal override bool AllowPasteCommand()
		{
			IDataObject clipboardObject = null;
			try
			{
				ErrorHandler.ThrowOnFailure(UnsafeNativeMethods.OleGetClipboard(out clipboardObject));
				if (clipboardObject == null) return false;
                                                           // now check if it is what we expect
                var formatEtc = Microsoft.VisualStudio.Project.DragDropHelper.CreateFormatEtc(kCfHDrop);
				int hr = clipboardObject.QueryGetData(new FORMATETC[] { formatEtc });
				// S_OK means the clipboard holds data in the format we asked for
				if (hr == VSConstants.S_OK)
				{
					return true;
				}
			}
			catch (ExternalException e)
			{
				AdvInstLogger.Info("Exception :" + e.Message);
				return false;
			}
			return false;
		}

        /// <summary>
        /// A null target gives E_INVALIDARG, a missing clipboard helper gives E_FAIL and an empty
        /// clipboard gives E_UNEXPECTED. The .aip file is added during selection processing. The
        /// finally block always hands the data to the helper's Paste, with DropEffect.None when
        /// processing failed. A COMException escaping that step becomes the returned result.
        /// </summary>
        protected internal override int PasteFromClipboard(HierarchyNode targetNode)
		{
			int result = VSConstants.E_FAIL;

			if (targetNode == null)
			{
				return VSConstants.E_INVALIDARG;
			}

			IVsUIHierWinClipboardHelper clipboardService = (IVsUIHierWinClipboardHelper)GetService(typeof(SVsUIHierWinClipboardHelper));
			if (clipboardService == null)
			{
				return VSConstants.E_FAIL;
			}

			try
			{
				// Get the clipboard object
				IDataObject clipboardDataObject = null;
				ErrorHandler.ThrowOnFailure(UnsafeNativeMethods.OleGetClipboard(out clipboardDataObject));
				if (clipboardDataObject == null)
				{
					return VSConstants.E_UNEXPECTED;
				}

				// Get the drop effect
				HierarchyNode.DropEffect dropEffect = HierarchyNode.DropEffect.None;

				// Get the drop data type
				DropDataType dropDataType = DropDataType.None;
				try
				{
					dropDataType = AdvInstProcessSelectionDataObject(clipboardDataObject, targetNode.GetDragTargetHandlerNode());
					dropEffect = QueryDropEffect(dropDataType, 0);
				}
				catch (AdvInstAipAddException ex)
				{
					AdvInstLogger.Info("Exception : " + ex.Message);
					if (!Microsoft.VisualStudio.Project.Utilities.IsInAutomationFunction(Site)) UiNotificationHelper.ShowError(Site, ex.Message);
				}
				catch (ExternalException ex)
				{
					AdvInstLogger.Info("Exception : " + ex.Message);
					// If the clipboard does not contain the needed data, we won't set the drop effect.
					// The drop effect will be set to DROPEFFECT.DROPEFFECT_NONE already

					// If the drop data type is Shell, we still will let the project node paste the files.
					if (dropDataType != DropDataType.Shell) throw;
				}
				finally
				{
					result = clipboardService.Paste(clipboardDataObject, (uint)dropEffect);
				}
			}
			catch (COMException e)
			{
				AdvInstLogger.Info("Exception : " + e.Message);
				result = e.ErrorCode;
			}
			return result;
		}

		/// <summary>
		/// The effect is zeroed first, so any early return reports no drop, and an unknown item id
		/// returns S_FALSE. Only shell file drops return S_OK. Invalid, duplicate or missing .aip
		/// files are shown to the user outside automation and return E_FAIL, while other exceptions
		/// propagate.
		/// </summary>
		public override int Drop(IDataObject pDataObject, uint grfKeyState, uint itemid, ref uint pdwEffect)
		{
			if (pDataObject == null)
			{
				return VSConstants.E_INVALIDARG;
			}

			pdwEffect = 0;

			HierarchyNode targetFolder = this.NodeFromItemId(itemid);
			if (targetFolder != null)
			{
				targetFolder = targetFolder.GetDragTargetHandlerNode();
			}
			else
			{
				return VSConstants.S_FALSE;
			}
			try
			{
				// Process the items that were dragged and dropped
				DropDataType ddt = DropDataType.None;
				ddt = AdvInstProcessSelectionDataObject(pDataObject, targetFolder);

				// Determine the drop effect
				pdwEffect = Convert.ToUInt32(QueryDropEffect(ddt, grfKeyState));

				return ddt == DropDataType.Shell ? VSConstants.S_OK : VSConstants.E_FAIL;
			}
			catch (Exception e)
			{
				if (e is AdvInstAipAddException || e is FileNotFoundException)
				{
					AdvInstLogger.Info("Exception : " + e.Message);
					if (!Microsoft.VisualStudio.Project.Utilities.IsInAutomationFunction(Site)) UiNotificationHelper.ShowError(Site, e.Message);
					return VSConstants.E_FAIL;
				}
				else
					throw;
			}

		}

		#region CapyUtility

		/// <summary>
		/// Checks run in a fixed order: every file must be a valid .aip, no .aip child may exist
		/// yet, and exactly one file may be given. For example, two valid files dropped into an
		/// empty project fail on the count, while one valid file dropped into a project that
		/// already has one fails on the existing check. An empty list returns None and adds
		/// nothing.
		/// </summary>
		internal DropDataType AdvInstProcessSelectionDataObject(IDataObject dataObject, HierarchyNode targetNode)
		{
			DropDataType ddt = DropDataType.None;

			List<string> filesDropped = DragDropHelper.GetDroppedFiles(kCfHDrop, dataObject, out ddt);

			if (filesDropped.Count == 0)
				return DropDataType.None;

			var invalidAip = filesDropped.Find(x => !AiUtils.IsValidAip(x));
			if (invalidAip != null)
				throw new AdvInstAipAddException(string.Format(AppResources.ErrInvalidAipFile, invalidAip));

			if (AdvInstFileNodes.Any()) throw new AdvInstAipAddException(AppResources.MsgAdvinstAipExists);

			if (filesDropped.Count > 1)
				throw new AdvInstAipAddException(AppResources.ErrMultipleAip);

			string[] files = filesDropped.ToArray();

			// A null target adds the file under the project node itself.
			HierarchyNode targetHierarchy = (targetNode != null ? targetNode : this);

			VSADDRESULT[] vsaddresult = new VSADDRESULT[1];
			vsaddresult[0] = VSADDRESULT.ADDRESULT_Failure;

			int ret = AddItem(targetHierarchy.ID, VSADDITEMOPERATION.VSADDITEMOP_OPENFILE, null, (uint)filesDropped.Count, files, IntPtr.Zero, vsaddresult);
			// Success, S_FALSE, a cancelled command or a cancelled add all pass without an
			// exception. Any other HRESULT is thrown.
			if (ret != VSConstants.S_OK && ret != VSConstants.S_FALSE && ret != unchecked((int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_CANCELED) && vsaddresult[0] != VSADDRESULT.ADDRESULT_Cancel)
			{
				ErrorHandler.ThrowOnFailure(ret);
			}

			return ddt;
		}

		#endregion
	}
}
