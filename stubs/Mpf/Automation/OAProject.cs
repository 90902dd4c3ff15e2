// Stands in for MPFProj's automation (Microsoft.VisualStudio.Project.Automation), part of the
// project framework this extension is built on and which no package registry serves: a plain
// stand-in written from this project's callers. Members the callers do not use throw.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project.Automation
{
    /// <summary>
    /// The EnvDTE.Project of a project node.
    /// </summary>
    public class OAProject : EnvDTE.Project
    {
        public OAProject(ProjectNode aProject)
        {
            Project = aProject;
        }

        public ProjectNode Project { get; private set; }

        public virtual string Name
        {
            get { return Project.Caption; }
            // Setting Name throws in this stub, while setting EnvDTE's Project.Name renames the
            // project.
            set { throw new NotImplementedException(); }
        }

        public virtual string FileName
        {
            get { return Project.Url; }
        }

        public virtual string FullName
        {
            get { return Project.Url; }
        }

        /// <summary>
        /// The name the solution knows the project by; the full path outside a solution.
        /// </summary>
        public virtual string UniqueName
        {
            get
            {
                var solution = Project.GetService(typeof(SVsSolution)) as IVsSolution;
                string name;
                return solution != null && solution.GetUniqueNameOfProject(Project, out name) == VSConstants.S_OK ? name : FullName;
            }
        }

        public virtual string Kind
        {
            get { return Project.ProjectGuid.ToString("B").ToUpperInvariant(); }
        }

        public virtual bool IsDirty
        {
            get
            {
                int dirty;
                ((IPersistFileFormat)Project).IsDirty(out dirty);
                return dirty != 0;
            }
            set { Project.SetProjectFileDirty(value); }
        }

        public virtual bool Saved
        {
            get { return !IsDirty; }
            set { IsDirty = !value; }
        }

        public virtual void Save(string aFileName = "")
        {
            ErrorHandler.ThrowOnFailure(Project.Save(aFileName, 1, 0));
        }

        public virtual void SaveAs(string aNewFileName)
        {
            ErrorHandler.ThrowOnFailure(Project.Save(aNewFileName, 1, 0));
        }

        public virtual EnvDTE.DTE DTE
        {
            get { return Project.GetService(typeof(EnvDTE.DTE)) as EnvDTE.DTE; }
        }

        /// <summary>
        /// The configuration manager Visual Studio keeps for the project; null without a shell.
        /// </summary>
        public virtual EnvDTE.ConfigurationManager ConfigurationManager
        {
            get
            {
                var extensibility = Project.GetService(typeof(EnvDTE.IVsExtensibility)) as IVsExtensibility3;
                object manager = null;
                if (extensibility != null)
                    extensibility.GetConfigMgr(Project, VSConstants.VSITEMID_ROOT, out manager);
                return manager as EnvDTE.ConfigurationManager;
            }
        }

        public virtual object Object
        {
            // Object is always null here. In EnvDTE, Project.Object gives the language-specific
            // project object, which callers usually cast to VSLangProj.VSProject, so that cast
            // gets null from this stub.
            get { return null; }
        }

        public virtual EnvDTE.Projects Collection
        {
            get { throw new NotImplementedException(); }
        }

        public virtual EnvDTE.ProjectItems ProjectItems
        {
            get { throw new NotImplementedException(); }
        }

        public virtual EnvDTE.Properties Properties
        {
            get { throw new NotImplementedException(); }
        }

        public virtual object ExtenderNames
        {
            get { throw new NotImplementedException(); }
        }

        public virtual string ExtenderCATID
        {
            get { throw new NotImplementedException(); }
        }

        public virtual EnvDTE.Globals Globals
        {
            get { throw new NotImplementedException(); }
        }

        public virtual EnvDTE.ProjectItem ParentProjectItem
        {
            get { return null; }
        }

        public virtual EnvDTE.CodeModel CodeModel
        {
            get { return null; }
        }

        public virtual object get_Extender(string aExtenderName)
        {
            throw new NotImplementedException();
        }

        public virtual void Delete()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The VSLangProj.VSProject of a project node.
    /// </summary>
    public class OAVSProject : VSLangProj.VSProject
    {
        private readonly ProjectNode mProject;

        public OAVSProject(ProjectNode aProject)
        {
            mProject = aProject;
        }

        public virtual EnvDTE.Project Project
        {
            get { return mProject.GetAutomationObject() as EnvDTE.Project; }
        }

        public virtual EnvDTE.DTE DTE
        {
            get { return mProject.GetService(typeof(EnvDTE.DTE)) as EnvDTE.DTE; }
        }

        public virtual VSLangProj.References References
        {
            get { throw new NotImplementedException(); }
        }

        public virtual VSLangProj.BuildManager BuildManager
        {
            get { throw new NotImplementedException(); }
        }

        public virtual EnvDTE.ProjectItem WebReferencesFolder
        {
            get { return null; }
        }

        public virtual string TemplatePath
        {
            get { throw new NotImplementedException(); }
        }

        public virtual bool WorkOffline
        {
            get { return false; }
            set { throw new NotImplementedException(); }
        }

        public virtual VSLangProj.Imports Imports
        {
            get { return null; }
        }

        public virtual VSLangProj.VSProjectEvents Events
        {
            get { return null; }
        }

        public virtual EnvDTE.ProjectItem CreateWebReferencesFolder()
        {
            throw new NotImplementedException();
        }

        public virtual EnvDTE.ProjectItem AddWebReference(string aUrl)
        {
            throw new NotImplementedException();
        }

        public virtual void Refresh()
        {
        }

        public virtual void CopyProject(string aDestFolder, string aDestUncPath, VSLangProj.prjCopyProjectOption aCopyProjectOption, string aUsername, string aPassword)
        {
            throw new NotImplementedException();
        }

        public virtual void Exec(VSLangProj.prjExecCommand aCommand, int aFlags, object aVarIn, out object aVarOut)
        {
            throw new NotImplementedException();
        }

        public virtual void GenerateKeyPairFiles(string aPublicPrivateFile, string aPublicOnlyFile = "0")
        {
            throw new NotImplementedException();
        }

        public virtual string GetUniqueFilename(object aItem, string aRoot, string aExtension)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The EnvDTE.ProjectItem of a file node; its Properties offer BuildAction and FullPath.
    /// </summary>
    public class OAFileItem : EnvDTE.ProjectItem
    {
        public OAFileItem(OAProject aProject, FileNode aNode)
        {
            Project = aProject;
            Node = aNode;
        }

        public OAProject Project { get; private set; }

        public FileNode Node { get; private set; }

        public virtual string Name
        {
            get { return Node.Caption; }
            set { throw new NotImplementedException(); }
        }

        public virtual short FileCount
        {
            get { return 1; }
        }

        public virtual string get_FileNames(short aIndex)
        {
            return Node.Url;
        }

        public virtual string Kind
        {
            get { return EnvDTE.Constants.vsProjectItemKindPhysicalFile; }
        }

        public virtual EnvDTE.Project ContainingProject
        {
            get { return Project; }
        }

        public virtual object Object
        {
            get { return Node; }
        }

        public virtual EnvDTE.Properties Properties
        {
            get
            {
                // Only BuildAction and FullPath exist here, and any other name makes
                // OAProperties.Item throw ArgumentException. The file properties MPFProj exposes
                // offer more, such as FileName and Extension.
                return new OAProperties(this, new[]
                {
                    new OAProperty("BuildAction", () => Enum.TryParse(Node.ItemNode.ItemType, out BuildAction action) ? action : BuildAction.None,
                        v => Node.ItemNode.ItemType = v.ToString()),
                    new OAProperty("FullPath", () => Node.Url, null)
                });
            }
        }

        public virtual EnvDTE.DTE DTE
        {
            get { return Project == null ? null : Project.DTE; }
        }

        public virtual bool IsDirty
        {
            // IsDirty is always false in this stub, while EnvDTE's ProjectItem.IsDirty reports
            // whether the item was changed since it was last saved or opened.
            get { return false; }
            set { throw new NotImplementedException(); }
        }

        public virtual bool Saved
        {
            get { return !IsDirty; }
            set { throw new NotImplementedException(); }
        }

        public virtual EnvDTE.ProjectItems Collection
        {
            get { throw new NotImplementedException(); }
        }

        public virtual EnvDTE.ProjectItems ProjectItems
        {
            get { return null; }
        }

        public virtual EnvDTE.Project SubProject
        {
            get { return null; }
        }

        public virtual EnvDTE.Document Document
        {
            get { return null; }
        }

        public virtual EnvDTE.FileCodeModel FileCodeModel
        {
            get { return null; }
        }

        public virtual EnvDTE.ConfigurationManager ConfigurationManager
        {
            get { return null; }
        }

        public virtual object ExtenderNames
        {
            get { throw new NotImplementedException(); }
        }

        public virtual string ExtenderCATID
        {
            get { throw new NotImplementedException(); }
        }

        public virtual object get_Extender(string aExtenderName)
        {
            throw new NotImplementedException();
        }

        public virtual bool get_IsOpen(string aViewKind = "{FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF}")
        {
            throw new NotImplementedException();
        }

        public virtual EnvDTE.Window Open(string aViewKind = "{00000000-0000-0000-0000-000000000000}")
        {
            throw new NotImplementedException();
        }

        public virtual void Save(string aFileName = "")
        {
            throw new NotImplementedException();
        }

        public virtual bool SaveAs(string aNewFileName)
        {
            throw new NotImplementedException();
        }

        public virtual void ExpandView()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Takes the file out of the project.
        /// </summary>
        public virtual void Remove()
        {
            Node.Remove();
        }

        /// <summary>
        /// Takes the file out of the project and deletes it.
        /// </summary>
        public virtual void Delete()
        {
            string file = Node.Url;
            Node.Remove();
            File.Delete(file);
        }
    }

    internal class OAProperties : EnvDTE.Properties
    {
        private readonly object mParent;
        private readonly List<OAProperty> mProperties;

        public OAProperties(object aParent, IEnumerable<OAProperty> aProperties)
        {
            mParent = aParent;
            mProperties = aProperties.ToList();
            mProperties.ForEach(p => p.Collection = this);
        }

        public EnvDTE.Property Item(object aIndex)
        {
            OAProperty property = aIndex is string ? mProperties.FirstOrDefault(p => p.Name == (string)aIndex) : mProperties[Convert.ToInt32(aIndex) - 1];
            if (property == null)
                throw new ArgumentException("No such property.", "aIndex");
            return property;
        }

        public int Count
        {
            get { return mProperties.Count; }
        }

        public object Parent
        {
            get { return mParent; }
        }

        public object Application
        {
            get { return null; }
        }

        public EnvDTE.DTE DTE
        {
            get { return null; }
        }

        public IEnumerator GetEnumerator()
        {
            return mProperties.GetEnumerator();
        }
    }

    internal class OAProperty : EnvDTE.Property
    {
        private readonly Func<object> mGetter;
        private readonly Action<object> mSetter;

        public OAProperty(string aName, Func<object> aGetter, Action<object> aSetter)
        {
            Name = aName;
            mGetter = aGetter;
            mSetter = aSetter;
        }

        public string Name { get; private set; }

        public EnvDTE.Properties Collection { get; internal set; }

        public object Value
        {
            get { return mGetter(); }
            set
            {
                if (mSetter == null)
                    throw new InvalidOperationException(Name + " is read-only.");
                mSetter(value);
            }
        }

        public object get_IndexedValue(object aIndex1, object aIndex2, object aIndex3, object aIndex4)
        {
            throw new NotImplementedException();
        }

        public void set_IndexedValue(object aIndex1, object aIndex2, object aIndex3, object aIndex4, object aValue)
        {
            throw new NotImplementedException();
        }

        public void let_Value(object aValue)
        {
            Value = aValue;
        }

        public short NumIndices
        {
            get { return 0; }
        }

        public object Application
        {
            get { return null; }
        }

        public EnvDTE.Properties Parent
        {
            get { return Collection; }
        }

        public object Object
        {
            get { return Value; }
            set { Value = value; }
        }

        public EnvDTE.DTE DTE
        {
            get { return null; }
        }
    }

    /// <summary>
    /// The VSLangProj.Reference of a reference node.
    /// </summary>
    internal class OAReference : VSLangProj.Reference
    {
        private readonly ReferenceNode mNode;

        public OAReference(ReferenceNode aNode)
        {
            mNode = aNode;
        }

        public string Name
        {
            get { return mNode.Caption; }
        }

        public string Identity
        {
            get { return mNode.Caption; }
        }

        public string Path
        {
            get { return mNode.Url; }
        }

        public string Description
        {
            get { return mNode.Caption; }
        }

        public EnvDTE.Project SourceProject
        {
            get { return mNode is ProjectReferenceNode ? ((ProjectReferenceNode)mNode).ReferencedProjectObject : null; }
        }

        public EnvDTE.Project ContainingProject
        {
            get { return mNode.ProjectMgr.GetAutomationObject() as EnvDTE.Project; }
        }

        public EnvDTE.DTE DTE
        {
            get { return mNode.GetService(typeof(EnvDTE.DTE)) as EnvDTE.DTE; }
        }

        public VSLangProj.prjReferenceType Type
        {
            // Every reference reports the assembly type here, COM references too, where VSLangProj
            // gives prjReferenceTypeActiveX for those.
            get { return VSLangProj.prjReferenceType.prjReferenceTypeAssembly; }
        }

        /// <summary>
        /// Takes the reference out of the project.
        /// </summary>
        public void Remove()
        {
            mNode.Remove();
        }

        public VSLangProj.References Collection
        {
            get { throw new NotImplementedException(); }
        }

        public string Culture
        {
            get { throw new NotImplementedException(); }
        }

        public int MajorVersion
        {
            get { throw new NotImplementedException(); }
        }

        public int MinorVersion
        {
            get { throw new NotImplementedException(); }
        }

        public int RevisionNumber
        {
            get { throw new NotImplementedException(); }
        }

        public int BuildNumber
        {
            get { throw new NotImplementedException(); }
        }

        public bool StrongName
        {
            get { throw new NotImplementedException(); }
        }

        public bool CopyLocal
        {
            // CopyLocal always reads false in this stub, while VSLangProj's Reference.CopyLocal
            // reports whether the reference is copied to the output folder.
            get { return false; }
            set { throw new NotImplementedException(); }
        }

        public object get_Extender(string aExtenderName)
        {
            throw new NotImplementedException();
        }

        public object ExtenderNames
        {
            get { throw new NotImplementedException(); }
        }

        public string ExtenderCATID
        {
            get { throw new NotImplementedException(); }
        }

        public string PublicKeyToken
        {
            get { throw new NotImplementedException(); }
        }

        public string Version
        {
            get { throw new NotImplementedException(); }
        }
    }
}
