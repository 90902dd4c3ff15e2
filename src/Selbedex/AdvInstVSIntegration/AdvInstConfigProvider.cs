using Selbedex.AdvInstVSIntegration.Properties;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Microsoft.Build.Construction;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selbedex.AdvInstVSIntegration
{
    /// <summary>
    /// Provides deeper demand driven control over configuration which Advanced Installer needs
    /// </summary>
    internal class AdvInstConfigProvider : ConfigProvider
    {
        private Selbedex.AdvInstVSIntegration.VsIntegration.AdvInstProjectNode mProjectNode;

        /// <summary>
        /// Constructor method.
        /// </summary>
        /// <param name="aProjectNode"></param>
        public AdvInstConfigProvider(Selbedex.AdvInstVSIntegration.VsIntegration.AdvInstProjectNode aProjectNode)
             : base(aProjectNode)
        {
            mProjectNode = aProjectNode;

            //Read project configuration from XML file
            if (mProjectNode.BuildProject != null)
            {
                // Iterates a snapshot of the property groups. Groups added while the loop runs are
                // not visited and cannot invalidate the enumeration.
                foreach (ProjectPropertyGroupElement item in new List<ProjectPropertyGroupElement>(mProjectNode.BuildProject.Xml.PropertyGroups))
                {
                    // Skip <PropertyGroup> tags that do not have a configuration condition.
                    if (String.IsNullOrEmpty(item.Condition))
                        continue;

                    string configName = ParseConfigName(item.Condition);

                    if (String.IsNullOrEmpty(configName))
                        continue;

                    // Called for its side effect of registering the configuration. The returned
                    // object is not needed here.
                    GetProjectConfiguration(configName);
                }
            }
        }

        /// <summary>
        /// Overriden in order not to ask the user to confirm the configuration additions and deletions
        /// </summary>
        /// <param name="name"></param>
        /// <param name="cloneName"></param>
        /// <param name="fPrivate"></param>
        /// <returns></returns>
        public override int AddCfgsOfCfgName(string name, string cloneName, int fPrivate)
        {
            // An existing name returns S_OK without cloning, so adding a duplicate does nothing.
            if (IsCfg(name))
                return VSConstants.S_OK;

            GetProjectConfiguration(name);
            return AddCfgsOfCfgNameEx(name, cloneName, fPrivate, false);
        }

        /// <summary>
        /// Overriden in order not to ask the user to confirm the configuration additions and deletions
        /// </summary>
        /// <param name="old"></param>
        /// <param name="newname"></param>
        /// <returns></returns>
        public override int RenameCfgsOfCfgName(string old, string newname)
        {
            // Files are checked first, so IsBuild is never asked for a project without them.
            // Refusing with S_FALSE leaves the name unchanged.
            if (mProjectNode.AdvInstFileNodes.Any() && mProjectNode.IsBuild(old))
            {
                UiNotificationHelper.ShowInfo(ProjectMgr.Site, AppResources.ErrRenameBuild, null);
                return VSConstants.S_FALSE;
            }
            return base.RenameCfgsOfCfgName(old, newname);
        }

        /// <summary>
        /// Overriden in order not to delete configuration options from the project file if
        /// we try to delete a configuration
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override int DeleteCfgsOfCfgName(string name)
        {
            //check if build exists
            if (mProjectNode.AdvInstFileNodes.Any() && mProjectNode.IsBuild(name))
            {
                // Same guard as rename: a configuration used by a build is never deleted while the
                // project has files.
                UiNotificationHelper.ShowInfo(ProjectMgr.Site, AppResources.ErrRemBuild, null);
                return VSConstants.S_FALSE;
            }
            int result = base.DeleteCfgsOfCfgName(name);
            if (!string.IsNullOrEmpty(name))
                configurationsList.Remove(name);  //delete from extra configurations list

            return result;
        }

        /// <summary>
        /// Overriden to return an empty list because we don't support platforms at the moment
        /// </summary>
        /// <param name="celt"></param>
        /// <param name="names"></param>
        /// <param name="actual"></param>
        /// <returns></returns>
        public override int GetPlatformNames(uint celt, string[] names, uint[] actual)
        {
            // Zero platforms are reported through actual[0] when the caller supplies that array.
            if (actual != null && actual.Length > 0)
                actual[0] = 0;
            else
                actual = null;

            names = null;

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Overriden to return an empty list because we don't support platforms at the moment
        /// </summary>
        /// <param name="celt"></param>
        /// <param name="names"></param>
        /// <param name="actual"></param>
        /// <returns></returns>
        public override int GetSupportedPlatformNames(uint celt, string[] names, uint[] actual)
        {
            if (actual != null && actual.Length > 0) actual[0] = 0;
            names = null;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Factory method for configurations
        /// </summary>
        /// <param name="configName">The name of the configuration.</param>
        protected override ProjectConfig CreateProjectConfiguration(string configName)
        {
            return new AdvInstProjectConfig(ProjectMgr, configName);
        }

        /// <summary>
        /// Extracts the condition name from a condition string.
        /// </summary>
        /// <param name="aConditionString">Conditional string from which to extract platform name.</param>
        /// <returns>
        /// Returns the condition name of the property group.
        /// </returns>
        private string ParseConfigName(string aConditionString)
        {
            // Find the opening of the configuration section
            int configStart = configString.IndexOf("{0}");

            // Isolate the closing of the configuration string
            // But strip of the {0} and do not include it in the comparison
            string configEnd = configString.Substring(configStart + "{0}".Length);

            // A condition that does not open as a configuration condition names none
            if (!aConditionString.StartsWith(configString.Substring(0, configStart)))
                return null;

            // Find the location of the closing of the configuration string in the condition
            int configEndLocation = aConditionString.IndexOf(configEnd, configStart);
            if (configEndLocation < 0)
                return null;

            // Now parse out the condition with a starting and ending condition
            return aConditionString.Substring(configStart, configEndLocation - configStart);
        }
    }
}
