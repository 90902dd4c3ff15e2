// Stands in for MPFProj (Microsoft.VisualStudio.Project), the project framework this extension is
// built on and which no package registry serves: a plain stand-in written from this project's
// callers, with only the members they call or override.
using System;
using System.Linq;
using Microsoft.Build.Construction;
using Microsoft.VisualStudio.Shell.Interop;
using MSBuild = Microsoft.Build.Evaluation;

namespace Microsoft.VisualStudio.Project
{
    /// <summary>
    /// The item types a file can have in the project (the automation BuildAction property).
    /// </summary>
    public enum BuildAction
    {
        None,
        Compile,
        Content,
        EmbeddedResource
    }

    /// <summary>
    /// The MSBuild item behind a node. Its XML element stays valid when the project is evaluated
    /// again, so reads and writes go through it.
    /// </summary>
    public class ProjectElement
    {
        private readonly ProjectNode mProject;

        internal ProjectElement(ProjectNode aProject, MSBuild.ProjectItem aItem)
        {
            mProject = aProject;
            Item = aItem;
        }

        public MSBuild.ProjectItem Item { get; private set; }

        internal string Include
        {
            get { return Item.Xml.Include; }
        }

        internal string FullPath
        {
            get { return mProject.GetFullPath(Include); }
        }

        internal string ItemType
        {
            get { return Item.Xml.ItemType; }
            set
            {
                Item.Xml.ItemType = value;
                mProject.OnProjectFileChanged();
            }
        }

        /// <summary>
        /// The metadata value; an empty string when the item has none.
        /// </summary>
        public string GetMetadata(string aName)
        {
            ProjectMetadataElement metadata = Item.Xml.Metadata.LastOrDefault(m => m.Name == aName);
            return metadata == null ? string.Empty : metadata.Value;
        }

        /// <summary>
        /// Sets the metadata value; null removes the metadata.
        /// </summary>
        public void SetMetadata(string aName, string aValue)
        {
            ProjectMetadataElement metadata = Item.Xml.Metadata.LastOrDefault(m => m.Name == aName);
            if (aValue == null)
                Item.Xml.Metadata.Where(m => m.Name == aName).ToList().ForEach(m => Item.Xml.RemoveChild(m));
            else if (metadata != null)
                metadata.Value = aValue;
            else
                Item.Xml.AddMetadata(aName, aValue);
            mProject.SetProjectFileDirty(true);
        }

        internal void Rename(string aInclude)
        {
            Item.Xml.Include = aInclude;
            mProject.OnProjectFileChanged();
        }

        internal void RemoveFromProjectFile()
        {
            ProjectElementContainer group = Item.Xml.Parent;
            group.RemoveChild(Item.Xml);
            if (group.Count == 0)
                group.Parent.RemoveChild(group);
            mProject.OnProjectFileChanged();
        }
    }

    public class FileNode : HierarchyNode
    {
        public FileNode(ProjectNode aRoot, ProjectElement aElement)
            : base(aRoot, aElement)
        {
        }

        public virtual string FileName
        {
            get { return Caption; }
        }

        public override object GetAutomationObject()
        {
            return new Automation.OAFileItem(ProjectMgr.GetAutomationObject() as Automation.OAProject, this);
        }

        protected internal override HierarchyNode GetDragTargetHandlerNode()
        {
            return Parent;
        }

        protected override bool CanDeleteItem(__VSDELETEITEMOPERATION deleteOperation)
        {
            return ProjectMgr.CanProjectDeleteItems;
        }

        protected override int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            if (cmdGroup == VsMenus.GuidStandardCommandSet97
                && (cmd == (uint)VSConstants.VSStd97CmdID.Open || cmd == (uint)VSConstants.VSStd97CmdID.OpenWith))
            {
                result |= QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
                return VSConstants.S_OK;
            }
            return base.QueryStatusOnNode(cmdGroup, cmd, pCmdText, ref result);
        }

        /// <summary>
        /// Open and double-click open the file in its standard editor.
        /// </summary>
        protected override int ExecCommandOnNode(Guid cmdGroup, uint cmd, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if ((cmdGroup == VsMenus.GuidStandardCommandSet97 && cmd == (uint)VSConstants.VSStd97CmdID.Open)
                || (cmdGroup == VsMenus.GuidVsUIHierarchyWindowCmds && cmd == (uint)VSConstants.VsUIHierarchyWindowCmdIds.UIHWCMDID_DoubleClick))
            {
                var openDocument = GetService(typeof(SVsUIShellOpenDocument)) as IVsUIShellOpenDocument;
                if (openDocument == null)
                    return VSConstants.E_FAIL;
                Guid view = VSConstants.LOGVIEWID_Primary;
                IVsWindowFrame frame;
                ErrorHandler.ThrowOnFailure(openDocument.OpenStandardEditor((uint)__VSOSEFLAGS.OSE_ChooseBestStdEditor, Url, ref view, Caption,
                    ProjectMgr, ID, new IntPtr(-1), ProjectMgr.OleSite, out frame));
                return frame == null ? VSConstants.S_OK : frame.Show();
            }
            return base.ExecCommandOnNode(cmdGroup, cmd, nCmdexecopt, pvaIn, pvaOut);
        }
    }
}
