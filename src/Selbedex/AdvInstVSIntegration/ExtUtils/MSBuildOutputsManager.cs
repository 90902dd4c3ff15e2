using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using Microsoft.Build.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Build.Logging;

namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    /// <summary>
    /// Turns items detected by MSBuild, tagged with project and output group metadata, into
    /// per-project lists of output files for packaging.
    /// </summary>
    public class MSBuildOutputsManager
    {
        public static readonly List<string> kTargetedOutputsGroups = new List<string>(){ "ContentOutput", "LocalizedResourcesOutput", "DocumentationOutput" };
        const string kWebConfigFileName = @"web.config";

        public IEnumerable<VsProjInfo> GetProjectsOutputs(ITaskItem[] aDetectedItems)
        {
            if (aDetectedItems == null || aDetectedItems.Length == 0)
                return Enumerable.Empty<VsProjInfo>();

            var result = new List<VsProjInfo>();

            // Items are grouped by project identity. CreateShortcut is true unless the metadata is
            // exactly "False", so an empty value counts as true.
            var projects = aDetectedItems.GroupBy(o =>
                new ProjectInfo(new Guid(o.GetMetadata("ProjectGuid")),
                            o.GetMetadata("ProjectName"),
                            o.GetMetadata("CreateShortcut") != bool.FalseString
                     )
            );
            
            foreach (var project in projects)
            {
                var projInfo = new VsProjInfo
                {
                    Id = project.Key.Id,
                    Name = project.Key.Name,
                    CreateShortcut = project.Key.CreateShortcut
                };

                //MSBuild does not provide the project output item as output group so we add it manually.
                ITaskItem targetPathItem = GetGroupOutputsItems(project, "TargetPath").FirstOrDefault();
                // TargetPath is stored as its own group ahead of the supported groups, and only
                // its first item is used.
                if (targetPathItem != null)
                {
                    projInfo.Groups.Add("TargetPath", new List<string>(){ targetPathItem.ItemSpec });
                }

                //We add supported output groups in the order they are defined in the array.
                foreach (string groupName in AdvInstConsts.SupportedOutputsGroups)
                {
                    var groupItems = GetGroupOutputsItems(project, groupName);

                    //Ignore output groups with no items
                    if (groupItems.Count() == 0)
                    {
                        continue;
                    }

                    IEnumerable<string> groupOutputs;
                    if (groupName == "References")
                    {
                        //We need a different path than the one used build target item path because files could
                        //be spanned on the root of the targeted directory and on its subdirectories
                        groupOutputs = GetReferencesOutputs(groupItems);

                        //ResolveAbsoluteReference task adds a reference entry for the project output group as well.
                        //We need to filter it out because we do not want to include a reference to a project twice in the package.
                        if (targetPathItem != null)
                        {
                            // Filtering happens after deduplication, so the project's own output
                            // is removed even if the group lists it several times.
                            groupOutputs = groupOutputs.Where(ogf => ogf != targetPathItem.ItemSpec);
                        }
                    }
                    //The outputs of these outputs groups do not contain the paths to the targeted directory
                    //so we create the proper targeted paths from groupItem.ProjectFile, groupItem.ItemSpec
                    //and Group.TargetPathGroup metadata
                    else if (kTargetedOutputsGroups.Contains(groupName))
                    {
                        //DocumentationOutput group outputs files automatically generated because of the <GenerateDocumentation> element
                        //are not placed in the targeted folder so we need to take the project file path
                        string targetDir = Path.GetDirectoryName(targetPathItem != null && 
                                                                 groupName != "DocumentationOutput"
                                                                 ? targetPathItem.ItemSpec 
                                                                 : groupItems.First().GetMetadata("ProjectFile"));
                        
                        // If the old way to get group outputs did not return an absolute path, generate the absolute output path for each group item
                        groupOutputs = GetTargetedGroupOutputs(groupItems, targetDir);
                    }
                    else
                    {
                        // Files at root folder are added first, then files in subfolders
                        groupOutputs = GetGroupOutputs(groupItems).OrderBy(val => val.Count(c => c == '\\')).ThenBy(v =>v );
                    }


                    if (groupOutputs.Count() != 0)
                    {
                        // Web.config file is added at Primary Output. Don't delete it
                        if (groupName == "WebsiteOutput")
                        {

                            // There could be more than 1 web.config file, find the one with shortest path
                            string webCfgFile = groupOutputs.Where(f => Path.GetFileName(f).Equals(kWebConfigFileName, StringComparison.OrdinalIgnoreCase))
                                                            .OrderBy(f => f.Length)
                                                            .FirstOrDefault();
                            groupOutputs = groupOutputs.Where(f => f != webCfgFile);
                            // Dictionary Add throws if PrimaryOutput already exists for this
                            // project. A site without a web.config file gets no PrimaryOutput.
                            if (webCfgFile != null)
                                projInfo.Groups.Add("PrimaryOutput", new List<string>() { webCfgFile });
                        }
                        
                        projInfo.Groups.Add(groupName, groupOutputs);
                    }
                }
                
                result.Add(projInfo);
            }
            
            return result;
        }

        /// <summary>
        /// MSBuild doesn't preserve a copy of the project in memory after build
        /// so we search if the engine has the project loaded
        /// </summary>
        /// <param name="aFilePath">Project file path</param>
        public static Project GetProjectFromFile(string aFilePath)
        {
            try
            {
                var project = GetLoadedProject(aFilePath);
                if (project == null)
                {
                    project = new Project(aFilePath);
                }
                return project;
            }
            catch
            {
                return null;
            }
        }

        public static Project GetLoadedProject(string aFilePath)
        {
            return ProjectCollection.GlobalProjectCollection.GetLoadedProjects(aFilePath).FirstOrDefault();
        }

        /// <summary>
        /// The outputs of the Content, LocalizedResources and Documentation outputs groups do not contain the paths to
        /// the targeted directory so we need to generate them from groupItem.ProjectFile, groupItem.ItemSpec
        /// </summary>
        private IEnumerable<string> GetTargetedGroupOutputs(IEnumerable<ITaskItem> aItems, string aTargetDir)
        {
            if (aItems.Count() == 0)
                return Enumerable.Empty<string>();

            // Only the first item decides whether all specs are treated as rooted.
            if (Path.IsPathRooted(aItems.First().ItemSpec))
            {
                return GetGroupOutputs(aItems);
            }

            // A HashSet removes duplicate paths but does not guarantee any order.
            return new HashSet<string>(aItems.Select(o => Path.GetFullPath(Path.Combine(aTargetDir, o.ItemSpec))));
        }

        private IEnumerable<string> GetGroupOutputs(IEnumerable<ITaskItem> aItems)
        {
            return new HashSet<string>(aItems.Select(o => o.ItemSpec));
        }

        /// <summary>
        /// Keeps copy-local references, plus package references that are not framework files.
        /// &amp;&amp; binds tighter than ||, so the framework-file check applies only to package
        /// items.
        /// </summary>
        private IEnumerable<string> GetReferencesOutputs(IEnumerable<ITaskItem> aItems)
        {
            return new HashSet<string>
                (
                    aItems.Where(o => o.GetMetadata("CopyLocal").ToLower() == "true" ||
                                      o.GetMetadata("NuGetSourceType") == "Package" &&
                                      o.GetMetadata("FrameworkFile").ToLower() != "true")
                          .Select(o => o.ItemSpec)
                );
        }

        private IEnumerable<ITaskItem> GetGroupOutputsItems(IEnumerable<ITaskItem> aItems, string aOutputGroup)
        {
            return aItems.Where(o => o.GetMetadata("OutputGroup") == aOutputGroup);
        }
    }
}
