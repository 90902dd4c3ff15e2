// Stands in for MPFProj (Microsoft.VisualStudio.Project), the project framework this extension is
// built on and which no package registry serves: a plain stand-in written from this project's
// callers, with only the members they call or override.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project
{
    public enum WindowFrameShowAction
    {
        DoNotShow,
        Show,
        ShowNoActivate,
        Hide
    }

    /// <summary>
    /// The browse object of a node (VSHPROPID_BrowseObject), which Visual Studio also asks for its
    /// property pages.
    /// </summary>
    [ComVisible(true)]
    public class NodeProperties : ISpecifyPropertyPages, IVsSpecifyProjectDesignerPages
    {
        public NodeProperties(HierarchyNode aNode)
        {
            Node = aNode;
        }

        [Browsable(false)]
        public HierarchyNode Node { get; private set; }

        /// <summary>
        /// No pages by default.
        /// </summary>
        public virtual void GetPages(CAUUID[] pPages)
        {
            pPages[0] = new CAUUID();
        }

        public virtual int GetProjectDesignerPages(CAUUID[] pPages)
        {
            pPages[0] = new CAUUID();
            return VSConstants.S_OK;
        }
    }

    [ComVisible(true)]
    public class ProjectNodeProperties : NodeProperties
    {
        public ProjectNodeProperties(ProjectNode aNode)
            : base(aNode)
        {
        }
    }

    /// <summary>
    /// Opens the document of a node in an editor.
    /// </summary>
    public abstract class DocumentManager
    {
        protected DocumentManager(HierarchyNode aNode)
        {
            Node = aNode;
        }

        protected HierarchyNode Node { get; private set; }

        public abstract int Open(ref Guid logicalView, IntPtr docDataExisting, out IVsWindowFrame windowFrame, WindowFrameShowAction windowFrameAction);

        public abstract int OpenWithSpecific(uint editorFlags, ref Guid editorType, string physicalView, ref Guid logicalView, IntPtr docDataExisting,
            out IVsWindowFrame frame, WindowFrameShowAction windowFrameAction);

        /// <summary>
        /// The moniker of the document: the path of the node's file.
        /// </summary>
        protected string GetFullPathForDocument()
        {
            return Node.Url;
        }

        protected string GetOwnerCaption()
        {
            return Node.ProjectMgr.GetProperty((int)__VSHPROPID.VSHPROPID_Caption) as string;
        }
    }
}
