/*
 * Event argument classes that carry installer projects, builds, Visual Studio projects and their
 * output groups to event handlers. Every value is set once in a constructor and exposed through
 * properties with private setters, and derived classes pass the shared parts to their base
 * constructor.
 */
using System;
using Advinst.Interop;
using System.Collections.Generic;

namespace Selbedex.AdvInstVSIntegration
{
    public class ProjectEventArgs : EventArgs
    {
        public IAdvinstProject Project { get; private set; }

        public ProjectEventArgs(IAdvinstProject aProject)
        {
            Project = aProject;
        }
    }

    public class AipBuildEventArgs : ProjectEventArgs
    {
        public IAdvinstBuild Build { get; private set; }

        public AipBuildEventArgs(IAdvinstBuild aBuild, IAdvinstProject aProject) : base(aProject)
        {
            Build = aBuild;
        }
    }

    /// <summary>
    /// Unlike AipBuildEventArgs, it holds only a build name and no project.
    /// </summary>
    public class AipBuildDeletedEventArgs : EventArgs
    {
        public string BuildName { get; private set; }

        public AipBuildDeletedEventArgs(string aBuildName)
        {
            BuildName = aBuildName;
        }
    }

    public class VsProjectEventArgs : EventArgs
    {
        public IVsProject VsProject { get; private set; }

        public VsProjectEventArgs(IVsProject aProject)
        {
            VsProject = aProject;
        }
    }

    public class VsProjectOutputGroupEventArgs : EventArgs
    {
        public IVsProject Project { get; private set; }

        public string GroupName { get; private set; }

        public VsProjectOutputGroupEventArgs(IVsProject aProject, string aGroupName)
        {
            Project = aProject;
            GroupName = aGroupName;
        }
    }

    public class ProjectSavedEventArgs : ProjectEventArgs
    {
        public string File { get; private set; }

        public ProjectSavedEventArgs(IAdvinstProject aProject, string aFile) : base(aProject)
        {
            File = aFile;
        }
    }

    public class BuildsEventArgs : ProjectEventArgs
    {
        /// <summary>
        /// The sequence is stored as given, so a lazy query is evaluated again each time a handler
        /// enumerates it.
        /// </summary>
        public IEnumerable<IAdvinstBuild> Builds { get; private set; }

        public BuildsEventArgs(IEnumerable<IAdvinstBuild> aBuilds, IAdvinstProject aProject) :base(aProject)
        {
            Builds = aBuilds;
        }
    }

    public class VsProjectOutputGroupAddedEventArgs : VsProjectOutputGroupEventArgs
    {
        public IAdvinstVsProjectOutput[] AddedOutputs { get; private set; }

        public IAdvinstShortcut[] ShortcutsGenerated { get; private set; }

        public VsProjectOutputGroupAddedEventArgs(IVsProject aProject, IVsOutputGroup aOutputGroup, 
            IAdvinstVsProjectOutput[] aOutputs, IAdvinstShortcut[] aShortcutsGenerated)
            : base(aProject, aOutputGroup.Name)
        {
            AddedOutputs = aOutputs;
            ShortcutsGenerated = aShortcutsGenerated;
        }
    }

}
