/*
 * Supplies the same property page list to both the property dialog and the project designer.
 * AdvInstGetCommonPropertyPages reads the semicolon-separated page CLSIDs from the root of the
 * node's COM hierarchy. It parses them and writes the result into the caller's first slot. When
 * there are no GUIDs, or no project node, it writes an empty list instead.
 */
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using MSBuild = Microsoft.Build.Evaluation;
using System;
using System.Globalization;
using Microsoft.VisualStudio.Project;

using Microsoft.VisualStudio;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
    [CLSCompliant(false), ComVisible(true)]
    public sealed class AdvInstProjectNodeProperties : ProjectNodeProperties
	{
		public AdvInstProjectNodeProperties(ProjectNode node) : base(node)
		{
		}

		public override void GetPages(CAUUID[] pPages)
		{
			this.AdvInstGetCommonPropertyPages(pPages);
		}

		public override int GetProjectDesignerPages(CAUUID[] pPages)
		{
			this.AdvInstGetCommonPropertyPages(pPages);
			// GetPages has no return value, so this entry point reports S_OK whatever list was
			// written.
			return VSConstants.S_OK;
		}

		#region private methods
		private void AdvInstGetCommonPropertyPages(CAUUID[] pages)
		{
			if (pages == null)
			{
				throw new System.ArgumentNullException("pages");
			}

			// Only pages[0] is ever written, so the caller must pass at least one slot.
			if (pages.Length == 0)
			{
				throw new System.ArgumentException(SR.GetString(SR.InvalidParameter, CultureInfo.CurrentUICulture), "pages");
			}

			if (this.Node != null && this.Node is ProjectNode)
			{
				IVsHierarchy hierarchy = this.GetOuterHier(this.Node.ProjectMgr);
				object pageClsids = null;

				// These two codes are accepted, which leaves pageClsids null, so it parses to no
				// GUIDs and the result is the empty page list.
				ErrorHandler.ThrowOnFailure(hierarchy.GetProperty(
					(uint) VSConstants.VSITEMID.Root,
					(int) __VSHPROPID2.VSHPROPID_PropertyPagesCLSIDList,
					out pageClsids),
					new int[]{
					VSConstants.DISP_E_MEMBERNOTFOUND,
					VSConstants.E_NOTIMPL}
					);

				Guid[] guids = Utilities.GuidsArrayFromSemicolonDelimitedStringOfGuids((string)pageClsids);
				if (guids == null || guids.Length == 0)
				{
					pages[0] = new CAUUID();
					pages[0].cElems = 0;

					return;
				}

				pages[0] = PackageUtilities.CreateCAUUIDFromGuidArray(guids);
			}
			else
			{
				pages[0] = new CAUUID();
				pages[0].cElems = 0;

				return;
			}
		}

		#region helper methods
		/// <summary>
		/// Gets the hierarchy through the COM IUnknown of the project manager rather than a managed
		/// cast. The Release in finally balances the reference that GetIUnknownForObject adds,
		/// while the returned wrapper keeps its own.
		/// </summary>
		private IVsHierarchy GetOuterHier(HierarchyNode node)
		{
			IVsHierarchy outer_hier = null;
			IntPtr unkOuterNode = Marshal.GetIUnknownForObject(node.ProjectMgr);
			try
			{
				outer_hier = (IVsHierarchy)Marshal.GetTypedObjectForIUnknown(unkOuterNode, typeof(IVsHierarchy));
			}
			finally
			{
				if (unkOuterNode != IntPtr.Zero)
					Marshal.Release(unkOuterNode);
			}

			return outer_hier;
		}
		#endregion
		#endregion

    }
}
