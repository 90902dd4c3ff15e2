// Stands in for MPFProj (Microsoft.VisualStudio.Project), the project framework this extension is
// built on and which no package registry serves: a plain stand-in written from this project's
// callers, with only the members they call or override.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Build.Construction;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using MSBuild = Microsoft.Build.Evaluation;

namespace Microsoft.VisualStudio.Project
{
    /// <summary>
    /// One configuration of the project: its properties are those the project evaluates to with
    /// Configuration set to its name, and are written into its conditioned PropertyGroup. Visual
    /// Studio debugs and builds it through the debuggable and buildable configuration interfaces.
    /// </summary>
    public class ProjectConfig : IVsDebuggableProjectCfg, IVsBuildableProjectCfg
    {
        private readonly EventSinks<IVsBuildStatusCallback> mBuildSinks = new EventSinks<IVsBuildStatusCallback>();
        private bool mBuilding;

        public ProjectConfig(ProjectNode aProject, string aConfiguration)
        {
            ProjectMgr = aProject;
            ConfigName = aConfiguration;
        }

        public ProjectNode ProjectMgr { get; private set; }

        public string ConfigName { get; private set; }

        #region properties
        /// <summary>
        /// The value the project evaluates the property to in this configuration; null when it has
        /// none. Evaluated on each call, so there is no cache to reset.
        /// </summary>
        public virtual string GetConfigurationProperty(string aName, bool aResetCache)
        {
            var globalProperties = new Dictionary<string, string> { { "Configuration", ConfigName } };
            MSBuild.ProjectCollection collection = ProjectMgr.BuildProject.ProjectCollection;
            var project = new MSBuild.Project(ProjectMgr.BuildProject.Xml, globalProperties, null, collection);
            try
            {
                MSBuild.ProjectProperty property = project.GetProperty(aName);
                return property == null ? null : property.EvaluatedValue;
            }
            finally
            {
                collection.UnloadProject(project);
            }
        }

        /// <summary>
        /// Writes the property into the PropertyGroup of the configuration (made when missing); a
        /// null value removes it.
        /// </summary>
        public virtual void SetConfigurationProperty(string aName, string aValue)
        {
            ProjectRootElement xml = ProjectMgr.BuildProject.Xml;
            ProjectPropertyGroupElement group = ConfigProvider.ConfigurationGroups(xml, ConfigName).FirstOrDefault();
            if (group == null)
            {
                group = xml.AddPropertyGroup();
                group.Condition = string.Format(CultureInfo.InvariantCulture, ConfigProvider.configString, ConfigName);
            }
            List<ProjectPropertyElement> properties = group.Properties.Where(p => p.Name == aName).ToList();
            if (aValue == null)
                properties.ForEach(p => group.RemoveChild(p));
            else if (properties.Any())
                properties.Last().Value = aValue;
            else
                group.AddProperty(aName, aValue);
            ProjectMgr.OnProjectFileChanged();
        }
        #endregion

        #region IVsDebuggableProjectCfg
        /// <summary>
        /// Debugging is not offered in this stub: DebugLaunch returns E_NOTIMPL and
        /// QueryDebugLaunch reports that no launch is possible, whereas MPFProj's ProjectConfig
        /// starts the debugger on the project's output.
        /// </summary>
        public virtual int DebugLaunch(uint grfLaunch)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int QueryDebugLaunch(uint grfLaunch, out int pfCanLaunch)
        {
            pfCanLaunch = 0;
            return VSConstants.S_OK;
        }

        public int get_DisplayName(out string pbstrDisplayName)
        {
            pbstrDisplayName = ConfigName;
            return VSConstants.S_OK;
        }

        public int get_CanonicalName(out string pbstrCanonicalName)
        {
            pbstrCanonicalName = ConfigName;
            return VSConstants.S_OK;
        }

        public int get_IsDebugOnly(out int pfIsDebugOnly)
        {
            pfIsDebugOnly = 0;
            return VSConstants.S_OK;
        }

        public int get_IsReleaseOnly(out int pfIsReleaseOnly)
        {
            pfIsReleaseOnly = 0;
            return VSConstants.S_OK;
        }

        public int get_IsPackaged(out int pfIsPackaged)
        {
            pfIsPackaged = 0;
            return VSConstants.S_OK;
        }

        public int get_IsSpecifyingOutputSupported(out int pfIsSpecifyingOutputSupported)
        {
            pfIsSpecifyingOutputSupported = 0;
            return VSConstants.S_OK;
        }

        public int get_BuildableProjectCfg(out IVsBuildableProjectCfg ppIVsBuildableProjectCfg)
        {
            // This stub hands back the same object as the buildable configuration, while MPFProj
            // gives out a separate BuildableProjectConfig that wraps the configuration.
            ppIVsBuildableProjectCfg = this;
            return VSConstants.S_OK;
        }

        public int EnumOutputs(out IVsEnumOutputs ppIVsEnumOutputs)
        {
            ppIVsEnumOutputs = null;
            return VSConstants.E_NOTIMPL;
        }

        public int OpenOutput(string szOutputCanonicalName, out IVsOutput ppIVsOutput)
        {
            ppIVsOutput = null;
            return VSConstants.E_NOTIMPL;
        }

        public int get_ProjectCfgProvider(out IVsProjectCfgProvider ppIVsProjectCfgProvider)
        {
            ppIVsProjectCfgProvider = null;
            return VSConstants.E_NOTIMPL;
        }

        public int get_Platform(out Guid pguidPlatform)
        {
            pguidPlatform = Guid.Empty;
            return VSConstants.E_NOTIMPL;
        }

        public int get_TargetCodePage(out uint puiTargetCodePage)
        {
            puiTargetCodePage = 0;
            return VSConstants.E_NOTIMPL;
        }

        public int get_UpdateSequenceNumber(ULARGE_INTEGER[] puliUSN)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int get_RootURL(out string pbstrRootURL)
        {
            pbstrRootURL = null;
            return VSConstants.E_NOTIMPL;
        }
        #endregion

        #region IVsBuildableProjectCfg
        /// <summary>
        /// Builds the target of this configuration through the project (PrepareBuild, BuildAsync)
        /// and tells the build status sinks when it begins and ends.
        /// </summary>
        private int Build(uint aOptions, IVsOutputWindowPane aOutput, string aTarget)
        {
            int continueBuild = 1;
            mBuildSinks.ForEach(s => s.BuildBegin(ref continueBuild));
            if (continueBuild == 0)
                return VSConstants.S_OK;
            Action<bool> buildEnd = aSuccess =>
            {
                mBuilding = false;
                mBuildSinks.ForEach(s => s.BuildEnd(aSuccess ? 1 : 0));
            };
            mBuilding = true;
            try
            {
                ProjectMgr.PrepareBuild(ConfigName, aTarget == "Clean");
                ProjectMgr.BuildAsync(aOptions, ConfigName, aOutput, aTarget, (result, target) => buildEnd(result == MSBuildResult.Successful));
            }
            catch
            {
                buildEnd(false);
                throw;
            }
            return VSConstants.S_OK;
        }

        public int StartBuild(IVsOutputWindowPane pIVsOutputWindowPane, uint dwOptions)
        {
            return Build(dwOptions, pIVsOutputWindowPane, null);
        }

        public int StartClean(IVsOutputWindowPane pIVsOutputWindowPane, uint dwOptions)
        {
            return Build(dwOptions, pIVsOutputWindowPane, "Clean");
        }

        public int StartUpToDateCheck(IVsOutputWindowPane pIVsOutputWindowPane, uint dwOptions)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int QueryStartBuild(uint dwOptions, int[] pfSupported, int[] pfReady)
        {
            if (pfSupported != null && pfSupported.Length > 0)
                pfSupported[0] = 1;
            if (pfReady != null && pfReady.Length > 0)
                pfReady[0] = mBuilding ? 0 : 1;
            return VSConstants.S_OK;
        }

        public int QueryStartClean(uint dwOptions, int[] pfSupported, int[] pfReady)
        {
            return QueryStartBuild(dwOptions, pfSupported, pfReady);
        }

        public int QueryStartUpToDateCheck(uint dwOptions, int[] pfSupported, int[] pfReady)
        {
            if (pfSupported != null && pfSupported.Length > 0)
                pfSupported[0] = 0;
            return VSConstants.S_OK;
        }

        public int QueryStatus(out int pfBuildDone)
        {
            pfBuildDone = mBuilding ? 0 : 1;
            return VSConstants.S_OK;
        }

        public int Stop(int fSync)
        {
            return VSConstants.S_OK;
        }

        public int Wait(uint dwMilliseconds, int fTickWhenMessageQNotEmpty)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int get_ProjectCfg(out IVsProjectCfg ppIVsProjectCfg)
        {
            ppIVsProjectCfg = this;
            return VSConstants.S_OK;
        }

        public int AdviseBuildStatusCallback(IVsBuildStatusCallback pIVsBuildStatusCallback, out uint pdwCookie)
        {
            return mBuildSinks.Advise(pIVsBuildStatusCallback, out pdwCookie);
        }

        public int UnadviseBuildStatusCallback(uint dwCookie)
        {
            return mBuildSinks.Unadvise(dwCookie);
        }
        #endregion
    }
}
