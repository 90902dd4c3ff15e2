/*
 * Reads single values from one INI file through GetPrivateProfileString.
 */
using Selbedex.AdvInstVSIntegration.ExtUtils.IconExtractor;
using System.Text;

namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    public class IniFileReader
    {
        readonly string mPath;

        public IniFileReader(string aPath)
        {
            this.mPath = aPath;
        }

        public string ReadIniValue(string aSection, string aKey)
        {
            // The 255-character capacity bounds what is read; a missing key or section yields the
            // empty default passed below.
            StringBuilder temp = new StringBuilder(255);

            NativeMethods.GetPrivateProfileString(aSection, aKey, string.Empty, temp, 255, mPath);
            return temp.ToString();
        }
    }
}
