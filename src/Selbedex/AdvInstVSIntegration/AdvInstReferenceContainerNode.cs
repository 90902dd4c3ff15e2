/*
 * Supplies the installer project's references folder and makes every project reference it creates
 * an AdvinstProjectReferenceNode, whether the reference is loaded from a project element or built
 * from selector data. AddAdvinstReference turns an automation project into selector data through
 * the solution service and hands it to the base AddReferenceFromSelectorData. FindAdvinstReference
 * walks the existing references to find the one pointing at a given automation project.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;
using VSLangProj;
using Selbedex.AdvInstVSIntegration.ExtUtils;


namespace Selbedex.AdvInstVSIntegration
{
	/// <summary>
	/// Overwrite of the default reference container node.
	/// </summary>
	public sealed class AdvinstReferenceContainerNode : ReferenceContainerNode
	{

        #region Constructor

        public AdvinstReferenceContainerNode(ProjectNode root) : base(root)
		{
		}
		#endregion

        #region Protected methods

        protected override ProjectReferenceNode CreateProjectReferenceNode(ProjectElement element)
		{
            return new AdvinstProjectReferenceNode(ProjectMgr, element);
		}

        protected override ProjectReferenceNode CreateProjectReferenceNode(VSCOMPONENTSELECTORDATA selectorData)
        {
            return new AdvinstProjectReferenceNode(ProjectMgr, selectorData.bstrTitle, selectorData.bstrFile, selectorData.bstrProjRef);
        }

        /// <summary>
        /// Gets the icon that represents the references node.
        /// </summary>
        /// <param name="open">Parameter that is not used.</param>
        /// <returns>The resource id for the icon.</returns>
        public override object GetIconHandle(bool open)
        {
            return this.ProjectMgr.ImageHandler.GetIconHandle(4);
        }

        #endregion

        public AdvinstProjectReferenceNode AddAdvinstReference(EnvDTE.Project aProject)
        {
            // A null project or a missing solution service yields null; after that, failing
            // HRESULTs throw through ThrowOnFailure.
            if (aProject == null)
                return null;

            var solution = ProjectMgr.Site.GetService(typeof(SVsSolution)) as IVsSolution;
            if (solution == null)
                return null;

            IVsHierarchy projectHierarchy;
            ErrorHandler.ThrowOnFailure(solution.GetProjectOfUniqueName(aProject.UniqueName, out projectHierarchy));

            var selectorData = new VSCOMPONENTSELECTORDATA();
            selectorData.type = VSCOMPONENTTYPE.VSCOMPONENTTYPE_Project;

            ErrorHandler.ThrowOnFailure(solution.GetProjrefOfProject(projectHierarchy, out selectorData.bstrProjRef));
            selectorData.bstrTitle = aProject.Name;

            var projectPath = aProject.FullName;
            Guid projectKind;
            if (Guid.TryParse(aProject.Kind, out projectKind))
            {
                // A web site's path is trimmed once more before the shared trim below: e.g.
                // C:\a\b\c becomes C:\a\b for an ordinary project but C:\a for a web site.
                if (projectKind == AdvInstProjectOutputsManager.kWebSiteType)
                {
                    projectPath = System.IO.Path.GetDirectoryName(projectPath);
                }
            }
            selectorData.bstrFile = System.IO.Path.GetDirectoryName(projectPath);

            // Null when the base call returns null or a node of another type.
            return this.AddReferenceFromSelectorData(selectorData) as AdvinstProjectReferenceNode;
        }

        public AdvinstProjectReferenceNode FindAdvinstReference(EnvDTE.Project aProject)
        {
            Trace.TraceInformation(string.Format("{0}: FindAdvinstReference. Project: {1}", ToString(), aProject.Name));

            var references = EnumReferences().OfType<AdvinstProjectReferenceNode>();
            foreach (var reference in references)
            {
                // Matches by reference equality on the automation project, and the first match
                // wins.
                if ((reference.Object as Reference).SourceProject == aProject)
                {
                    Trace.TraceInformation(string.Format("{0}: FindAdvinstReference. Project: {1}. Reference: {2}", 
                        ToString(), aProject.Name, reference.Caption));
                    return reference;
                }
            }
            Trace.TraceInformation(string.Format("{0}: FindAdvinstReference. Project: {1}. Reference: null",
                ToString(), aProject.Name));
            // Null means no AdvinstProjectReferenceNode in this container points at the project.
            return null;
        }
	}
}
