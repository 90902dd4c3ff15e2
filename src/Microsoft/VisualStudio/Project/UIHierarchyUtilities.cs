/*
 * Finds a tool window by its persistence slot GUID and returns its document view as an
 * IVsUIHierarchyWindow. A null service provider throws ArgumentNullException, and a missing UI
 * shell throws InvalidOperationException.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project
{
    [System.CLSCompliant(false)]
    public static class UIHierarchyUtilities
    {
        public static IVsUIHierarchyWindow GetUIHierarchyWindow(IServiceProvider serviceProvider, Guid persistenceSlot)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            IVsUIShell uiShell = serviceProvider.GetService(typeof(SVsUIShell)) as IVsUIShell;
            if (uiShell == null)
            {
                throw new InvalidOperationException();
            }

            object variant = null;
            IVsWindowFrame windowFrame = null;
            IVsUIHierarchyWindow uiHierarchyWindow = null;

            try
            {
                // Now find the tool window
                ErrorHandler.ThrowOnFailure(uiShell.FindToolWindow(0, ref persistenceSlot, out windowFrame));

                // Get the document view of the tool window
                ErrorHandler.ThrowOnFailure(windowFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out variant));
            }
            finally
            {
                // If FindToolWindow fails, variant is still null and the exception propagates. If
                // the view does not implement IVsUIHierarchyWindow, this cast throws
                // InvalidCastException.
                if (variant != null)
                {
                    uiHierarchyWindow = (IVsUIHierarchyWindow)variant;
                }
            }

            // Null only when GetProperty succeeded but returned no view object.
            return uiHierarchyWindow;
        }
    }
}
