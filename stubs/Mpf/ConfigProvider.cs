// Stands in for MPFProj (Microsoft.VisualStudio.Project), the project framework this extension is
// built on and which no package registry serves: a plain stand-in written from this project's
// callers, with only the members they call or override.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Build.Construction;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project
{
    /// <summary>
    /// The configurations of the project: one per name in the conditions of its PropertyGroups,
    /// " '$(Configuration)' == 'Debug' " (or " '$(Configuration)|$(Platform)' == 'Debug|AnyCPU' ").
    /// The ProjectConfig objects are kept in configurationsList.
    /// </summary>
    public class ConfigProvider : IVsCfgProvider2
    {
        protected internal const string configString = " '$(Configuration)' == '{0}' ";

        protected Dictionary<string, ProjectConfig> configurationsList = new Dictionary<string, ProjectConfig>();
        private readonly EventSinks<IVsCfgProviderEvents> mEventSinks = new EventSinks<IVsCfgProviderEvents>();

        public ConfigProvider(ProjectNode aManager)
        {
            ProjectMgr = aManager;
        }

        protected ProjectNode ProjectMgr { get; private set; }

        #region conditions
        /// <summary>
        /// Part aIndex (0 the configuration, 1 the platform) of the value a configuration condition
        /// compares with; null for other conditions.
        /// </summary>
        private static string ConditionPart(string aCondition, int aIndex)
        {
            string[] sides = aCondition.Split(new[] { "==" }, StringSplitOptions.None);
            if (sides.Length != 2 || !sides[0].Trim().StartsWith("'$(Configuration)", StringComparison.Ordinal))
                return null;
            string[] parts = sides[1].Trim().Trim('\'').Split('|');
            return aIndex < parts.Length ? parts[aIndex] : null;
        }

        internal static IEnumerable<ProjectPropertyGroupElement> ConfigurationGroups(ProjectRootElement aXml, string aConfigName)
        {
            return aXml.PropertyGroups.Where(g => ConditionPart(g.Condition, 0) == aConfigName).ToList();
        }

        private List<string> ConditionParts(int aIndex)
        {
            return ProjectMgr.BuildProject.Xml.PropertyGroups.Select(g => ConditionPart(g.Condition, aIndex)).Where(n => n != null).Distinct().ToList();
        }

        private static int Fill<T>(List<T> aValues, T[] aArray, uint[] aActual)
        {
            if (aArray != null)
            {
                for (int i = 0; i < aArray.Length && i < aValues.Count; i++)
                    aArray[i] = aValues[i];
            }
            if (aActual != null && aActual.Length > 0)
                aActual[0] = (uint)(aArray == null ? aValues.Count : Math.Min(aArray.Length, aValues.Count));
            return VSConstants.S_OK;
        }
        #endregion

        #region configurations
        public bool IsCfg(string aName)
        {
            return ConditionParts(0).Contains(aName);
        }

        /// <summary>
        /// The ProjectConfig of the name, made by CreateProjectConfiguration on first use.
        /// </summary>
        protected ProjectConfig GetProjectConfiguration(string aConfigName)
        {
            ProjectConfig config;
            if (!configurationsList.TryGetValue(aConfigName, out config))
            {
                config = CreateProjectConfiguration(aConfigName);
                configurationsList[aConfigName] = config;
            }
            return config;
        }

        protected virtual ProjectConfig CreateProjectConfiguration(string configName)
        {
            return new ProjectConfig(ProjectMgr, configName);
        }

        public virtual int AddCfgsOfCfgName(string name, string cloneName, int fPrivate)
        {
            return AddCfgsOfCfgNameEx(name, cloneName, fPrivate, true);
        }

        /// <summary>
        /// Adds the PropertyGroup of a configuration, with the properties of cloneName or else an
        /// OutputPath; aQueryEdit asks source control first whether the project file may change.
        /// </summary>
        public int AddCfgsOfCfgNameEx(string aName, string aCloneName, int aPrivate, bool aQueryEdit)
        {
            if (aQueryEdit && !ProjectMgr.QueryEditProjectFile())
                return VSConstants.OLE_E_PROMPTSAVECANCELLED;
            if (IsCfg(aName))
                return VSConstants.S_OK;
            ProjectRootElement xml = ProjectMgr.BuildProject.Xml;
            ProjectPropertyGroupElement clone = aCloneName == null ? null : ConfigurationGroups(xml, aCloneName).FirstOrDefault();
            ProjectPropertyGroupElement group = xml.AddPropertyGroup();
            group.Condition = string.Format(CultureInfo.InvariantCulture, configString, aName);
            if (clone == null)
                group.AddProperty("OutputPath", "bin\\" + aName + "\\");
            else
                clone.Properties.ToList().ForEach(p => group.AddProperty(p.Name, p.Value));
            ProjectMgr.OnProjectFileChanged();
            GetProjectConfiguration(aName);
            mEventSinks.ForEach(s => s.OnCfgNameAdded(aName));
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Removes the PropertyGroups of the configuration.
        /// </summary>
        public virtual int DeleteCfgsOfCfgName(string name)
        {
            ProjectConfig config;
            // Unlike MPFProj, which asks source control through QueryEditProjectFile before
            // removing the groups and fails with OLE_E_PROMPTSAVECANCELLED when refused, this stub
            // removes them without asking. RenameCfgsOfCfgName skips the same check.
            foreach (ProjectPropertyGroupElement group in ConfigurationGroups(ProjectMgr.BuildProject.Xml, name))
                group.Parent.RemoveChild(group);
            ProjectMgr.OnProjectFileChanged();
            if (name != null && configurationsList.TryGetValue(name, out config))
            {
                configurationsList.Remove(name);
                (config as IDisposable)?.Dispose();
            }
            mEventSinks.ForEach(s => s.OnCfgNameDeleted(name));
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Renames the configuration in the conditions of its PropertyGroups.
        /// </summary>
        public virtual int RenameCfgsOfCfgName(string old, string newname)
        {
            foreach (ProjectPropertyGroupElement group in ConfigurationGroups(ProjectMgr.BuildProject.Xml, old))
            {
                string platform = ConditionPart(group.Condition, 1);
                group.Condition = platform == null ? string.Format(CultureInfo.InvariantCulture, configString, newname)
                    : string.Format(CultureInfo.InvariantCulture, " '$(Configuration)|$(Platform)' == '{0}|{1}' ", newname, platform);
            }
            ProjectMgr.OnProjectFileChanged();
            ProjectConfig config;
            if (configurationsList.TryGetValue(old, out config))
            {
                configurationsList.Remove(old);
                (config as IDisposable)?.Dispose();
            }
            mEventSinks.ForEach(s => s.OnCfgNameRenamed(old, newname));
            return VSConstants.S_OK;
        }
        #endregion

        #region IVsCfgProvider2
        /// <summary>
        /// The names fill the array whatever celt says; actual[0] gets the count.
        /// </summary>
        public int GetCfgNames(uint celt, string[] names, uint[] actual)
        {
            return Fill(ConditionParts(0), names, actual);
        }

        public int GetCfgs(uint celt, IVsCfg[] a, uint[] actual, uint[] flags)
        {
            return Fill(ConditionParts(0).Select(n => (IVsCfg)GetProjectConfiguration(n)).ToList(), a, actual);
        }

        public int GetCfgOfName(string name, string platName, out IVsCfg cfg)
        {
            cfg = IsCfg(name) ? GetProjectConfiguration(name) : null;
            return cfg == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        public virtual int GetPlatformNames(uint celt, string[] names, uint[] actual)
        {
            return Fill(ConditionParts(1), names, actual);
        }

        public virtual int GetSupportedPlatformNames(uint celt, string[] names, uint[] actual)
        {
            return GetPlatformNames(celt, names, actual);
        }

        public int AddCfgsOfPlatformName(string pszPlatformName, string pszClonePlatformName)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int DeleteCfgsOfPlatformName(string pszPlatformName)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int GetCfgProviderProperty(int propid, out object var)
        {
            switch (propid)
            {
                case (int)__VSCFGPROPID.VSCFGPROPID_SupportsCfgAdd:
                case (int)__VSCFGPROPID.VSCFGPROPID_SupportsCfgDelete:
                case (int)__VSCFGPROPID.VSCFGPROPID_SupportsCfgRename:
                    var = true;
                    return VSConstants.S_OK;
            }
            var = false;
            return VSConstants.S_OK;
        }

        public int AdviseCfgProviderEvents(IVsCfgProviderEvents pCPE, out uint pdwCookie)
        {
            return mEventSinks.Advise(pCPE, out pdwCookie);
        }

        public int UnadviseCfgProviderEvents(uint dwCookie)
        {
            return mEventSinks.Unadvise(dwCookie);
        }
        #endregion
    }
}
