/*
 * Turns Windows shell icons and image files into frozen WPF BitmapSource objects. Shell icons come
 * from SHGetFileInfoW or ExtractAssociatedIcon and go through BitmapSourceFromIcon, which
 * re-encodes them as PNG in memory and decodes them again. When asked about a file that does not
 * exist, the small-icon loader creates an empty temporary file for the shell to query and deletes
 * it afterwards. LoadTransparentBitmap loads an image and clears the alpha of every magenta pixel.
 * NodeData only pairs an integer index with a pointer.
 */
using System;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows;
using System.IO;

namespace DALLATIX
{
    class NodeData
    {
        public int index;
        public IntPtr data;
        public NodeData(int i, IntPtr d)
        {
            index = i;
            data = d;
        }
    }
    class IconHelper
    {
        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
        private static BitmapSource BitmapSourceFromIcon(System.Drawing.Icon icon)
        {
            // A PNG round trip through a memory stream keeps the icon's alpha channel in a format
            // the WPF decoder reads.
            System.Drawing.Bitmap bitmap = icon.ToBitmap();
            System.IO.MemoryStream s = new System.IO.MemoryStream();
            bitmap.Save(s, System.Drawing.Imaging.ImageFormat.Png);
            s.Seek(0, SeekOrigin.Begin);
            PngBitmapDecoder decoder = new PngBitmapDecoder(s, BitmapCreateOptions.None, BitmapCacheOption.Default);
            // Freezing makes the frame immutable, so it can be used from threads other than the
            // one that created it.
            decoder.Frames[0].Freeze();
            return decoder.Frames[0];
        }

        public static BitmapSource LoadSmallFolderIcon()
        {
            Win32.SHFILEINFOW shinfo = new Win32.SHFILEINFOW();
            // The directory attribute with the current directory returns the shell's small folder
            // icon.
            Win32.SHGetFileInfoW(Directory.GetCurrentDirectory(), Win32.FILE_ATTRIBUTE_DIRECTORY, out shinfo, Marshal.SizeOf(shinfo), Win32.SHGFI_SMALLICON | Win32.SHGFI_ICON);
            System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(shinfo.hIcon);
            return BitmapSourceFromIcon(icon);
        }
        public static BitmapSource LoadSmallFileIconAsBitmap(String filename)
        {
            bool exists = File.Exists(filename);
            if (exists == false)
            {
                // The requested name is replaced by a path from ToLogic, and an empty file is
                // created there so the shell has a real file to inspect.
                filename = ToLogic.GetTempFile(filename, false);
                try
                {
                    File.Create(filename).Close();
                }
                catch
                {
                    // If the temporary file cannot be created, there is no icon and null is
                    // returned.
                    return null;
                }
            }
            System.Drawing.Icon icon;
            try
            {
                Win32.SHFILEINFOW shinfo = new Win32.SHFILEINFOW();
                Win32.SHGetFileInfoW(filename, 0, out shinfo, Marshal.SizeOf(shinfo), Win32.SHGFI_SMALLICON | Win32.SHGFI_ICON);
                // The icon is cloned before DestroyIcon releases the shell's handle, so the copy
                // stays valid afterwards.
                icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(shinfo.hIcon).Clone();
                DestroyIcon(shinfo.hIcon);
            }
            catch
            {
                return null;
            }
            finally
            {
                // The temporary file is removed whether the lookup succeeded or failed, and any
                // error from deleting it is ignored.
                if (exists == false)
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch
                    {
                    }
                }
            }
            return BitmapSourceFromIcon(icon);
        }

        public static BitmapSource LoadLargeFileIconAsBitmap(String filename)
        {
            System.Drawing.Icon extractIcon = System.Drawing.Icon.ExtractAssociatedIcon(filename);
            return IconHelper.BitmapSourceFromIcon(extractIcon);
        }

        public static BitmapSource LoadTransparentBitmap(string filename)
        {
            BitmapImage img;
            try
            {
                // The path must form an absolute URI, and any failure to load the image returns
                // null.
                img = new BitmapImage(new Uri(filename, UriKind.Absolute));
            }
            catch
            {
                return null;
            }
            // Opaque magenta (R 255, G 0, B 255) is the color key that becomes transparent.
            return MakeTransparentBitmap(img, Color.FromArgb(0xFF, 0xFF, 0x00, 0xFF));
        }

        static BitmapSource MakeTransparentBitmap(BitmapSource sourceImage, Color transparentColor)
        {
            // Converting to Bgra32 gives 4 bytes per pixel in B, G, R, A order, which the loop
            // below relies on.
            if (sourceImage.Format != System.Windows.Media.PixelFormats.Bgra32)
                sourceImage = new FormatConvertedBitmap(sourceImage, System.Windows.Media.PixelFormats.Bgra32, null, 0);
            // For example, a 16-pixel-wide image gives 16 * 32 / 8 = 64 bytes per row, so a 16x16
            // image fills a 1024-byte buffer.
            int stride = sourceImage.PixelWidth * sourceImage.Format.BitsPerPixel / 8;
            byte[] pixels = new byte[sourceImage.PixelHeight * stride];
            sourceImage.CopyPixels(pixels, stride, 0);
            byte transparentR = transparentColor.R;
            byte transparentG = transparentColor.G;
            byte transparentB = transparentColor.B;
            // The loop steps 4 bytes at a time and compares only the color bytes, setting alpha to
            // 0 on a match while leaving the color unchanged.
            for (int i = 0; i < sourceImage.PixelHeight * stride; i += sourceImage.Format.BitsPerPixel / 8)
            {
                if (pixels[i] == transparentB && pixels[i + 1] == transparentG && pixels[i + 2] == transparentR)
                    pixels[i + 3] = 0;
            }
            // The result keeps the source size, DPI and palette, and it is frozen just as the icon
            // frames are.
            BitmapSource ret = BitmapSource.Create(sourceImage.PixelWidth, sourceImage.PixelHeight, sourceImage.DpiX, sourceImage.DpiY, System.Windows.Media.PixelFormats.Bgra32, sourceImage.Palette, pixels, stride);
            ret.Freeze();
            return ret;
        }

    }
}
