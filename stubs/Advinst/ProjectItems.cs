// A plain stand-in for the installer tool's automation API (Advinst.Interop), written from the
// callers: the items an AdvinstProject holds, each kept in the .aip as one simple XML element.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Advinst.Interop
{
    internal static class AipXml
    {
        public static string Get(XElement aElement, string aName)
        {
            return (string)aElement.Attribute(aName) ?? "";
        }

        /// <summary>
        /// False when the attribute is missing.
        /// </summary>
        public static bool GetBool(XElement aElement, string aName)
        {
            string value = Get(aElement, aName);
            return value.Length > 0 && XmlConvert.ToBoolean(value);
        }

        /// <summary>
        /// The enum's default (0) when the attribute is missing.
        /// </summary>
        public static T GetEnum<T>(XElement aElement, string aName) where T : struct
        {
            string value = Get(aElement, aName);
            return value.Length > 0 ? (T)Enum.Parse(typeof(T), value) : default(T);
        }

        public static XAttribute Set(string aName, object aValue)
        {
            return new XAttribute(aName, aValue ?? "");
        }

        public static List<string> Values(XElement aElement, string aName)
        {
            return aElement.Elements(aName).Select(e => e.Value).ToList();
        }
    }

    internal class Build : IAdvinstBuild
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public string AppDir { get; set; }
        public string ShortcutDir { get; set; }
        public List<string> OsConditions { get; set; } = new List<string>();
        public List<string> SoftwareConditions { get; set; } = new List<string>();

        /// <summary>
        /// Only UWP builds have a package.
        /// </summary>
        public UwpPackage Package { get; set; }

        public XElement ToXml()
        {
            return new XElement("BUILD", AipXml.Set("Id", Id), AipXml.Set("Name", Name), AipXml.Set("Type", Type),
                AipXml.Set("AppDir", AppDir), AipXml.Set("ShortcutDir", ShortcutDir),
                OsConditions.Select(c => new XElement("OS_CONDITION", c)),
                SoftwareConditions.Select(c => new XElement("SOFTWARE_CONDITION", c)),
                Package?.ToXml());
        }

        public static Build FromXml(XElement aElement)
        {
            XElement package = aElement.Element("UWP_PACKAGE");
            return new Build
            {
                Id = AipXml.Get(aElement, "Id"),
                Name = AipXml.Get(aElement, "Name"),
                Type = int.Parse(AipXml.Get(aElement, "Type")),
                AppDir = AipXml.Get(aElement, "AppDir"),
                ShortcutDir = AipXml.Get(aElement, "ShortcutDir"),
                OsConditions = AipXml.Values(aElement, "OS_CONDITION"),
                SoftwareConditions = AipXml.Values(aElement, "SOFTWARE_CONDITION"),
                Package = package != null ? UwpPackage.FromXml(package) : null
            };
        }
    }

    /// <summary>
    /// A member of the folder tree; Kind is its element name in the .aip.
    /// </summary>
    internal class DirMember : IAdvinstDirMember
    {
        #region Kinds
        public const string kFile = "FILE";
        public const string kTempFile = "TEMP_FILE";
        public const string kIniFile = "INI_FILE";
        public const string kXmlFile = "XML_FILE";
        public const string kLibraryFile = "LIBRARY_FILE";
        public const string kTextUpdateFile = "TEXT_UPDATE_FILE";
        public const string kRemoveFile = "REMOVE_FILE";
        public const string kShortcut = "SHORTCUT";
        public static readonly string[] kKinds = { kFile, kTempFile, kIniFile, kXmlFile, kLibraryFile, kTextUpdateFile, kRemoveFile, kShortcut };
        #endregion

        public string Kind { get; private set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string SourcePath { get; set; }
        public string ProjectPath { get; set; }

        /// <summary>
        /// Ids of the builds that hold the member; empty means every build.
        /// </summary>
        public List<string> BuildIds { get; set; } = new List<string>();

        public bool IsIncludedInBuild(IAdvinstBuild aBuild)
        {
            return BuildIds.Count == 0 || BuildIds.Contains(aBuild.Id);
        }

        public static DirMember Create(string aKind)
        {
            DirMember member = aKind == kShortcut ? new ShortcutMember()
                : aKind == kFile || aKind == kTempFile ? new FileMember()
                : new DirMember();
            member.Kind = aKind;
            return member;
        }

        public XElement ToXml()
        {
            return new XElement(Kind, AipXml.Set("Id", Id), AipXml.Set("Name", Name), AipXml.Set("SourcePath", SourcePath),
                AipXml.Set("ProjectPath", ProjectPath), BuildIds.Count > 0 ? AipXml.Set("Builds", string.Join(";", BuildIds)) : null);
        }

        public static DirMember FromXml(XElement aElement)
        {
            DirMember member = Create(aElement.Name.LocalName);
            member.Id = AipXml.Get(aElement, "Id");
            member.Name = AipXml.Get(aElement, "Name");
            member.SourcePath = AipXml.Get(aElement, "SourcePath");
            member.ProjectPath = AipXml.Get(aElement, "ProjectPath");
            member.BuildIds = AipXml.Get(aElement, "Builds").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            return member;
        }
    }

    internal class FileMember : DirMember, IAdvinstFile
    {
    }

    internal class ShortcutMember : DirMember, IAdvinstShortcut
    {
    }

    internal class VsProjectOutput : IAdvinstVsProjectOutput
    {
        public FileMember FileMember { get; set; }
        public IAdvinstFile File { get { return FileMember; } }
        public string ProjectId { get; set; }
        public string ProjectName { get; set; }
        public string OutputGroup { get; set; }

        public XElement ToXml()
        {
            return new XElement("OUTPUT", AipXml.Set("ProjectId", ProjectId), AipXml.Set("ProjectName", ProjectName),
                AipXml.Set("OutputGroup", OutputGroup), FileMember.ToXml());
        }

        public static VsProjectOutput FromXml(XElement aElement)
        {
            return new VsProjectOutput
            {
                ProjectId = AipXml.Get(aElement, "ProjectId"),
                ProjectName = AipXml.Get(aElement, "ProjectName"),
                OutputGroup = AipXml.Get(aElement, "OutputGroup"),
                FileMember = (FileMember)DirMember.FromXml(aElement.Element(DirMember.kFile))
            };
        }
    }

    internal class DialogsSequence : IAdvinstDialogsSequence
    {
        public string Name { get; set; }
        public List<string> DialogList { get; set; }
        public string[] Dialogs { get { return DialogList.ToArray(); } }

        public XElement ToXml()
        {
            return new XElement("DIALOGS", AipXml.Set("Name", Name), DialogList.Select(d => new XElement("DIALOG", d)));
        }

        public static DialogsSequence FromXml(XElement aElement)
        {
            return new DialogsSequence { Name = AipXml.Get(aElement, "Name"), DialogList = AipXml.Values(aElement, "DIALOG") };
        }
    }

    internal class UwpApplication : IUwpApplication
    {
        public string Id { get; set; }
        public string ExecutableFile { get; set; }
    }

    internal class UwpPlatform : IUwpPlatform
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public string MinVersion { get; set; }
        public string MaxVersion { get; set; }

        public static UwpPlatform Copy(IUwpPlatform aPlatform)
        {
            return new UwpPlatform { Name = aPlatform.Name, Enabled = aPlatform.Enabled, MinVersion = aPlatform.MinVersion, MaxVersion = aPlatform.MaxVersion };
        }

        public XElement ToXml(string aElementName)
        {
            return new XElement(aElementName, AipXml.Set("Name", Name), AipXml.Set("Enabled", Enabled),
                AipXml.Set("MinVersion", MinVersion), AipXml.Set("MaxVersion", MaxVersion));
        }

        public static UwpPlatform FromXml(XElement aElement)
        {
            return new UwpPlatform
            {
                Name = AipXml.Get(aElement, "Name"),
                Enabled = AipXml.GetBool(aElement, "Enabled"),
                MinVersion = AipXml.Get(aElement, "MinVersion"),
                MaxVersion = AipXml.Get(aElement, "MaxVersion")
            };
        }
    }

    internal class UwpPackage : IUwpPackage
    {
        private UwpPlatform mDesktop;
        private UwpPlatform mServer;

        public string Id { get; set; }
        public string FamilyName { get; set; }
        public string FullName { get; set; }
        public List<UwpApplication> Apps { get; set; } = new List<UwpApplication>();
        public List<string> ArchitectureList { get; set; } = new List<string>();

        /// <summary>
        /// The folder that holds one unpacked layout (with its AppxManifest.xml) per architecture.
        /// </summary>
        public string IntermediateFolder { get; set; }

        public IUwpApplication[] Applications { get { return Apps.ToArray(); } }
        public string[] Architectures { get { return ArchitectureList.ToArray(); } }

        public IUwpPlatform DesktopPlatform
        {
            get { return mDesktop; }
            set { mDesktop = UwpPlatform.Copy(value); }
        }

        public IUwpPlatform ServerPlatform
        {
            get { return mServer; }
            set { mServer = UwpPlatform.Copy(value); }
        }

        public string GetIntermediateFolder(string aArchitecture)
        {
            return System.IO.Path.Combine(IntermediateFolder ?? "", aArchitecture);
        }

        public XElement ToXml()
        {
            return new XElement("UWP_PACKAGE", AipXml.Set("Id", Id), AipXml.Set("FamilyName", FamilyName),
                AipXml.Set("FullName", FullName), AipXml.Set("IntermediateFolder", IntermediateFolder),
                ArchitectureList.Select(a => new XElement("ARCHITECTURE", a)),
                Apps.Select(a => new XElement("APPLICATION", AipXml.Set("Id", a.Id), AipXml.Set("ExecutableFile", a.ExecutableFile))),
                mDesktop.ToXml("DESKTOP_PLATFORM"), mServer.ToXml("SERVER_PLATFORM"));
        }

        public static UwpPackage FromXml(XElement aElement)
        {
            return new UwpPackage
            {
                Id = AipXml.Get(aElement, "Id"),
                FamilyName = AipXml.Get(aElement, "FamilyName"),
                FullName = AipXml.Get(aElement, "FullName"),
                IntermediateFolder = AipXml.Get(aElement, "IntermediateFolder"),
                ArchitectureList = AipXml.Values(aElement, "ARCHITECTURE"),
                Apps = aElement.Elements("APPLICATION").Select(a => new UwpApplication
                {
                    Id = AipXml.Get(a, "Id"),
                    ExecutableFile = AipXml.Get(a, "ExecutableFile")
                }).ToList(),
                mDesktop = UwpPlatform.FromXml(aElement.Element("DESKTOP_PLATFORM")),
                mServer = UwpPlatform.FromXml(aElement.Element("SERVER_PLATFORM"))
            };
        }
    }

    internal class DigitalCertificate : IDigitalCertificate
    {
        public string Issuer { get; set; }
        public string Subject { get; set; }
        public string SubjectSimpleName { get; set; }
        public string Thumbprint { get; set; }
        public string DateBegin { get; set; }
        public string DateEnd { get; set; }
        public string Store { get; set; }
        public bool CommercialUse { get; set; }

        public static DigitalCertificate Copy(IDigitalCertificate aCertificate)
        {
            return new DigitalCertificate
            {
                Issuer = aCertificate.Issuer,
                Subject = aCertificate.Subject,
                SubjectSimpleName = aCertificate.SubjectSimpleName,
                Thumbprint = aCertificate.Thumbprint,
                DateBegin = aCertificate.DateBegin,
                DateEnd = aCertificate.DateEnd,
                Store = aCertificate.Store,
                CommercialUse = aCertificate.CommercialUse
            };
        }

        public XElement ToXml()
        {
            return new XElement("STORE_CERTIFICATE", AipXml.Set("Issuer", Issuer), AipXml.Set("Subject", Subject),
                AipXml.Set("SubjectSimpleName", SubjectSimpleName), AipXml.Set("Thumbprint", Thumbprint),
                AipXml.Set("DateBegin", DateBegin), AipXml.Set("DateEnd", DateEnd), AipXml.Set("Store", Store),
                AipXml.Set("CommercialUse", CommercialUse));
        }

        public static DigitalCertificate FromXml(XElement aElement)
        {
            return new DigitalCertificate
            {
                Issuer = AipXml.Get(aElement, "Issuer"),
                Subject = AipXml.Get(aElement, "Subject"),
                SubjectSimpleName = AipXml.Get(aElement, "SubjectSimpleName"),
                Thumbprint = AipXml.Get(aElement, "Thumbprint"),
                DateBegin = AipXml.Get(aElement, "DateBegin"),
                DateEnd = AipXml.Get(aElement, "DateEnd"),
                Store = AipXml.Get(aElement, "Store"),
                CommercialUse = AipXml.GetBool(aElement, "CommercialUse")
            };
        }
    }
}
