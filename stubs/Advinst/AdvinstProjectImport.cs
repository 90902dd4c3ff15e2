// A plain stand-in for the installer tool's automation API (Advinst.Interop), written from the
// callers: the imports. They carry over the product properties and the files of a VS setup
// project (.vdproj), an InstallShield LE project (.isl), WiX sources (.wxs) or an AppX/MSIX
// package; the files land in APPDIR.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Advinst.Interop
{
    public partial class AdvinstProject
    {
        #region Imports
        public void ImportFromFile(string aFile)
        {
            switch (Path.GetExtension(aFile).ToLowerInvariant())
            {
                case ".vdproj":
                    ImportVdproj(aFile);
                    break;
                case ".isl":
                    ImportIsl(aFile);
                    break;
                default:
                    throw new NotSupportedException("The installer tool stand-in imports .vdproj and .isl files, not " + aFile);
            }
        }

        /// <summary>
        /// Each WiX source's (.wxs) Product (Package in WiX 4) gives the properties, each File element
        /// a file; the other files of the list (a .wixproj's License.rtf...) are passed over.
        /// </summary>
        public void ImportWix(string[] aWixFiles)
        {
            foreach (string wixFile in aWixFiles.Where(f => Path.GetExtension(f).Equals(".wxs", StringComparison.OrdinalIgnoreCase)))
            {
                XElement root = XDocument.Load(wixFile).Root;
                XElement product = root.Descendants().FirstOrDefault(e => e.Name.LocalName == "Product")
                    ?? root.Descendants().FirstOrDefault(e => e.Name.LocalName == "Package" && e.Attribute("UpgradeCode") != null);
                if (product != null)
                {
                    ImportProperty("ProductName", (string)product.Attribute("Name"));
                    ImportProperty(kProductVersion, (string)product.Attribute("Version"));
                    ImportProperty("Manufacturer", (string)product.Attribute("Manufacturer"));
                    ImportProperty("UpgradeCode", (string)product.Attribute("UpgradeCode"));
                    Guid code;
                    string productCode = (string)product.Attribute("Id") ?? (string)product.Attribute("ProductCode");
                    if (Guid.TryParse(productCode, out code))
                    {
                        ImportProperty(kProductCode, code.ToString("B").ToUpperInvariant());
                    }
                }

                foreach (XElement file in root.Descendants().Where(e => e.Name.LocalName == "File"))
                {
                    string source = (string)file.Attribute("Source") ?? (string)file.Attribute("src") ?? "";
                    ImportFile(wixFile, source, (string)file.Attribute("Name") ?? FileName(source));
                }
            }
        }

        /// <summary>
        /// Reads the package's AppxManifest.xml, unpacks the package in
        /// aResourcesFolder\&lt;package name&gt;\&lt;architecture&gt; and makes the project that
        /// package: one UWP build whose applications run the unpacked executables.
        /// </summary>
        public void ImportUwpAppx(string aPackagePath, string aResourcesFolder)
        {
            using (ZipArchive package = ZipFile.OpenRead(aPackagePath))
            {
                ZipArchiveEntry manifestEntry = package.GetEntry("AppxManifest.xml");
                if (manifestEntry == null)
                {
                    throw new InvalidDataException(aPackagePath + " has no AppxManifest.xml (bundles are not imported).");
                }

                XElement manifest;
                using (Stream stream = manifestEntry.Open())
                {
                    manifest = XDocument.Load(stream).Root;
                }
                XNamespace ns = manifest.Name.Namespace;
                XElement identity = manifest.Element(ns + "Identity");
                string name = (string)identity.Attribute("Name");
                string architecture = (string)identity.Attribute("ProcessorArchitecture") ?? "neutral";
                string folder = Path.Combine(aResourcesFolder, name);
                string layout = Path.Combine(folder, architecture);

                foreach (ZipArchiveEntry entry in package.Entries.Where(e => e.Name.Length > 0))
                {
                    string relative = Uri.UnescapeDataString(entry.FullName);
                    string target = Path.GetFullPath(Path.Combine(layout, relative.Replace('/', Path.DirectorySeparatorChar)));
                    if (!target.StartsWith(Path.GetFullPath(layout) + Path.DirectorySeparatorChar))
                    {
                        throw new InvalidDataException(aPackagePath + " has an entry outside the package: " + relative);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                    if (!IsPackageFootprint(relative))
                    {
                        mMembers.Add(NewMember(DirMember.kFile, target, kAppDir + "\\" + relative.Replace('/', '\\')));
                    }
                }

                XElement properties = manifest.Element(ns + "Properties");
                ImportProperty("ProductName", (string)properties?.Element(ns + "DisplayName"));
                ImportProperty("Manufacturer", (string)properties?.Element(ns + "PublisherDisplayName"));
                ImportProperty(kProductVersion, (string)identity.Attribute("Version"));

                var uwpPackage = new UwpPackage
                {
                    Id = name,
                    IntermediateFolder = folder,
                    ArchitectureList = { architecture },
                    DesktopPlatform = ImportPlatform(manifest, "Windows.Desktop", "Windows.Universal"),
                    ServerPlatform = ImportPlatform(manifest, "Windows.Server", "Windows.Server")
                };
                uwpPackage.Apps.AddRange(manifest.Descendants(ns + "Application").Select(a => new UwpApplication
                {
                    Id = (string)a.Attribute("Id"),
                    ExecutableFile = Path.Combine(layout, ((string)a.Attribute("Executable") ?? "").Replace('\\', Path.DirectorySeparatorChar))
                }));

                mBuilds.Clear();
                var build = (Build)AddBuild("BuildUwpAppX", AdvinstBuildType.AdvinstBuildTypeUwp);
                build.Package = uwpPackage;
            }
        }

        /// <summary>
        /// The blocks of a .vdproj ("Name" then { ... }) hold "Key" = "n:value" lines: the
        /// Deployable\Product block gives the properties, each entry of Deployable\File a file.
        /// </summary>
        private void ImportVdproj(string aFile)
        {
            var blocks = new List<string>();
            var entry = new Dictionary<string, string>();
            string pending = "";
            foreach (string line in File.ReadLines(aFile).Select(l => l.Trim()))
            {
                Match pair = Regex.Match(line, "^\"([^\"]*)\"\\s*=\\s*\"(?:\\d+:)?(.*)\"$");
                if (pair.Success)
                {
                    string value = pair.Groups[2].Value.Replace("\\\\", "\\");
                    if (blocks.Count == 3 && blocks[2] == "Product" && IsProductProperty(pair.Groups[1].Value))
                    {
                        ImportProperty(pair.Groups[1].Value, value);
                    }
                    entry[pair.Groups[1].Value] = value;
                }
                else if (line == "{")
                {
                    blocks.Add(pending);
                    if (blocks.Count == 4)
                    {
                        entry.Clear();
                    }
                }
                else if (line == "}")
                {
                    if (blocks.Count == 4 && blocks[2] == "File" && entry.ContainsKey("SourcePath"))
                    {
                        ImportFile(aFile, entry["SourcePath"], entry.ContainsKey("TargetName") ? entry["TargetName"] : FileName(entry["SourcePath"]));
                    }
                    blocks.RemoveAt(blocks.Count - 1);
                }
                else if (line.StartsWith("\""))
                {
                    pending = line.Trim('"');
                }
            }
        }

        /// <summary>
        /// An .isl is XML of tables (table/col, row/td): the Property table gives the properties,
        /// the File table the files (FileName "SHORT|Long name", ISBuildSourcePath).
        /// </summary>
        private void ImportIsl(string aFile)
        {
            XElement root = XDocument.Load(aFile).Root;
            foreach (Dictionary<string, string> row in IslRows(root, "Property"))
            {
                string name = row["Property"];
                if (IsProductProperty(name))
                {
                    ImportProperty(name, row["Value"]);
                }
            }
            foreach (Dictionary<string, string> row in IslRows(root, "File"))
            {
                string fileName = row["FileName"];
                ImportFile(aFile, row["ISBuildSourcePath"], fileName.Substring(fileName.IndexOf('|') + 1));
            }
        }

        private static IEnumerable<Dictionary<string, string>> IslRows(XElement aRoot, string aTable)
        {
            foreach (XElement table in aRoot.Elements("table").Where(t => (string)t.Attribute("name") == aTable))
            {
                List<string> columns = table.Elements("col").Select(c => c.Value).ToList();
                foreach (XElement row in table.Elements("row"))
                {
                    yield return columns.Zip(row.Elements("td"), (c, td) => new { c, td.Value }).ToDictionary(p => p.c, p => p.Value);
                }
            }
        }
        #endregion

        #region Import helpers
        private static bool IsProductProperty(string aName)
        {
            return aName == "ProductName" || aName == kProductVersion || aName == "Manufacturer" || aName == kProductCode
                || aName == "UpgradeCode" || aName.StartsWith("ARP");
        }

        /// <summary>
        /// Sets a property as it is (no new product code); an empty value is skipped.
        /// </summary>
        private void ImportProperty(string aName, string aValue)
        {
            if (!string.IsNullOrEmpty(aValue))
            {
                mProperties[aName] = aValue;
            }
        }

        /// <summary>
        /// A source path relative to the imported file is made full; one that holds a variable
        /// ($(var) or &lt;path variable&gt;) is kept as written.
        /// </summary>
        private void ImportFile(string aImportedFile, string aSourcePath, string aName)
        {
            string source = aSourcePath;
            if (!source.Contains("$(") && !source.Contains("<") && source.Length > 0)
            {
                source = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(aImportedFile)),
                    source.Replace('\\', Path.DirectorySeparatorChar)));
            }
            mMembers.Add(NewMember(DirMember.kFile, source, kAppDir + "\\" + aName));
        }

        private static bool IsPackageFootprint(string aPath)
        {
            return aPath == "AppxManifest.xml" || aPath == "AppxBlockMap.xml" || aPath == "AppxSignature.p7x"
                || aPath == "[Content_Types].xml" || aPath.StartsWith("AppxMetadata/");
        }

        /// <summary>
        /// The manifest's TargetDeviceFamily of that name, or else of the family that includes it
        /// (Windows.Universal runs on the desktop); a platform the manifest does not list is disabled.
        /// </summary>
        private static UwpPlatform ImportPlatform(XElement aManifest, string aName, string aIncludingFamily)
        {
            List<XElement> families = aManifest.Descendants().Where(e => e.Name.LocalName == "TargetDeviceFamily").ToList();
            XElement family = families.FirstOrDefault(e => (string)e.Attribute("Name") == aName)
                ?? families.FirstOrDefault(e => (string)e.Attribute("Name") == aIncludingFamily);
            return new UwpPlatform
            {
                Name = aName,
                Enabled = family != null,
                MinVersion = (string)family?.Attribute("MinVersion") ?? "",
                MaxVersion = (string)family?.Attribute("MaxVersionTested") ?? ""
            };
        }
        #endregion
    }
}
