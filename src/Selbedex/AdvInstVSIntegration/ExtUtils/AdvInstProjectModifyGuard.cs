/*
 * Disposable scope that suppresses dirty marking on an MSBuild evaluation project. The constructor
 * saves DisableMarkDirty and sets it to true, and Dispose restores the saved value, so nested
 * guards unwind to the right state. A null project makes both steps no-ops.
 */
using System;
using Microsoft.Build.Evaluation;

namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    public sealed class AdvInstProjectModifyGuard : IDisposable
    {
        public AdvInstProjectModifyGuard(Project aProject)
        {
            mProject = aProject;
            if (mProject != null)
            {
                mOriginalDisableMarkDirtyValue = mProject.DisableMarkDirty;
                mProject.DisableMarkDirty = true;
            }
        }

        public void Dispose()
        {
            if (mProject != null)
                mProject.DisableMarkDirty = mOriginalDisableMarkDirtyValue;
        }

        Project mProject;
        bool mOriginalDisableMarkDirtyValue;
    }
}
