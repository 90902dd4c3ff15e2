/*
 * Base class for project property pages that the Visual Studio property frame drives through the
 * COM IPropertyPage interface, while each subclass supplies the WinForms Control plus its own
 * binding and apply logic. The frame hands over its site in SetPageSite and the selected objects
 * in SetObjects, which records the owning project and any ProjectConfig objects and then calls
 * BindProperties through UpdateObjects. Activate, Move and Show place that control inside the
 * frame's window. Apply calls ApplyChanges only while IsDirty is set, and every change of IsDirty
 * is reported to the site. Configuration values are read across all selected configurations and
 * collapse to empty when they differ; writes go to every selected configuration and mark the
 * project file dirty.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Project;
using Selbedex.AdvInstVSIntegration.ExtUtils;

namespace Selbedex.AdvInstVSIntegration
{

    #region AdvInstCommonPropertyPage base class
    /// <summary>
    /// Created Properties and makes then avaliable via PropertyGrid 
    /// NOTE: must mark this class as ComVisible 
    /// otherwise project property pages call to QueryInterface 
    /// will fail with E_NOINTERFACE
    /// </summary>
    [CLSCompliant(false), ComVisible(true)]
    public abstract class AdvInstCommonPropertyPage : IPropertyPage, IDisposable
    {
        #region fields

        /// <summary>
        /// Static, so every instance of every subclass serializes its Dispose on this one lock.
        /// </summary>
        private volatile static object mutex = new object();
        private IPropertyPageSite mSite;
        /// <summary>
        /// Stays null until SetObjects receives ProjectConfig objects; it then holds one entry per
        /// selected configuration, in the frame's order.
        /// </summary>
        private ProjectConfig[] mProjectConfigs;
        private bool mDirty;
        private ProjectNode mProject;
        private bool mIsDisposed;

        #endregion



        #region Properties
        public abstract System.Windows.Forms.Control Control { get; }
        public bool IsDirty
        {
            get
            {
                return mDirty;
            }
            // Returns early when the value is unchanged, so the site hears only real transitions:
            // setting true twice sends a single PROPPAGESTATUS_DIRTY.
            set
            {
                if (mDirty == value)
                    return;
                mDirty = value;
                if (mSite != null)
                    mSite.OnStatusChange((uint)(mDirty ? PROPPAGESTATUS.PROPPAGESTATUS_DIRTY : PROPPAGESTATUS.PROPPAGESTATUS_CLEAN));
            }
        }

        public string Name { get; set; }

        public ProjectNode ProjectMgr { get { return mProject; } }

        public ProjectConfig[] ProjectConfigs { get { return mProjectConfigs; } }
        #endregion

        #region Virtual abstract functions
        /// <summary>
        /// Called once for each ProjectConfig in SetObjects, before mProjectConfigs is replaced, so
        /// overrides cannot read the new list from ProjectConfigs yet.
        /// </summary>
        protected virtual void UpdateArchitectures(ProjectConfig aConfig) { }
        /// <summary>
        /// Runs only from Apply and only while the page is dirty; the HRESULT it returns goes back
        /// to the frame unchanged.
        /// </summary>
        protected abstract int ApplyChanges();
        /// <summary>
        /// Binds properties from all configurations to controls
        /// </summary>
        protected abstract void BindProperties();
        #endregion

        #region IPropertyPage Members
        /// <summary>
        /// Only reparents the control's native window under the frame's window; the rectangle and
        /// modal flag are not used here, and position comes later from Move.
        /// </summary>
        public virtual void Activate(IntPtr hWndParent, RECT[] pRect, int bModal)
        {
            NativeMethods.SetParent(this.Control.Handle, hWndParent);
        }

        public virtual int Apply()
        {
            //Call Apply() changes in all derived classes
            int hr;

            //if page isn't dirty and apply is called it means it's about closing
            //the property pages and then "Apply" changes and they're already aplied by
            //the HasChanged functions
            if (!IsDirty)
                return VSConstants.S_OK;

            // An exception from ApplyChanges is turned into an HRESULT with
            // Marshal.GetHRForException, so it does not travel across the COM boundary.
            try
            {
                hr = this.ApplyChanges();
            }
            catch (Exception ex)
            {
                return Marshal.GetHRForException(ex);
            }
            return hr;
        }

        public virtual void Deactivate()
        {
            this.Control.Dispose();
        }

        /// <summary>
        /// Fills only the first array element; the title comes from Name and the size from the
        /// control's current Width and Height.
        /// </summary>
        public virtual void GetPageInfo(PROPPAGEINFO[] pPageInfo)
        {
            if (null == pPageInfo)
                throw new System.ArgumentNullException("pPageInfo");

            PROPPAGEINFO info = new PROPPAGEINFO();
            info.cb = (uint)Marshal.SizeOf(typeof(PROPPAGEINFO));
            info.dwHelpContext = 0;
            info.pszDocString = null;
            info.pszHelpFile = null;
            info.pszTitle = Name;
            info.SIZE.cx = this.Control.Width;
            info.SIZE.cy = this.Control.Height;

            pPageInfo[0] = info;
        }

        public virtual void Help(string helpDir)
        {
        }

        public virtual int IsPageDirty()
        {
            // The IPropertyPage convention is inverted from a bool: S_OK means dirty and S_FALSE
            // means clean.
            return IsDirty ? VSConstants.S_OK : VSConstants.S_FALSE;
        }

        public virtual void Move(RECT[] arrRect)
        {
            if (null == arrRect)
                throw new System.ArgumentNullException("arrRect");


            // Only the first rectangle is used; right and bottom are converted to a size, so left
            // 10 and right 310 give a width of 300.
            RECT rect = arrRect[0];

            this.Control.Location = new Point(rect.left, rect.top);
            this.Control.Size = new Size(rect.right - rect.left, rect.bottom - rect.top);
        }

        public virtual void SetObjects(uint count, object[] punk)
        {
            if (punk == null)
                return;

            if (count > 0)
            {
                // The first object picks the branch, and every one of the count objects is then
                // cast to ProjectConfig, so the array must hold only configurations.
                if (punk[0] is ProjectConfig)
                {
                    ArrayList configs = new ArrayList();

                    for (int i = 0; i < count; i++)
                    {
                        ProjectConfig config = (ProjectConfig)punk[i];

                        // The project is compared against the first configuration's project; when
                        // it differs or is unset, it is taken from the current configuration.
                        if (mProject == null || mProject != (punk[0] as ProjectConfig).ProjectMgr)
                        {
                            this.mProject = config.ProjectMgr;
                        }

                        configs.Add(config);
                        UpdateArchitectures(config);
                    }

                    mProjectConfigs = (ProjectConfig[])configs.ToArray(typeof(ProjectConfig));
                }
                else if (punk[0] is NodeProperties && mProject == null)
                {
                    mProject = ((NodeProperties)punk[0]).Node.ProjectMgr;
                }
            }
            else
            {
                // A count of zero clears the project, after which GetProperty and
                // GetConfigProperty return empty strings and nothing is rebound.
                mProject = null;
            }

            // Binding needs a project, so a call that yields none skips BindProperties.
            if (mProject != null)
                this.UpdateObjects();
        }

        public virtual void SetPageSite(IPropertyPageSite pPageSite)
        {
            this.mSite = pPageSite;
        }

        public virtual void Show(uint nCmdShow)
        {
            Control.Visible = true;
            Control.Show();
        }

        /// <summary>
        /// Only keyboard and mouse messages go to IsDialogMessageA, which handles dialog keys such
        /// as Tab; S_OK tells the frame the control consumed the message.
        /// </summary>
        public virtual int TranslateAccelerator(MSG[] pMsg)
        {
            if (null == pMsg)
                throw new System.ArgumentNullException("arrMsg");

            MSG msg = pMsg[0];

            // Pass the message to the control.
            if (!((msg.message >= (uint)Win32Const.WM_KEYFIRST && msg.message <= (uint)Win32Const.WM_KEYLAST) ||
                   ((msg.message >= (uint)Win32Const.WM_MOUSEFIRST && msg.message <= (uint)Win32Const.WM_MOUSELAST))))
                return VSConstants.S_FALSE;

            return NativeMethods.IsDialogMessageA(this.Control.Handle, ref msg) ?
        VSConstants.S_OK : VSConstants.S_FALSE;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// No finalizer calls this with false, so the control is disposed only through the public
        /// Dispose; the flag is set inside the lock.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (mIsDisposed == false)
            {
                lock (mutex)
                {
                    if (disposing)
                    {
                        Control.Dispose();
                    }
                    this.mIsDisposed = true;
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Calls BindProperties, and a failure reaches SetObjects with its original stack trace.
        /// </summary>
        protected void UpdateObjects()
        {
            
            try
            {
                this.BindProperties();
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// An empty or missing value yields null instead of a converted default; otherwise, for
        /// example, "True" with typeof(bool) becomes true through the invariant-culture converter.
        /// </summary>
        public object GetTypedConfigProperty(string name, Type type)
        {
            string value = GetConfigProperty(name);
            if (string.IsNullOrEmpty(value))
                return null;

            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }

        public object GetTypedProperty(string name, Type type)
        {
            string value = GetProperty(name);
            if (string.IsNullOrEmpty(value))
                return null;

            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }

        /// <summary>
        /// Reads the MSBuild global properties of the whole project rather than a configuration; a
        /// missing name yields an empty string.
        /// </summary>
        public string GetProperty(string propertyName)
        {
            string value;
            if (ProjectMgr != null)
                if (ProjectMgr.BuildProject.GlobalProperties.TryGetValue(propertyName, out value))
                    return value;

            return string.Empty;
        }

        /// <summary>
        /// Returns the trimmed value only when all selected configurations agree: "x " and "x" give
        /// "x", while "x" and "y" give "". A null from the first configuration leaves value null,
        /// so any later non-null value counts as a mismatch and yields "", and all nulls yield
        /// null.
        /// </summary>
        public string GetConfigProperty(string propertyName)
        {
            if (ProjectMgr != null)
            {
                string value = null;
                bool resetCache = true;
                for (int i = 0; i < mProjectConfigs.Length; i++)
                {
                    // Get Value returns "" when it finds nothing -- we need to be carefull about blindly using this return value
                    string currentValue = mProjectConfigs[i].GetConfigurationProperty(propertyName, resetCache);
                    // Only the first lookup asks for the cache to be reset; the later
                    // configurations read without resetting it.
                    resetCache = false;
                    // In the case where a config returns a null property don't do a .Trim on it as it will raise an exception
                    if (currentValue != null)
                    {
                        currentValue = currentValue.Trim();
                        if (i == 0)
                            value = currentValue;
                        else if (value != currentValue)
                            return string.Empty;
                    }
                }
                return value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Sets a configuration property on all project configurations.
        /// Tries to check out the project file if necessary.
        /// </summary>
        /// <param name="name">Name of the property, can be any custom string.</param>
        /// <param name="value">Value to be set. No value or null will remove the property</param>
        public void SetConfigProperty(string name, string value)
        {
            if (value == null)
                value = String.Empty;

            if (ProjectMgr != null)
            {

                for (int i = 0, n = this.mProjectConfigs.Length; i < n; i++)
                {
                    this.mProjectConfigs[i].SetConfigurationProperty(name, value);
                }

                // Every selected configuration is written first, then the project file is flagged
                // dirty.
                ProjectMgr.SetProjectFileDirty(true);
            }
        }

        #endregion
    }
    #endregion AdvInstCommonPropertyPage
}
