/*
 * Reads a folder publish profile through MSBuild evaluation, converts a profile to and from a
 * '#'-joined output group string, and writes a minimal MSBuild property file. LoadFromFile returns
 * null for anything that is not a file-system publish with a target folder, and for any exception.
 * SerializeForProjectReference and DeserializeFromOutputGroup both walk the public properties of
 * FolderPublishProfile as reflection returns them, so a value's position in the string maps to the
 * same property in both directions. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Reflection;
using Microsoft.Build.Evaluation;
using System.IO;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.ProjectOutputs
{
    public class FolderPublishProfileSerializer
    {
        public const char kSeparator = '#';
        public const string kPublishProtocolProp = "PublishProtocol";
        public const string kPublishProtocolFileSystem = "FileSystem";

        public const string kPublishToolsVersion = "4.0";
        public const string kToolsVersionAtt = "ToolsVersion";

        public const string kPropConfiguration = "Configuration";
        public const string kPropPlatform = "Platform";
        public const string kPropPublishProtocol = "PublishProtocol";
        public const string kPropWebPublishMethod = "WebPublishMethod";
        public const string kPropPublishDir = "PublishDir";
        public const string kPropPublishUrl = "PublishUrl";
        public const string kPropTargetFramework = "TargetFramework";
        public const string kPropRuntimeIdentifier = "RuntimeIdentifier";
        public const string kPropSelfContained = "SelfContained";
        public const string kPropPublishSingleFile = "PublishSingleFile";
        public const string kPropPublishReadyToRun = "PublishReadyToRun";
        public const string kPropPublishTrimmed = "PublishTrimmed";

        /// <summary>
        /// Same text as kPublishProtocolFileSystem, which SerializeToProjectFile writes, so a file
        /// written there passes the protocol check in LoadFromFile.
        /// </summary>
        const string kFolderPublishProtocol = "FileSystem";

        // Load all necessary information. The profile requires the configuration and platform to be selected,
        // if the values from the PublishX.pubxml.user file do not exist.
        public FolderPublishProfile LoadFromFile(string aFilePath, string aConfig = "", string aPlatform = "")
        {
            try
            {
                // The name drops only the last extension, e.g. 'FolderProfile.pubxml' gives
                // 'FolderProfile'.
                var folderPublishProfile = new FolderPublishProfile { Name = Path.GetFileNameWithoutExtension(aFilePath) };

                using (var projectCollection = new ProjectCollection())
                {
                    // load using current project properties
                    var project = projectCollection.LoadProject(aFilePath);

                    // GetPropertyValue returns an empty string for an undefined property, so a
                    // file that sets neither protocol property ends with an empty PublishProtocol
                    // and is rejected below.
                    folderPublishProfile.PublishProtocol = project.GetPropertyValue(kPropPublishProtocol);
                    
                    if (string.IsNullOrEmpty(folderPublishProfile.PublishProtocol))
                    {
                        folderPublishProfile.PublishProtocol = project.GetPropertyValue(kPropWebPublishMethod);
                    }

                    // The comparison is exact and case-sensitive; a profile that sets only
                    // WebPublishMethod to 'FileSystem' is accepted through the fallback above.
                    if (folderPublishProfile.PublishProtocol != kFolderPublishProtocol)
                    {
                        // don't read publish to web exclusive properties
                        return null;
                    }

                    // reevaluate using specified or configured project properties
                    if (!string.IsNullOrEmpty(aConfig))
                        project.SetProperty(kPropConfiguration, aConfig);
                    if (!string.IsNullOrEmpty(aPlatform))
                        project.SetProperty(kPropPlatform, aPlatform);

                    // Reevaluation makes conditions that test Configuration or Platform, and the
                    // properties read below, reflect the values just set.
                    project.ReevaluateIfNecessary();

                    folderPublishProfile.Configuration = project.GetPropertyValue(kPropConfiguration);
                    folderPublishProfile.Platform = project.GetPropertyValue(kPropPlatform);
                    folderPublishProfile.PublishDir = project.GetPropertyValue(kPropPublishDir);
                    // PublishUrl is read only when PublishDir evaluates empty.
                    if (string.IsNullOrEmpty(folderPublishProfile.PublishDir))
                    {
                        folderPublishProfile.PublishDir = project.GetPropertyValue(kPropPublishUrl);
                    }

                    if (string.IsNullOrEmpty(folderPublishProfile.PublishDir))
                    {
                        // no publish dir, the profile is not usable
                        return null;
                    }

                    // Remaining values are copied as evaluated text with no parsing, so flags stay
                    // strings such as 'true' and unset properties stay empty.
                    folderPublishProfile.TargetFramework = project.GetPropertyValue(kPropTargetFramework);
                    
                    folderPublishProfile.RuntimeIdentifier = project.GetPropertyValue(kPropRuntimeIdentifier);
                    folderPublishProfile.SelfContained = project.GetPropertyValue(kPropSelfContained);

                    folderPublishProfile.PublishSingleFile = project.GetPropertyValue(kPropPublishSingleFile);
                    folderPublishProfile.PublishReadyToRun = project.GetPropertyValue(kPropPublishReadyToRun);
                    folderPublishProfile.PublishTrimmed = project.GetPropertyValue(kPropPublishTrimmed);
                }

                return folderPublishProfile;
            }
            catch(Exception)
            {
                // A missing or malformed file, or any evaluation failure, gives the same null as
                // an unusable profile.
                return null;
            }
        }

        // properties are in the order defined in FolderPublishProfile, joined with the separator
        public string SerializeForProjectReference(FolderPublishProfile aProfile)
        {
            // get all string properties from FolderPublishProfile, the order will represent the order in OutputGroupName value
            PropertyInfo[] properties = typeof(FolderPublishProfile).GetProperties();

            // Non-string properties give null through 'as string', which string.Join writes as an
            // empty field: values 'A', null, 'C' give 'A##C'. No leading field is written,
            // although DeserializeFromOutputGroup skips the first field it receives.
            return string.Join(kSeparator.ToString(), properties.Select(p => p.GetValue(aProfile) as string).ToArray());
        }

        /// <summary>
        /// Creates or overwrites the file with one Project element in the MSBuild 2003 namespace, a
        /// ToolsVersion attribute and one PropertyGroup holding an element per dictionary entry in
        /// enumeration order; keys must be valid XML element names or the writer throws.
        /// </summary>
        public void SerializeToProjectFile(Dictionary<string, string> aProperties, string aProjectFilePath)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = System.Text.Encoding.UTF8;

            using (XmlWriter writer = XmlWriter.Create(aProjectFilePath, settings))
            {
                writer.WriteStartElement("Project", "http://schemas.microsoft.com/developer/msbuild/2003");
                writer.WriteAttributeString(kToolsVersionAtt, kPublishToolsVersion);
                writer.WriteStartElement("PropertyGroup");

                foreach (var propAndValue in aProperties)
                    writer.WriteElementString(propAndValue.Key, propAndValue.Value);

                // Written after the dictionary entries; MSBuild evaluates properties in document
                // order, so this element wins over a PublishProtocol key passed in the dictionary.
                writer.WriteElementString(kPublishProtocolProp, kPublishProtocolFileSystem);
            }
        }

        // Input is an output group value containing a serialized FolderPublishProfile.
        public FolderPublishProfile DeserializeFromOutputGroup(string aOutputGroup)
        {
            if (aOutputGroup == null)
                return null;
            var properties = typeof(FolderPublishProfile).GetProperties().ToList();
            // parse string and store properties values as strings and then create dedicated objects for each property
            var values = aOutputGroup.Split(new[] { kSeparator });
            // the first value is skipped, the ones following are publish properties, ignore any tail
            if (values.Length < properties.Count() + 1)
            {
                return null;
            }
            var profile = new FolderPublishProfile();
            foreach (var prop in properties)
            {
                prop.SetValue(profile, "");
            }

            // Field i goes to property i - 1 because field 0 is the skipped leading value; the
            // second bound stops at the last property.
            for (var i = 1; i < values.Length && i < (properties.Count() + 1); i++)
            {
                properties[i - 1].SetValue(profile, values[i]);
            }

            return profile;
        }
    }
}
