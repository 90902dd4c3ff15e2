/*
 * Picks a package icon for a build type and loads it as a bitmap from this assembly's Images
 * resources: MSI_TYPE and EXE_TYPE share one icon, UWPAPPX_TYPE uses another, and any other type
 * yields null so no image is shown.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using Selbedex.AdvInstVSIntegration.ExtUtils;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.Converters
{
    public class BuildTypeToImage : IValueConverter
    {
        /// <summary>
        /// Pack URI template: {0} is the assembly name, {1} the image file name.
        /// </summary>
        private const string RESOURCESPATH = "pack://application:,,,/{0};component/Resources/Images/{1}";
        private const string ICONUWP = "ico_uwp_package.png";
        private const string ICONMSI = "ico_msi_package.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var lBuildType = (BuildTypes)value;

            string lIcon = null;
            switch (lBuildType)
            {
                case BuildTypes.MSI_TYPE:
                case BuildTypes.EXE_TYPE:
                    lIcon = ICONMSI;
                    break;
                case BuildTypes.UWPAPPX_TYPE:
                    lIcon = ICONUWP;
                    break;
                default:
                    return null;
            }
            var lIconImage = new BitmapImage();
            lIconImage.BeginInit();
            // The running assembly's simple name fills the pack URI, so the images must be
            // resources of this same assembly under Resources/Images.
            string lProjectName = Assembly.GetExecutingAssembly().GetName().Name;
            lIconImage.UriSource =
                new Uri(string.Format(RESOURCESPATH, lProjectName, lIcon), UriKind.RelativeOrAbsolute);
            lIconImage.EndInit();
            return lIconImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
