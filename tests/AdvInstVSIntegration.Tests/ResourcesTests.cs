/*
 * Checks that a resource string, an icon and the embedded image strip load under the names the
 * code uses, with their expected text and sizes.
 */
using System.Drawing;
using Selbedex.AdvInstVSIntegration.Properties;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void StringsIconsAndImagesLoadByTheNamesTheCodeUses()
        {
            Assert.Equal("Download and install", AppResources.DownloadAndInstallBtn);
            Assert.Equal(new Size(16, 16), AppResources.Package.Size);

            var assembly = typeof(AppResources).Assembly;
            // A manifest resource name is the namespace plus the folder path. A renamed or moved
            // bitmap gives a null stream, and the Bitmap constructor then fails.
            using (var stream = assembly.GetManifestResourceStream("Selbedex.AdvInstVSIntegration.Resources.Images.AdvInstProjectImageList.bmp"))
            using (var strip = new Bitmap(stream))
            {
                // Images in the strip are 16 pixels high.
                Assert.Equal(16, strip.Height);
            }
        }
    }
}
