/*
 * Shared constants for the integration: installer project property names, command-line templates
 * and commands for the installer tool, MSBuild metadata and output-group names, build-type
 * numbers, executable names and registry locations. The templates are meant for string.Format,
 * with numbered placeholders filled in order. The registry properties build their paths at run
 * time from the process bitness and the subkey constants further down.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    public static class AdvInstConsts
    {
        /// <summary>
        /// Kept as System.Version so they can be compared component by component with a version
        /// read at run time.
        /// </summary>
        public static readonly System.Version ComSupportedVersion = new System.Version("15.0.0.0");

        public static readonly System.Version AdvinstPublishSupportVersion = new System.Version("18.3.0.0");

        #region Project Properties
        /// <summary>
        /// Names of installer project properties; the ARP group below follows the Windows Installer
        /// property names used for Add/Remove Programs entries.
        /// </summary>
        public const string PROPPRODUCTNAME = "ProductName";
        public const string PROPPRODUCTVERSION = "ProductVersion";
        public const string PROPPRODUCTCODE = "ProductCode";
        public const string PROPUPGRADECODE = "UpgradeCode";
        public const string PROPMANUFACTURER = "Manufacturer";

        //ARP props
        public const string PROPURLABOUT = "ARPURLINFOABOUT";
        public const string PROPURLUPDATE = "ARPURLUPDATEINFO";
        public const string PROPURLHELP = "ARPHELPLINK";
        public const string PROPHELPPHONE = "ARPHELPTELEPHONE";
        public const string PROPCONTACT = "ARPCONTACT";
        public const string PROPCOMMENTS = "ARPCOMMENTS";

        #endregion Project Properties


        #region Names
        //project names
        public const string ProjectName = "Advanced Installer";
        public const string LanguageName = "AIProject";
        public const string DefaultName = "AI Setup Project";
        public const string VersionNumber = "23.3";
        public const string VersionNumberEx = VersionNumber + ".0.0";

        //cfg names
        public const string DefaultCfgName = "All";

        #endregion Names

        #region Commands

        //commands for command line
        public const string AdvinstBuildCmd = @"build";
        public const string AdvinstRebuildCmd = @"rebuild";
        /// <summary>
        /// Formatted with string.Format. The {0} placeholder sits inside escaped quotes so a path
        /// with spaces stays one argument; for example, C:\My Setup\App.aip gives /build "C:\My
        /// Setup\App.aip".
        /// </summary>
        public const string AdvinstBuildCmdLineTemplate = "/build \"{0}\"";
        public const string AdvinstReBuildCmdLineTemplate = "/rebuild \"{0}\"";
        /// <summary>
        /// Unlike the build templates above, {0} is not quoted here, so the value is inserted
        /// exactly as given.
        /// </summary>
        public const string AdvinstCmdLineTemplate = @"-buildslist {0}";
        /// <summary>
        /// Starts with a space so it can be appended directly to another command line.
        /// </summary>
        public const string AdvinstCmdLineVsDebug = @" -drop_content";

        //commands

        public const string AdvinstUseCustomAipTemplate = @"UseCustomAipTemplate";

        /// <summary>
        /// In these verbatim strings a doubled quote is one literal quote, so every placeholder
        /// ends up quoted. This template takes four values in order: project id, project name,
        /// output group and outputs.
        /// </summary>
        public const string AdvinstUpdateVsOutputGroupCmd = @"UpdateVsOutputGroup -project_id ""{0}"" -project_name ""{1}"" -output_group ""{2}"" -outputs ""{3}""";

        /// <summary>
        /// Takes two values: project id, then output group.
        /// </summary>
        public const string AdvinstRemoveVsOutputGroupCmd = @"RemVsOutputGroup -project_id ""{0}"" -output_group ""{1}""";

        /// <summary>
        /// Takes two values: build name, then path.
        /// </summary>
        public const string AdvinstSetOutputCmd = @"SetOutputLocation -buildname ""{0}"" -path ""{1}""";

        /// <summary>
        /// Here the package name comes first, as a positional argument, and the build name second.
        /// </summary>
        public const string AdvinstSetPackageNameCmd = @"SetPackageName ""{0}"" -buildname ""{1}""";
        #endregion Commands

        #region VS Output Files Metadata

        /// <summary>
        /// Metadata names read from or written to MSBuild items that describe Visual Studio output
        /// files.
        /// </summary>
        public const string CopyLocalMetadata = @"CopyLocal";
        public const string NuGetSourceTypeMetadata = @"NuGetSourceType";
        public const string FrameworkFileMetadata = @"FrameworkFile";
        public const string FullPathMetadata = @"FullPath";
        public const string RootProjectMetadata = @"RootProject";
        public const string ConfigurationMetadata = @"Configuration";
        public const string PlatformMetadata = @"Platform";
        public const string ProjectMetadata = @"Project";
        public const string NameMetadata = @"Name";
        public const string ProjectFileMetadata = @"ProjectFile";

        public const string OutputGroupMetadata = @"OutputGroup";
        public const string MSBuildSourceProjectFileMetadata = @"MSBuildSourceProjectFile"; //source project file
        public const string OriginalItemSpecMetadata = @"OriginalItemSpec"; //original item specification

        public const string ProjectGuidMetadata =  @"ProjectGuid";
        public const string ProjectNameMetadata = @"ProjectName";

        //Shortcuts and folder projects
        public const string CreateShortcutMetadata = @"CreateShortcut";
        public const string TargetPathMetadata = @"TargetPath";
        public const string DetectedMetadata = @"Detected";
        #endregion VS Output Files Metadata

        #region Adv Inst output format

        public const string OutputGroupPathSep = "|";
        public const string HasMapKeySep = "#";

        //output groups
        public const string OutputGrpReferences = @"References";
        public const string OutputGrpPrimary = @"PrimaryOutput";
        public const string OutputGrpWebsite = @"WebsiteOutput";
        public const string OutputGrpContent = @"ContentOutput";
        public const string OutputGrpLocalizedResources = @"LocalizedResourcesOutput";
        public const string OutputGrpSymbols = @"SymbolsOutput";
        public const string OutputGrpDocumentation = @"DocumentationOutput";
        public const string OutputGrpComTypeLibrary = @"ComTypeLibraryOutput";
        public const string OutputGrpPublish = @"PublishOutput";

        /// <summary>
        /// Holds nine output-group names. static readonly fixes only the list reference, so any
        /// code can still add or remove entries, and every user of the list sees that change.
        /// </summary>
        public static readonly List<string> SupportedOutputsGroups = new List<string>
        {
             OutputGrpPrimary,
             OutputGrpReferences,
             OutputGrpContent,
             OutputGrpDocumentation,
             OutputGrpLocalizedResources,
             OutputGrpSymbols,
             OutputGrpComTypeLibrary,
             OutputGrpWebsite,
             OutputGrpPublish
        };
        /// <summary>
        /// Same text as TargetPathMetadata, so both constants match the same key.
        /// </summary>
        public const string OutputGrpTargetPath = @"TargetPath";

        #endregion Adv Inst output format

        // Instant VS build props
        public const string ProjPropertyOutputPath = @"OutputPath";
        // build overridden to set aip path
        public const string ProjPropertyPackageName = @"PackageName";

        /// <summary>
        /// The trailing space separates the header from the message it is prefixed to.
        /// </summary>
        public const string AdvinstLogHeader = @"[ADV_INST] ";

        // BuildType === 0 MSI  ===UWP === 7
        public const Int32 MSIBUILDTYPE = 0;
        public const Int32 UWPBUILDTYPE = 7;
        /// <summary>
        /// Contains MSIBUILDTYPE, 1 and UWPBUILDTYPE. As with the list above, readonly prevents
        /// reassignment but not changes to the array's elements.
        /// </summary>
        public static readonly int[] SupportedBuildTypes = new[] { MSIBUILDTYPE, 1, UWPBUILDTYPE };

        public const string UWPBUILDNAME = @"BuildUwpAppX";

        #region AI details
        public const string AdvInstFullAppName = @"advinst.exe";
        public const string AdvInstComAppName = @"AdvancedInstaller.com";
        public const string AdvInstFileExt = @".aip";
        #endregion AI details

        #region Error Codes
        public const int GenericError = -10000;
        #endregion Error Codes

        /// <summary>
        /// IntPtr.Size is 4 in a 32-bit process, which uses the plain SOFTWARE path; on a 64-bit
        /// system, registry redirection maps that path into WOW6432Node. A 64-bit process names
        /// WOW6432Node itself, so both builds read the same 32-bit view of the key.
        /// </summary>
        public static string AiPathRegistry
        {
            get
            {
                if (IntPtr.Size == 4)
                {
                    return @"SOFTWARE\Selbedex\Advanced Installer\";
                }
                else
                {
                    return @"SOFTWARE\WOW6432Node\Selbedex\Advanced Installer\";
                }
            }
        }

        public static string AiPathRegistryVersionsPaths
        {
            // Gives for example SOFTWARE\Selbedex\Advanced Installer\Installation Path\ in a 32-bit
            // process; every path keeps its trailing backslash.
            get { return AiPathRegistry + @"Installation Path\"; }
        }

        /// <summary>
        /// Appends ExtensionVsPathSubKey; like the other paths, the result ends in a backslash.
        /// </summary>
        public static string ExtensionVsPathRegistry
        {
            get { return AiPathRegistry + ExtensionVsPathSubKey; }
        }


        public const string AicHeader = ";aic";


        #region Register keys
        /// <summary>
        /// Value and subkey names looked up under the registry paths above.
        /// </summary>
        public const string AiPathLatest = @"Advanced Installer Path";
        public const string ExtensionVsPathSubKey = @"Extension for VS\";
        public const string ExtensionAdvinstPathValue = @"AdvinstPath";
        #endregion Register keys


        /// <summary>
        /// Same values as AdvInstFullAppName and AdvInstComAppName above.
        /// </summary>
        public const string AIAppExe = @"advinst.exe";
        public const string AdvinstProcessName = @"advinst";
        public const string AIAppCom = @"AdvancedInstaller.com";
        /// <summary>
        /// Ends in a backslash, like the registry paths, so a file name can follow it directly.
        /// </summary>
        public const string AiFixedSubPath = @"bin\x86\";
        public const string AIExpress = @"Express";
    }
}
