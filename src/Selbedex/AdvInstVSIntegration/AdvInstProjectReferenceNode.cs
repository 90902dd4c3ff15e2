/*
 * Represents a reference from the installer project to another project, keeping in that
 * reference's item metadata a ';'-separated list of outputs to import and a shortcut flag. The
 * output methods read the metadata afresh on each call and write the whole string back, so the
 * metadata is their only shared state. The node refuses deletion, answers every command query as
 * an unknown group, and looks up its automation project lazily before the icon is decided.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using System.Diagnostics;
using Selbedex.AdvInstVSIntegration.ExtUtils;


namespace Selbedex.AdvInstVSIntegration
{
    /// <summary>
    /// This node will be persisted in the project file element.
    /// </summary>
    public sealed class AdvinstProjectReferenceNode : ProjectReferenceNode
    {
        #region Ctors
        /// <summary>
        /// Constructor for ReferenceNode.
        /// </summary>
        public AdvinstProjectReferenceNode(ProjectNode root, ProjectElement element)
            : base(root, element)
        {
        }

        /// <summary>
        /// Constructor for ReferenceNode
        /// </summary>
        public AdvinstProjectReferenceNode(ProjectNode root, string referencedProjectName, string projectPath, string projectReference)
            : base(root, referencedProjectName, projectPath, projectReference)
        {
        }

        #endregion

        /// <summary>
        /// Metadata name whose value joins outputs with ';', e.g. "Primary;Content";
        /// RemoveOutputToImport also treats an entry such as "Primary#profile" as that output.
        /// </summary>
        public const string OutputsToImportMetadata = "OutputsToImport";

        #region Overriden methods

        protected override bool CanAddReference(out CannotAddReferenceErrorMessage errorHandler)
        {
            // The error handler is left null, so the answer rests only on the base IsAlreadyAdded
            // check.
            errorHandler = null;
            return !IsAlreadyAdded();
        }

        protected override int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            // Every command group and command is reported as unknown, so this node itself marks no
            // command as supported or enabled.
            return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_UNKNOWNGROUP;
        }

        /// <summary>
        ///Indicates if the node can be deleted.
        /// </summary>
        protected override bool CanDeleteItem(__VSDELETEITEMOPERATION deleteOperation)
        {
            // Returned for every delete operation kind, so this node allows neither removing nor
            // deleting.
            return false;
        }

        protected override bool CanShowDefaultIcon()
        {
            // Resolves ReferencedProjectObject first so the base decision can see the referenced
            // project when the solution has it loaded.
            InitReferencedProjectObject();

            return base.CanShowDefaultIcon();
        }

        protected override void CloseDocumentWindow(HierarchyNode node)
        {
            try
            {
                base.CloseDocumentWindow(node);
            }
            catch (Exception ex)
            {
                // The failure is traced with message and stack and not rethrown, so the caller
                // carries on.
                Trace.TraceError(ex.Message);
                Trace.TraceError(ex.StackTrace);
            }
        }

        #endregion

        #region Public methods

        public void AddOutputToImport(string aOutput)
        {
            var outputs = ItemNode.GetMetadata(OutputsToImportMetadata);
            // Only an entry equal to the output counts as present.
            if (outputs.Split(';').Contains(aOutput))
                return;

            // Worked example: a stored "A" plus output "B" becomes "A;B", while an empty value
            // becomes just "B".
            if (string.IsNullOrEmpty(outputs))
                outputs = aOutput;
            else
            {
                outputs += ";";
                outputs += aOutput;
            }
            ItemNode.SetMetadata(OutputsToImportMetadata, outputs);
        }

        /// <summary>
        /// Removes the first entry that is the given output, or that output with a publish profile
        /// after '#', once the substring test finds it anywhere in the list.
        /// </summary>
        public void RemoveOutputToImport(string aOutput)
        {
            var outputs = ItemNode.GetMetadata(OutputsToImportMetadata);
            if (outputs.Contains(aOutput))
            {
                Trace.TraceInformation(string.Format("{0}: RemoveOutputToImport. Output: {1}", ToString(), aOutput));

                var outputList = new List<string>(outputs.Split(';'));
                // Only one entry is removed; if no entry is the output, FirstOrDefault yields null
                // and Remove changes nothing.
                outputList.Remove(outputList.FirstOrDefault(t => t == aOutput || t.StartsWith(aOutput + "#")));
                // Rejoining keeps the remaining order, e.g. "A;B#p;C" minus "B" gives "A;C".
                outputs = string.Join(";", outputList.ToArray());

                ItemNode.SetMetadata(OutputsToImportMetadata, outputs);
            }
        }

        public bool HasOutputsToImport()
        {
            var outputs = ItemNode.GetMetadata(OutputsToImportMetadata);
            return !string.IsNullOrEmpty(outputs);
        }

        public List<string> GetOutputs()
        {
            var outputs = ItemNode.GetMetadata(OutputsToImportMetadata);
            // Split yields at least one element, so an empty value gives a list holding one empty
            // string, not an empty list.
            return new List<string>(outputs.Split(';'));
        }

        public bool CreateShortcut
        {
            get
            {
                var shortcut = ItemNode.GetMetadata("CreateShortcut");
                // Any value other than exactly "False", including an empty one, reads as true, so
                // shortcuts are on by default.
                return shortcut != bool.FalseString;
            }
            set
            {
                // True is written as null rather than "True"; only false is stored explicitly.
                ItemNode.SetMetadata("CreateShortcut", value ? null : bool.FalseString);
            }
        }

        #endregion
        #region Private methods

        private void InitReferencedProjectObject()
        {
            // Once found, the object is kept; while no match exists it stays null and the search
            // repeats on the next call.
            if (ReferencedProjectObject != null)
                return;

            // Takes the first solution project whose full path IsSamePath judges to match this
            // reference's Url.
            var referencedProject = AdvInstAutomationUtil.GetAllProjects(ProjectMgr.Site).Find(
                x => NativeMethods.IsSamePath(x.FullName, this.Url));

            if (referencedProject != null)
            {
                this.ReferencedProjectObject = referencedProject;
            }
        }
    
        #endregion
    }
}
