// Stands in for MPFProj (Microsoft.VisualStudio.Project), the project framework this extension is
// built on and which no package registry serves: a plain stand-in written from this project's
// callers, with only the members they call or override.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using IDataObject = Microsoft.VisualStudio.OLE.Interop.IDataObject;

namespace Microsoft.VisualStudio.Project
{
    /// <summary>
    /// Command state flags, the OLECMDF values.
    /// </summary>
    [Flags]
    public enum QueryStatusResult
    {
        NOTSUPPORTED = 0,
        SUPPORTED = 1,
        ENABLED = 2,
        LATCHED = 4,
        NINCHED = 8,
        INVISIBLE = 16
    }

    public enum HierarchyAddType
    {
        AddNewItem,
        AddExistingItem
    }

    internal enum DropDataType
    {
        None,
        Shell,
        VsStg,
        VsRef
    }

    internal class HierarchyNodeEventArgs : EventArgs
    {
        public HierarchyNodeEventArgs(HierarchyNode aChild)
        {
            Child = aChild;
        }

        public HierarchyNode Child { get; private set; }
    }

    /// <summary>
    /// A node of the project tree. Visual Studio talks to the root (the ProjectNode) through the
    /// hierarchy interfaces and names the other nodes by item id; every call is routed to the node
    /// that the id names.
    /// </summary>
    public abstract class HierarchyNode : IVsUIHierarchy, IOleCommandTarget, IVsHierarchyDropDataTarget, IDisposable
    {
        internal enum DropEffect
        {
            None = 0,
            Copy = 1,
            Move = 2,
            Link = 4
        }

        internal const int kNotSupported = (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
        private const ushort kCfHDrop = 15;

        #region fields
        private readonly ProjectNode mProjectMgr;
        private readonly Dictionary<int, object> mSetProperties = new Dictionary<int, object>();
        private OleServiceProvider mOleServiceProvider;
        private NodeProperties mNodeProperties;
        private DropDataType mDragDataType;
        #endregion

        #region ctors
        /// <summary>
        /// The root node: it is its own project manager.
        /// </summary>
        protected HierarchyNode()
        {
            mProjectMgr = (ProjectNode)this;
            ID = VSConstants.VSITEMID_ROOT;
        }

        protected HierarchyNode(ProjectNode aRoot, ProjectElement aElement)
        {
            mProjectMgr = aRoot;
            ItemNode = aElement;
            ID = aRoot.NewItemId();
        }
        #endregion

        #region tree
        internal event EventHandler<HierarchyNodeEventArgs> OnChildAdded;
        internal event EventHandler<HierarchyNodeEventArgs> OnChildRemoved;

        public ProjectNode ProjectMgr
        {
            get { return mProjectMgr; }
        }

        public HierarchyNode Parent { get; private set; }

        public HierarchyNode FirstChild { get; private set; }

        public HierarchyNode NextSibling { get; private set; }

        public uint ID { get; private set; }

        /// <summary>
        /// The MSBuild item behind the node; null for the project and the references folder.
        /// </summary>
        public ProjectElement ItemNode { get; internal set; }

        public virtual string Url
        {
            get { return ItemNode == null ? null : ItemNode.FullPath; }
        }

        public virtual string Caption
        {
            get { return Path.GetFileName(Url); }
        }

        internal IEnumerable<HierarchyNode> Children
        {
            get
            {
                for (HierarchyNode child = FirstChild; child != null; child = child.NextSibling)
                    yield return child;
            }
        }

        /// <summary>
        /// Appends the node, tells the hierarchy event sinks and raises OnChildAdded on the project.
        /// </summary>
        public void AddChild(HierarchyNode aNode)
        {
            HierarchyNode previous = Children.LastOrDefault();
            if (previous == null)
                FirstChild = aNode;
            else
                previous.NextSibling = aNode;
            aNode.Parent = this;
            ProjectMgr.mItems[aNode.ID] = aNode;

            ProjectMgr.mHierarchyEventSinks.ForEach(s => s.OnItemAdded(ID, previous == null ? VSConstants.VSITEMID_NIL : previous.ID, aNode.ID));
            ProjectMgr.OnChildAdded?.Invoke(this, new HierarchyNodeEventArgs(aNode));
        }

        public void RemoveChild(HierarchyNode aNode)
        {
            HierarchyNode previous = Children.TakeWhile(c => c != aNode).LastOrDefault();
            if (previous == null)
                FirstChild = aNode.NextSibling;
            else
                previous.NextSibling = aNode.NextSibling;
            aNode.Parent = null;
            aNode.NextSibling = null;
            ProjectMgr.mItems.Remove(aNode.ID);

            ProjectMgr.mHierarchyEventSinks.ForEach(s => s.OnItemDeleted(aNode.ID));
            ProjectMgr.OnChildRemoved?.Invoke(this, new HierarchyNodeEventArgs(aNode));
        }

        /// <summary>
        /// Takes the node out of the project: its document window, its MSBuild item and its place in
        /// the tree.
        /// </summary>
        internal void Remove()
        {
            CloseDocumentWindow(this);
            if (ItemNode != null)
                ItemNode.RemoveFromProjectFile();
            if (Parent != null)
                Parent.RemoveChild(this);
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            foreach (HierarchyNode child in Children.ToList())
                child.Dispose();
            if (mOleServiceProvider != null)
                mOleServiceProvider.Dispose();
        }
        #endregion

        #region virtual members
        public virtual int ImageIndex
        {
            get { return -1; }
        }

        public virtual object GetIconHandle(bool open)
        {
            return ImageIndex == -1 ? null : (object)ProjectMgr.ImageHandler.GetIconHandle(ImageIndex);
        }

        public virtual object GetAutomationObject()
        {
            return null;
        }

        internal virtual object Object
        {
            get { return GetAutomationObject(); }
        }

        public OleServiceProvider OleServiceProvider
        {
            get { return mOleServiceProvider ?? (mOleServiceProvider = new OleServiceProvider()); }
        }

        public object GetService(Type aServiceType)
        {
            return ProjectMgr.Site == null ? null : ProjectMgr.Site.GetService(aServiceType);
        }

        /// <summary>
        /// The hierarchy property of this node; null when the node has none.
        /// </summary>
        public virtual object GetProperty(int aPropId)
        {
            // The fixed answers below take precedence over mSetProperties, so a value stored
            // through SetProperty for a caption, name, edit label or any other listed id is never
            // read back.
            switch (aPropId)
            {
                case (int)__VSHPROPID.VSHPROPID_Parent:
                    return Parent == null ? VSConstants.VSITEMID_NIL : Parent.ID;
                case (int)__VSHPROPID.VSHPROPID_FirstChild:
                case (int)__VSHPROPID.VSHPROPID_FirstVisibleChild:
                    return FirstChild == null ? VSConstants.VSITEMID_NIL : FirstChild.ID;
                case (int)__VSHPROPID.VSHPROPID_NextSibling:
                case (int)__VSHPROPID.VSHPROPID_NextVisibleSibling:
                    return NextSibling == null ? VSConstants.VSITEMID_NIL : NextSibling.ID;
                case (int)__VSHPROPID.VSHPROPID_Caption:
                case (int)__VSHPROPID.VSHPROPID_Name:
                case (int)__VSHPROPID.VSHPROPID_SaveName:
                case (int)__VSHPROPID.VSHPROPID_EditLabel:
                    return Caption;
                case (int)__VSHPROPID.VSHPROPID_Expandable:
                    return FirstChild != null;
                case (int)__VSHPROPID.VSHPROPID_IconIndex:
                    return ImageIndex == -1 ? null : (object)ImageIndex;
                case (int)__VSHPROPID.VSHPROPID_IconHandle:
                    return ImageIndex == -1 ? GetIconHandle(false) : null;
                case (int)__VSHPROPID.VSHPROPID_OverlayIconIndex:
                    return CanShowDefaultIcon() ? null : (object)(int)__VSOVERLAYICON2.OVERLAYICON_NOTONDISK;
                case (int)__VSHPROPID.VSHPROPID_ExtObject:
                    return GetAutomationObject();
                case (int)__VSHPROPID.VSHPROPID_BrowseObject:
                    return mNodeProperties ?? (mNodeProperties = CreatePropertiesObject());
                case (int)__VSHPROPID.VSHPROPID_ProjectDir:
                    return ProjectMgr.ProjectFolder;
            }
            object value;
            return mSetProperties.TryGetValue(aPropId, out value) ? value : null;
        }

        protected virtual NodeProperties CreatePropertiesObject()
        {
            return new NodeProperties(this);
        }

        protected internal virtual DocumentManager GetDocumentManager()
        {
            return null;
        }

        protected virtual bool CanShowDefaultIcon()
        {
            return true;
        }

        protected virtual bool CanDeleteItem(__VSDELETEITEMOPERATION deleteOperation)
        {
            return false;
        }

        internal bool QueryDeleteItem(__VSDELETEITEMOPERATION aOperation)
        {
            return CanDeleteItem(aOperation);
        }

        /// <summary>
        /// Closes the window of the node's document, if one is open.
        /// </summary>
        protected virtual void CloseDocumentWindow(HierarchyNode node)
        {
            var openDocument = GetService(typeof(SVsUIShellOpenDocument)) as IVsUIShellOpenDocument;
            if (openDocument == null || node.Url == null)
                return;
            Guid logicalView = Guid.Empty;
            IVsUIHierarchy hierarchy;
            IVsWindowFrame frame;
            int open;
            if (openDocument.IsDocumentOpen(ProjectMgr, node.ID, node.Url, ref logicalView, (uint)__VSIDOFLAGS.IDO_IgnoreLogicalView,
                out hierarchy, new uint[1], out frame, out open) == VSConstants.S_OK && open != 0 && frame != null)
            {
                ErrorHandler.ThrowOnFailure(frame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_PromptSave));
            }
        }

        /// <summary>
        /// After the node's document was saved under another name, the item follows the new file.
        /// </summary>
        protected virtual int AfterSaveItemAs(IntPtr docData, string newFilePath)
        {
            ItemNode.Rename(ProjectMgr.GetRelativePath(newFilePath));
            return VSConstants.S_OK;
        }

        internal int OnAfterSaveItemAs(IntPtr aDocData, string aNewFilePath)
        {
            return AfterSaveItemAs(aDocData, aNewFilePath);
        }

        protected internal virtual HierarchyNode GetDragTargetHandlerNode()
        {
            return this;
        }

        protected internal virtual bool AllowPasteCommand()
        {
            return false;
        }

        protected internal virtual int PasteFromClipboard(HierarchyNode targetNode)
        {
            return VSConstants.E_NOTIMPL;
        }

        protected virtual int AddItemToHierarchy(HierarchyAddType addType)
        {
            return VSConstants.E_NOTIMPL;
        }
        #endregion

        #region command handling
        protected virtual int ExecCommandOnNode(Guid cmdGroup, uint cmd, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (cmdGroup == VsMenus.GuidStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID)cmd)
                {
                    case VSConstants.VSStd97CmdID.AddNewItem:
                        return AddItemToHierarchy(HierarchyAddType.AddNewItem);
                    case VSConstants.VSStd97CmdID.AddExistingItem:
                        return AddItemToHierarchy(HierarchyAddType.AddExistingItem);
                    case VSConstants.VSStd97CmdID.Paste:
                        return ProjectMgr.PasteFromClipboard(this);
                }
            }
            return kNotSupported;
        }

        protected virtual int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            if (cmdGroup == VsMenus.GuidStandardCommandSet97 && cmd == (uint)VSConstants.VSStd97CmdID.Paste && ProjectMgr.AllowPasteCommand())
            {
                result |= QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
                return VSConstants.S_OK;
            }
            return kNotSupported;
        }

        /// <summary>
        /// Commands asked of the project as a command target (not through a node); handled tells
        /// whether the answer is final.
        /// </summary>
        protected virtual QueryStatusResult QueryStatusCommandFromOleCommandTarget(Guid cmdGroup, uint cmd, out bool handled)
        {
            handled = false;
            return QueryStatusResult.NOTSUPPORTED;
        }

        public virtual int ExecCommand(uint itemId, ref Guid guidCmdGroup, uint nCmdId, uint nCmdExecOpt, IntPtr pvain, IntPtr p)
        {
            HierarchyNode node = ProjectMgr.NodeFromItemId(itemId);
            return node == null ? kNotSupported : node.ExecCommandOnNode(guidCmdGroup, nCmdId, nCmdExecOpt, pvain, p);
        }

        public int QueryStatusCommand(uint aItemId, ref Guid aCmdGroup, uint aCmds, OLECMD[] aCmdsState, IntPtr aCmdText)
        {
            HierarchyNode node = ProjectMgr.NodeFromItemId(aItemId);
            if (node == null)
                return kNotSupported;
            for (int i = 0; i < aCmds; i++)
            {
                QueryStatusResult result = QueryStatusResult.NOTSUPPORTED;
                int hr = node.QueryStatusOnNode(aCmdGroup, aCmdsState[i].cmdID, aCmdText, ref result);
                if (hr != VSConstants.S_OK)
                    return hr;
                aCmdsState[i].cmdf = (uint)result;
            }
            return VSConstants.S_OK;
        }

        int IOleCommandTarget.QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            for (int i = 0; i < cCmds; i++)
            {
                bool handled;
                QueryStatusResult result = QueryStatusCommandFromOleCommandTarget(pguidCmdGroup, prgCmds[i].cmdID, out handled);
                if (!handled)
                    return kNotSupported;
                prgCmds[i].cmdf = (uint)result;
            }
            return VSConstants.S_OK;
        }

        int IOleCommandTarget.Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            return ExecCommandOnNode(pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
        }
        #endregion

        #region IVsHierarchy
        public virtual int SetSite(IOleServiceProvider aSite)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int GetSite(out IOleServiceProvider aSite)
        {
            aSite = ProjectMgr.OleSite;
            return VSConstants.S_OK;
        }

        public int QueryClose(out int aCanClose)
        {
            aCanClose = 1;
            return VSConstants.S_OK;
        }

        public virtual int Close()
        {
            return VSConstants.S_OK;
        }

        public int GetGuidProperty(uint aItemId, int aPropId, out Guid aGuid)
        {
            aGuid = Guid.Empty;
            HierarchyNode node = ProjectMgr.NodeFromItemId(aItemId);
            if (aPropId == (int)__VSHPROPID.VSHPROPID_TypeGuid && node is ProjectNode)
                aGuid = ProjectMgr.ProjectGuid;
            else if (aPropId == (int)__VSHPROPID.VSHPROPID_TypeGuid && node is FileNode)
                aGuid = VSConstants.GUID_ItemType_PhysicalFile;
            else if (aPropId == (int)__VSHPROPID.VSHPROPID_ProjectIDGuid && node is ProjectNode)
                aGuid = ProjectMgr.ProjectIDGuid;
            return aGuid == Guid.Empty ? VSConstants.DISP_E_MEMBERNOTFOUND : VSConstants.S_OK;
        }

        public int SetGuidProperty(uint aItemId, int aPropId, ref Guid aGuid)
        {
            if (aItemId != VSConstants.VSITEMID_ROOT || aPropId != (int)__VSHPROPID.VSHPROPID_ProjectIDGuid)
                return VSConstants.E_NOTIMPL;
            ProjectMgr.ProjectIDGuid = aGuid;
            return VSConstants.S_OK;
        }

        public int GetProperty(uint aItemId, int aPropId, out object aValue)
        {
            HierarchyNode node = ProjectMgr.NodeFromItemId(aItemId);
            aValue = node == null ? null : node.GetProperty(aPropId);
            if (node == null)
                return VSConstants.E_INVALIDARG;
            return aValue == null ? VSConstants.DISP_E_MEMBERNOTFOUND : VSConstants.S_OK;
        }

        /// <summary>
        /// Keeps what Visual Studio stores on a node (VSHPROPID_ParentHierarchy and the like).
        /// </summary>
        public int SetProperty(uint aItemId, int aPropId, object aValue)
        {
            HierarchyNode node = ProjectMgr.NodeFromItemId(aItemId);
            if (node == null)
                return VSConstants.E_INVALIDARG;
            // Every property is kept as given and nothing else happens. Setting
            // VSHPROPID_EditLabel therefore does not rename the node in this stub, unlike MPFProj,
            // which renames the item. The stored label is also not read back, because GetProperty
            // answers that id with Caption.
            node.mSetProperties[aPropId] = aValue;
            return VSConstants.S_OK;
        }

        public int GetNestedHierarchy(uint aItemId, ref Guid aIid, out IntPtr aNested, out uint aNestedItemId)
        {
            aNested = IntPtr.Zero;
            aNestedItemId = VSConstants.VSITEMID_NIL;
            return VSConstants.E_FAIL;
        }

        public int GetCanonicalName(uint aItemId, out string aName)
        {
            HierarchyNode node = ProjectMgr.NodeFromItemId(aItemId);
            aName = node == null ? null : node.Url ?? node.Caption;
            return node == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        public int ParseCanonicalName(string aName, out uint aItemId)
        {
            HierarchyNode node = ProjectMgr.NodeFromUrl(aName);
            aItemId = node == null ? VSConstants.VSITEMID_NIL : node.ID;
            return node == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public int AdviseHierarchyEvents(IVsHierarchyEvents aSink, out uint aCookie)
        {
            return ProjectMgr.mHierarchyEventSinks.Advise(aSink, out aCookie);
        }

        public int UnadviseHierarchyEvents(uint aCookie)
        {
            return ProjectMgr.mHierarchyEventSinks.Unadvise(aCookie);
        }

        public int Unused0() { return VSConstants.E_NOTIMPL; }

        public int Unused1() { return VSConstants.E_NOTIMPL; }

        public int Unused2() { return VSConstants.E_NOTIMPL; }

        public int Unused3() { return VSConstants.E_NOTIMPL; }

        public int Unused4() { return VSConstants.E_NOTIMPL; }
        #endregion

        #region IVsHierarchyDropDataTarget
        int IVsHierarchyDropDataTarget.DragEnter(IDataObject pDataObject, uint grfKeyState, uint itemid, ref uint pdwEffect)
        {
            // Only a shell file list (CF_HDROP) is recognised here. MPFProj also recognises items
            // dragged between Visual Studio projects, the VsStg and VsRef kinds of DropDataType,
            // which this stub never sets.
            FORMATETC[] format = { DragDropHelper.CreateFormatEtc(kCfHDrop) };
            mDragDataType = pDataObject.QueryGetData(format) == VSConstants.S_OK ? DropDataType.Shell : DropDataType.None;
            pdwEffect = (uint)ProjectMgr.QueryDropEffect(mDragDataType, grfKeyState);
            return VSConstants.S_OK;
        }

        int IVsHierarchyDropDataTarget.DragOver(uint grfKeyState, uint itemid, ref uint pdwEffect)
        {
            pdwEffect = (uint)ProjectMgr.QueryDropEffect(mDragDataType, grfKeyState);
            return VSConstants.S_OK;
        }

        int IVsHierarchyDropDataTarget.DragLeave()
        {
            mDragDataType = DropDataType.None;
            return VSConstants.S_OK;
        }

        public virtual int Drop(IDataObject pDataObject, uint grfKeyState, uint itemid, ref uint pdwEffect)
        {
            pdwEffect = (uint)DropEffect.None;
            return VSConstants.E_NOTIMPL;
        }
        #endregion
    }
}
