/*
 * Holds the folder publish settings read from a profile file as raw strings, and compares two
 * profiles by value. Equals needs all eleven properties to match, while the hash uses only Name
 * and PublishDir.
 */
namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.ProjectOutputs
{
    // FolderPublishProfile name suggests the self-cointained paaths and other values required to be present in pubxml
    public class FolderPublishProfile
    {
        /// <summary>
        /// All properties are strings; the serializer reads each one through reflection as string,
        /// so a property of another type would be written as an empty field.
        /// </summary>
        public string Name { get; set; }
        public string PublishDir { get; set; }
        public string Configuration { get; set; }
        public string Platform { get; set; }
        public string PublishProtocol { get; set; }
        public string TargetFramework { get; set; }
        public string RuntimeIdentifier { get; set; }
        public string SelfContained { get; set; }
        public string PublishSingleFile { get; set; }
        public string PublishReadyToRun { get; set; }
        public string PublishTrimmed { get; set; }

        public override bool Equals(object aOther)
        {
            // A subclass instance also passes this cast and can equal a base instance.
            var other = aOther as FolderPublishProfile;
            // String == is ordinal and case-sensitive, so "True" and "true" differ, and two null
            // values count as equal.
            return other != null 
                && other.Name == Name 
                && other.PublishDir == PublishDir
                && other.Configuration == Configuration
                && other.Platform == Platform
                && other.PublishProtocol == PublishProtocol
                && other.TargetFramework == TargetFramework
                && other.RuntimeIdentifier == RuntimeIdentifier
                && other.SelfContained == SelfContained
                && other.PublishSingleFile == PublishSingleFile
                && other.PublishReadyToRun == PublishReadyToRun
                && other.PublishTrimmed == PublishTrimmed;
        }

        public override int GetHashCode()
        {
            // Equal profiles have the same name and folder, so they hash alike.
            return (Name ?? string.Empty).GetHashCode() ^ (PublishDir ?? string.Empty).GetHashCode();
        }
    }
}
