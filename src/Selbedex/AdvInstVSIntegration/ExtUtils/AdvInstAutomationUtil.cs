/*
 * Static helpers that translate between the Visual Studio automation model (EnvDTE Project
 * objects) and the shell interop model (IVsHierarchy, project GUIDs and unique names). They also
 * find projects by name, id or file path, locate a project's node in Solution Explorer, and read
 * or set per-configuration build flags. Most lookups fetch IVsSolution or DTE from the given
 * service provider on each call, and a project's UniqueName is the key that links the two models.
 * GetAllProjects flattens the solution by expanding solution folders recursively, and the find
 * methods search that flat list, so they see nested projects as well as top-level ones.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    public class AdvInstAutomationUtil
    {
        #region Project Utils

        /// <summary>
        /// Resolves the DTE project to its hierarchy through its UniqueName, then asks the solution
        /// for that hierarchy's project GUID. A failing HRESULT at either step yields Guid.Empty
        /// instead of an exception.
        /// </summary>
        public static Guid GetProjectGuid(IServiceProvider aServiceProvider, Project aProject)
        {
            IVsSolution solution = aServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            IVsHierarchy projHier = null;

            if (solution.GetProjectOfUniqueName(aProject.UniqueName, out projHier) != VSConstants.S_OK)
            {
                return Guid.Empty;
            }

            Guid projectGuid;
            if (solution.GetGuidOfProject(projHier, out projectGuid) != VSConstants.S_OK)
            {
                return Guid.Empty;
            }

            return projectGuid;
        }

        /// <summary>
        /// Format "B" writes the GUID as 32 hex digits in hyphenated groups inside braces.
        /// Guid.Empty, the failure value of GetProjectGuid, becomes null, so callers get a single
        /// not-found signal.
        /// </summary>
        public static string GetProjectId(IServiceProvider aServiceProvider, Project aProject)
        {
            Guid projId = GetProjectGuid(aServiceProvider, aProject);
            return projId == Guid.Empty ? null : projId.ToString("B");
        }

        /// <summary>
        /// Finds the project by case-insensitive file path first, so an unknown path returns null
        /// without ever querying IVsSolution.
        /// </summary>
        public static string GetProjectId(IServiceProvider aServiceProvider, string aProjectPath)
        {
            var project = FindProjectByFilePath(aServiceProvider, aProjectPath);
            return project == null ? null : GetProjectId(aServiceProvider, project);
        }

        /// <summary>
        /// Reads the ExtObject property of the hierarchy's root item, which holds the automation
        /// object. A failing HRESULT from GetProperty is passed back unchanged. When the call
        /// succeeds but the object is not an EnvDTE.Project, the result is still S_OK with aProject
        /// left null, so callers must check both.
        /// </summary>
        public static int GetProjectFromIVsHierarchy(IVsHierarchy pHierarchy, out EnvDTE.Project aProject)
        {
            aProject = null;
            if (pHierarchy == null) return VSConstants.E_INVALIDARG;

            object extObject;
            int hr = pHierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out extObject);
            if (hr != VSConstants.S_OK) return hr;

            aProject = extObject as EnvDTE.Project;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Maps the hierarchy to its unique name, then searches the flattened GetAllProjects list
        /// for that name. The DTE and Solution checks only turn a missing automation model into
        /// E_FAIL. A project absent from the list still returns S_OK with aProject null.
        /// </summary>
        public static int GetProjectFromIVsHierarchy(IServiceProvider aServiceProvider, IVsHierarchy pHierarchy, out EnvDTE.Project aProject)
        {
            aProject = null;
            if (pHierarchy == null) return VSConstants.E_INVALIDARG;

            IVsSolution solution = aServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            if (null == solution) return VSConstants.E_FAIL;

            string projectUniqueName = string.Empty;
            int hr = solution.GetUniqueNameOfProject(pHierarchy, out projectUniqueName);
            if (hr != VSConstants.S_OK) return hr;

            DTE dte = aServiceProvider.GetService(typeof(DTE)) as DTE;
            if (null == dte) return VSConstants.E_FAIL;

            Solution solu = dte.Solution;
            if (null == solu) return VSConstants.E_FAIL;

            aProject = GetAllProjects(aServiceProvider).Find(x => x.UniqueName == projectUniqueName);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns the HRESULT of GetProjectOfUniqueName as is, so pHierarchy is only meaningful
        /// when the result is S_OK.
        /// </summary>
        public static int GetIVsHierarchyFromProject(IServiceProvider aServiceProvider, EnvDTE.Project aProject,
                                                     out IVsHierarchy pHierarchy)
        {
            pHierarchy = null;
            if (aProject == null) return VSConstants.E_INVALIDARG;

            IVsSolution solution = aServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            if (null == solution) return VSConstants.E_FAIL;

            return solution.GetProjectOfUniqueName(aProject.UniqueName, out pHierarchy);
        }

        /// <summary>
        /// Walks the top-level entries of the open solution and replaces each solution folder with
        /// the projects inside it, nested folders included, so the list is flat and in depth-first
        /// order. Null entries and entries that IsProjectUnmodeled matches are left out here and at
        /// every folder level.
        /// </summary>
        public static List<EnvDTE.Project> GetAllProjects(IServiceProvider aServiceProvider)
        {
            var dte = aServiceProvider.GetService(typeof(DTE)) as DTE;
            var projects = new List<EnvDTE.Project>();
            foreach (EnvDTE.Project proj in dte.Solution.Projects)
            {
                if (proj == null || IsProjectUnmodeled(proj))
                    continue;

                if (proj.Kind == ProjectKinds.vsProjectKindSolutionFolder)
                {
                    projects.AddRange(GetSolutionFolderProjects(proj, aServiceProvider));
                }
                else
                    projects.Add(proj);
            }
            return projects;
        }


        /// <summary>
        /// The comparison is ordinal and case-insensitive, so the upper-case constant also matches
        /// a Kind written in lower case.
        /// </summary>
        private static bool IsProjectUnmodeled(EnvDTE.Project aProject)
        {
            const string kUnmodeledProjectKind = "{67294A52-A4F0-11D2-AA88-00C04F688DDE}";
            return string.Compare(kUnmodeledProjectKind,
                                  aProject.Kind, StringComparison.OrdinalIgnoreCase) == 0;
        }




        /// <summary>
        /// Same lookup as GetIVsHierarchyFromProject, but failure is reported as a null return
        /// rather than an HRESULT.
        /// </summary>
        public static IVsHierarchy GetProjectHierarchy(IServiceProvider aServiceProvider, EnvDTE.Project aProject)
        {
            // project's hierarchy
            IVsHierarchy iVsHierarchy = null;
            var solution = aServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            if (solution.GetProjectOfUniqueName(aProject.UniqueName, out iVsHierarchy) != VSConstants.S_OK)
            {
                return null;
            }

            return iVsHierarchy;
        }



        #endregion Project Utils

        #region Solution Explorer

        /// <summary>
        /// Automation collections count from 1, so Item(1) is the first top-level node of Solution
        /// Explorer; the search then descends from that node.
        /// </summary>
        public static UIHierarchyItem FindSolutionExplorerProject(IServiceProvider aServiceProvider, Project aProject)
        {
            var dte = aServiceProvider.GetService(typeof(DTE)) as DTE;
            DTE2 dteObject = dte as DTE2;
            UIHierarchyItem inSolutionExplorer = dteObject.ToolWindows.SolutionExplorer.UIHierarchyItems.Item(1);

            return FindSolutionExplorerProject(inSolutionExplorer, aProject);
        }

        /// <summary>
        /// Returns null when aProjectId is not a parseable GUID or names no project in the
        /// solution.
        /// </summary>
        public static UIHierarchyItem FindSolutionExplorerProject(IServiceProvider aServiceProvider, string aProjectId)
        {
            Project project = FindProjectById(aServiceProvider, aProjectId);
            if (project == null)
                return null;

            return FindSolutionExplorerProject(aServiceProvider, project);
        }

        /// <summary>
        /// Depth-first search over every descendant of aRoot that checks each node before its
        /// children. It returns the first node whose Object is the same reference as aProject, or
        /// null when none matches; aRoot itself is never compared.
        /// </summary>
        public static UIHierarchyItem FindSolutionExplorerProject(UIHierarchyItem aRoot, Project aProject)
        {
            foreach (var eachItem in aRoot.UIHierarchyItems)
            {
                var curItem = eachItem as UIHierarchyItem;
                if (curItem.Object == aProject)
                    return curItem;

                UIHierarchyItem childItem = FindSolutionExplorerProject(curItem, aProject);
                if (childItem != null)
                    return childItem;
            }
            return null;
        }

        #endregion Solution Explorer

        #region Projects find utils

        /// <summary>
        /// Compares Name exactly and case-sensitively; when several projects share the name, the
        /// first in GetAllProjects order wins.
        /// </summary>
        public static Project FindProjectByName(IServiceProvider aServiceProvider, string aProjectName)
        {
            return GetAllProjects(aServiceProvider).Find(p => p.Name == aProjectName);
        }

        /// <summary>
        /// Works in three steps: GUID to hierarchy, hierarchy to unique name, then unique name to
        /// the DTE project in the flattened list. A failure at either solution call returns null.
        /// </summary>
        public static Project FindProjectById(IServiceProvider aServiceProvider, Guid aGUID)
        {
            string uniqueName;
            IVsHierarchy hier;

            IVsSolution solution = aServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;

            if (solution.GetProjectOfGuid(ref aGUID, out hier) != VSConstants.S_OK)
            {
                return null;
            }

            if (solution.GetUniqueNameOfProject(hier, out uniqueName) != VSConstants.S_OK)
            {
                return null;
            }

            return GetAllProjects(aServiceProvider).FirstOrDefault(p => p.UniqueName == uniqueName); // Returns null if no project by that name is in the solution.
        }

        /// <summary>
        /// Guid.TryParse accepts the usual GUID text forms, with or without braces, so the "B"
        /// strings from GetProjectId round-trip here. Any other text returns null.
        /// </summary>
        public static Project FindProjectById(IServiceProvider aServiceProvider, string aGUID)
        {
            Guid projGuid;
            if (!Guid.TryParse(aGUID, out projGuid))
                return null;

            return FindProjectById(aServiceProvider, projGuid);
        }

        /// <summary>
        /// Matches FileName, the project file's full path, with an ordinal case-insensitive
        /// comparison, so "C:\Src\App.csproj" and "c:\src\app.csproj" are the same project. The
        /// first match wins.
        /// </summary>
        public static Project FindProjectByFilePath(IServiceProvider aServiceProvider, string aProjectFilePath)
        {
            return GetAllProjects(aServiceProvider).Find(p => string.Equals(p.FileName,
                                                                            aProjectFilePath,
                                                                            StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// ThrowOnFailure turns a failing HRESULT from the hierarchy lookup into an exception, and
        /// new Guid throws if Kind is not GUID text, so this method reports problems only by
        /// throwing.
        /// </summary>
        public static Guid GetProjectKind(IVsHierarchy aProjHierarchy)
        {
            EnvDTE.Project project = null;
            Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(GetProjectFromIVsHierarchy(aProjHierarchy, out project));
            return new Guid(project.Kind);
        }

        #endregion Projects find utils


        #region VS Utils

        /// <summary>
        /// Returns IntPtr.Zero when there is no service provider or no DTE service; otherwise
        /// returns the handle of the IDE main window.
        /// </summary>
        public static IntPtr GetParentHWnd(IServiceProvider aServiceProvider)
        {
            if (aServiceProvider == null)
                return IntPtr.Zero;

            DTE dte = aServiceProvider.GetService(typeof(DTE)) as DTE;
            return dte == null ? IntPtr.Zero : dte.MainWindow.HWnd;
        }

        #endregion VS Utils

        #region  CPS Project Utils

        /// <summary>
        /// True when the hierarchy's project capabilities match the "CPS" capability expression.
        /// </summary>
        public static bool IsCpsProject(IVsHierarchy hierarchy)
        {
            return Microsoft.VisualStudio.Shell.PackageUtilities.IsCapabilityMatch(hierarchy, "CPS");
        }

        #endregion  CPS Project Utils



        #region Solution API

        /// <summary>
        /// Scans every solution configuration and its project contexts, and returns ShouldBuild of
        /// the first context whose ProjectName equals aUniqueProjectName, compared
        /// case-sensitively. The answer therefore comes from the first configuration in the
        /// collection that lists the project, not necessarily the active one. For example, if Debug
        /// comes first and lists the project with ShouldBuild false, while Release lists it with
        /// true, the result is false. It also returns false when no provider is given or no context
        /// matches.
        /// </summary>
        public static bool ShouldProjectBuild(IServiceProvider aServiceProvider, string aUniqueProjectName)
        {
            if (aServiceProvider == null)
                return false;




            var dte = aServiceProvider.GetService(typeof(DTE)) as DTE;
            foreach (var sCfg in dte.Solution.SolutionBuild.SolutionConfigurations)
            {
                var solutionCfg = sCfg as SolutionConfiguration;
                if (solutionCfg == null)
                    continue;

                foreach (var sContext in solutionCfg.SolutionContexts)
                {
                    var context = sContext as SolutionContext;
                    if (context == null)
                        continue;

                    if (context.ProjectName == aUniqueProjectName)
                        return context.ShouldBuild;
                }
            }

            return false;
        }

        /// <summary>
        /// Three outcomes: null when any exception occurs, false when the hierarchy cannot be
        /// turned into a project, and otherwise the string overload's answer for that project's
        /// UniqueName.
        /// </summary>
        public static bool? ShouldProjectBuild(IServiceProvider aServiceProvider, IVsHierarchy aProjectHierarchy)
        {
            try
            {
                EnvDTE.Project prj = null;
                return (GetProjectFromIVsHierarchy(aProjectHierarchy, out prj) == VSConstants.S_OK) ? ShouldProjectBuild(aServiceProvider, prj.UniqueName) : false;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike ShouldProjectBuild, this does not stop at the first match: every context naming
        /// the project, in every solution configuration, gets ShouldBuild set to true. Returns
        /// whether at least one context matched.
        /// </summary>
        public static bool EnsureProjectBuild(IServiceProvider aServiceProvider, string aUniqueProjectName)
        {
            if (aServiceProvider == null)
                return false;

            var found = false;
            var dte = aServiceProvider.GetService(typeof(DTE)) as DTE;
            foreach (var sCfg in dte.Solution.SolutionBuild.SolutionConfigurations)
            {
                var solutionCfg = sCfg as SolutionConfiguration;
                if (solutionCfg == null)
                    continue;

                foreach (var sContext in solutionCfg.SolutionContexts)
                {
                    var context = sContext as SolutionContext;
                    if (context == null)
                        continue;

                    if (context.ProjectName == aUniqueProjectName)
                    {
                        context.ShouldBuild = true;
                        found = true;
                    }
                }
            }

            return found;
        }


        /// <summary>
        /// Any exception, whether from the hierarchy lookup or from setting ShouldBuild, is
        /// reported as false, the same value as finding no matching context.
        /// </summary>
        public static bool EnsureProjectBuild(IServiceProvider aServiceProvider, IVsHierarchy aProjectHierarchy)
        {
            try
            {
                EnvDTE.Project prj = null;
                return (GetProjectFromIVsHierarchy(aProjectHierarchy, out prj) == VSConstants.S_OK) ? EnsureProjectBuild(aServiceProvider, prj.UniqueName) : false;
            }
            catch
            {
                return false;
            }
        }
        #endregion Solution API

        #region Private utils

        /// <summary>
        /// Recursive helper for GetAllProjects. A folder's ProjectItems may be plain items or
        /// nested projects, and only items with a SubProject are kept. Nested solution folders
        /// recurse, so folders of any depth are flattened, with the same unmodeled filter applied
        /// at each level.
        /// </summary>
        private static List<EnvDTE.Project> GetSolutionFolderProjects(EnvDTE.Project aSolutionFolderItem, IServiceProvider aServiceProvider)
        {
            List<EnvDTE.Project> projects = new List<EnvDTE.Project>();
            foreach (ProjectItem projectItem in aSolutionFolderItem.ProjectItems)
            {
                var proj = projectItem.SubProject;
                if (proj == null)
                    continue;

                if (IsProjectUnmodeled(proj))
                    continue;

                if (proj.Kind == ProjectKinds.vsProjectKindSolutionFolder)
                {
                    projects.AddRange(GetSolutionFolderProjects(proj, aServiceProvider));
                }
                else
                    projects.Add(proj);
            }

            return projects;
        }

        #endregion Private utils
    }
}
