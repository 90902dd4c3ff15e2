/*
 * Helpers for Advanced Installer files: one checks that a file is an Advanced Installer document
 * by its root Type attribute, one builds a relative path with Uri, and one starts the Advanced
 * Installer executable, optionally on a named view.
 */
using System;
using System.Xml.Linq;
using System.IO;
using System.Windows.Automation;

namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    public class AiUtils
    {
        private const string  AIOPENVIEWARGFORMATED = " -view {0}";

        /// <summary>
        /// Returns false for a missing, unreadable or non-XML file, or for a root element without a
        /// Type attribute. The comparison ignores case.
        /// </summary>
        static public bool IsValidAip(string aAipFile)
        {
            try
        {
            XDocument aipDoc = XDocument.Load(aAipFile);
            XAttribute docType = aipDoc.Root.Attribute("Type");
            if (docType == null)
            {
                return false;
            }

            return string.Compare(docType.Value, "Advanced Installer", true) == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

		/// <summary>
		/// Returns aFromPath relative to the directory aToPath, so from C:\a\b\f.aip and to C:\a
		/// the result is b\f.aip. The separator is appended so that Uri treats aToPath as a folder.
		/// </summary>
		public static string GetRelativePath(string aFromPath, string aToPath)
		{
			var from = new Uri(aFromPath);
			var to = aToPath;
			if (!to.EndsWith("" + Path.DirectorySeparatorChar))
			{
				to += Path.DirectorySeparatorChar;
			}

			var toUri = new Uri(to);
			return Uri.UnescapeDataString(toUri.MakeRelativeUri(from).ToString().Replace('/', Path.DirectorySeparatorChar));
		}

        /// <summary>
        /// Does nothing when no executable is found. The file path is quoted, and view V adds "
        /// -view V" to the argument.
        /// </summary>
        static public void EditInAI(string aAipFilePath, string aViewName = null)
        {
            string advInstExe = AIPathFromRegistry.GetExePathBasedOnAip(aAipFilePath);

            if (!string.IsNullOrEmpty(advInstExe))
            {
                string argument = string.Format("\"{0}\"", aAipFilePath);
                if (aViewName != null)
                {
                    argument += string.Format(AIOPENVIEWARGFORMATED, aViewName);
                }

                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(advInstExe, argument)
                {
                    UseShellExecute = false
                };
                System.Diagnostics.Process.Start(startInfo);
            }
        }
    }
}
