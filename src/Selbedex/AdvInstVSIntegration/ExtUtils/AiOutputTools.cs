/*
 * Removes every <WARNING>…</WARNING> span from a string.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.Shell;
using Microsoft.Win32;

using Advinst.Interop;

namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    public class AiOutputTools
    {
        private const string WarnBegin = @"<WARNING>";
        private const string WarnEnd = @"</WARNING>";
        /// <summary>
        /// "a&lt;WARNING&gt;x&lt;/WARNING&gt;b" becomes "ab". An opening tag without a closing tag
        /// cuts off the rest of the string, which ends the loop. A null input throws.
        /// </summary>
        static public string TrimWarnings(string original)
        {
            string result = original;
            while (true)
            {
                int start = result.IndexOf(WarnBegin);
                if (-1 == start)
                {
                    break; // No more warnings tag found
                }

                StringBuilder sb = new StringBuilder(result.Substring(0, start));
                int end = result.IndexOf(WarnEnd, start + WarnBegin.Length);
                if (-1 != end)
                {
                    sb.Append(result.Substring(end + WarnEnd.Length));
                }

                result = sb.ToString();
            }

            return result;
        }
    }
}
