/*
 * Recolors a bitmap for the current Visual Studio theme: it copies the input, makes
 * transparentColor transparent, hands the raw pixel bytes to IVsUIShell5.ThemeDIBits against
 * backgroundColor, and writes the result back, leaving inputBitmap untouched and returning a new
 * bitmap the caller owns.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;

namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    public class VsThemeUtil
    {
        public static Bitmap GetInvertedBitmap(IVsUIShell5 shell5, Bitmap inputBitmap, Color transparentColor, uint backgroundColor)
        {
            Bitmap workingBitmap = null;
            byte[] inputArray = null;
            Rectangle rectangle;
            BitmapData bitmapData = null;
            System.IntPtr pureBitmapData;
            int size = 0;
            workingBitmap = new Bitmap(inputBitmap);
            workingBitmap.MakeTransparent(transparentColor);
            rectangle = new Rectangle(0, 0, workingBitmap.Width, workingBitmap.Height);
            bitmapData = workingBitmap.LockBits(rectangle, ImageLockMode.ReadWrite, workingBitmap.PixelFormat);
            pureBitmapData = bitmapData.Scan0;
            // Stride can be negative for bottom-up layouts, so its absolute value is used; a
            // 16-pixel-high image with a 64-byte stride gives 1024 bytes.
            size = System.Math.Abs(bitmapData.Stride) * workingBitmap.Height;
            inputArray = new byte[size];
            Marshal.Copy(pureBitmapData, inputArray, 0, size);
            shell5.ThemeDIBits((uint)inputArray.Length, inputArray, (uint)workingBitmap.Width, (uint)workingBitmap.Height, true, backgroundColor);
            Marshal.Copy(inputArray, 0, pureBitmapData, size);
            workingBitmap.UnlockBits(bitmapData);
            return workingBitmap;
        }
    }
}
