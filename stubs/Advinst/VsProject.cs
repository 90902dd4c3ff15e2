// A plain stand-in for the installer tool's automation API (Advinst.Interop), written from the
// callers: a VS project and its output groups, as the extension hands them to the tool.
using System.Collections.Generic;

namespace Advinst.Interop
{
    public interface IVsOutputGroup
    {
        string Name { get; }
        string[] OutputFiles { get; set; }
    }

    public interface IVsOutputGroup2 : IVsOutputGroup
    {
        bool CreateShortcut { get; set; }
    }

    public interface IVsProject
    {
        string Id { get; set; }
        string Name { get; set; }
        IVsOutputGroup[] OutputGroups { get; }
        IVsOutputGroup AddOutputGroup(string aName);
        void RemoveOutputGroup(string aName);
    }

    public class VsProjectClass : IVsProject
    {
        private readonly List<VsOutputGroup> mGroups = new List<VsOutputGroup>();

        /// <summary>
        /// The project's GUID, braced ("B" format).
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }

        public IVsOutputGroup[] OutputGroups
        {
            get { return mGroups.ToArray(); }
        }

        /// <summary>
        /// A group of the same name is replaced by the new, empty one.
        /// </summary>
        public IVsOutputGroup AddOutputGroup(string aName)
        {
            RemoveOutputGroup(aName);
            var group = new VsOutputGroup(aName);
            mGroups.Add(group);
            return group;
        }

        /// <summary>
        /// An unknown name is ignored.
        /// </summary>
        public void RemoveOutputGroup(string aName)
        {
            mGroups.RemoveAll(g => g.Name == aName);
        }
    }

    internal class VsOutputGroup : IVsOutputGroup2
    {
        public VsOutputGroup(string aName)
        {
            Name = aName;
        }

        public string Name { get; private set; }

        public string[] OutputFiles { get; set; } = new string[0];

        public bool CreateShortcut { get; set; }
    }
}
