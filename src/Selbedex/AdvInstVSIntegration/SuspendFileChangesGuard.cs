/*
 * Suspends file-change notifications for a document over the life of a using block: the
 * constructor calls Suspend and Dispose calls Resume.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.Project;

namespace Selbedex.AdvInstVSIntegration
{
    /// <summary>
    /// Suspends file changes for starting of automation initated operations.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly"), SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    internal class SuspendFileChangesGuard : SuspendFileChanges, IDisposable
    {
        private IServiceProvider mServiceProvider;

        public SuspendFileChangesGuard(IServiceProvider aServiceProvider, string document) :base(aServiceProvider, document)
        {
            this.mServiceProvider = aServiceProvider;
            // Suspend and Resume are both skipped when no service provider is given, so the two
            // calls stay paired.
            if (this.mServiceProvider != null)
            {
                this.Suspend();
            }           
        }

        #region IDisposable Members
        /// <summary>
        /// Call Resume() in dispose.
        /// </summary>
        public void Dispose()
        {
            if (this.mServiceProvider != null)
            {
                this.Resume();
            }
        }
        #endregion
    }
}
