/*
 * Holds project identity records: ProjectInfo is a value-like key compared by name, GUID and
 * shortcut flag, BuildProjectInfo adds a file path and output groups, and VsProjInfo collects the
 * output files found per group for one project.
 */
using System;
using System.Collections.Generic;
using Selbedex.AdvInstVSIntegration.Properties;
namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    public class ProjectInfo
    {
        public string Name { get; private set; }
        public Guid Guid { get; private set; }
        public string Id { get { return Guid.ToString("B"); } }
        public bool CreateShortcut { get; private set;  }

        public ProjectInfo(Guid aPrjId, string aPrjName, bool aCreateShortcut)
        {
            Guid = aPrjId;
            Name = aPrjName;
            CreateShortcut = aCreateShortcut;
        }

        /// <summary>
        /// A BuildProjectInfo counts as equal to a ProjectInfo with the same three values, since
        /// FilePath and OutputGroups are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ProjectInfo))
                return false;
            var pi = (ProjectInfo) obj;

            return Name == pi.Name && 
                   Guid == pi.Guid && 
                   CreateShortcut == pi.CreateShortcut;
        }

        public override int GetHashCode()
        {
            // Id is the braced GUID text, so equal objects share Id and Name and get the same
            // hash, as GroupBy in MSBuildOutputsManager needs.
            return (Id + Name).GetHashCode();
        }
    }

    public class BuildProjectInfo : ProjectInfo
    {
        public string FilePath { get; private set; }
        public IEnumerable<string> OutputGroups { get; private set; }

        public BuildProjectInfo(string aFilePath, Guid aPrjId, string aPrjName, bool aCreateShortcut, IEnumerable<string> aOutputGroups) 
            : base(aPrjId, aPrjName, aCreateShortcut)
        {
            OutputGroups = aOutputGroups;
            FilePath = aFilePath;
        }
    }

    /// <summary>
    /// One detected project with its output groups, in the order they were detected.
    /// </summary>
    public class VsProjInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool CreateShortcut { get; set; }
        /// <summary>
        /// Adding an existing group name throws, so each group name can be added only once per
        /// project.
        /// </summary>
        public IDictionary<string, IEnumerable<string>> Groups { get; private set; }

        public VsProjInfo()
        {
            Groups = new Dictionary<string, IEnumerable<string>>();
        }
    }
}
