/*
 * Carries the details of a project or project-output change to event subscribers; Project is the
 * EnvDTE project, and every property is publicly settable, including ReferenceHandled.
 */
using System;
using EnvDTE;

namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    public sealed class ProjectOutputChangeEventArgs :EventArgs
    {
        /// <summary>
        /// Values are explicit, so reordering members keeps their numbers.
        /// </summary>
        public enum ChangeReason : int
        {
            ProjectRemoved = 0,
            ProjectAdded = 1,
            ProjectRenamed = 2,
            ProjectsBuild = 3,
            ProjectOutputAdded = 4,
            ProjectOutputRemoved = 5
        }

        public bool         ReferenceHandled { get; set; }
        public Project      Project         { get; set; }
        public ChangeReason Reason          { get; set; }
        public string       OutputName      { get; set; }
        public bool         CreateShortcut  { get; set; }
        public string       PublishProfile  { get; set; }
    }
}
