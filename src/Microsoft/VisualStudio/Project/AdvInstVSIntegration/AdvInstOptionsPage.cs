namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
    using System;
    using System.ComponentModel;
    using System.IO;

    using System.Runtime.InteropServices;

    using Selbedex.AdvInstVSIntegration.ExtUtils;

    using IServiceProvider = System.IServiceProvider;
    using Microsoft.Win32;
    using Advinst.Interop;
    using Microsoft.VisualStudio.OLE.Interop;

    /// <summary>
    /// This GUID is the COM identity of the options page; changing it breaks the link to the page's
    /// stored settings.
    /// </summary>
    [Guid("27fa9ebc-e505-4b5c-bcc5-29d8548900ef")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [CLSCompliant(false), ComVisible(true)]
    public class AdvInstOptionsPage : Shell.DialogPage
    {
        /// <summary>
        /// The language of the * project type when created
        /// </summary>
        string mAiProjectLang = null;

        /// <summary>
        /// path to Advanced Installer IDE
        /// </summary>
        string mAiFullPath = AIPathFromRegistry.GetLatestVerExePath();


        public AdvInstOptionsPage()
        {
            //read the path of the advinst IDE from the registry
            using (RegistryKey aiPathRegKey = Registry.CurrentUser.OpenSubKey(AdvInstConsts.AiPathRegistry))
            {
                // A missing key, or a missing subkey, keeps the default path from the field
                // initializer.
                if (aiPathRegKey == null)
                {
                    return;
                }

                using (RegistryKey extForVS = aiPathRegKey.OpenSubKey("Extension for VS\\"))
                {
                    if (extForVS == null)
                    {
                        return;
                    }

                    object value = extForVS.GetValue("AdvinstPath");

                    if (value != null)
                    {
                        //Store the current specified path.
                        mAiFullPath = value.ToString();
                    }
                }
            }
        }

        protected override void OnApply(PageApplyEventArgs e)
        {
            try
            {
                base.OnApply(e);

                // The comparison ignores case; a path equal to the current one is not written. When
                // no stored path is in use (none, or its file is gone), that path is the default,
                // and a stored one is removed, so the next session reads the default too.
                bool isCurrentPath = string.Compare(AIPathFromRegistry.GetLatestVerExePath(), AiFullPath, true) == 0;
                if (isCurrentPath && !string.IsNullOrEmpty(AIPathFromRegistry.GetUserSpecifiedExePath()))
                {
                    //if the path is equal to the stored path in use, do not write in the registry
                    return;
                }

                //write in the HKCU, because it's not known if the user installed as local or domain
                using (RegistryKey aiPathRegKey = Registry.CurrentUser.OpenSubKey(AdvInstConsts.AiPathRegistry, true))
                {
                    // If the base key is missing, the subkey is never created, and the chosen path is
                    // not saved.
                    if (aiPathRegKey == null)
                    {
                        //if we don't have AI installed, the key is not there
                        return;
                    }

                    RegistryKey extForVS = aiPathRegKey.OpenSubKey("Extension for VS\\", true);
                    if (extForVS == null)
                    {
                        //create the key
                        extForVS = aiPathRegKey.CreateSubKey("Extension for VS\\");
                    }

                    using (extForVS)
                    {
                        //set the value
                        if (string.IsNullOrEmpty(AiFullPath) || isCurrentPath)
                        {
                            extForVS.DeleteValue("AdvinstPath", false);
                        }
                        else
                        {
                            extForVS.SetValue("AdvinstPath", AiFullPath);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any registry failure is only logged, so Apply never reports an error to the
                // user.
                AdvInstLogger.Info(exception.Message);
            }
        }

        #region Options page properties

        [Category("Generic")]
        [Description("Path to the directory where Advanced Installer is deployed.")]
		[DisplayName("Advanced Installer Path")]
        [Browsable(true)]
        public string AiFullPath
        {
            get
            {
                return mAiFullPath;
            }
            // A path to a file that does not exist is quietly replaced with the default instead of
            // being rejected. An empty value is kept as it is, which clears the override when
            // Apply runs.
            set
            {
                //check if the file exist
                if (!string.IsNullOrEmpty(value) && !File.Exists(value))
                {
                    mAiFullPath = AIPathFromRegistry.GetLatestVerExePath();
                    return;
                }

                mAiFullPath = value;
            }
        }


		[Category("Localization")]
        [Description("Language of a new Advanced Installer project.")]
		[DisplayName("New Project Language")]
		[DefaultValue("English (United States)")]
        [TypeConverter(typeof(AdvinstLangTypeConverter))]
		public string AiProjectLanguage
		{
			get 
			{
				return mAiProjectLang;
			}
			set 
			{   
				mAiProjectLang = value;
			}
		}
        #endregion
    }

    /// <summary>
    /// Limits the language property to a drop-down list of the languages that the running core
    /// reports.
    /// </summary>
    public class AdvinstLangTypeConverter : System.ComponentModel.StringConverter
    {
        static readonly string[] kSupportedLanguages;

        /// <summary>
        /// The language list is fetched once for each process; a server launch here happens the
        /// first time the type is used. A failure is logged and leaves the list empty.
        /// </summary>
        static AdvinstLangTypeConverter()
        {
            try
            {
                //start advanced installer if it was not started yet
                if (ComServerLauncher.Instance.CurrentServer == null || ComServerLauncher.Instance.CurrentServer.HasExited)
                {
                    ComServerLauncher.Instance.LaunchServer("");
                }

                kSupportedLanguages = ((IAdvinstCore)new AdvinstCoreClass()).SupportedLanguages;
            }
            catch (Exception exception)
            {
                AdvInstLogger.Error(exception);
                kSupportedLanguages = new string[0];
            }
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(kSupportedLanguages);
        }

        /// <summary>
        /// Returning true means values that are not in the list cannot be typed in.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
