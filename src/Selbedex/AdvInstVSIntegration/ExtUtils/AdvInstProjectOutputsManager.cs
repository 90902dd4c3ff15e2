/*
 * Detects the build outputs of Visual Studio projects for an Advanced Installer project by running
 * the MSBuild "Detection" target from an installed targets script. The public entry points take
 * projects from three sources: all solution projects, a given list of DTE projects, or the
 * projects referenced by the installer project. Each source turns its projects into
 * BuildProjectInfo records, using ShouldIgnore to filter, GetSupportedOutputGroups to choose
 * output groups and any matching reference node for the shortcut flag. GetProjectsOutputs adds
 * these records as ProjectReference items, builds the target and converts the returned items into
 * IVsProject objects. The mDetectPublish flag is cleared by AdvinstBeforeBuild and set again by
 * AdvinstPostBuild; it is passed as the DetectPublish property and also chooses which output pane
 * receives the log.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using EnvDTE;
using EnvDTE80;
using Advinst.Interop;
using Selbedex.AdvInstVSIntegration.VsIntegration;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Build;
using Microsoft.Build.Framework;
using Microsoft.Build.Execution;
using Microsoft.Build.Evaluation;
using System.Linq;
using Project = EnvDTE.Project;
using IVsProject = Advinst.Interop.IVsProject;
using IVsOutputGroup = Advinst.Interop.IVsOutputGroup;
using IVsOutputGroup2 = Advinst.Interop.IVsOutputGroup2;

namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    public class AdvInstProjectOutputsManager : IProjectOutputsManager
    {
        #region Constants
        public static readonly Guid kVdprojProjectType = new Guid("54435603-DBB4-11D2-8724-00A0C9A8B90C");
        public static readonly Guid kIsprojProjectType = new Guid("FBB4BD86-BF63-432A-A6FB-6CF3A1288F83");
        public static readonly Guid kWixprojProjectType = new Guid("930C7802-8A8C-48F9-8165-68863BCCD9DD");
        public static readonly Guid kWebSiteType = new Guid("E24C65DC-7377-472B-9ABA-BC803B73C61A");
        /// <summary>
        /// Output pane that detection logs go to; the constructor creates it under the title
        /// "Detection" if it does not exist yet.
        /// </summary>
        public static readonly Guid kDetectionOutputPane = new Guid("{B3EF016C-BF4D-4DD5-B821-04B0FE274ECB}");

        const string kProjectItemName = "ProjectReference";
        const string kDetectionTarget = "Detection";
        const string kDetectPublishProp = "DetectPublish";

        /// <summary>
        /// Resolved against the 32-bit Program Files folder in the next field; GetProjectsOutputs
        /// loads that absolute path as the MSBuild project that receives the detection items.
        /// </summary>
        static readonly string kAdvinstTargetsScriptRelPath = "MSBuild\\Selbedex\\Advanced Installer\\AdvInstExtTasks.Targets";
        static readonly string kAdvinstTargetsScriptAbsPath = Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.ProgramFilesX86), kAdvinstTargetsScriptRelPath);

        /// <summary>
        /// Of these names, only SolutionDir is set in this class, in GetProjectsOutputs.
        /// </summary>
        public const string kSolutionDirProperty = "SolutionDir";
        public const string kSolutionPathProperty = "SolutionPath";
        public const string kSolutionNameProperty = "SolutionName";
        public const string kSolutionFileNameProperty = "SolutionFileName";
        public const string kSolutionExtProperty = "SolutionExt";
        #endregion

        #region Fields
        string mFileName;   //current AIP to be exported to installer
        IAiReferencedOutputsProvider mAiReferencedOutputsProvider;
        IVsOutputWindowPane mBuildPane;
        IVsOutputWindowPane mDetectionPane;
        #endregion

        public delegate void ProjectOutputChangedDelegate(object sender, ProjectOutputChangeEventArgs e);

        #region Static Methods
        /// <summary>
        /// True only for the three installer project kinds, and ShouldIgnore also excludes those
        /// same kinds from detection.
        /// </summary>
        public static bool CanImportProject(IVsHierarchy aProjHierarchy)
        {
            return CanImportProjectKind(AdvInstAutomationUtil.GetProjectKind(aProjHierarchy));
        }
        /// <summary>
        /// Starts from the full AdvInstConsts list. CPS projects get only PublishOutput; web sites
        /// and projects whose first extender is "WebApplication" get only WebsiteOutput; all other
        /// projects get the full list minus both of those groups.
        /// </summary>
        public List<string> GetSupportedOutputGroups(Project aProject)
        {
            List<string> result = new List<string>(AdvInstConsts.SupportedOutputsGroups);
            try
            {
                if (AdvInstAutomationUtil.IsCpsProject(AdvInstAutomationUtil.GetProjectHierarchy(ServiceProvider, aProject)))
                {
                    return new List<string> { "PublishOutput" };
                }
                else
                {
                    result.Remove("PublishOutput");
                }
				Guid guid;
				// The result is null when ExtenderNames is not a string array, and the null check
				// below then skips the WebApplication test.
				string[] projectTypes = aProject.ExtenderNames as string[];
				
                if ((Guid.TryParse(aProject.Kind, out guid) && (guid == kWebSiteType)) || 
                    (projectTypes != null && projectTypes.Length > 0 && projectTypes.First() == "WebApplication"))
                {
                    return new List<string> { "WebsiteOutput" };
                }
                else
                {
                    result.Remove("WebsiteOutput");
                }
            }
            catch
            {
                result.Remove("WebsiteOutput");
            }

            return result;
        }
        public static bool CanImportProjectKind(Guid aProjectType)
        {
            List<Guid> installerProjectKinds = new List<Guid>
            {
                kVdprojProjectType, kIsprojProjectType, kWixprojProjectType
            };
            return installerProjectKinds.Contains(aProjectType);
        }
        #endregion

        #region IProjectOutputsManager

        public event ProjectOutputChangedDelegate ProjectOutputChanged;

        /// <summary>
        /// Subscribers are raised only for projects that ShouldIgnore accepts, so a null project is
        /// logged but never forwarded.
        /// </summary>
        public void NotifyProjectChanged(object sender, ProjectOutputChangeEventArgs e)
        {
            AdvInstLogger.Info(string.Format(
                "{0} : Entering NotifyProjectChange(). Project: {1}, Reason: {2} ",
                this.ToString(),
                e.Project != null ? e.Project.Name : "null",
                e.Reason.ToString()
            ));
            if (ProjectOutputChanged != null && !ShouldIgnore(e.Project))
            {
                ProjectOutputChanged(sender, e);
            }
        }
        #endregion

        #region Instance Members
        MSBuildOutputsManager mMSBuildOutputsManager = new MSBuildOutputsManager();

        #endregion

        #region Constructor
        /// <summary>
        /// True outside an Advanced Installer build and false between its before-build and
        /// post-build events; it is read as DetectPublish and to choose the log pane.
        /// </summary>
        bool mDetectPublish = true;
        public AdvInstProjectOutputsManager(
            string aAipFile, 
            IServiceProvider aServiceProvider, 
            IAiReferencedOutputsProvider aProjectManager)
        {
            mFileName = aAipFile;

            mAiReferencedOutputsProvider = aProjectManager;
            ServiceProvider = aServiceProvider;

            // This cast throws InvalidCastException unless ProjectMgr is an AdvInstProjectNode.
            AdvInstProjectNode projectNode = (AdvInstProjectNode)mAiReferencedOutputsProvider.ReferenceContainer.ProjectMgr;
            projectNode.AdvinstBeforeBuild += (o, e) => { mDetectPublish = false; };
            projectNode.AdvinstPostBuild += (o, e) => { mDetectPublish = true; };

            // When the output window service is missing, both panes stay null and AddBuildLogger
            // attaches no logger.
            IVsOutputWindow outputWindow = ServiceProvider.GetService(typeof(SVsOutputWindow)) as IVsOutputWindow;
            if (outputWindow != null)
            {
                Guid guid = VSConstants.BuildOutput;
                outputWindow.GetPane(ref guid, out mBuildPane);

                guid = kDetectionOutputPane;
                outputWindow.GetPane(ref guid, out mDetectionPane);
                // CreatePane does not return the pane, so it is fetched again afterwards; the
                // arguments 0 and 1 mean the pane starts hidden and is cleared with the solution.
                if (mDetectionPane == null)
                {
                    // The GUID is passed by ref, so it is reset before each call.
                    guid = kDetectionOutputPane;
                    outputWindow.CreatePane(ref guid, kDetectionTarget, 0, 1);
                    guid = kDetectionOutputPane;
                    outputWindow.GetPane(ref guid, out mDetectionPane);
                }
            }
        }
        #endregion

        #region Properties
        public IServiceProvider ServiceProvider { get; private set; }

        public IEnumerable<AdvinstProjectReferenceNode> ReferencedProjects
        {
            get { return mAiReferencedOutputsProvider.GetReferencedProjects(); }
        }
        #endregion

        public IEnumerable<IVsProject> GetSolutionProjectsOutputs()
        {
            return GetProjectsOutputs(GetSolutionProjectsInfo());
        }

        public IEnumerable<IVsProject> GetDteProjectsOutputs(IEnumerable<Project> aProjects)
        {
            var projs = aProjects
                .Where(p => !ShouldIgnore(p))
                .Select(p => GetProjectInfo(p));

            return GetProjectsOutputs(projs);
        }

        public IEnumerable<IVsProject> GetReferencedProjectsOutputs()
        {
            List<BuildProjectInfo> projects = new List<BuildProjectInfo>();
            foreach (AdvinstProjectReferenceNode refNode in ReferencedProjects)
            {
                // References that have no outputs, or whose project cannot be found in the
                // solution, are dropped and are not detected.
                List<string> outputs = refNode.GetOutputs();
                if (outputs.Count == 0)
                {
                    continue;
                }

                Project prj = AdvInstAutomationUtil.FindProjectById(ServiceProvider, refNode.ReferencedProjectGuid.ToString());
                if (prj != null)
                {
                    projects.Add(GetProjectInfo(prj, outputs));
                }
            }

            return GetProjectsOutputs(projects);
        }

        void ClearOutputGroups(IEnumerable<IVsOutputGroup> aGroups)
        {
            foreach (IVsOutputGroup group in aGroups)
            {
                group.OutputFiles = null;
            }
        }
        /// <summary>
        /// Returns true for a null project, the Advanced Installer project kind itself, the
        /// installer kinds, a project without a ConfigurationManager, or any exception, such as a
        /// Kind string that is not a GUID.
        /// </summary>
        bool ShouldIgnore(EnvDTE.Project aProject)
        {
            try
            {
                if (aProject == null)
                {
                    return true;
                }

                Guid prjType = new Guid(aProject.Kind);
                if (prjType == GuidList.GuidAdvInstProjectFactory)
                {
                    return true;
                }

                if (CanImportProjectKind(prjType))
                {
                    return true;
                }

                if (aProject.ConfigurationManager == null)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return true;
            }

            return false;
        }
        IEnumerable<IVsProject> GetProjectsOutputs(IEnumerable<BuildProjectInfo> aProjectsToDetect)
        {
            // An empty input returns at once, without starting a build.
            if (aProjectsToDetect.Count() == 0)
            {
                return new List<IVsProject>();
            }

            BuildManager manager = new BuildManager();
            // One script project holds the items for every call; the finally block removes them so
            // the next call starts empty.
            Microsoft.Build.Evaluation.Project proj = MSBuildOutputsManager.GetProjectFromFile(kAdvinstTargetsScriptAbsPath);
            try
            {
                //create the BuildParameters object
                BuildParameters buildParameters = new BuildParameters(ProjectCollection.GlobalProjectCollection);
                // While an Advanced Installer build is running, the log goes to the Build pane,
                // and otherwise to the Detection pane.
                AddBuildLogger(buildParameters, !mDetectPublish);

                manager.BeginBuild(buildParameters);

                // A trailing separator is appended, so that a solution at C:\S\a.sln gives C:\S\
                // as SolutionDir.
                string solutionDir = Path.GetDirectoryName((ServiceProvider.GetService(typeof(DTE)) as DTE).Solution.FileName) + Path.DirectorySeparatorChar;
                proj.SetProperty(kSolutionDirProperty, solutionDir);

                foreach (BuildProjectInfo info in aProjectsToDetect)
                {
                    // Output group names are joined with semicolons, so ["X","Y"] becomes "X;Y" in
                    // the OutputsToImport metadata.
                    var outputGroups = string.Join(";", info.OutputGroups);
                    var metadata = new Dictionary<string, string>
                    {
                        { "OutputsToImport", outputGroups },
                        { "Project", info.Id },
                        { "Name", info.Name },
                        { "CreateShortcut", info.CreateShortcut.ToString() }
                    };

                    proj.AddItem(kProjectItemName, info.FilePath, metadata);
                    // The same value is set on every pass, so the property ends up holding the
                    // current flag.
                    proj.SetProperty(kDetectPublishProp, mDetectPublish.ToString());
                }

                BuildRequestData requestData = new BuildRequestData(proj.CreateProjectInstance(), new[] { kDetectionTarget });
                var result = manager.PendBuildRequest(requestData).Execute();

                // Only the items produced by the Detection target are turned into results.
                return GetAdvinstProjectsOutputs(result.ResultsByTarget[kDetectionTarget].Items);
            }
            finally
            {
                //remove project items
                for (int i = proj.Items.Count - 1; i >= 0; --i)
                {
                    proj.RemoveItem(proj.Items.ElementAt(i));
                }

                if (manager != null)
                {
                    manager.EndBuild();
                }
            }
        }
        /// <summary>
        /// Attaches the returned logger to the build parameters with detailed logging;
        /// aBuildInProgress chooses the Build pane over the Detection pane, and a missing pane
        /// means no logger.
        /// </summary>
        IDEBuildLogger AddBuildLogger(BuildParameters aBuildParameters, bool aBuildInProgress)
        {
            IVsOutputWindowPane buildOutputPane = aBuildInProgress ? mBuildPane : mDetectionPane;
            if (buildOutputPane == null)
            {
                return null;
            }

            IDEBuildLogger logger = new IDEBuildLogger(buildOutputPane, new TaskProvider(ServiceProvider), mAiReferencedOutputsProvider.Hierarchy);
            ILocalRegistry2 localRegistry = ServiceProvider.GetService(typeof(SLocalRegistry)) as ILocalRegistry2;
            if (localRegistry != null)
            {
                string localRegistryRoot;
                localRegistry.GetLocalRegistryRoot(out localRegistryRoot);
                if (!String.IsNullOrEmpty(localRegistryRoot))
                {
                    logger.BuildVerbosityRegistryRoot = localRegistryRoot;
                }
            }

            ProjectNode node = mAiReferencedOutputsProvider.Hierarchy as ProjectNode;
            if (node != null)
            {
                logger.ErrorString = node.ErrorString;
                logger.WarningString = node.WarningString;
            }

            // This replaces any loggers already set on the parameters.
            aBuildParameters.Loggers = new ILogger[] { logger };
            aBuildParameters.LogTaskInputs = true;
            aBuildParameters.OnlyLogCriticalEvents = false;
            aBuildParameters.LogInitialPropertiesAndItems = true;
            aBuildParameters.DetailedSummary = true;

            buildOutputPane.Activate(); // Brings this pane into view

            return logger;
        }

        /// <summary>
        /// The Select is lazy, so each detected project becomes a VsProjectClass only when the
        /// result is enumerated. CreateShortcut is copied only to groups that implement
        /// IVsOutputGroup2.
        /// </summary>
        public IEnumerable<IVsProject> GetAdvinstProjectsOutputs(ITaskItem[] aDetectedItems)
        {
            return mMSBuildOutputsManager
                .GetProjectsOutputs(aDetectedItems)
                .Select(proj =>
                {
                    IVsProject vsProj = new VsProjectClass
                    {
                        Id = proj.Id,
                        Name = proj.Name
                    };

                    foreach (var kvp in proj.Groups)
                    {
                        var vsOutGroup = vsProj.AddOutputGroup(kvp.Key);
                        vsOutGroup.OutputFiles = kvp.Value.ToArray();

						var vsOutGroup2 = vsOutGroup as IVsOutputGroup2;

						if (vsOutGroup2 != null)
						{
							vsOutGroup2.CreateShortcut = proj.CreateShortcut;
						}
                    }

                    return vsProj;
                });
        }
        /// <summary>
        /// Each project that is not ignored is saved before detection, so that the build reads its
        /// current state from disk.
        /// </summary>
        IEnumerable<BuildProjectInfo> GetSolutionProjectsInfo()
        {
            var dteProjects = AdvInstAutomationUtil.GetAllProjects(ServiceProvider)
                .Where(p => !ShouldIgnore(p));

            //force save of all projects so when the detect we have the 
            //fresh values
            foreach (var p in dteProjects)
            {
                p.Save(p.FullName);
            }

            return dteProjects.Select(p => GetProjectInfo(p));
        }

        /// <summary>
        /// The shortcut flag comes from the reference node with the same project GUID, and is true
        /// when no such node exists.
        /// </summary>
        BuildProjectInfo GetProjectInfo(Project aProject, IEnumerable<string> aOutputs)
        {
            Guid prjId = AdvInstAutomationUtil.GetProjectGuid(ServiceProvider, aProject);
            var refNode = ReferencedProjects.FirstOrDefault(r => r.ReferencedProjectGuid == prjId);
            
            bool createShortcut = refNode != null ? refNode.CreateShortcut : true;
            return new BuildProjectInfo(aProject.FullName, prjId, aProject.Name, createShortcut, aOutputs);
        }
        BuildProjectInfo GetProjectInfo(Project aProject)
        {
            return GetProjectInfo(aProject, GetSupportedOutputGroups(aProject));
        }
    }
}
