/*
 * Works out where the installed tool lives and which version to use, from machine-wide registry
 * entries that map version strings to root folders and from a per-user executable path. A user-set
 * executable wins; otherwise the newest registered version's root is used, and the executable or
 * console path is built by appending bin\x86. The project-file variants read the version recorded
 * in the file and look up that version's root, falling back to the newest root. Version strings
 * are padded to four parts so that registry and file versions can be compared with Equals. Most
 * lookups log errors through Trace and return an empty string or false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;

using System.ComponentModel;
namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    public class AIPathFromRegistry
    {
        /// <summary>
        /// GetAdvinstState never returns None.
        /// </summary>
        public enum AdvinstState
        {
            None = 0,
            NotInstalled = 1,
            FloatingLicense = 2,
            Ready = 3,
        };

        /// <summary>
        /// Sentinel that GetLatestAdvinstVer returns when no versions are registered; new Version()
        /// yields 0.0.
        /// </summary>
        public static readonly Version kInvalidVersion = new Version();

        /// <summary>
        /// Reports NotInstalled when no executable resolves. Otherwise it reports FloatingLicense
        /// when the settings file's License Registration Mode is "2", and Ready in all other cases.
        /// </summary>
        public static AdvinstState GetAdvinstState()
        {
            // GetLatestVerExePath returns empty when nothing resolves, and an empty or missing
            // path fails File.Exists, which gives NotInstalled.
            if (!File.Exists(GetLatestVerExePath()))
            {
                return AdvinstState.NotInstalled;
            }
            else
            {
                // The settings file is machine-wide under ProgramData and is read only once an
                // executable has been found.
                IniFileReader objIni = new IniFileReader(Environment.ExpandEnvironmentVariables(@"%ProgramData%\Selbedex\Advanced Installer\Settings.ais"));
                if (objIni.ReadIniValue("Settings", "License Registration Mode") == "2")
                {
                    return AdvinstState.FloatingLicense;
                }
            }
            return AdvinstState.Ready;
        }

        /// <summary>
        /// A path set by the user takes precedence over the newest registered version. Lookup
        /// failures are logged and turned into an empty string.
        /// </summary>
        public static string GetLatestVerRootPath()
        {
            // Derived from the user-set executable and non-empty only when that executable exists.
            string path = GetUserSpecifiedRootPath();
            if (!string.IsNullOrEmpty(path))
            {
                return path;
            }

            try
            {
                // With nothing registered this passes kInvalidVersion, which GetRootPath turns
                // into empty without opening the registry.
                return GetRootPath(GetLatestAdvinstVer());
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return string.Empty;
            }
        }
        public static Version GetLatestAdvinstVer()
        {
            // GetAvailableVersions reopens the registry key on each call, so the key is read twice
            // here.
            if (GetAvailableVersions().Count == 0)
            {
                return kInvalidVersion; // Invalid version 
            }
            return GetAvailableVersions().Max();
        }
        /// <summary>
        /// Value names under the versions key that are not versions are skipped; missing parts are
        /// padded with zeros, so "15.2" becomes 15.2.0.0.
        /// </summary>
        public static List<Version> GetAvailableVersions()
        {
            // A missing key gives null, and the method then returns an empty list.
            using (RegistryKey versions = Registry.LocalMachine.OpenSubKey(AdvInstConsts.AiPathRegistryVersionsPaths))
            {
                List<Version> availableVersions = new List<Version>();
                if (versions == null)
                {
                    return availableVersions;
                }

                // The value names are the version strings; GetRootPath reads their data as root
                // folders.
                foreach (string version in versions.GetValueNames())
                {
                    Version fullVersion = GetFullyDefinedVersion(version);
                    if (fullVersion != null)
                    {
                        availableVersions.Add(fullVersion);
                    }
                }

                return availableVersions;
            }
        }


        public static string GetLatestVerExePath()
        {
            // The user path is returned only after GetUserSpecifiedExePath has confirmed that the
            // file exists.
            string advinstPath = GetUserSpecifiedExePath();
            if (!string.IsNullOrEmpty(advinstPath))
            {
                return advinstPath;
            }

            string latestVerRoot = GetLatestVerRootPath();
            if (string.IsNullOrEmpty(latestVerRoot))
            {
                return string.Empty;
            }

            // A root of C:\AI gives C:\AI\bin\x86\advinst.exe; this path is not checked for
            // existence here.
            return Path.Combine(latestVerRoot, "bin\\x86\\", "advinst.exe");
        }
        public static string GetLatestVerComPath()
        {
            // The console path is the sibling of the user-set executable, and it is used only if
            // that file exists.
            string comPath = GetUserSpecifiedComPath();
            if (!string.IsNullOrEmpty(comPath))
            {
                return comPath;
            }

            string latestVerRoot = GetLatestVerRootPath();
            if (string.IsNullOrEmpty(latestVerRoot))
            {
                return string.Empty;
            }
            // Same bin\x86 layout as the executable path, with no existence check.
            return Path.Combine(latestVerRoot, "bin\\x86\\", "AdvancedInstaller.com");
        }

        public static string GetRootPathBasedOnAip(string aAipFile)
        {
            // The user-set path is not consulted first here; it can only enter through
            // GetRootPath's fallback when the file's version has no registered root.
            return GetRootPath(GetAdvinstVerFromAip(aAipFile));
        }
        public static string GetExePathBasedOnAip(string aAipFile)
        {
            string rootPath = GetRootPathBasedOnAip(aAipFile);
            if (string.IsNullOrEmpty(rootPath))
            {
                return string.Empty;
            }

            // The version comes from the project file, so a project saved by an older tool
            // resolves to that tool's folder when it is registered.
            return Path.Combine(rootPath, "bin\\x86\\", "advinst.exe");
        }
        public static string GetComPathBasedOnAip(string aAipFile)
        {
            string rootPath = GetRootPathBasedOnAip(aAipFile);
            if (string.IsNullOrEmpty(rootPath))
            {
                return string.Empty;
            }

            return Path.Combine(rootPath, "bin\\x86\\", "AdvancedInstaller.com");
        }


        /// <summary>
        /// Returns empty unless the stored AdvinstPath value points to an existing file; all errors
        /// are logged and also turned into empty.
        /// </summary>
        public static string GetUserSpecifiedExePath()
        {
            try
            {
                string advinstPath = string.Empty;
                // Read from the current user's hive, so each Windows user can point to a different
                // executable.
                using (RegistryKey verKey = Registry.CurrentUser.OpenSubKey(AdvInstConsts.ExtensionVsPathRegistry))
                {
                    if (verKey == null)
                    {
                        return string.Empty;
                    }

                    // The value may be of any registry type; ToString turns it into the path text.
                    object advinstExe = verKey.GetValue("AdvinstPath");
                    if (advinstExe == null)
                    {
                        return string.Empty;
                    }

                    advinstPath = advinstExe.ToString();
                    if (!File.Exists(advinstPath))
                    {
                        return string.Empty;
                    }

                    verKey.Close();

                    return advinstPath;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return string.Empty;
            }
        }
        public static string GetUserSpecifiedComPath()
        {
            string advinstPath = GetUserSpecifiedExePath();
            
            if (string.IsNullOrEmpty(advinstPath))
            {
                return string.Empty;
            }

            // C:\AI\bin\x86\advinst.exe gives C:\AI\bin\x86\AdvancedInstaller.com.
            string comPath = Path.GetDirectoryName(advinstPath) + Path.DirectorySeparatorChar + "AdvancedInstaller.com";
            if (!File.Exists(comPath))
            {
                return string.Empty;
            }

            return comPath;
        }
        /// <summary>
        /// Goes up three levels from the executable: root\bin\x86\advinst.exe gives root.
        /// </summary>
        public static string GetUserSpecifiedRootPath()
        {
            string advinstPath = GetUserSpecifiedExePath();

            if (string.IsNullOrEmpty(advinstPath))
            {
                return string.Empty;
            }
            
            // C:\AI\bin\x86\advinst.exe gives C:\AI, which is the same shape of root that the
            // registry entries hold.
            return Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(advinstPath)));
        }

        /// <summary>
        /// Version leaves parts it did not parse at -1; replacing those with 0 lets versions read
        /// from the registry compare equal to versions read from the project file.
        /// </summary>
        static Version GetFullyDefinedVersion(string aVersion)
        {
            Version parsedVersion = null;
            // TryParse needs two to four numeric parts, so "15" or "abc" gives null.
            if (!Version.TryParse(aVersion, out parsedVersion))
            {
                return null;
            }

            // "15.2.1" parses with Revision -1 and comes out as 15.2.1.0.
            return new Version(parsedVersion.Major != -1 ? parsedVersion.Major : 0,
                            parsedVersion.Minor != -1 ? parsedVersion.Minor : 0,
                            parsedVersion.Build != -1 ? parsedVersion.Build : 0,
                            parsedVersion.Revision != -1 ? parsedVersion.Revision : 0);
        }
        /// <summary>
        /// Used for the version read from the project file, which is already parsed.
        /// </summary>
        static Version GetFullyDefinedVersion(Version aVersion)
        {
            return new Version(aVersion.Major != -1 ? aVersion.Major : 0,
                            aVersion.Minor != -1 ? aVersion.Minor : 0,
                            aVersion.Build != -1 ? aVersion.Build : 0,
                            aVersion.Revision != -1 ? aVersion.Revision : 0);
        }

        /// <summary>
        /// Falls back to the newest installed version when the file is missing or not a valid
        /// project file. An unparsable version attribute throws here.
        /// </summary>
        public static Version GetAdvinstVerFromAip(string aAipFile)
        {
            Version returnVersion;
            // IsValidAip loads the whole document to check its Type attribute, and the file is
            // then read a second time below.
            if (!File.Exists(aAipFile) || !AiUtils.IsValidAip(aAipFile))
            {
                returnVersion = GetLatestAdvinstVer();
            }
            else
            {
                using (XmlReader reader = XmlReader.Create(aAipFile))
                {
                    // Only the first DOCUMENT element is read; its version attribute is what the
                    // value below is built from.
                    reader.ReadToFollowing("DOCUMENT");
                    // Padding to four parts lets this value match registry entries in GetRootPath,
                    // which compares with Equals.
                    returnVersion = GetFullyDefinedVersion(new Version(reader.GetAttribute("version")));
                }
            }
            return returnVersion;
        }
        static string GetRootPath(Version aVersion)
        {
            // Compares against the same kInvalidVersion instance that GetLatestAdvinstVer returns.
            // A separately built 0.0 version is a different object and does not match here.
            if (aVersion == kInvalidVersion)
            {
                return string.Empty;
            }

            try
            {
                using (RegistryKey versions = Registry.LocalMachine.OpenSubKey(AdvInstConsts.AiPathRegistryVersionsPaths))
                {
                    if (versions == null)
                    {
                        return string.Empty;
                    }

                    string rootPath = string.Empty;
                    foreach (string ver in versions.GetValueNames())
                    {
                        Version fullVersion = GetFullyDefinedVersion(ver);
                        // Equals compares by value, unlike the reference check above, and a name
                        // that did not parse (null) never matches.
                        if (aVersion.Equals(fullVersion))
                        {
                            object rootPathValue = versions.GetValue(ver);
                            if (rootPathValue != null)
                            {
                                rootPath = rootPathValue.ToString();
                                break;
                            }
                        }
                    }

                    // When the requested version is not registered, the newest installed root is
                    // used instead; the newest itself, registered with no path, has none.
                    if (string.IsNullOrEmpty(rootPath) && !aVersion.Equals(GetLatestAdvinstVer()))
                    {
                        // GetLatestVerRootPath checks the user-set executable first, so this
                        // fallback can return the user's root instead of a registered one.
                        rootPath = GetLatestVerRootPath();
                    }

                    return rootPath;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return string.Empty;
            }
        }

        public static bool RunsExpressMode()
        {
            try
            {
                // Machine-wide key; when it is absent, express mode is reported as off.
                using (RegistryKey pathKey = Registry.LocalMachine.OpenSubKey(AdvInstConsts.AiPathRegistry))
                {
                    if (pathKey == null)
                    {
                        return false;
                    }

                    object expressRunning = pathKey.GetValue("Express");
                    // Only data whose text is exactly "1" counts; both a DWORD 1 and the string
                    // "1" qualify, while "true" does not.
                    return expressRunning != null ? (expressRunning.ToString() == "1") : false;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return false;
            }
        }
    }
}
