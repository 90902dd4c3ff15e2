/*
 * Builds the path of AppxManifest.xml inside a package's intermediate folder for one architecture,
 * without checking that the file exists.
 */
using System.IO;
using Advinst.Interop;

namespace Selbedex.AdvInstVSIntegration.ExtUtils.Uwp
{
    public static class PackageExtensions
    {
        public static string GetAppxManifest(this IUwpPackage aPackage, string aArchitecture)
        {
            return Path.Combine(aPackage.GetIntermediateFolder(aArchitecture), "AppxManifest.xml");
        }
    }
}
