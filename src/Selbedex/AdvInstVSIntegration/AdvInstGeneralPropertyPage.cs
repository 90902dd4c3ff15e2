using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Selbedex.AdvInstVSIntegration.ExtUtils;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;

namespace Selbedex.AdvInstVSIntegration
{
    [CLSCompliant(false), ComVisible(true)]
    [Guid("f84ac954-74b2-4d15-a450-b6de7b7d12c9")]
    public class AdvInstGeneralPropertyPage : AdvInstCommonPropertyPage
    {
        private AdvInstGeneralPropertyControl          mControl;

        /// <summary>
        /// Passes straight through to the control, so setting a different value raises
        /// PropertyChanged and marks the page dirty.
        /// </summary>
        public string OutputPath
        {
            get { return mControl.OutputPath; }
            set { mControl.OutputPath = value; }
        }

        public AdvInstGeneralPropertyPage()
            : base()
        {
            mControl = new AdvInstGeneralPropertyControl();
            mControl.PropertyChanged += OnPropertyChanged;
            Name = "Build";
        }

        public override Control Control
        {
            get
            {
                return mControl;
            }
        }

        protected override void BindProperties()
        {
            if( ProjectMgr == null ){
                return;
            }

            // The stored path is shown relative to the project. It is loaded before IsDirty is
            // reset because the setter raises PropertyChanged.
            mControl.OutputPath      = GetPathRelativeToProject( GetConfigProperty( AdvInstGeneralPropertyPageTag.OutputPath.ToString() ) );

            IsDirty = false;
        }

        protected override int ApplyChanges()
        {
            if( ProjectMgr == null ){
                return VSConstants.E_INVALIDARG;
            }
            
            // The stored path is normalized the same way as in BindProperties and compared
            // ignoring case, so an unedited or case-only change is not written back.
            string prevOutputPath    = GetPathRelativeToProject( GetConfigProperty( AdvInstGeneralPropertyPageTag.OutputPath.ToString() ) );
            string newOutputPath     = mControl.OutputPath;

            // if the setting did not change, don't mark the project as dirty
            if (string.Compare(prevOutputPath, newOutputPath, true) == 0)
            {
                IsDirty = false;
                return VSConstants.S_OK;
            }

            // settings changed, save the new values
            SetConfigProperty(AdvInstGeneralPropertyPageTag.OutputPath.ToString(), newOutputPath);

            IsDirty = false;
            return VSConstants.S_OK;
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsDirty = true;
        }

        /// <summary>
        /// Gets a path relative to the project directory.
        /// </summary>
        private string GetPathRelativeToProject(string aOriginalPath)
        {
            // return if this is a relative path
            if (!System.IO.Path.IsPathRooted(aOriginalPath)) return aOriginalPath;
            // Doubled backslashes are collapsed to one before the path is made relative, so
            // C:\\Out becomes C:\Out; the first character is kept, so a share path keeps its
            // leading \\.
            string normalizedPath = aOriginalPath.Substring(0, 1) + aOriginalPath.Substring(1).Replace("\\\\", "\\");
            // The base is the folder that holds the project file, taken from ProjectMgr.Url.
            string projectDirectory = System.IO.Path.GetDirectoryName(ProjectMgr.Url);
            return AiUtils.GetRelativePath(normalizedPath, projectDirectory);
        }
    }
}
