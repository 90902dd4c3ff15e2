/*
 * Base class for view models that belong to a single build. It holds the build object and its Id
 * and listens for AipBuildUpdated. It passes only events whose build Id matches this one to
 * OnAipBuildUpdated, which replaces the stored object. Dispose releases the build object when it
 * is a COM object and removes the handler.
 */
using Advinst.Interop;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner
{
    public abstract class BaseBuildViewModel: AdvinstPropertyGridViewModel
    {
        #region PublicInterface

        [Browsable(false)]
        public string Id { get; private set; }

        [Browsable(false)]
        public IAdvinstBuild Object { get; protected set; }

        public BaseBuildViewModel(IAdvinstDataProvider aDataProvider, IAdvinstBuild aBuild) :base(aDataProvider)
        {
            // Object may be null; Id then stays null and the subscription below is skipped.
            Object = aBuild;

            if (aBuild != null)
            {
                Id = aBuild.Id;

                // Subscribes here as well as in RegisterProjectEvents; if both run, each update is
                // handled twice. Without a project there is nothing to subscribe to.
                if (Project != null)
                    Project.AipBuildUpdated += AipBuildUpdated;
            }
        }


        protected override void RegisterProjectEvents()
        {
            base.RegisterProjectEvents();

            Project.AipBuildUpdated += AipBuildUpdated;
        }

        protected override void ReleaseData()
        {
            // ReleaseComObject is called only on runtime-callable wrappers. Object is then
            // cleared, so derived getters fall back to their cached values.
            if (Object != null && Marshal.IsComObject(Object))
            {
                Marshal.ReleaseComObject(Object);
                Object = null;
            }
        }

        private void AipBuildUpdated(object sender, AipBuildEventArgs e)
        {
            // Many builds share the same project event, so this filter keeps each view model
            // reacting only to its own build.
            if (this.Id == e.Build.Id)
            {
                OnAipBuildUpdated(e.Build);
            }
        }

        /// <summary>
        /// Overrides should call base first, so that Id and Object already point to the new build
        /// before they raise any notifications.
        /// </summary>
        protected virtual void OnAipBuildUpdated(IAdvinstBuild aBuild)
        {
            Id = aBuild.Id;
            Object = aBuild;
        }

        protected override void Dispose(bool aDispose)
        {
            base.Dispose(aDispose);

            // The build object is released after the base cleanup and before the handler is
            // removed.
            ReleaseData();

            if (Project != null)
            {
                Project.AipBuildUpdated -= AipBuildUpdated;
            }
        }
        #endregion //PublicInterface
    }
}
