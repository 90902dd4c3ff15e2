/*
 * Maps project type strings to LicenseType values and reports whether the installed product is set
 * to express mode through a machine-wide registry value.
 */
using Microsoft.Win32;
using System.Diagnostics;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using System;
namespace Selbedex.AdvInstVSIntegration
{
    public class AdvinstLicenseUtil
    {
        public enum LicenseType
        {
            NOLICENSE = 0,
            FREE,
            JAVA,
            EXPRESS,
            PRO,
            ENT,
            CLIPRO,
            CLIENT,
            CLIARC,
            ARCHITECT,
            /// <summary>
            /// Never returned by GetProjectTypeFromString; it sits after the last real license
            /// type.
            /// </summary>
            LICENSES_END_MARKER
        };

        public const string kJava = "java";
        public const string kExpress = "express";
        public const string kPro = "professional";
        public const string kFree = "FREE";
        public const string kPatch = "patch";
        public const string kMsm = "msm";
        public const string kEnt = "enterprise";
        public const string kCliPro = "cli-pro";
        public const string kCliArch = "cli-arch";
        public const string kCliEnt = "cli-ent";
        public const string kUpdate = "update";
        public const string kWinCe = "win-ce";
        public const string kArchitect = "architect";
        public const string kVsix = "vsix";
        public const string kAppx = "appx";
        public const string kNoLicense = "no project";
        public const string kMsiEditor = "msi-editor";

        /// <summary>
        /// Comparisons are exact and case-sensitive: "FREE" maps to FREE but "free" throws. An
        /// empty string gives NOLICENSE, while null and the other constants, such as kPatch or
        /// kMsm, reach the throw.
        /// </summary>
        public static LicenseType GetProjectTypeFromString(string aProjectType)
        {
            if (aProjectType == kFree)
                return LicenseType.FREE;
            if (aProjectType == kJava)
                return LicenseType.JAVA;
            if (aProjectType == kExpress)
                return LicenseType.EXPRESS;
            if (aProjectType == kPro)
                return LicenseType.PRO;
            if (aProjectType == kEnt)
                return LicenseType.ENT;
            if (aProjectType == kArchitect)
                return LicenseType.ARCHITECT;
            if (aProjectType == kCliPro)
                return LicenseType.CLIPRO;
            if (aProjectType == string.Empty)
                return LicenseType.NOLICENSE;
            if (aProjectType == kCliArch)
                return LicenseType.CLIARC;
            if (aProjectType == kCliEnt)
                return LicenseType.CLIENT;
            throw new Exception("Unknown license type");
        }

        /// <summary>
        /// Reads the registry on every access. Only a value whose text form is "1" counts, so a
        /// DWORD 1 and the string "1" both give true. A missing key, a missing value or any
        /// exception gives false, and an exception is also written to the trace.
        /// </summary>
        public static bool RunsExpressMode
        {
            get
            {
                try
                {
                    using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(AdvInstConsts.AiPathRegistry))
                    {
                        if (key == null)
                            return false;

                        object expressModeValue = key.GetValue("Express");
                        return expressModeValue != null && expressModeValue.ToString() == "1";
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
}
