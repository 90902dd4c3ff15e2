/*
 * Represents one project in the outputs tree: it holds the project's COM interface, a display icon
 * converted for WPF, and the list of output group nodes shown beneath it. The copy constructor
 * shares the project reference but copies each group node through GetCopy, so checked states in a
 * copy change without touching the original. Dispose releases the COM reference.
 */
using Advinst.Interop;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.ProjectOutputs
{
    public sealed class ProjectNode : IDisposable
    {
        IVsProject mProject;

        public System.Windows.Media.ImageSource ProjectIcon
        {
            get;
            private set;
        }

        List<ProjectOutputGroupNode> mProjectOutputs = new List<ProjectOutputGroupNode>();

        public ProjectNode(IVsProject aProject)
        {            
            mProject = aProject;
        }

        public ProjectNode(ProjectNode aOther)
        {
            // A null source leaves the node with no project and an empty group list.
            if (aOther == null)
            {
                return;
            }

            mProject = aOther.mProject;
            mProjectOutputs = aOther.OutputGroupNodes.Select(pon => pon.GetCopy()).ToList();
        }

        internal void SetIcon(Bitmap aBitmap)
        {
            if (aBitmap == null)
                return;
            // The image source copies the GDI bitmap, whose handle is deleted then.
            var hBitmap = aBitmap.GetHbitmap();
            ProjectIcon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            ExtUtils.IconExtractor.NativeMethods.DeleteObject(hBitmap);
        }

        public List<ProjectOutputGroupNode> OutputGroupNodes
        {
            get
            {
                return mProjectOutputs;
            }
        }

        public ProjectOutputGroupNode ProjectReferencesOutput
        {
            get
            {
                // First group whose name is exactly 'References', or null when the project has
                // none.
                return mProjectOutputs.Find(po => po.OutputName == "References");
            }
        }

        public string ProjectName
        {
            get
            {
                return mProject.Name;
            }
        }
        
        public IVsProject Project
        {
            get
            {
                return mProject;
            }
        }

        #region IEquatable<ProjectNode> Members

        /// <summary>
        /// Equal when both wrap the same project reference and their group lists hold pairwise
        /// equal groups in the same order; the same groups in a different order compare unequal.
        /// </summary>
        public override bool Equals(Object aOther)
        {
            var other = aOther as ProjectNode;
            if (other == null)
            {
                return false;
            }

            return this.mProject == other.mProject &&
            OutputGroupNodes.SequenceEqual(other.OutputGroupNodes);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // A copy made with the copy constructor holds the same runtime callable wrapper, whose
            // reference count this call decrements.
            System.Runtime.InteropServices.Marshal.ReleaseComObject(mProject);          
        }

        #endregion
    }
}
