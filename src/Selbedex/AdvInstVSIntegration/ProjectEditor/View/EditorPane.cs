using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View
{
    /// <summary>
    /// The editor window of an .aip file, handed to the shell as both document view and document
    /// data. It shows the project designer over the file node of the .aip, which holds the
    /// installer project, and saves through that project.
    /// </summary>
    public sealed class EditorPane : WindowPane, IVsPersistDocData
    {
        #region fields

        // The designer is held only as the pane's Content: the file node sets the pane's dirty flag,
        // and the pane's own fields then need no WPF type to load.
        private AdvInstProjectFileNode mFileNode;

        #endregion

        #region construction

        /// <summary>
        /// The file node answers the custom AdvInstProjectNode property with itself. While the
        /// pane is open the node sends its dirty state here and does not reload on disk changes.
        /// </summary>
        public EditorPane(Package aPackage, IVsHierarchy aHierarchy, uint aItemId)
            : base(aPackage)
        {
            object node;
            ErrorHandler.ThrowOnFailure(aHierarchy.GetProperty(aItemId, (int)AdvInstVshPropsSet.AdvInstProjectNode, out node));
            mFileNode = (AdvInstProjectFileNode)node;

            Content = new AdvInstProjectDesigner(mFileNode, mFileNode.AdvinstState);
            mFileNode.OnEditorOpen(this);
        }

        #endregion

        /// <summary>
        /// The dirty flag; the shell reads it through IsDocDataDirty.
        /// </summary>
        public bool Modified { get; set; }

        /// <summary>
        /// Closing the window detaches it from the file node and releases the designer; the base
        /// class then disposes the pane.
        /// </summary>
        protected override void OnClose()
        {
            mFileNode.OnEditorClosing();
            ((AdvInstProjectDesigner)Content).Dispose();
            base.OnClose();
        }

        #region IVsPersistDocData

        public int GetGuidEditorType(out Guid pClassID)
        {
            pClassID = GuidList.GuidAdvInstProjectEditorEditorFactory;
            return VSConstants.S_OK;
        }

        public int IsDocDataDirty(out int pfDirty)
        {
            pfDirty = Modified ? 1 : 0;
            return VSConstants.S_OK;
        }

        public int SetUntitledDocPath(string pszDocDataPath)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The file node has loaded the project before the editor opened: it is loaded again through
        /// the node, so that the designer's view models fill themselves from the load events.
        /// </summary>
        public int LoadDocData(string pszMkDocument)
        {
            mFileNode.ReloadData();
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Every kind of save writes the project back to its own .aip file; there is nothing to save
        /// while the installer tool is not ready (no project).
        /// </summary>
        public int SaveDocData(VSSAVEFLAGS dwSave, out string pbstrMkDocumentNew, out int pfSaveCanceled)
        {
            pbstrMkDocumentNew = mFileNode.Url;
            pfSaveCanceled = 0;
            if (mFileNode.AdvinstProject != null)
            {
                mFileNode.AdvinstProject.Save();
            }
            Modified = false;
            return VSConstants.S_OK;
        }

        public int Close()
        {
            return VSConstants.S_OK;
        }

        public int OnRegisterDocData(uint docCookie, IVsHierarchy pHierNew, uint itemidNew)
        {
            return VSConstants.S_OK;
        }

        public int RenameDocData(uint grfAttribs, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew)
        {
            return VSConstants.S_OK;
        }

        public int IsDocDataReloadable(out int pfReloadable)
        {
            pfReloadable = 1;
            return VSConstants.S_OK;
        }

        public int ReloadDocData(uint grfFlags)
        {
            mFileNode.ReloadData();
            Modified = false;
            return VSConstants.S_OK;
        }

        #endregion
    }
}
