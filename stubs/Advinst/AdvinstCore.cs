// A plain stand-in for the installer tool's automation API (Advinst.Interop), written from the
// callers: the tool itself, its languages and its licence. The stand-in holds no licence.
using System.Globalization;
using System.Linq;

namespace Advinst.Interop
{
    public interface ILicenseInfo
    {
        string Owner { get; }
        string Type { get; }
        string RegisterDate { get; }
        string EndMaintenance { get; }
    }

    public interface IAdvinstCore
    {
        ILicenseInfo LicenseInfo { get; }
        string[] SupportedLanguages { get; }
    }

    public class AdvinstCoreClass : IAdvinstCore
    {
        /// <summary>
        /// Always the refusal: no licence is registered with the stand-in.
        /// </summary>
        public ILicenseInfo LicenseInfo
        {
            get { return new NoLicense(); }
        }

        /// <summary>
        /// The English names of the specific cultures the runtime knows, e.g. "English (United States)".
        /// </summary>
        public string[] SupportedLanguages
        {
            get
            {
                return CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                    .Select(c => c.EnglishName).Distinct().OrderBy(n => n).ToArray();
            }
        }

        private class NoLicense : ILicenseInfo
        {
            public string Owner { get { return ""; } }

            /// <summary>
            /// What an unlicensed tool answers: "FREE" (AdvinstLicenseUtil.kFree, LicenseType.FREE),
            /// which the licence checks refuse.
            /// </summary>
            public string Type { get { return "FREE"; } }

            public string RegisterDate { get { return ""; } }

            public string EndMaintenance { get { return ""; } }
        }
    }
}
