using System;
using System.Runtime.InteropServices;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Selbedex.AdvInstVSIntegration.ProjectEditor.View;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Selbedex.ProjectEditor
{
    /// <summary>
    /// Implements IVsEditorFactory interface. It's used by VisualStudio to create the editor
    /// in our case custom visual editor for Visual Studio. Best way to make your self a
    /// good idea of function of this class is to debug step by step
    /// </summary>
    [Guid("ae40a4d1-a614-4a08-b9e2-b74e011783ed")]
    public sealed class EditorFactory : IVsEditorFactory, IDisposable
    {
        /// <summary>
        /// Instance of Editor package that was loaded by VisualStudio at launch time
        /// Holds site's service provider
        /// </summary>
        private Microsoft.VisualStudio.Shell.Package mEditorPackage;

        /// <summary>
        /// Service provider provided by editor package
        /// </summary>
        private ServiceProvider vsServiceProvider;

        #region Constructor

        /// <summary>
        /// Constructor of EditorFactory, it receives a reference to the Editor package being 
        /// localized by VisualStudio
        /// </summary>
        /// <param name="package"></param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public EditorFactory(Microsoft.VisualStudio.Shell.Package package)
        {
            AdvInstLogger.Info(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Entering {0} constructor", ToString()));
            mEditorPackage = package;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Reclaims all resources used by the editor factory.
        /// </summary>
        public void Dispose()
        {
            // vsServiceProvider is created only in SetSite, so it is still null if the shell never
            // sited the factory.
            if (this.vsServiceProvider != null)
                this.vsServiceProvider.Dispose();
        }
        #endregion

        #region IVsEditorFactory Members

        /// <summary>
        /// From interface IVsEditorFactory. Stores the service provider of the site.
        /// </summary>
        /// <param name="psp"></param>
        /// <returns></returns>
        public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp)
        {
            // Wraps the OLE service provider so managed code can ask for services by Type. Dispose
            // releases the wrapper.
            vsServiceProvider = new ServiceProvider(psp);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Retrieve a service from current service provider
        /// </summary>
        /// <param name="serviceType">Service to be resolved</param>
        /// <returns></returns>
        public object GetService(Type serviceType)
        {
            // Valid only after SetSite has run. Before that, vsServiceProvider is null.
            return this.vsServiceProvider.GetService(serviceType);
        }

        /// <summary>
        /// Used to map a logical view to a physical view
        /// </summary>
        /// <param name="rguidLogicalView">Logical view to be mapped</param>
        /// <param name="pbstrPhysicalView">Physical view for the given logical view</param>
        /// <returns>S_OK if successful</returns>
        /// <remarks>
        /// Only the primary view is supported, any other view returns E_NOTIMPL
        /// </remarks>
        public int MapLogicalView(ref Guid rguidLogicalView, out string pbstrPhysicalView)
        {
            // The out parameter must be set on every path. A null physical view names the default
            // view, which is the only view this editor offers.
            pbstrPhysicalView = null;
            if (VSConstants.LOGVIEWID_Primary == rguidLogicalView)
                return VSConstants.S_OK;
            // Every logical view other than the primary one is refused.
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Called by Editor package to forces an editor factory to shut down for the purpose of closing an instance of the editor.
        /// </summary>
        /// <returns>S_OK if successful</returns>
        public int Close()
        {
            // Nothing to release here. Per the CA2000 justification above, the pane is disposed in
            // its own close handler.
            return VSConstants.S_OK;
        }

        /// <summary>
        /// This method is called by VisualStudio to request this editor factory to intantiate
        /// our custom editor.
        /// </summary>
        /// <param name="grfCreateDoc">Flags indicating editor creation, see __VSCREATEEDITORFLAGS enumeration</param>
        /// <param name="pszMkDocument">Path to the file to bre loaded in the editor</param>
        /// <param name="pszPhysicalView">Physical View</param>
        /// <param name="pvHier">IVsHierarchy for the file to be edited</param>
        /// <param name="itemid">Item identifier of file to be edited in the hierarchy</param>
        /// <param name="punkDocDataExisting">VsIUnknown interface to existing document data.</param>
        /// <param name="ppunkDocView">Pointer to our editor interface IunKnown</param>
        /// <param name="ppunkDocData">Pointer to our editor ProjectServices</param>
        /// <param name="pbstrEditorCaption">Editor caption - title to be shown by Visual std</param>
        /// <param name="pguidCmdUI">Type of UI , one of a kind or per view</param>
        /// <param name="pgrfCDW">flags</param>
        /// <returns>S_OK if everything went ok</returns>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Hierarchy")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
       Justification = "We dispose editor on editor's OnClose method")]
        public int CreateEditorInstance(uint grfCreateDoc, string pszMkDocument, string pszPhysicalView,
                            IVsHierarchy pvHier,
                            uint itemid,
                            IntPtr punkDocDataExisting,
                            out IntPtr ppunkDocView,
                            out IntPtr ppunkDocData,
                            out string pbstrEditorCaption,
                            out Guid pguidCmdUI,
                            out int pgrfCDW)
        {
            AdvInstLogger.Info(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Entering {0} CreateEditorInstace()", ToString()));
            // Initialize to null
            ppunkDocView = IntPtr.Zero;
            // Every out parameter gets a value before the first early return. On failure the shell
            // therefore receives zero pointers and a null caption.
            ppunkDocData = IntPtr.Zero;
            pguidCmdUI = GuidList.GuidAdvInstProjectEditorEditorFactory;
            pgrfCDW = 0;
            pbstrEditorCaption = null;

            // Validate inputs
            if ((grfCreateDoc & (VSConstants.CEF_OPENFILE | VSConstants.CEF_SILENT)) == 0)
            {
                // Only requests to open a file or to create silently are served.
                return VSConstants.E_INVALIDARG;
            }
            if (punkDocDataExisting != IntPtr.Zero)
            {
                // The pane serves as its own document data, so it cannot attach to document data
                // that is already open.
                return VSConstants.VS_E_INCOMPATIBLEDOCDATA;
            }
            object extObject;
            // the ref object is the whole project, but we need the specific item for that path -> the xml file
            pvHier.GetProperty(itemid, (int)Microsoft.VisualStudio.Shell.Interop.__VSHPROPID.VSHPROPID_ExtObject, out extObject);                       

            // A new pane is built for every call. No pane is cached or shared between documents.
            EditorPane pPane = new EditorPane(mEditorPackage, pvHier, itemid);
            // Always create a new editor instance.

            ppunkDocView = Marshal.GetIUnknownForObject(pPane);
            // The same object is handed back as both view and document data. Each
            // GetIUnknownForObject call adds a COM reference that the shell releases.
            ppunkDocData = Marshal.GetIUnknownForObject(pPane);
            // An empty caption adds nothing to the window title.
            pbstrEditorCaption = string.Empty;
            return VSConstants.S_OK;
        }
        #endregion
    }
}
