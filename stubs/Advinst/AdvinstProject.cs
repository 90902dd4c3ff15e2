// A plain stand-in for the installer tool's automation API (Advinst.Interop), written from the
// callers: the project object. It keeps an in-memory model that LoadFromFile reads from the .aip
// and SaveAs writes back as simple XML elements under a DOCUMENT root.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Advinst.Interop
{
    public partial class AdvinstProject : IAdvinstProject2, IDigitalSignature2
    {
        #region Constants
        /// <summary>
        /// The root's Type attribute: the value AiUtils.IsValidAip compares with (the extension's
        /// AdvInstConsts.ProjectName).
        /// </summary>
        private const string kDocumentType = "Advanced Installer";

        /// <summary>
        /// The tool version written in the root's version attribute (the extension's
        /// AdvInstConsts.VersionNumber); AIPathFromRegistry.GetAdvinstVerFromAip reads it.
        /// </summary>
        private const string kVersion = "23.3";

        private const string kAppDir = "APPDIR";
        private const string kPrimaryOutput = "PrimaryOutput";
        private const string kProductVersion = "ProductVersion";
        private const string kProductCode = "ProductCode";

        /// <summary>
        /// The tool's own settings; License Registration Mode 2 in [Settings] is its floating-licence mode.
        /// </summary>
        private const string kSettingsFile = @"%ProgramData%\Selbedex\" + kDocumentType + @"\Settings.ais";
        #endregion

        #region Data
        private readonly Dictionary<string, string> mProperties = new Dictionary<string, string>();
        private readonly List<Build> mBuilds = new List<Build>();
        private readonly List<DirMember> mMembers = new List<DirMember>();
        private readonly List<VsProjectOutput> mOutputs = new List<VsProjectOutput>();
        private readonly List<DialogsSequence> mDialogs = new List<DialogsSequence>();
        #endregion

        /// <summary>
        /// A new project: version 1.0.0, fresh product and upgrade codes and one MSI build. In
        /// floating-licence mode the tool takes a seat from the licence server first: the stand-in's
        /// server has none to give.
        /// </summary>
        public AdvinstProject()
        {
            if (IsFloatingLicenseMode())
            {
                throw new COMException("No floating licence is available: the licence server has no free seat.");
            }
            mProperties[kProductVersion] = "1.0.0";
            mProperties[kProductCode] = NewGuid();
            mProperties["UpgradeCode"] = NewGuid();
            AddBuild("DefaultBuild", (int)ESetupType.ST_MSI);
        }

        #region Properties
        public AdvinstProjectLicenseType Type { get; set; }

        /// <summary>
        /// The stand-in edits .aip files only, never an .msi package.
        /// </summary>
        public bool IsMsiPackage
        {
            get { return false; }
        }

        public string IconPath { get; set; } = "";

        /// <summary>
        /// A copy: callers delete builds while they loop over it.
        /// </summary>
        public IAdvinstBuild[] Builds
        {
            get { return mBuilds.ToArray(); }
        }

        public IAdvinstShortcut[] Shortcuts
        {
            get { return mMembers.OfType<IAdvinstShortcut>().ToArray(); }
        }

        public IAdvinstVsProjectOutput[] VsProjectOutputs
        {
            get { return mOutputs.ToArray(); }
        }

        public IAdvinstDialogsSequence[] DialogsSequences
        {
            get { return mDialogs.ToArray(); }
        }

        /// <summary>
        /// The plain files and the files of the project outputs (an output shares its file's Id).
        /// </summary>
        public IAdvinstFile[] Files
        {
            get { return Members(DirMember.kFile).Cast<IAdvinstFile>().Concat(mOutputs.Select(o => o.File)).ToArray(); }
        }

        public IAdvinstFile[] TempFiles
        {
            get { return Members(DirMember.kTempFile).Cast<IAdvinstFile>().ToArray(); }
        }

        public IAdvinstDirMember[] IniFiles
        {
            get { return Members(DirMember.kIniFile).ToArray(); }
        }

        public IAdvinstDirMember[] XmlFiles
        {
            get { return Members(DirMember.kXmlFile).ToArray(); }
        }

        public IAdvinstDirMember[] LibraryFiles
        {
            get { return Members(DirMember.kLibraryFile).ToArray(); }
        }

        public IAdvinstDirMember[] TextUpdateFiles
        {
            get { return Members(DirMember.kTextUpdateFile).ToArray(); }
        }

        public IAdvinstDirMember[] RemoveFiles
        {
            get { return Members(DirMember.kRemoveFile).ToArray(); }
        }
        #endregion

        #region Product properties
        /// <summary>
        /// An unset property reads as "".
        /// </summary>
        public string GetProperty(string aName)
        {
            string value;
            return mProperties.TryGetValue(aName, out value) ? value : "";
        }

        /// <summary>
        /// A new product version gets a new product code (the version change makes a new product).
        /// </summary>
        public void SetProperty(string aName, string aValue)
        {
            if (aName == kProductVersion && GetProperty(aName) != (aValue ?? ""))
            {
                mProperties[kProductCode] = NewGuid();
            }
            mProperties[aName] = aValue ?? "";
        }
        #endregion

        #region Builds
        /// <summary>
        /// The build gets a unique name (a number is appended to a taken one), which is also its Id.
        /// A UWP build gets an empty package.
        /// </summary>
        public IAdvinstBuild AddBuild(string aName, int aType)
        {
            var build = new Build
            {
                Id = UniqueName(aName, mBuilds.Select(b => b.Name)),
                Type = aType,
                AppDir = "[ProgramFilesFolder][Manufacturer]\\[ProductName]",
                ShortcutDir = "[ProgramMenuFolder][ProductName]",
                Package = aType == AdvinstBuildType.AdvinstBuildTypeUwp ? NewPackage() : null
            };
            build.Name = build.Id;
            mBuilds.Add(build);
            return build;
        }

        public void DeleteBuild(IAdvinstBuild aBuild)
        {
            mBuilds.Remove(FindBuild(aBuild));
        }

        /// <summary>
        /// Null for a build that is not UWP.
        /// </summary>
        public IUwpPackage GetBuildUwpPackage(IAdvinstBuild aBuild)
        {
            return FindBuild(aBuild).Package;
        }

        public string[] GetOsLaunchConditions(IAdvinstBuild aBuild)
        {
            return FindBuild(aBuild).OsConditions.ToArray();
        }

        public string[] GetSoftwareLaunchConditions(IAdvinstBuild aBuild)
        {
            return FindBuild(aBuild).SoftwareConditions.ToArray();
        }

        public string GetAppDir(IAdvinstBuild aBuild)
        {
            return FindBuild(aBuild).AppDir;
        }

        public string GetShortcutdir(IAdvinstBuild aBuild)
        {
            return FindBuild(aBuild).ShortcutDir;
        }

        private Build FindBuild(IAdvinstBuild aBuild)
        {
            Build build = mBuilds.FirstOrDefault(b => b.Id == aBuild.Id);
            if (build == null)
            {
                throw new ArgumentException("The project has no build " + aBuild.Name);
            }
            return build;
        }

        /// <summary>
        /// The package of a new UWP build: named after the product, the desktop platform enabled.
        /// </summary>
        private UwpPackage NewPackage()
        {
            return new UwpPackage
            {
                Id = new string(GetProperty("ProductName").Where(c => char.IsLetterOrDigit(c) || c == '.' || c == '-').ToArray()),
                ArchitectureList = { "x86", "x64" },
                DesktopPlatform = new UwpPlatform { Name = "Windows.Desktop", Enabled = true, MinVersion = "10.0.17763.0", MaxVersion = "10.0.19041.0" },
                ServerPlatform = new UwpPlatform { Name = "Windows.Server", Enabled = false, MinVersion = "10.0.17763.0", MaxVersion = "10.0.19041.0" }
            };
        }
        #endregion

        #region Project outputs
        /// <summary>
        /// Replaces the outputs of that project and group with the group's files, in APPDIR, and
        /// returns them. A primary output group asking for shortcuts gets one per .exe.
        /// </summary>
        public IAdvinstVsProjectOutput[] AddVsOutputGroup(string aProjectId, string aProjectName, IVsOutputGroup aGroup)
        {
            return AddOutputs(aProjectId, aProjectName, aGroup, kAppDir);
        }

        /// <summary>
        /// Removes the outputs of that project and group and the shortcuts to them; an unknown
        /// group is no error.
        /// </summary>
        public void RemoveVsOutputGroup(string aProjectId, string aGroupName)
        {
            List<VsProjectOutput> removed = mOutputs.Where(o => o.ProjectId == aProjectId && o.OutputGroup == aGroupName).ToList();
            mOutputs.RemoveAll(removed.Contains);
            mMembers.RemoveAll(m => m is ShortcutMember && removed.Any(o => o.File.ProjectPath == m.SourcePath));
        }

        /// <summary>
        /// Binds a VS project to the UWP application that runs aUwpAppExe: the project's outputs
        /// go to the folder of that file, which the primary output of the same name replaces; the
        /// application then runs the primary output.
        /// </summary>
        public void SyncProjectOutputs(IVsProject aProject, string aUwpAppExe)
        {
            string exeName = FileName(aUwpAppExe);
            string primary = aProject.OutputGroups.Where(g => g.Name == kPrimaryOutput).SelectMany(g => g.OutputFiles)
                .FirstOrDefault(f => string.Equals(FileName(f), exeName, StringComparison.OrdinalIgnoreCase));
            DirMember appFile = Members(DirMember.kFile).FirstOrDefault(m => m.SourcePath == aUwpAppExe);
            string folder = appFile != null ? ParentPath(appFile.ProjectPath) : kAppDir;
            if (primary != null && appFile != null)
            {
                mMembers.Remove(appFile);
            }

            foreach (IVsOutputGroup group in aProject.OutputGroups.Where(g => g.OutputFiles.Length > 0))
            {
                AddOutputs(aProject.Id, aProject.Name, group, folder);
            }

            if (primary != null)
            {
                foreach (UwpApplication app in mBuilds.Where(b => b.Package != null).SelectMany(b => b.Package.Apps)
                    .Where(a => a.ExecutableFile == aUwpAppExe))
                {
                    app.ExecutableFile = primary;
                }
            }
        }

        private IAdvinstVsProjectOutput[] AddOutputs(string aProjectId, string aProjectName, IVsOutputGroup aGroup, string aFolder)
        {
            RemoveVsOutputGroup(aProjectId, aGroup.Name);

            var added = new List<VsProjectOutput>();
            foreach (string file in aGroup.OutputFiles)
            {
                var output = new VsProjectOutput
                {
                    ProjectId = aProjectId,
                    ProjectName = aProjectName,
                    OutputGroup = aGroup.Name,
                    FileMember = (FileMember)NewMember(DirMember.kFile, file, aFolder + "\\" + FileName(file))
                };
                mOutputs.Add(output);
                added.Add(output);
            }

            var group2 = aGroup as IVsOutputGroup2;
            if (aGroup.Name == kPrimaryOutput && group2 != null && group2.CreateShortcut)
            {
                foreach (VsProjectOutput output in added.Where(o => o.File.Name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)))
                {
                    string name = Path.GetFileNameWithoutExtension(output.File.Name);
                    mMembers.Add(NewMember(DirMember.kShortcut, output.File.ProjectPath, "SHORTCUTDIR\\" + name));
                }
            }
            return added.ToArray();
        }
        #endregion

        #region File
        public void SaveAs(string aFile)
        {
            var root = new XElement("DOCUMENT", AipXml.Set("Type", kDocumentType), AipXml.Set("version", kVersion),
                AipXml.Set("ProjectType", Type), AipXml.Set("IconPath", IconPath),
                mProperties.Select(p => new XElement("PROPERTY", AipXml.Set("Name", p.Key), AipXml.Set("Value", p.Value))),
                mBuilds.Select(b => b.ToXml()),
                mMembers.Select(m => m.ToXml()),
                mOutputs.Select(o => o.ToXml()),
                mDialogs.Select(d => d.ToXml()),
                SignatureToXml());
            new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).Save(aFile);
        }

        /// <summary>
        /// Replaces the whole model with the file's.
        /// </summary>
        public void LoadFromFile(string aFile)
        {
            XElement root = XDocument.Load(aFile).Root;
            if (root.Name != "DOCUMENT" || !string.Equals(AipXml.Get(root, "Type"), kDocumentType, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(aFile + " is not a project of the installer tool.");
            }

            Type = AipXml.GetEnum<AdvinstProjectLicenseType>(root, "ProjectType");
            IconPath = AipXml.Get(root, "IconPath");

            mProperties.Clear();
            foreach (XElement property in root.Elements("PROPERTY"))
            {
                mProperties[AipXml.Get(property, "Name")] = AipXml.Get(property, "Value");
            }

            mBuilds.Clear();
            mBuilds.AddRange(root.Elements("BUILD").Select(Build.FromXml));
            mMembers.Clear();
            mMembers.AddRange(root.Elements().Where(e => DirMember.kKinds.Contains(e.Name.LocalName)).Select(DirMember.FromXml));
            mOutputs.Clear();
            mOutputs.AddRange(root.Elements("OUTPUT").Select(VsProjectOutput.FromXml));
            mDialogs.Clear();
            mDialogs.AddRange(root.Elements("DIALOGS").Select(DialogsSequence.FromXml));
            SignatureFromXml(root.Element("DIGITAL_SIGNATURE"));
        }
        #endregion

        #region Helpers
        private static bool IsFloatingLicenseMode()
        {
            string file = Environment.ExpandEnvironmentVariables(kSettingsFile);
            string section = null;
            foreach (string line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
            {
                string text = line.Trim();
                if (text.StartsWith("["))
                {
                    section = text.Trim('[', ']');
                }
                else if (section == "Settings" && text.Split('=').Select(p => p.Trim()).SequenceEqual(new[] { "License Registration Mode", "2" }))
                {
                    return true;
                }
            }
            return false;
        }

        private IEnumerable<DirMember> Members(string aKind)
        {
            return mMembers.Where(m => m.Kind == aKind);
        }

        /// <summary>
        /// A member with an Id unique among the members and outputs (its name, numbered if taken).
        /// </summary>
        private DirMember NewMember(string aKind, string aSourcePath, string aProjectPath)
        {
            DirMember member = DirMember.Create(aKind);
            member.Name = FileName(aProjectPath);
            member.Id = UniqueName(member.Name, mMembers.Select(m => m.Id).Concat(mOutputs.Select(o => o.File.Id)));
            member.SourcePath = aSourcePath;
            member.ProjectPath = aProjectPath;
            return member;
        }

        private static string UniqueName(string aName, IEnumerable<string> aTaken)
        {
            var taken = new HashSet<string>(aTaken);
            string name = aName;
            for (int i = 2; taken.Contains(name); i++)
            {
                name = aName + i;
            }
            return name;
        }

        /// <summary>
        /// The last segment of a path in either separator (package paths use '\').
        /// </summary>
        private static string FileName(string aPath)
        {
            return aPath.Substring(aPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }

        private static string ParentPath(string aProjectPath)
        {
            int separator = aProjectPath.LastIndexOf('\\');
            return separator < 0 ? kAppDir : aProjectPath.Substring(0, separator);
        }

        private static string NewGuid()
        {
            return Guid.NewGuid().ToString("B").ToUpperInvariant();
        }
        #endregion
    }
}
