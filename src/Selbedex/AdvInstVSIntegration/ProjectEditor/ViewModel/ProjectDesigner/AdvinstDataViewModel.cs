/*
 * Base view model tied to a data provider: whenever the provider signals that the installer state
 * is changing, derived classes release their data and, if a project is present, re-register
 * project events. Dispose detaches from the provider.
 */
using System;

using Selbedex.AdvInstVSIntegration.VsIntegration;
using Selbedex.AdvInstVSIntegration.VsPackage.Utils;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner
{
    public abstract class AdvinstDataViewModel : Notifiable, IDisposable
    {
        protected IAdvinstDataProvider mDataProvider;

        /// <summary>
        /// Read through the provider on every access, so it follows the provider's current project
        /// and can be null.
        /// </summary>
        protected AdvinstProjectExtender Project { get { return mDataProvider.AdvinstProject; } }

        public AdvinstDataViewModel(IAdvinstDataProvider aDataProvider)
        {
            mDataProvider = aDataProvider;
            mDataProvider.AdvinstStateChanging += OnAdvinstStateChanging;
        }

        void OnAdvinstStateChanging(object aSender, StateChangedEventArgs aArgs)
        {
            OnDataStateChanging();
        }

        void OnDataStateChanging()
        {
            ReleaseData();
            if (Project != null)
            {
                RegisterProjectEvents();
            }
        }

        protected virtual void ReleaseData() { }
        protected virtual void RegisterProjectEvents() { }

        protected virtual void Dispose(bool aDispose)
        {
            mDataProvider.AdvinstStateChanging -= OnAdvinstStateChanging;
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
