using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;
using Emgu.CV;

namespace AjustarSeguimiento
{
    public static class BitmapSourceConvert
    {
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        /// <summary>
        /// Makes a WPF BitmapSource from the image's Bitmap, through its HBITMAP, which is freed
        /// afterwards.
        /// </summary>
        public static BitmapSource ToBitmapSource(IImage image)
        {
            using (System.Drawing.Bitmap source = image.Bitmap)
            {
                IntPtr ptr = source.GetHbitmap();

                BitmapSource bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    ptr,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());

                // GetHbitmap creates a new GDI bitmap on every call, and the garbage collector
                // never frees it. Without this call each displayed frame would keep one.
                DeleteObject(ptr);
                return bs;
            }
        }
    }
}
