/*
 * Combines everything shown for one build. It exposes the build's name and type, and three child
 * view models created from the same provider and build: UWP settings, install parameters, and
 * files and folders. It also exposes OS and software launch conditions, which stay null until the
 * first LaunchConditionsUpdated event. When the build object is replaced, the Name and Type rows
 * are re-read. Dispose cleans up this object first, then disposes each child.
 */
using System;
using System.Collections.Generic;

using Advinst.Interop;
using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.Uwp;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner
{
    public class BuildViewModel : BaseBuildViewModel
    {

        #region PublicInterface

        public string Name
        {
            get
            {
                if (Object != null)
                {
                    // This is read from the live build each time; mName only keeps the last value
                    // for reads after Object has been released or when it was null from the start.
                    mName = Object.Name;
                }
                return mName;
            }
        }

        public int Type
        {
            get
            {
                if (Object != null)
                {
                    // mType stays 0 when no build was ever given.
                    mType = Object.Type;
                }
                return mType;
            }
        }

        public UwpViewModel Uwp { get; private set; }

        //List of view indexes for UwpViewModel
        private static readonly List<int> UwpViewsIndices = new List<int>() { 0, 3, 4 };

        public FilesAndFolders.FilesAndFoldersViewModel FilesAndFolders { get; private set; }

        public AIPBuildInstallPars InstallParameters { get; private set; }

        public string[] OSLaunchConditions
        {
            get
            {
                // Null until LaunchConditionsUpdated fires, because the constructor does not load
                // the launch conditions.
                return mOSLaunchConditions;
            }
            private set
            {
                mOSLaunchConditions = value;
                NotifyPropertyChanged("OSLaunchConditions");
            }
        }

        public string[] SoftLaunchConditions
        {
            get
            {
                return mSoftLaunchConditions;
            }
            // Unlike OSLaunchConditions, this setter is public, so outside code can replace the
            // list; the change is then announced the same way.
            set
            {
                mSoftLaunchConditions = value;
                NotifyPropertyChanged("SoftLaunchConditions");
            }
        }

        public BuildViewModel(IAdvinstDataProvider aDataProvider, IAdvinstBuild aBuild) : base(aDataProvider, aBuild)
        {
            // Every child gets the same provider and build, so all of them refer to one build.
            Uwp = new UwpViewModel(aDataProvider, aBuild);

            InstallParameters = new AIPBuildInstallPars(aDataProvider, aBuild);

            FilesAndFolders = new FilesAndFolders.FilesAndFoldersViewModel(aDataProvider, aBuild);

            if (Project != null)
            {
                Project.LaunchConditionsUpdated += LaunchConditionsUpdated;
            }
        }

        protected override void RegisterProjectEvents()
        {
            base.RegisterProjectEvents();

            Project.LaunchConditionsUpdated += LaunchConditionsUpdated;
        }

        private void LaunchConditionsUpdated(object sender, ProjectEventArgs e)
        {
            // With no build, the previous arrays are kept unchanged.
            if (Object == null)
            {
                return;
            }

            // The conditions are read from the project carried by the event, not from this
            // object's Project property.
            OSLaunchConditions = e.Project.GetOsLaunchConditions(Object);
            SoftLaunchConditions = e.Project.GetSoftwareLaunchConditions(Object);
        }

        protected override void OnAipBuildUpdated(IAdvinstBuild aBuild)
        {
            base.OnAipBuildUpdated(aBuild);

            // These notifications make the grid call the getters again, and the getters now read
            // from the new Object set by the base call.
            NotifyPropertyChanged("Name");
            NotifyPropertyChanged("Type");
        }

        protected override void Dispose(bool aDispose)
        {
            base.Dispose(aDispose);
            if (Project != null)
            {
                Project.LaunchConditionsUpdated -= LaunchConditionsUpdated;
            }
            // The children are disposed after this object's own cleanup.
            Uwp.Dispose();
            InstallParameters.Dispose();
            FilesAndFolders.Dispose();
        }

        #endregion //PublicInterface
        #region PrivateImplementation
        /// <summary>
        /// The name returned while no build object has been seen.
        /// </summary>
        private string mName = "DefaultBuild";
        private int mType;
        private string[] mOSLaunchConditions;
        private string[] mSoftLaunchConditions;

        #endregion //PrivateImplementation
    }
}
