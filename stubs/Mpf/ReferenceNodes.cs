// Stands in for MPFProj (Microsoft.VisualStudio.Project), the project framework this extension is
// built on and which no package registry serves: a plain stand-in written from this project's
// callers, with only the members they call or override.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project
{
    public interface IReferenceContainer
    {
        IList<ReferenceNode> EnumReferences();
    }

    /// <summary>
    /// The References folder of the project.
    /// </summary>
    public class ReferenceContainerNode : HierarchyNode, IReferenceContainer
    {
        public ReferenceContainerNode(ProjectNode aRoot)
            : base(aRoot, null)
        {
        }

        public override string Caption
        {
            get { return "References"; }
        }

        public IList<ReferenceNode> EnumReferences()
        {
            return Children.OfType<ReferenceNode>().ToList();
        }

        protected virtual ProjectReferenceNode CreateProjectReferenceNode(ProjectElement element)
        {
            return new ProjectReferenceNode(ProjectMgr, element);
        }

        protected virtual ProjectReferenceNode CreateProjectReferenceNode(VSCOMPONENTSELECTORDATA selectorData)
        {
            return new ProjectReferenceNode(ProjectMgr, selectorData.bstrTitle, selectorData.bstrFile, selectorData.bstrProjRef);
        }

        internal void LoadReference(ProjectElement aElement)
        {
            AddChild(CreateProjectReferenceNode(aElement));
        }

        /// <summary>
        /// Adds a reference to the project the selector names (the only kind supported). When that
        /// project is referenced already, the existing node is returned; null when the node refuses
        /// to be added.
        /// </summary>
        public ReferenceNode AddReferenceFromSelectorData(VSCOMPONENTSELECTORDATA aSelectorData)
        {
            if (aSelectorData.type != VSCOMPONENTTYPE.VSCOMPONENTTYPE_Project)
                return null;
            ReferenceNode node = CreateProjectReferenceNode(aSelectorData);
            ReferenceNode existing = EnumReferences().FirstOrDefault(r => NativeMethods.IsSamePath(r.Url, node.Url));
            if (existing != null)
                return existing;
            return node.AddReference() ? node : null;
        }
    }

    public abstract class ReferenceNode : HierarchyNode
    {
        protected delegate void CannotAddReferenceErrorMessage();

        protected ReferenceNode(ProjectNode aRoot, ProjectElement aElement)
            : base(aRoot, aElement)
        {
        }

        protected virtual bool CanAddReference(out CannotAddReferenceErrorMessage errorHandler)
        {
            errorHandler = null;
            return !IsAlreadyAdded();
        }

        /// <summary>
        /// True when another reference of the project points to the same file.
        /// </summary>
        protected bool IsAlreadyAdded()
        {
            return ProjectMgr.GetReferenceContainer().EnumReferences().Any(r => r != this && NativeMethods.IsSamePath(r.Url, Url));
        }

        /// <summary>
        /// Writes the MSBuild item of a reference that has none yet.
        /// </summary>
        internal abstract void BindReferenceData();

        internal bool AddReference()
        {
            CannotAddReferenceErrorMessage errorHandler;
            if (!CanAddReference(out errorHandler))
            {
                if (errorHandler != null)
                    errorHandler();
                return false;
            }
            BindReferenceData();
            ((HierarchyNode)ProjectMgr.GetReferenceContainer()).AddChild(this);
            return true;
        }

        protected override bool CanDeleteItem(__VSDELETEITEMOPERATION deleteOperation)
        {
            return deleteOperation == __VSDELETEITEMOPERATION.DELITEMOP_RemoveFromProject;
        }

        public override object GetAutomationObject()
        {
            return new Automation.OAReference(this);
        }
    }

    /// <summary>
    /// A reference to another project of the solution, kept as a ProjectReference item (Include
    /// the project file, metadata Project = its GUID and Name).
    /// </summary>
    public class ProjectReferenceNode : ReferenceNode
    {
        private readonly string mReferencedProjectName;
        private readonly string mReferencedProjectFullPath;
        private Guid mReferencedProjectGuid;
        private EnvDTE.Project mReferencedProjectObject;

        public ProjectReferenceNode(ProjectNode aRoot, ProjectElement aElement)
            : base(aRoot, aElement)
        {
            mReferencedProjectFullPath = aElement.FullPath;
            mReferencedProjectName = aElement.GetMetadata("Name");
            if (mReferencedProjectName.Length == 0)
                mReferencedProjectName = Path.GetFileNameWithoutExtension(mReferencedProjectFullPath);
            Guid.TryParse(aElement.GetMetadata("Project"), out mReferencedProjectGuid);
        }

        /// <summary>
        /// A reference not yet in the project: aProjectPath is the folder of the referenced project
        /// and aProjectReference its solution projref ("{guid}|path of the project file|...").
        /// </summary>
        public ProjectReferenceNode(ProjectNode aRoot, string aReferencedProjectName, string aProjectPath, string aProjectReference)
            : base(aRoot, null)
        {
            string[] parts = aProjectReference.Split('|');
            Guid.TryParse(parts[0], out mReferencedProjectGuid);
            mReferencedProjectName = aReferencedProjectName;
            string file = parts.Length > 1 ? Path.GetFileName(parts[1].Replace('\\', Path.DirectorySeparatorChar)) : string.Empty;
            mReferencedProjectFullPath = Path.Combine(aProjectPath, file);
        }

        public override string Url
        {
            get { return mReferencedProjectFullPath; }
        }

        public override string Caption
        {
            get { return mReferencedProjectName; }
        }

        internal Guid ReferencedProjectGuid
        {
            get { return mReferencedProjectGuid; }
        }

        /// <summary>
        /// The automation object of the referenced project, looked up in the solution; null while
        /// it is not loaded there.
        /// </summary>
        internal EnvDTE.Project ReferencedProjectObject
        {
            get
            {
                var solution = GetService(typeof(SVsSolution)) as IVsSolution;
                IVsHierarchy hierarchy;
                object extObject;
                if (mReferencedProjectObject == null && solution != null
                    && solution.GetProjectOfGuid(ref mReferencedProjectGuid, out hierarchy) == VSConstants.S_OK
                    && hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out extObject) == VSConstants.S_OK)
                {
                    mReferencedProjectObject = extObject as EnvDTE.Project;
                }
                return mReferencedProjectObject;
            }
            set { mReferencedProjectObject = value; }
        }

        protected override bool CanShowDefaultIcon()
        {
            return ReferencedProjectObject != null;
        }

        internal override void BindReferenceData()
        {
            ItemNode = ProjectMgr.AddProjectElement("ProjectReference", ProjectMgr.GetRelativePath(Url));
            ItemNode.SetMetadata("Project", mReferencedProjectGuid.ToString("B").ToUpperInvariant());
            ItemNode.SetMetadata("Name", mReferencedProjectName);
        }
    }
}
