/*
 * Shows a modal WPF dialog that says the required installer tool is missing, offers a download
 * link, and lets the user retry or cancel. The constructor loads the XAML, sets the message, and
 * makes the window its own DataContext so the XAML can bind to AdvinstImgSrc. It then loads an
 * embedded logo and recolours it for the current IDE theme. The caller reads DialogResult and must
 * call Dispose to free the logo bitmap.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Navigation;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
	public sealed partial class AdvInstDownloadPromptDlg : Window, IDisposable
    {
        /// <summary>
        /// The GDI bitmap owned by the dialog. ThemeResources replaces it with the recoloured
        /// version, and Dispose frees it.
        /// </summary>
        private Bitmap mThemedImage;
        private IServiceProvider mServiceProvider;

        /// <summary>
        /// Each read builds a new BitmapSource from the current themed bitmap.
        /// </summary>
        public ImageSource AdvinstImgSrc
        {
            get
            {
                // The image source copies the GDI bitmap, whose handle is deleted then.
                IntPtr hBitmap = mThemedImage.GetHbitmap(System.Drawing.Color.Transparent);
                var source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, new Int32Rect(0, 0, mThemedImage.Width, mThemedImage.Height), null);
                Selbedex.AdvInstVSIntegration.ExtUtils.IconExtractor.NativeMethods.DeleteObject(hBitmap);
                return source;
            }
        }

        public AdvInstDownloadPromptDlg(IServiceProvider aServiceProvider, string aMessage, bool aShowNeverPrompt)
        {
            InitializeComponent();
            mServiceProvider = aServiceProvider;
            InfoMessage.Text = aMessage;
            DataContext = this;
            ThemeResources();
        }

        /// <summary>
        /// Setting DialogResult on a modal window closes it, and false makes the caller stop
        /// prompting.
        /// </summary>
        private void OnButtonCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnButtonRetry(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Hands the link's absolute URI to Process.Start. Marking the event handled stops the
        /// hyperlink's own navigation.
        /// </summary>
        private void OnDownload(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void ThemeResources()
        {
            // The logo is embedded as a manifest resource in this assembly.
            Stream logoStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Selbedex.AdvInstVSIntegration.Resources.Images.advinst_logo.png");
            mThemedImage = new Bitmap(logoStream);
            
            // IVsUIShell5 supplies themed colours. GetThemedColor returns the ToolWindowBackground
            // background colour of that category as a packed uint.
            var shell = mServiceProvider.GetService(typeof(SVsUIShell)) as IVsUIShell5;
            Guid colorCategory = new Guid("624ed9c3-bdfd-41fa-96c3-7c824ea32e3d");
            uint themeToolWindowBackground = shell.GetThemedColor(ref colorCategory, "ToolWindowBackground", (uint)__THEMEDCOLORTYPE.TCT_Background);

            // The black pixels and the theme background colour are passed to GetInvertedBitmap,
            // and the result replaces mThemedImage.
            mThemedImage = VsThemeUtil.GetInvertedBitmap(shell, mThemedImage, System.Drawing.Color.Black, themeToolWindowBackground);                        
        }

        public void Dispose()
        {
            if (mThemedImage != null)
                mThemedImage.Dispose();
        }
    }
}
