using System;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using IServiceProvider = System.IServiceProvider;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using OleConstants = Microsoft.VisualStudio.OLE.Interop.Constants;

using __VSCREATEEDITORFLAGS2 = Microsoft.VisualStudio.Shell.Interop.__VSCREATEEDITORFLAGS2;
using __VSCREATEEDITORFLAGS = Microsoft.VisualStudio.Shell.Interop.__VSCREATEEDITORFLAGS;
using __VSCREATETOOLWIN = Microsoft.VisualStudio.Shell.Interop.__VSCREATETOOLWIN;
using Microsoft.VisualStudio.Project;

using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
	/// <summary>
	/// DocumentManager implementation for AdvInstaller Visual Studio integration.
	/// </summary>
    internal class AdvInstProjectDesignerDocumentManager : DocumentManager
	{
		#region constructors
		public AdvInstProjectDesignerDocumentManager(ProjectNode node)
			: base(node)
		{ }
		#endregion
	
		#region overridden methods
	
		/// <summary>
		/// Called by the project to open the appropriate editor(s) for the document. 
		/// This method uses the project designer editor.
		/// </summary>
		/// <returns>If the method succeeds, it returns S_OK. If it fails, it returns an error code.</returns>
		public override int Open(ref Guid logicalView, IntPtr docDataExisting, out IVsWindowFrame windowFrame, WindowFrameShowAction windowFrameAction)
		{
			// Every document of this manager opens in the project designer editor, whatever view
			// the caller asks for.
			Guid editorGuid = VSConstants.GUID_ProjectDesignerEditor;

			return this.OpenWithSpecific(0, ref editorGuid, String.Empty, ref logicalView, docDataExisting, out windowFrame, windowFrameAction);
		}
		
		/// <summary>
		/// Called by the project to open a specific editor for the document.
		/// </summary>
		/// <returns>If the method succeeds, it returns S_OK. If it fails, it returns an error code.</returns>
		public override int OpenWithSpecific(uint editorFlags, ref Guid editorType, string physicalView, ref Guid logicalView, IntPtr docDataExisting, out IVsWindowFrame frame, WindowFrameShowAction windowFrameAction)
		{
			frame = null;

			// Opening fails if the node is detached or its project is closed, because the site and
			// hierarchy properties used below would not be available.
			if (this.Node == null || this.Node.ProjectMgr == null || this.Node.ProjectMgr.IsClosed)
			{
				return VSConstants.E_FAIL;
			}

			IVsUIShellOpenDocument shellOpenDocument = this.Node.ProjectMgr.Site.GetService(typeof(SVsUIShellOpenDocument)) as IVsUIShellOpenDocument;

			IOleServiceProvider serviceProvider = this.Node.ProjectMgr.Site.GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;
			// If a shell service is missing, the method returns S_OK with frame still null, so
			// callers must check frame.
			if (shellOpenDocument == null || serviceProvider == null)
				return VSConstants.S_OK;

			string fullPathToSourceFile = this.GetFullPathForDocument();

			string caption = this.GetOwnerCaption();

			// The document is opened under the parent hierarchy and item id of the project, not
			// under the project node itself.
			IVsUIHierarchy uiHier = this.Node.ProjectMgr.GetProperty((int)__VSHPROPID.VSHPROPID_ParentHierarchy) as IVsUIHierarchy;

			int itemid = (int)this.Node.ProjectMgr.GetProperty((int)__VSHPROPID.VSHPROPID_ParentHierarchyItemid);

			ErrorHandler.ThrowOnFailure(shellOpenDocument.OpenSpecificEditor(editorFlags, fullPathToSourceFile, ref editorType, physicalView, ref logicalView, caption, uiHier, (uint)itemid, docDataExisting, serviceProvider, out frame));

			// The frame is shown only for the Show action; any other action leaves it created but
			// hidden.
			if (frame != null && windowFrameAction == WindowFrameShowAction.Show)
			{
				ErrorHandler.ThrowOnFailure(frame.Show());
			}

			return VSConstants.S_OK;
		}

		#endregion
	}
}
