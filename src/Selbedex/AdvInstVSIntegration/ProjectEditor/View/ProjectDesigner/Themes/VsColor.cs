/*
 * XAML markup extension that turns a short key into a dynamic resource lookup. A key such as
 * "WindowTextKey" becomes "VsColor.WindowTextKey" and then "VsColor.WindowText" once its last
 * three characters are dropped.
 */
using System;
using System.Windows;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner.Themes
{
    public class VsColor : DynamicResourceExtension
    {
        const string CLASSPREFIX = nameof(VsColor);

        public VsColor(object resourceKey) 
            : base(getResourceKey(resourceKey))
        {

        }

        static String getResourceKey(Object resourceKey)
        {
            String fullKeyName = $"{CLASSPREFIX}.{resourceKey.ToString()}";
            return fullKeyName.Substring(0, fullKeyName.Length - 3);
        }
    }
}
