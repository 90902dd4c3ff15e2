using Advinst.Interop;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using EnvDTE;
using EnvDTE80;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using Microsoft.VisualStudio.Shell;
using System.Windows;
using VSLangProj;
namespace Selbedex.AdvInstVSIntegration.VsPackage.Utils
{
    public class AdvinstProjectExtender
    {
        /// <summary>
        /// Build type of UWP (appx) builds.
        /// </summary>
        const int AppxBuildType = AdvInstConsts.UWPBUILDTYPE;

        /// <summary>
        /// Fired when project files collection is updated.
        /// </summary>
        public event EventHandler<ProjectEventArgs> FilesUpdated;
        /// <summary>
        /// Fired when project launch conditions collection is updated.
        /// </summary>
        public event EventHandler<ProjectEventArgs> LaunchConditionsUpdated;

        /// <summary>
        /// Fired when install params are updated.
        /// </summary>
        public event EventHandler<ProjectEventArgs> InstallParamsUpdated;
        /// <summary>
        /// Fired when product details are updated.
        /// </summary>
        public event EventHandler<ProjectEventArgs> ProductDetailsUpdated;

        /// <summary>
        /// Fired when dialogs set is updated.
        /// </summary>
        public event EventHandler<ProjectEventArgs> DialogsUpdated;

        /// <summary>
        /// Fired when Digital Signature is updated
        /// </summary>
        public event EventHandler<ProjectEventArgs> DigiSignUpdated;

        //publish events
        /// <summary>
        /// Fired when project is about to be saved
        /// </summary>
        public event EventHandler<ProjectSavedEventArgs> BeforeProjectSave;

        /// <summary>
        /// Fired when the project is saved
        /// </summary>
        public event EventHandler<ProjectSavedEventArgs> ProjectSaved;

        #region project outputs
        /// <summary>
        /// Fired when an output group is added.
        /// </summary>
        public event EventHandler<VsProjectOutputGroupAddedEventArgs> OutputGroupAdded;
        /// <summary>
        /// Fired when an output group is removed.
        /// </summary>
        public event EventHandler<VsProjectOutputGroupEventArgs> OutputGroupRemoved;
        /// <summary>
        /// Fired when the project has synchroizing.
        /// </summary>
        public event EventHandler<VsProjectEventArgs> ProjectSynchronized;
        #endregion

        #region notification

        public delegate void ReadOnlyChangedHandler(object sender, bool aValue);
        public ReadOnlyChangedHandler ReadOnlyChanged;

        public delegate void ProjectModifiedHandler(object sender, bool aValue);
        /// <summary>
        /// This field uses the ReadOnlyChangedHandler type, so ProjectModifiedHandler is not used
        /// here.
        /// </summary>
        public ReadOnlyChangedHandler ProjectModified;

        void NotifyReadOnlyChanged(bool aIsReadOnly)
        {
            ReadOnlyChanged?.Invoke(this, aIsReadOnly);
        }

        public void NotifyProjectModified(bool aIsModified)
        {
            ProjectModified?.Invoke(this, aIsModified);
        }
        
        void NotifyProjectSynchronized(IVsProject aProject)
        {
            if (ProjectSynchronized != null)
            {
                ProjectSynchronized(this, new VsProjectEventArgs(aProject));
            }
        }

        void NotifyOutputGroupAdded(IVsProject aProject, IVsOutputGroup aGroup, IAdvinstVsProjectOutput[] aOutputs, IAdvinstShortcut[] aShortcutsGenerated)
        {
            if (OutputGroupAdded != null)
            {
                OutputGroupAdded(this, new VsProjectOutputGroupAddedEventArgs(aProject, aGroup, aOutputs, aShortcutsGenerated));
            }
        }

        private void NotifyProjectOutputGroupRemoved(IVsProject aProject, string aGroupName)
        {
            if (OutputGroupRemoved != null)
            {
                OutputGroupRemoved(this, new VsProjectOutputGroupEventArgs(aProject, aGroupName));
            }
        }

        void NotifyFilesUpdated()
        {
            if (FilesUpdated != null)
            {
                FilesUpdated(this, new ProjectEventArgs(ProjectObject));
            }
        }
        void NotifyLaunchConditionsUpdated()
        {
            if (LaunchConditionsUpdated != null)
            {
                LaunchConditionsUpdated(this, new ProjectEventArgs(ProjectObject));
            }
        }
        void NotifyInstallParamsUpdated()
        {
            if(InstallParamsUpdated != null)
            {
                InstallParamsUpdated(this, new ProjectEventArgs(ProjectObject));
            }
        }

        void NotifyProductDetailsUpdated()
        {
            if (ProductDetailsUpdated != null)
            {
                ProductDetailsUpdated(this, new ProjectEventArgs(ProjectObject));
            }
        }
        void NotifyDialogsUpdated()
        {
            if (DialogsUpdated != null)
            {
                DialogsUpdated(this, new ProjectEventArgs(ProjectObject));
            }
        }

        void NotifyDigiSignUpdated()
        {
            if (DigiSignUpdated != null)
            {
                DigiSignUpdated(this, new ProjectEventArgs(ProjectObject));
            }
        }

        void NotifyBeforeProjectSave(string aFile)
        {
            if(BeforeProjectSave != null)
            {
                BeforeProjectSave(this, new ProjectSavedEventArgs(ProjectObject, aFile));
            }
        }

        void NotifyProjectSaved(string aFile)
        {
            if (ProjectSaved != null)
            {
                ProjectSaved(this, new ProjectSavedEventArgs(ProjectObject, aFile));
            }
        }

        /// <summary>
        /// Builds are reported first, one AipBuildUpdated per build followed by
        /// AipBuildListUpdated, then each data area in a fixed order.
        /// </summary>
        void NotifyProjectLoaded()
        {
            NotifyAipBuildsUpdated(ProjectObject.Builds);
            NotifyFilesUpdated();
            NotifyInstallParamsUpdated();
            NotifyProductDetailsUpdated();
            NotifyLaunchConditionsUpdated();
            NotifyDialogsUpdated();
            NotifyDigiSignUpdated();
        }
        #endregion

        #region builds notifications

        /// <summary>
        /// Fired when an AIP build has been created
        /// </summary>
        public event EventHandler<AipBuildEventArgs> AipBuildCreated;

        /// <summary>
        /// Fired when an AIP build has been updated
        /// </summary>
        public event EventHandler<AipBuildEventArgs> AipBuildUpdated;

        /// <summary>
        /// Fired when an AIP build has been deleted
        /// </summary>
        public event EventHandler<AipBuildDeletedEventArgs> AipBuildDeleted;

        /// <summary>
        /// Fired when there is a change in AIP builds
        /// </summary>
        public event EventHandler<BuildsEventArgs> AipBuildListUpdated;

        void NotifyAipBuildCreated(IAdvinstBuild aBuild)
        {
            if( AipBuildCreated != null )
            {
                AipBuildCreated(this, new AipBuildEventArgs(aBuild,ProjectObject));
            }
        }

        void NotifyBuildUpdated(IAdvinstBuild aBuild)
        {
            if ( AipBuildUpdated != null)
            {
                AipBuildUpdated(this, new AipBuildEventArgs(aBuild,ProjectObject));
            }
        }

        void NotifyAipBuildDeleted(AipBuildDeletedEventArgs e)
        {
            if (AipBuildDeleted != null)
            {
                // A new args object is created that carries only the build name.
                AipBuildDeleted(this, new AipBuildDeletedEventArgs(e.BuildName));
            }
        }

        /// <summary>
        /// aBuilds is enumerated twice, once here and once by listeners of the list event, so it
        /// should be a stable collection.
        /// </summary>
        void NotifyAipBuildsUpdated(IEnumerable<IAdvinstBuild> aBuilds)
        {
            foreach(IAdvinstBuild build in aBuilds)
            {
                NotifyBuildUpdated(build);
            }

            if (AipBuildListUpdated != null)
            {
                AipBuildListUpdated(this, new BuildsEventArgs(aBuilds ,ProjectObject));
            }
        }

        #endregion

        /// <summary>
        /// A wrapper around the AdvinstProject object providing events
        /// corresponding to the data available in the framework
        /// </summary>
        /// <param name="aServiceProvider"></param>
        /// <param name="aOutputsManager"></param>
        public AdvinstProjectExtender(IServiceProvider aServiceProvider, IProjectOutputsManager aOutputsManager)
        {
            ProjectObject = new AdvinstProject();
            DigiSign = ProjectObject as IDigitalSignature;
            ServiceProvider = aServiceProvider;
            OutputsManager = aOutputsManager;
        }

        #region project props

        public IAdvinstProject ProjectObject { get; private set; }
        public IAdvinstProject2 ProjectObject2
        {
            get
            {
                return ProjectObject as IAdvinstProject2;
            }
        }
        public IDigitalSignature DigiSign { get; private set; }
        //Trusted Signing
        public IDigitalSignature2 DigiSignTrustedSigning
        {
            get
            {
                return DigiSign as IDigitalSignature2;
            }
        }
        //file path
        public string ProjectFilePath { get; private set; }
        bool mIsReadOnly = false;
        public bool IsReadOnly
        {
            get
            {
                return mIsReadOnly;
            }
            set 
            {
                // Listeners are notified on every set, even when the value does not change.
                mIsReadOnly = value;
                NotifyReadOnlyChanged(value);
            }
        }
        /// <summary>
        /// This property is write-only: setting it only raises ProjectModified and stores nothing.
        /// </summary>
        public bool IsModified
        {
            set
            {
                NotifyProjectModified(value);
            }
        }
        public IServiceProvider ServiceProvider { get; private set; }
        public IProjectOutputsManager OutputsManager { get; private set; }
        #endregion

        public AdvinstProjectLicenseType Type
        {
            get
            {
                return ProjectObject.Type;
            }
            set
            {
                // Changing the license type is done with file change notifications suspended for
                // the project file. DigiSign is then fetched again, because the signature
                // interface may differ after the change.
                using (var suspendGuard = new SuspendFileChangesGuard(ServiceProvider, ProjectFilePath))
                {
                    ProjectObject.Type = value;
                    DigiSign = ProjectObject as IDigitalSignature;
                }
                // A type change is reported as a full reload, so all listeners refresh builds,
                // files, parameters, details, launch conditions, dialogs and signature.
                NotifyProjectLoaded();
                NotifyProjectModified(true);
            }
        }

        /// <summary>
        /// Must be called after each call to AdvInstProject.
        /// </summary>
        /// <param name="aImportPath"></param>
        /// <param name="aResourcesFolder"></param>
        public void ImportUwpAppx(string aImportPath, string aResourcesFolder)
        {
            ProjectObject.ImportUwpAppx(aImportPath, aResourcesFolder);
            NotifyProjectLoaded();
            NotifyProjectModified(true);
        }

        /// <summary>
        /// Load a solution and fire events on success.
        /// </summary>
        /// <param name="aFilePath">Project file path.</param>
        public void LoadFromFile(string aFilePath)
        {
            try
            {
                ProjectObject.LoadFromFile(aFilePath);
                // DigiSign is fetched again after every load, because the loaded project object
                // decides which signature interface is available.
                DigiSign = ProjectObject as IDigitalSignature;
                //update file
                ProjectFilePath = aFilePath;
                //notify
                NotifyProjectLoaded();
                // A project that has just loaded counts as unmodified, while the import and sync
                // paths mark it modified.
                NotifyProjectModified(false);
            }
            catch (Exception ex)
            {
                // Any load failure is wrapped with the file path. ProjectFilePath keeps its
                // previous value, since it is assigned only after a successful load.
                throw new Exception("Unable to load project from file " +
                        aFilePath, ex);
            }
        }

        /// <summary>
        /// Imports product details and files info from the given aip. Fires events on success.
        /// </summary>
        /// <param name="aFilePath"></param>
        public void ImportFromFile(string aFilePath)
        {
            ProjectObject.ImportFromFile(aFilePath);
            NotifyProjectLoaded();
        }

        /// <summary>
        ///     Imports product details, files info, and other properties from one or more WiX Toolset files. If the project being imported has
        ///     multiple WiX files (.wxs) ,they need to be passed together, in order for the resulted AIP project to have the correct Media table.
        ///     <note type="note">
        ///         This is not available on all versions of Advanced Installer.
        ///     </note>
        /// </summary>
        /// <param name="aWixFiles">Array with project file paths</param>
        public void ImportWix(string[] aWixFiles)
        {
            // ProjectObject2 is null when the installed COM object does not implement
            // IAdvinstProject2.
            if (ProjectObject2 == null)
                throw new Exception("Importing wix files is not available on this Advanced Installer version. Please update Advanced Installer");
            ProjectObject2.ImportWix(aWixFiles);
            NotifyProjectLoaded();
        }

        /// <summary>
        /// Bring all project outputs to the state saved in the advinst object.
        /// </summary>
        /// <param name="aProject"></param>
        public void SynchronizeProjectOutputs(IVsProject aProject, string aUwpAppExe)
        {
            ProjectObject.SyncProjectOutputs(aProject, aUwpAppExe);
            NotifyProjectSynchronized(aProject);
            NotifyProjectModified(true);
        }

        /// <summary>
        /// Save project to last used file. This need to be called only once per project.
        /// </summary>
        public void Save()
        {
            Save(ProjectFilePath);
        }

        /// <summary>
        /// Save project to the given file. Must be called instead of AdvinstProject.SaveAs.
        /// </summary>
        /// <param name="aFile"></param>
        public void Save(string aFile)
        {
            // The first save of a project opened without a file makes aFile the default path for
            // the parameterless Save. Later saves to other files leave ProjectFilePath unchanged.
            if (string.IsNullOrEmpty(ProjectFilePath))
            {
                ProjectFilePath = aFile;
            }

            NotifyBeforeProjectSave(aFile);

            // File change notifications for the target file are suspended while outputs are
            // refreshed and the file is written, so the IDE does not treat this process's own
            // write as an external change. The guard is released before ProjectSaved fires.
            using (var suspendGuard = new SuspendFileChangesGuard(ServiceProvider, aFile))
            {
                // Outputs are refreshed from the referenced projects just before writing, so the
                // saved file reflects their current build outputs.
                UpdateProjectOutputs();
                ProjectObject.SaveAs(aFile);

            }
            NotifyProjectSaved(aFile);
        }

        /// <summary>
        /// Adds a new build and fires events.
        /// </summary>
        /// <param name="aName"></param>
        /// <returns></returns>
        public void AddBuild(string aName, int aType)
        {
            IAdvinstBuild build = ProjectObject.AddBuild(aName, aType);
            NotifyAipBuildCreated(build);
            NotifyFilesUpdated();
            NotifyProjectModified(true);
        }

        /// <summary>
        /// Delete a build. Fires AipBuildDeleted event on success.
        /// </summary>
        /// <param name="aName"></param>
        public void DeleteBuild(string aName)
        {
            // Builds are matched by exact, case-sensitive name. An unknown name does nothing and
            // fires no event.
            IAdvinstBuild build = ProjectObject.Builds.FirstOrDefault(
                    b => b.Name == aName);
            if (build == null)
            {
                return;
            }

            // Deleting a build marks the project modified, as AddBuild does.
            ProjectObject.DeleteBuild(build);

            //fire notification
            NotifyAipBuildDeleted(
                new AipBuildDeletedEventArgs(aName)
            );
            NotifyProjectModified(true);
        }

        public void UpdateProjectOutputs()
        {
            UpdateProjectOutputs(OutputsManager.GetReferencedProjectsOutputs());
        }
        /// <summary>
        /// Add the supported output groups of the given VS projects to the project, or remove
        /// the ones that have no outputs. Fires OutputGroupAdded and OutputGroupRemoved events.
        /// </summary>
        /// <param name="aVsProjects"></param>
        public void UpdateProjectOutputs(IEnumerable<IVsProject> aVsProjects)
        {
            foreach (IVsProject project in aVsProjects)
            {
                foreach (string outputGroupName in AdvInstConsts.SupportedOutputsGroups)
                {
                    IVsOutputGroup group = project.OutputGroups.FirstOrDefault(
                            g => g.Name == outputGroupName);

                    // A supported group that is missing, or that has no output files, is removed
                    // from the package project and reported as removed. Running this again on
                    // unchanged projects therefore gives the same result.
                    if (group != null && group.OutputFiles.Length > 0)
                    {

                        IVsOutputGroup2 group2 = group as IVsOutputGroup2;
                        bool createShortcut = group2 != null && group2.CreateShortcut;


                        //Hockey 8443
                        //If the current output group is ReleasePublishOutput we need to check if it were already added 
                        //If the files in both output groups are identical that means we already have the primary output in the project
                        //If the files are different we add the primary output to the project

                        if (outputGroupName == "PublishOutput")
                        {

                            // The PublishOutput group is compared against the TargetPath group. If
                            // both have the same first file, the publish output already carries
                            // the primary output.
                            IVsOutputGroup primaryGroup = project.OutputGroups.FirstOrDefault(g => g.Name == "TargetPath");

                            //make sure the primary output group exists
                            if (primaryGroup != null && primaryGroup.OutputFiles.Any())
                            {
                                //if the Release Publish Output already is the primary output there is nothing to add
                                if (group.OutputFiles.First() == primaryGroup.OutputFiles.First())
                                {
                                    continue;
                                }

                                //the Release Publish Output doesn't contain the primary output so we add it to the project
                                string target = Path.GetFileNameWithoutExtension(primaryGroup.OutputFiles.First()).ToLower();
                                string file = group.OutputFiles.FirstOrDefault(fileName => Path.GetFileNameWithoutExtension(fileName).ToLower() == target);

                                if (file != null)
                                {
                                    // A separate PrimaryOutput group is created on the VS project
                                    // with just the matched file and added to the package. When no
                                    // publish file matches, nothing is added and the publish
                                    // output is still added below.
                                    IVsOutputGroup primary = project.AddOutputGroup("PrimaryOutput");
                                    primary.OutputFiles = new List<string>() { file }.ToArray();
                                    ProjectObject.AddVsOutputGroup(project.Id, project.Name, primary);
                                }

                            }
                        }
                        // Every group with outputs is added here, including PublishOutput after
                        // its matching primary file was added as a PrimaryOutput group above; when
                        // the publish output's first file equals the primary output's first file,
                        // the continue skips this add and all notifications for the group.
                        IAdvinstVsProjectOutput[] newOutputs = ProjectObject.AddVsOutputGroup(project.Id, project.Name, group);

                        // Once PublishOutput is in the project, the PrimaryOutput group is dropped
                        // from both the package project and the VS project, so the executable is
                        // packaged only once, through the publish output.
                        if (outputGroupName == "PublishOutput")
                        {
                            ProjectObject.RemoveVsOutputGroup(project.Id, "PrimaryOutput");
                            project.RemoveOutputGroup("PrimaryOutput");
                            NotifyProjectOutputGroupRemoved(project, "PrimaryOutput");
                        }


                        // Only the PrimaryOutput group reports shortcuts: those whose source path
                        // matches the project path of one of the outputs just added. Every other
                        // group reports an empty array.
                        IEnumerable<IAdvinstShortcut> shortcuts = group.Name == "PrimaryOutput" ?
                            ProjectObject.Shortcuts.Where(s => newOutputs.Any(o => o.File.ProjectPath == s.SourcePath)) :
                            Enumerable.Empty<IAdvinstShortcut>();

                        NotifyOutputGroupAdded(project, group, newOutputs, shortcuts.ToArray());

                    }
                    else
                    {
                        // This is called even when the group was never added. It relies on
                        // RemoveVsOutputGroup tolerating an unknown group name.
                        ProjectObject.RemoveVsOutputGroup(project.Id, outputGroupName);
                        NotifyProjectOutputGroupRemoved(project, outputGroupName);

                    }
                }
            }
            // The project is marked modified even when the project sequence is empty or nothing
            // changed.
            NotifyProjectModified(true);
        }

        #region project level properties

        /// <summary>
        /// Set project level property.
        /// </summary>
        /// <param name="aPropName"></param>
        /// <param name="aValue"></param>
        public void SetProperty(string aPropName, string aValue)
        {
            ProjectObject.SetProperty(aPropName, aValue);
            NotifyProjectModified(true);
        }

        /// <summary>
        /// Return the value of the given project property.
        /// </summary>
        /// <param name="aPropName"></param>
        /// <returns></returns>
        public string GetProperty(string aPropName)
        {
            return ProjectObject.GetProperty(aPropName);
        }
        #endregion

        #region outputs synchronization
        /// <summary>
        /// Synchronize the projects in the current solution.
        /// </summary>
        /// <param name="aProjects"></param>
        public void SynchronizeProjects(IEnumerable<Project> aProjects = null)
        {
            //get all UWP builds
            IEnumerable<IAdvinstBuild> builds = ProjectObject.Builds.Where(b => b.Type == AppxBuildType);
            // Synchronization happens only when at least one appx build exists; otherwise the
            // solution projects are never queried.
            if (builds.Count() == 0)
            {
                return;
            }

            // Passing null synchronizes every project in the solution; otherwise only the given
            // DTE projects are synchronized.
            IEnumerable<IVsProject> projects  = aProjects == null ? OutputsManager.GetSolutionProjectsOutputs() : OutputsManager.GetDteProjectsOutputs(aProjects);

            bool outputsSync = false;
            //check if a project is a UWP application and sync outputs
            foreach (IVsProject project in projects)
            {
                // Every project is handled even after a match, so that each one can claim its own
                // application.
                if (HandleProjectSynchronization(project, builds))
                {
                    outputsSync = true;
                }
            }

            //notify UI that we have new synchronized outputs
            if (outputsSync)
            {
                // FilesUpdated fires once for the whole pass, and only if at least one project was
                // synchronized.
                NotifyFilesUpdated();
            }
        }

        /// <summary>
        /// Check if we have outputs from this project. If a project has outputs send
        /// them to jeeves for further updates.
        /// </summary>
        /// <param name="aProject"></param>
        bool HandleProjectSynchronization(IVsProject aProject, IEnumerable<IAdvinstBuild> aUwpBuilds)
        {
            // A failure in one project is logged and counts as not synchronized, so the remaining
            // projects are still processed.
            try
            {
                // remove the symbol outputs group
                aProject.RemoveOutputGroup("SymbolsOutput");

                //is the project a UWP app
                string uwpAppExe = GetUwpAppExeForProject(aProject, aUwpBuilds);
                bool isUwpApp = !string.IsNullOrEmpty(uwpAppExe);
                if (isUwpApp)
                {
                    //update our project's properties
                    SynchronizeProjectOutputs(aProject, uwpAppExe);
                }

                return isUwpApp;
            }
            catch (Exception e)
            {
                Selbedex.AdvInstVSIntegration.ExtUtils.AdvInstLogger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Check if the project provides an application referenced by one UWP build of 
        /// the current project. Should the application be found the outputs synchronization
        /// should be performed.
        /// </summary>
        /// <param name="aProject"></param>
        /// <param name="aUwpBuilds"></param>
        /// <returns></returns>
        string GetUwpAppExeForProject(IVsProject aProject, IEnumerable<IAdvinstBuild> aUwpBuilds)
        {
            //get the primary output group of this project
            IVsOutputGroup group = aProject.OutputGroups.FirstOrDefault(
                    og => og.Name == "PrimaryOutput");

            //there is no primary output group for the project or the
            //output group does not contains outputs
            if (group == null || group.OutputFiles.Length == 0)
            {
                return null;
            }

            //check if the outpu group output is put by an library or a static library
            //if it's the case escape further actions
            string filePath = group.OutputFiles.First();
            // Library outputs are detected by their extension, ignoring case; a primary output
            // ending in ".lib" or ".dll" never maps to an application.
            string fileExtension = Path.GetExtension(filePath).ToLower();
            string fileName = Path.GetFileName(filePath).ToLower();
            if (fileExtension == ".lib" || fileExtension == ".dll")
            {
                return null;
            }

            //extract UWP builds exes paths; these will be project packages applications
            //executable paths
            foreach (IAdvinstBuild build in aUwpBuilds)
            {
                //get uwp package
                IUwpPackage package = ProjectObject.GetBuildUwpPackage(build);

                //browse UWP applications for each build
                if (package != null)
                {
                    foreach (IUwpApplication app in package.Applications)
                    {
                        string appFilePath = app.ExecutableFile;

                        //if the application is not synchronized and the file name of the application
                        //matches one of the build file name we found the UWP application for this project
                        if (!IsFileSynchronized(appFilePath) &&
                            Path.GetFileName(appFilePath.ToLower()) == fileName)
                        {
                            return appFilePath;
                        }
                    }
                }
            }

            //no application for the current project was found in the UWP applications referenced
            //by the current project
            return null;
        }

        bool IsFileSynchronized(string aFileSourcePath)
        {
            foreach (IAdvinstVsProjectOutput output in ProjectObject.VsProjectOutputs)
            {
                // Source paths are compared exactly, including case.
                if (output.File.SourcePath == aFileSourcePath)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
