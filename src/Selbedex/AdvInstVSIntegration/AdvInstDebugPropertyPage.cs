/*
 * Loads the debug app ID and debug architecture from the active configuration into an
 * AdvInstDebugPropertyControl, and writes them back when the page applies. Any PropertyChanged
 * from the control sets IsDirty, so each load step clears IsDirty after it sets the values. The
 * list of apps to pick from comes from every UWP build in the project of the first Advinst file
 * node. UpdateArchitectures fills the architecture choices from the UwpPackage of the
 * configuration passed in.
 */
using Advinst.Interop;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Selbedex.AdvInstVSIntegration.VsIntegration;

namespace Selbedex.AdvInstVSIntegration
{
    [CLSCompliant(false), ComVisible(true)]
    [Guid("5e18c0c5-529d-4888-b719-cbeeef70a5b0")]
    public class AdvInstDebugPropertyPage : AdvInstCommonPropertyPage
    {
        /// <summary>
        /// The control created for this page; its PropertyChanged event is the only thing that sets
        /// IsDirty to true.
        /// </summary>
        private AdvInstDebugPropertyControl mControl;
        public AdvInstDebugPropertyPage()
            : base()
        {
            mControl = new AdvInstDebugPropertyControl(this);
            mControl.PropertyChanged += OnPropertyChanged;
            Name = "Debug";
        }

        public override System.Windows.Forms.Control Control
        {
            get
            {
                return mControl;
            }
        }

        /// <summary>
        /// Returns E_INVALIDARG without a project manager. Both settings are written together when
        /// either one differs from the stored value, ignoring case: a stored "x64" against "X64"
        /// counts as unchanged, so nothing is written. IsDirty is cleared and S_OK returned whether
        /// or not anything changed.
        /// </summary>
        protected override int ApplyChanges()
        {
            if( ProjectMgr == null ){
                return VSConstants.E_INVALIDARG;
            }
            
            string prevDebugAppId   = GetConfigProperty( AdvInstDebugPropertyPageTag.DebugAppId.ToString() );
            string prevDebugArch    = GetConfigProperty( AdvInstDebugPropertyPageTag.DebugArchitecture.ToString() );

            if (( string.Compare( prevDebugAppId,   mControl.DebugAppId, true) != 0 ) || 
                ( string.Compare( prevDebugArch,    mControl.DebugArchitecture, true) != 0 ))
            {
                SetConfigProperty(AdvInstDebugPropertyPageTag.DebugAppId.ToString(), mControl.DebugAppId);
                SetConfigProperty(AdvInstDebugPropertyPageTag.DebugArchitecture.ToString(), mControl.DebugArchitecture);
            }
            
            IsDirty = false;
            return VSConstants.S_OK;
        }

        protected override void BindProperties()
        {
            if( ProjectMgr == null ){
                return;
            }
            
            // Values are loaded before IsDirty is reset, because setting them may raise
            // PropertyChanged, which marks the page dirty.
            // The app list comes first: filling it selects its first app, which must not replace
            // the stored one.
            mControl.UwpApps     = GetConfigUwpApps();
            mControl.DebugAppId     = GetConfigProperty( AdvInstDebugPropertyPageTag.DebugAppId.ToString() );
            mControl.DebugArchitecture = GetConfigProperty(AdvInstDebugPropertyPageTag.DebugArchitecture.ToString());

            IsDirty = false;
        }

        /// <summary>
        /// Acts only when the configuration is an AdvInstProjectConfig with a UwpPackage; otherwise
        /// the control keeps its current architecture list.
        /// </summary>
        protected override void UpdateArchitectures(ProjectConfig aConfig)
        {
            var advinstConfig = aConfig as AdvInstProjectConfig;
            if (advinstConfig != null && advinstConfig.UwpPackage != null)
            {
                mControl.Architectures = advinstConfig.UwpPackage.Architectures;
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsDirty = true;
        }

        /// <summary>
        /// Gathers the applications of each UWP build's package, skipping other build types and UWP
        /// builds that have no package. It returns an empty list when ProjectMgr is not an
        /// AdvInstProjectNode. ElementAt(0) needs at least one Advinst file node.
        /// </summary>
        private List<IUwpApplication> GetConfigUwpApps()
        {
            List<IUwpApplication> uwpApps = new List<IUwpApplication>();
            var projectNode = ProjectMgr as Selbedex.AdvInstVSIntegration.VsIntegration.AdvInstProjectNode;
            if (projectNode != null)
            {
                var advinstProject = projectNode.AdvInstFileNodes.ElementAt(0).AdvinstProject.ProjectObject;
                foreach (var build in advinstProject.Builds)
                {
                    if (build.Type == AdvinstBuildType.AdvinstBuildTypeUwp)
                    {
                        var uwpPackage = advinstProject.GetBuildUwpPackage(build);
                        if (uwpPackage != null)
                        {
                            uwpApps.AddRange(uwpPackage.Applications);
                        }
                    }
                }
            }
            return uwpApps;
        }
    }
}
