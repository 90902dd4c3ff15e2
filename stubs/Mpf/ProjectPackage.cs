// Stands in for MPFProj (Microsoft.VisualStudio.Project), the project framework this extension is
// built on and which no package registry serves: a plain stand-in written from this project's
// callers, with only the members they call or override.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Build.Construction;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Flavor;
using Microsoft.VisualStudio.Shell.Interop;
using IServiceProvider = System.IServiceProvider;

namespace Microsoft.VisualStudio.Project
{
    /// <summary>
    /// A package that offers a project type; it advises its solution listeners once initialized.
    /// </summary>
    public abstract class ProjectPackage : AsyncPackage
    {
        private readonly List<SolutionListener> mSolutionListeners = new List<SolutionListener>();

        protected internal IList<SolutionListener> SolutionListeners
        {
            get { return mSolutionListeners; }
        }

        public abstract string ProductUserContext { get; }

        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            await base.InitializeAsync(cancellationToken, progress);
            foreach (SolutionListener listener in mSolutionListeners)
                listener.Init();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                mSolutionListeners.ForEach(l => l.Dispose());
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The factory of the project type. Visual Studio's aggregation asks it for the inner project
    /// (PreCreateForOuter, which calls CreateProject) and then loads the file through
    /// IVsAggregatableProject.InitializeForOuter, that is ProjectNode.Load.
    /// </summary>
    public abstract class ProjectFactory : FlavoredProjectFactoryBase
    {
        protected ProjectFactory(Microsoft.VisualStudio.Shell.Package aPackage)
        {
            Package = aPackage;
        }

        protected Microsoft.VisualStudio.Shell.Package Package { get; private set; }

        protected abstract ProjectNode CreateProject();

        /// <summary>
        /// Visual Studio's IVsProjectFactory.CreateProject: with no flavor over the project type, the
        /// node is made here and initialized as its own outer project.
        /// </summary>
        protected override void CreateProject(string fileName, string location, string name, uint flags, ref Guid projectGuid, out IntPtr project, out int canceled)
        {
            var node = (IVsAggregatableProject)PreCreateForOuter(IntPtr.Zero);
            ErrorHandler.ThrowOnFailure(node.InitializeForOuter(fileName, location, name, flags, ref projectGuid, out project, out canceled));
        }

        protected override object PreCreateForOuter(IntPtr outerProjectIUnknown)
        {
            ProjectNode node = CreateProject();
            node.Package = Package as ProjectPackage;
            return node;
        }

        /// <summary>
        /// The project types the file aggregates (its ProjectTypeGuids property), else this factory's.
        /// </summary>
        protected override string ProjectTypeGuids(string file)
        {
            ProjectPropertyElement property = ProjectRootElement.Open(file).Properties.LastOrDefault(p => p.Name == "ProjectTypeGuids");
            return property != null && property.Value.Length > 0 ? property.Value : GetType().GUID.ToString("B");
        }
    }

    /// <summary>
    /// Receives the solution events once Init advised it.
    /// </summary>
    public abstract class SolutionListener : IVsSolutionEvents, IDisposable
    {
        private uint mCookie;

        protected SolutionListener(IServiceProvider aServiceProvider)
        {
            ServiceProvider = aServiceProvider;
        }

        protected IServiceProvider ServiceProvider { get; private set; }

        private IVsSolution Solution
        {
            get { return ServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution; }
        }

        public void Init()
        {
            if (Solution != null)
                ErrorHandler.ThrowOnFailure(Solution.AdviseSolutionEvents(this, out mCookie));
        }

        public void Dispose()
        {
            if (mCookie != 0 && Solution != null)
                Solution.UnadviseSolutionEvents(mCookie);
            mCookie = 0;
        }

        public virtual int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded) { return VSConstants.S_OK; }

        int IVsSolutionEvents.OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel) { return VSConstants.S_OK; }

        int IVsSolutionEvents.OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved) { return VSConstants.S_OK; }

        int IVsSolutionEvents.OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy) { return VSConstants.S_OK; }

        int IVsSolutionEvents.OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel) { return VSConstants.S_OK; }

        int IVsSolutionEvents.OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy) { return VSConstants.S_OK; }

        int IVsSolutionEvents.OnQueryCloseSolution(object pUnkReserved, ref int pfCancel) { return VSConstants.S_OK; }

        int IVsSolutionEvents.OnBeforeCloseSolution(object pUnkReserved) { return VSConstants.S_OK; }

        int IVsSolutionEvents.OnAfterCloseSolution(object pUnkReserved) { return VSConstants.S_OK; }
    }

    /// <summary>
    /// Receives the changes of the active solution configuration, advised when made.
    /// </summary>
    internal abstract class UpdateSolutionEventsListener : IVsUpdateSolutionEvents3
    {
        private uint mCookie;

        protected UpdateSolutionEventsListener(IServiceProvider aServiceProvider)
        {
            var buildManager = aServiceProvider.GetService(typeof(SVsSolutionBuildManager)) as IVsSolutionBuildManager3;
            if (buildManager != null)
                ErrorHandler.ThrowOnFailure(buildManager.AdviseUpdateSolutionEvents3(this, out mCookie));
        }

        public virtual int OnBeforeActiveSolutionCfgChange(IVsCfg pOldActiveSlnCfg, IVsCfg pNewActiveSlnCfg)
        {
            return VSConstants.S_OK;
        }

        public virtual int OnAfterActiveSolutionCfgChange(IVsCfg pOldActiveSlnCfg, IVsCfg pNewActiveSlnCfg)
        {
            return VSConstants.S_OK;
        }
    }
}
